/*
 * Lists electronic invoices (NF-e, model "55") of one direction, either incoming or outgoing, that
 * are flagged as updated and are not cancelled. Executar validates the input first.
 * _ContinuarAposValidacoes then picks one of two join queries by TipoNotaFiscal, adds the optional
 * filters onto that IQueryable, and materializes the result. Invalid input returns a Falha with
 * error code E000A, and any thrown exception is turned into a result by
 * ObterResultadoOperacaoParaExcecao. The caller supplies the DbContext on each call, and the code
 * only reads through it.
 */
using Enterprise.UseCases.Erros;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;

namespace Enterprise.UseCases.EventoNFe;
public class ObterNotasFiscais : IObterNotasFiscais
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // erroSistema is non-null only when validation returns false, which is why the
            // null-forgiving operator below is sound.
            var validacao_dadosEntrada = _ExecutarValidacoes(input, out var erroSistema);

            if (!validacao_dadosEntrada)
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            // The filtered query runs against the database inside this call, so database errors
            // are also caught by the handler below.
            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception exception)
        {
            // Converts every exception into a failed ResultadoOperacao, so callers never see a
            // throw from this method.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(exception);
        }
    }

    static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // Enum.IsDefined rejects numeric values that map to no named TipoNota member, such as 99
        // arriving through deserialization.
        var resultadoValidacao_dadosEntrada = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => Enum.IsDefined<TipoNota>(p.TipoNotaFiscal), p => "Campo \"TipoNotaFiscal\" com valor inválido.")
            .Executar();

        if (!resultadoValidacao_dadosEntrada.DadosValidos)
        {
            // The pipeline's own message is passed to the E000A template under the "%mensagem"
            // key.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                {
                    { "%mensagem", resultadoValidacao_dadosEntrada.Mensagem! }
                })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }
    static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // Only ENTRADA and SAIDA choose a base query. Each filter below is added with a further
        // Where, so all active filters are ANDed.
        IQueryable<OutputItem>? consulta = null;

        if (input.TipoNotaFiscal == TipoNota.ENTRADA)
        {
            consulta = _ObterNotasFiscaisEntrada(dbContext, input);
        }
        else if (input.TipoNotaFiscal == TipoNota.SAIDA)
        {
            consulta = _ObterNotasFiscaisSaida(dbContext, input);
        }

        // A null, empty or whitespace-only filter string counts as absent and leaves the query
        // unchanged.
        if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
        {
            consulta = consulta!.Where(p => p.CodigoFilial == input.CodigoFilial);
        }

        if (input.SomenteNotasComEventos)
        {
            // This becomes a correlated EXISTS that keeps a note only when at least one event row
            // shares its NumeroOrdem.
            consulta = consulta!.Where(p => dbContext.EventosNotaFiscalEletronica.Any(q => q.NumeroOrdem == p.NumeroOrdem));
        }

        if (input.DataEmissaoInicial.HasValue)
        {
            // Only the date parts are compared, so both bounds include whole days. A final bound
            // of 08:00 still keeps a note stamped 23:59 on that day.
            consulta = consulta!.Where(p => p.Data!.Value.Date >= input.DataEmissaoInicial.Value.Date);
        }
        if (input.DataEmissaoFinal.HasValue)
        {
            consulta = consulta!.Where(p => p.Data!.Value.Date <= input.DataEmissaoFinal.Value.Date);
        }
        // The match is exact equality against values already trimmed with TrimEnd in the
        // projection, so an input with trailing spaces finds nothing.
        if (!string.IsNullOrWhiteSpace(input.NumeroNotaFiscal))
        {
            consulta = consulta!.Where(p => p.NumeroNotaFiscal == input.NumeroNotaFiscal);
        }
        if (!string.IsNullOrWhiteSpace(input.Serie))
        {
            consulta = consulta!.Where(p => p.Serie == input.Serie);
        }
        if (!string.IsNullOrWhiteSpace(input.ChaveAcesso))
        {
            consulta = consulta!.Where(p => p.ChaveAcesso == input.ChaveAcesso);
        }

        // ToList executes the SQL. Neither projection sets TipoNotaFiscal, so the with-expression
        // stamps the requested type onto each copy in memory.
        var notasFiscais = consulta!
            .ToList()
            .Select(p => p with { TipoNotaFiscal = input.TipoNotaFiscal });

        //Resultado
        var resultado = new Output()
        {
            NotasFiscais = notasFiscais.ToList()
        };

        return resultado;
    }

    /// <summary>
    /// Incoming notes use inner joins to their complement, to the TPO matched by hierarchy number,
    /// to the supplier in Pessoas and to the tax totals. A note missing any of these is dropped,
    /// and duplicate matches repeat it. Data comes from DataChegada. EmissaoPropria and
    /// AtivoImobilizado are existence checks by order number, and PagamentoAntecipado stays false.
    /// </summary>
    static IQueryable<OutputItem> _ObterNotasFiscaisEntrada(EnterpriseDBContext dbContext, Input input)
    {
        var query = dbContext.NotasFiscaisEntradas.Join(dbContext.ComplementosNotaFiscalEntrada, a => a.NumeroOrdem, b => b.NumeroOrdem, (a, b) => new { NotaFiscalEntrada = a, ComplementoNotaFiscalEntrada = b })
            .Join(dbContext.TPOs, a => a.NotaFiscalEntrada.TPO, b => b.HierarquiaNumero, (a, b) => new { a.NotaFiscalEntrada, a.ComplementoNotaFiscalEntrada, Tpo = b })
            .Join(dbContext.Pessoas, a => a.NotaFiscalEntrada.OidFornecedor, b => b.Oid, (a, b) => new { a.NotaFiscalEntrada, a.ComplementoNotaFiscalEntrada, a.Tpo, Fornecedor = b })
            .Join(dbContext.DadosNotasTributos, a => a.NotaFiscalEntrada.NumeroOrdem, b => b.NumeroDeOrdem, (a, b) => new { a.NotaFiscalEntrada, a.ComplementoNotaFiscalEntrada, a.Tpo, a.Fornecedor, DadosNotasTributos = b })
            .Where(p => p.NotaFiscalEntrada.ModeloNF == "55")
            .Where(p => p.NotaFiscalEntrada.Atualizado == true)
            .Where(p => p.NotaFiscalEntrada.DataCancelamento == null)
            .Select(p => new OutputItem()
            {
                NumeroOrdem = p.NotaFiscalEntrada.NumeroOrdem,
                CodigoFilial = p.NotaFiscalEntrada.CodigoFilial,
                Data = p.NotaFiscalEntrada.DataChegada,
                NumeroNotaFiscal = p.NotaFiscalEntrada.NumeroNota.TrimEnd(),
                Serie = p.NotaFiscalEntrada.Serie.TrimEnd(),
                TpoOid = p.Tpo.Oid,
                TpoCodigo = p.Tpo.Codigo.TrimEnd(),
                TpoDescricao = p.Tpo.Nome.TrimEnd(),
                TpoHierarquiaNumero = p.Tpo.HierarquiaNumero.TrimEnd(),
                ClienteFornecedor = p.Fornecedor.Nome.TrimEnd(),
                ValorTotalNota = p.NotaFiscalEntrada.ValorContabil,
                ValorTotalCBS = p.DadosNotasTributos!.TotalCBS,
                ValorTotalIBS = p.DadosNotasTributos!.TotalIBS,
                ChaveAcesso = p.ComplementoNotaFiscalEntrada.ChaveDeAcessoNFe.TrimEnd(),
                EmissaoPropria = dbContext.ComplementoNotaFiscalFaturamento.Any(q => q.NumeroDeOrdem == p.NotaFiscalEntrada.NumeroOrdem),
                AtivoImobilizado = dbContext.CadastroItensAtivoFixo.Any(q => q.NumeroOrdem == p.NotaFiscalEntrada.NumeroOrdem)
            });

        return query;
    }
    /// <summary>
    /// Outgoing notes use inner joins to their complement, TPO, NF-e data and tax totals. The
    /// recipient name comes from DadosNotaNfe and Data from DataEmissao. AtivoImobilizado stays
    /// false, and PagamentoAntecipado is true only for a debit-note purpose whose debit type code
    /// is "06".
    /// </summary>
    static IQueryable<OutputItem> _ObterNotasFiscaisSaida(EnterpriseDBContext dbContext, Input input)
    {
        var query = dbContext.NotasFiscaisSaidas.Join(dbContext.ComplementosNotaFiscalSaida, a => a.NumeroOrdem, b => b.NumeroOrdem, (a, b) => new { NotaFiscalSaida = a, ComplementoNotaFiscalSaida = b })
            .Join(dbContext.TPOs, a => a.NotaFiscalSaida.TPO, b => b.HierarquiaNumero, (a, b) => new { a.NotaFiscalSaida, a.ComplementoNotaFiscalSaida, Tpo = b })
            .Join(dbContext.DadosNotaNfe, a => a.NotaFiscalSaida.NumeroOrdem, b => b.NumeroDeOrdem, (a, b) => new { a.NotaFiscalSaida, a.ComplementoNotaFiscalSaida, a.Tpo, DadosNotaNfe = b })
            .Join(dbContext.DadosNotasTributos, a => a.NotaFiscalSaida.NumeroOrdem, b => b.NumeroDeOrdem, (a, b) => new { a.NotaFiscalSaida, a.ComplementoNotaFiscalSaida, a.Tpo, a.DadosNotaNfe, DadosNotasTributos = b })
            .Where(p => p.NotaFiscalSaida.ModeloNF == "55")
            .Where(p => p.NotaFiscalSaida.Atualizado == true)
            .Where(p => p.NotaFiscalSaida.DataCancelamento == null)
            .Select(p => new OutputItem()
            {
                NumeroOrdem = p.NotaFiscalSaida.NumeroOrdem,
                CodigoFilial = p.NotaFiscalSaida.CodigoFilial,
                Data = p.NotaFiscalSaida.DataEmissao,
                NumeroNotaFiscal = p.NotaFiscalSaida.NumeroNota.TrimEnd(),
                Serie = p.NotaFiscalSaida.Serie.TrimEnd(),
                TpoOid = p.Tpo.Oid,
                TpoCodigo = p.Tpo.Codigo.TrimEnd(),
                TpoDescricao = p.Tpo.Nome.TrimEnd(),
                TpoHierarquiaNumero = p.Tpo.HierarquiaNumero.TrimEnd(),
                ClienteFornecedor = p.DadosNotaNfe.NomeDestinatario.TrimEnd(),
                ValorTotalNota = p.NotaFiscalSaida.ValorContabil,
                ValorTotalCBS = p.DadosNotasTributos!.TotalCBS,
                ValorTotalIBS = p.DadosNotasTributos!.TotalIBS,
                ChaveAcesso = p.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe.TrimEnd(),
                EmissaoPropria = dbContext.ComplementoNotaFiscalFaturamento.Any(q => q.NumeroDeOrdem == p.NotaFiscalSaida.NumeroOrdem),
                PagamentoAntecipado = p.ComplementoNotaFiscalSaida.FinalidadeNFe == FinalidadeNFe.NotaDebito && p.DadosNotasTributos!.TipoNotaFiscalDebito == "06"
            });

        return query;
    }

    /// <summary>
    /// Query parameters. TipoNotaFiscal is required and must be a defined enum value. Every other
    /// member is an optional filter.
    /// </summary>
    public record Input
    {
        public string? CodigoFilial { get; set; }
        public TipoNota TipoNotaFiscal { get; set; }
        public bool SomenteNotasComEventos { get; set; }
        /// <summary>
        /// The date bounds apply to the projected Data field, which is the arrival date for
        /// incoming notes and the issue date for outgoing ones.
        /// </summary>
        public DateTime? DataEmissaoInicial { get; set; }
        public DateTime? DataEmissaoFinal { get; set; }
        public string? NumeroNotaFiscal { get; set; }
        public string? Serie { get; set; }
        public string? ChaveAcesso { get; set; }
    }

    public record Output
    {
        /// <summary>
        /// Built from the materialized list. It is empty, not null, when nothing matches.
        /// </summary>
        public List<OutputItem> NotasFiscais { get; set; }
    }

    /// <summary>
    /// One flattened row per joined note. The text fields are right-trimmed in SQL.
    /// </summary>
    public record OutputItem
    {
        public TipoNota TipoNotaFiscal { get; set; }
        public int NumeroOrdem { get; set; }
        public string? CodigoFilial { get; set; }
        public DateTime? Data { get; set; }
        public string? NumeroNotaFiscal { get; set; }
        public string? Serie { get; set; }
        public int TpoOid { get; set; }
        public string? TpoCodigo { get; set; }
        public string? TpoDescricao { get; set; }
        public string? TpoHierarquiaNumero { get; set; }
        public string? ClienteFornecedor { get; set; }
        public decimal ValorTotalNota { get; set; }
        /// <summary>
        /// These are nullable because they are copied straight from the tax totals row.
        /// </summary>
        public decimal? ValorTotalCBS { get; set; }
        public decimal? ValorTotalIBS { get; set; }
        public string? ChaveAcesso { get; set; }
        /// <summary>
        /// True when a billing complement row exists with the same order number, for either
        /// direction.
        /// </summary>
        public bool EmissaoPropria { get; set; }
        /// <summary>
        /// Set only by the incoming query.
        /// </summary>
        public bool AtivoImobilizado { get; set; }
        /// <summary>
        /// Set only by the outgoing query.
        /// </summary>
        public bool PagamentoAntecipado { get; set; }
    }
}
