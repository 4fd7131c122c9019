/*
 * Lists tax classifications, optionally refreshing the classification table before reading it.
 * Executar runs the validation pipeline first and queries only when it passes; any exception along
 * the way becomes a failed ResultadoOperacao. Validation rejects null input and, when a refresh is
 * requested, calls the update use case with the same database context; any failure there is
 * reported as error E000A. The query left-joins each classification to its tax situation and to
 * the Itens row whose Oid equals AtualizadoPor, applies the optional code filters, and sorts the
 * rows.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ClassificacaoTributaria;
 
public class ListarClassificacaoTributaria : IListarClassificacaoTributaria
{
    public record Input
    {
        public string? CodigoClassificacaoTributaria { get; set; }
        public string? CodigoCST { get; set; }
        /// <summary>
        /// When true, validation refreshes the table before listing, and the listing does not run
        /// unless that refresh succeeds.
        /// </summary>
        public bool AtualizarTabelaClassificacaoTributaria { get; set; }
    }

    public record Output
    {
        /// <summary>
        /// Gets one entry per joined row, and is empty rather than null when no classification
        /// matches.
        /// </summary>
        public List<OutputItem> ClassificacoesTributarias { get; set; }
    }

    public record OutputItem
    {
        public string CodigoClassificacaoTributaria { get; set; }
        public string CodigoSituacaoTributaria { get; set; }
        public string DescricaoSituacaoTributaria { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Null when the classification has no update date recorded.
        /// </summary>
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPorOid { get; set; }
        /// <summary>
        /// Null when no Itens row matches AtualizadoPor, because that join keeps classifications
        /// without a match.
        /// </summary>
        public string AtualizadoPorNome { get; set; }
        public bool IndicadorDeRedutorBC { get; set; }
        public bool IndicadorDeGTribRegular { get; set; }
        public bool IndicadorDeCredPres { get; set; }
        public bool IndicadorDeMono { get; set; }
        public bool IndicadorDeMonoReten { get; set; }
        public bool IndicadorDeMonoRet { get; set; }
        public bool IndicadorDeMonoDif { get; set; }
        public bool IndicadorDeEstornoCredito { get; set; }
    }


    /// <summary>
    /// The update use case is passed in, and it only runs when input asks for a refresh.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IAtualizarTabelaClassificacaoTributaria atualizarTabelaClassificacaoTributaria)
    {
        try
        {
            ErroSistema? erroSistema;
            if (!_ExecutarValidacoes(input, dbContext, atualizarTabelaClassificacaoTributaria, out erroSistema))
            {
                // erroSistema is set whenever validation returns false, which makes the
                // null-forgiving operator hold here.
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception excecao)
        {
            // Covers exceptions from validation, the update call and the query, so callers always
            // receive a ResultadoOperacao.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }


    private static Boolean _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, IAtualizarTabelaClassificacaoTributaria atualizarTabelaClassificacaoTributaria, out ErroSistema? erroSistema)
    {
      
        // Validando dados recebidos
        var validacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => 
            {
                // For example, a refresh call with Status SUCESSO and Atualizou false makes this
                // rule return false, so the listing fails with E000A.
                if(p.AtualizarTabelaClassificacaoTributaria)
                {
                    var resultado = atualizarTabelaClassificacaoTributaria.Executar(dbContext);
                    if(resultado != null && resultado.Status == StatusOperacao.SUCESSO)
                    {
                        // A null Resultado counts as not updated.
                        return resultado.Resultado?.Atualizou ?? false;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }, p=> $"Não foi possível atualizar as tabelas de Classificação Tributária automaticamente para a versão {4}, entre em contato com o suporte técnico.")
            .Executar();

        if(!validacao.DadosValidos)
        {
            // The pipeline message fills the %mensagem placeholder of the E000A text.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = validacao.Mensagem })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }
    
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // Each GroupJoin followed by SelectMany over DefaultIfEmpty acts as a left outer join, so
        // classifications without a matching situation or Itens row are kept with null on that
        // side.
        var query = dbContext.ClassificacoesTributarias
            .GroupJoin(dbContext.SituacoesTributarias, a => a.CodigoSituacaoTributaria, b => b.Codigo, (a, b) => new { ClassificacaoTributaria = a, SituacaoTributaria = b })
            .SelectMany(p => p.SituacaoTributaria.DefaultIfEmpty(), (a, b) => new {a.ClassificacaoTributaria, SituacaoTributaria = b})
            .GroupJoin(dbContext.Itens, a => a.ClassificacaoTributaria.AtualizadoPor, b => b.Oid, (a, b) => new { a.ClassificacaoTributaria, a.SituacaoTributaria, Item = b })
            .SelectMany(p => p.Item.DefaultIfEmpty(), (a, b) => new {a.ClassificacaoTributaria, a.SituacaoTributaria, Item = b});

        // Whitespace-only filters are ignored, and when both codes are given they must both match.
        if (!string.IsNullOrWhiteSpace(input.CodigoClassificacaoTributaria))
        {
            query = query.Where(p => p.ClassificacaoTributaria.Codigo == input.CodigoClassificacaoTributaria);
        }

        if (!string.IsNullOrWhiteSpace(input.CodigoCST))
        {
            query = query.Where(p => p.ClassificacaoTributaria.CodigoSituacaoTributaria == input.CodigoCST);
        }
        
        // Sorting happens after the projection, and ToList runs the whole query against the
        // database at this point.
        var queryRetorno = query
            .Select(p => new OutputItem {
                CodigoClassificacaoTributaria = p.ClassificacaoTributaria.Codigo,
                CodigoSituacaoTributaria = p.ClassificacaoTributaria.CodigoSituacaoTributaria,
                Nome = p.ClassificacaoTributaria.Nome,
                Descricao = p.ClassificacaoTributaria.Descricao,
                DescricaoSituacaoTributaria = p.SituacaoTributaria.Descricao,
                AtualizadoEm = p.ClassificacaoTributaria.AtualizadoEm,
                AtualizadoPorOid = p.ClassificacaoTributaria.AtualizadoPor,
                AtualizadoPorNome = p.Item.Nome,
                IndicadorDeRedutorBC = p.ClassificacaoTributaria.IndicadorDeRedutorBC == true,
                IndicadorDeGTribRegular = p.ClassificacaoTributaria.IndicadorDeGTribRegular == true,
                IndicadorDeCredPres = p.ClassificacaoTributaria.IndicadorDeCredPres == true,
                IndicadorDeMono = p.ClassificacaoTributaria.IndicadorDeMono == true,
                IndicadorDeMonoReten = p.ClassificacaoTributaria.IndicadorDeMonoReten == true,
                IndicadorDeMonoRet = p.ClassificacaoTributaria.IndicadorDeMonoRet == true,
                IndicadorDeMonoDif = p.ClassificacaoTributaria.IndicadorDeMonoDif == true,
                IndicadorDeEstornoCredito = p.ClassificacaoTributaria.IndicadorDeEstornoCredito == true
            })
            .OrderBy(p => p.CodigoClassificacaoTributaria)
            .ThenBy(p => p.CodigoSituacaoTributaria)
            .ToList();
        
        return new Output {
            ClassificacoesTributarias = queryRetorno
        };
        
    }

}
