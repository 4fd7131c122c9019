/*
 * Validates the filters for a search of Ciap inconsistency records and then runs one database
 * query that returns the matches as a flat, sorted list. Executar first calls the validation step.
 * Only if it passes does it build the query, passing the caller's db context along. The query
 * joins each inconsistency to its incoming invoice item, TPO, supplier and optional descriptive
 * rows. It narrows the results by whichever filters were supplied and projects each row into an
 * OutputItem. Any exception along the way becomes a failed ResultadoOperacao instead of
 * propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.AtivoFixo
{
    /// <summary>
    /// Holds no fields, so the class keeps no state between calls; the db context arrives as an
    /// argument on each call to Executar.
    /// </summary>
    public class BuscarInconsistenciasCiap : IBuscarInconsistenciasCiap
    {
        /// <summary>
        /// On success it returns true and sets the error to null. On failure it returns false with
        /// an E000A error whose message is built by putting the pipeline's message in place of the
        /// %mensagem placeholder.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            var resultadoValidacao =
                    new PipelineValidacoes<Input>(input)
                        .Adicionar(p => p != null, "Dados de entrada inválidos.")
                        .Adicionar(p => p.Ano.HasValue ? p.Ano.ToString().Length == 4 : true, "Informe o ano com 4 dígitos.")
                        .Adicionar(p => p.Mes.HasValue ? p.Mes >= 1 && p.Mes <= 12 : true, "Mês inválido.")
                        .Adicionar(p => p.Mes.HasValue == p.Ano.HasValue, p => p.Mes.HasValue ? "Informe o ano." : "Informe o mês.", null)
                        .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                    {
                        { "%mensagem", resultadoValidacao.Mensagem }
                    })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var centrosControle = dbContext.ControleCreditoIcmsAtivoPermanenteInconsistencias;
            var nti = dbContext.ItensNotasFiscaisEntradas;
            // The joins to the invoice item, TPO and supplier are inner joins, so an inconsistency
            // with no match in any of them is dropped. Standard text and product are left joins,
            // so a missing row there only leaves that slot null. The where clauses keep only rows
            // that have a ControlePatrimonio and a CodigoInconsistencia above zero.
            var itens = from a in centrosControle
                        join b in nti on new { a.NumeroOrdem, a.Item } equals new { NumeroOrdem = b.NumeroOrdem, b.Item }
                        join c in dbContext.TPOs on b.Nota.TPO equals c.HierarquiaNumero
                        join fornecedor in dbContext.PessoasJuridicas on b.Nota.OidFornecedor equals fornecedor.Oid
                        join t in dbContext.TextosPadrao on b.CodigoProduto equals t.CodigoProduto
                          into grp
                        from item in grp.DefaultIfEmpty()
                        join produto in dbContext.Produtos on b.CodigoProduto equals produto.Codigo
                          into e
                        from ch in e.DefaultIfEmpty()
                        where a.CadastroItemAtivoFixo.ControlePatrimonio != null
                        where a.CodigoInconsistencia > 0
                        select new
                        {
                            // Whole entities are carried in the anonymous row so the optional
                            // filters below can reach any field before projection.
                            ControleCreditoIcmsAtivoPermanenteInconsistencia = a,
                            ItemNotaFiscalEntrada = b,
                            TPO = c,
                            Fornecedor = fornecedor,
                            TextoPadrao = item,
                            Produto = ch
                        };
            // Each filter only adds to the still unexecuted query, and nothing reaches the
            // database until ToList runs.
            if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
                itens = itens.Where(p => p.ControleCreditoIcmsAtivoPermanenteInconsistencia.CodigoFilial == input.CodigoFilial);

            // Periodo is compared as text in month/year form, so Mes 3 and Ano 2024 match
            // "03/2024". Validation ensures that month and year are either both present or both
            // absent.
            if (input.Mes != null && input.Ano != null)
                itens = itens.Where(p => p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Periodo == $"{input.Mes:00}/{input.Ano:0000}");

            // When Resolvida is null, both resolved and unresolved records are returned.
            if (input.Resolvida != null)
                itens = itens.Where(p => p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Resolvida == input.Resolvida.Value);

            // A null or empty Ids list applies no Id restriction.
            if (input.Ids?.Count > 0)
                itens = itens.Where(p => input.Ids.Contains(p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Id));

            // Descricao uses the standard text when one joined and otherwise falls back to the
            // product's short description. Resolvida == true turns a null into false. The .Value
            // reads rely on the where clauses above having excluded nulls. Rows are ordered by
            // branch, arrival date, invoice number, series and then product code.
            return new Output()
            {
                Inconsistencias = itens
                    .Select(p => new OutputItem()
                    {
                        Id = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Id,
                        CodigoFilial = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.CodigoFilial,
                        TpoCodigo = p.TPO.Codigo.TrimEnd(),
                        TpoDescricao = p.TPO.Nome.TrimEnd(),
                        NumeroNota = p.ItemNotaFiscalEntrada.Nota.NumeroNota.TrimEnd(),
                        Serie = p.ItemNotaFiscalEntrada.Nota.Serie.TrimEnd(),
                        DataChegada = p.ItemNotaFiscalEntrada.Nota.DataChegada,
                        NomeFornecedor = p.Fornecedor.Nome.TrimEnd(),
                        CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto,
                        Descricao = (p.TextoPadrao != null ? p.TextoPadrao.Descricao : p.Produto.DescricaoCurta).TrimEnd(),
                        CodigoInconsistencia = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.CodigoInconsistencia.Value,
                        Inconsistencia = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Inconsistencia.TrimEnd(),
                        Resolvida = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Resolvida == true,
                        ControlePatrimonio = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.CadastroItemAtivoFixo.ControlePatrimonio.Value,
                        Periodo = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Periodo
                    })
                    .OrderBy(p => p.CodigoFilial)
                    .ThenBy(p => p.DataChegada)
                    .ThenBy(p => p.NumeroNota)
                    .ThenBy(p => p.Serie)
                    .ThenBy(p => p.CodigoProduto)
                    .ToList()
            };
        }

        /// <summary>
        /// A validation failure returns Falha without touching the database. Exceptions from either
        /// step are converted by ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                if (!_ExecutarValidacoes(input, out var erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Every filter is optional, so an empty Input returns every record that passes the fixed
        /// where clauses.
        /// </summary>
        public record Input
        {
            public string? CodigoFilial { get; set; }
            public int? Mes { get; set; }
            public int? Ano { get; set; }
            public bool? Resolvida { get; set; }
            public List<int>? Ids { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// On success this holds the list built by ToList, which is empty rather than null when
            /// nothing matches.
            /// </summary>
            public List<OutputItem>? Inconsistencias { get; set; }
        }

        public record OutputItem
        {
            public int Id { get; set; }
            public string? CodigoFilial { get; set; }
            public string? TpoCodigo { get; set; }
            public string? TpoDescricao { get; set; }
            public string? NumeroNota { get; set; }
            public string? Serie { get; set; }
            public DateTime? DataChegada { get; set; }
            public string? NomeFornecedor { get; set; }
            public string? CodigoProduto { get; set; }
            public string? Descricao { get; set; }
            public CodigoInconsistenciaCiap CodigoInconsistencia { get; set; }
            public string? Inconsistencia { get; set; }
            public bool Resolvida { get; set; }
            public int ControlePatrimonio { get; set; }
            public string? Periodo { get; set; }
        }
    }
}
