/*
 * Fetches the history entries of one order number, joined with carrier names. Executar validates
 * the input first and queries only if validation passes. The query results become a success
 * result; a validation error or any thrown exception becomes a failure result, so callers do not
 * receive exceptions from this method.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
namespace Enterprise.UseCases.MontagemMoveis
{
    public class ObterHistorico : IObterHistorico
    {
        public record Input
        {
            public int NumeroOrdem { get; set; }
        }

        public record OutputItem
        {
            public DateTime? DataHistorico { get; set; }
            public string? TipoHistorico { get; set; }
            public string? TipoHistoricoDescricao { get; set; }
            public string? Usuario { get; set; }
            public DateTime? DataPrevisaoEntrega { get; set; }
            public string? ResponsavelEntrega { get; set; }
            public string? Historico { get; set; }
            public string? CodigoTransportadora { get; set; }
            public string? NomeTransportadora { get; set; }
        }

        public record Output
        {
            public List<OutputItem>? Historico { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // When validation fails, erroSistema is set to the E000A error. When it passes,
                // erroSistema is null, which is why the null-forgiving operator is used only on
                // this branch.
                if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema!);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                // Exceptions from either step, including database errors raised while the query
                // runs, are turned into a failure result here.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {

            // There are two rules: the input must not be null, and NumeroOrdem must be greater
            // than 7. For example, 7 fails and 8 passes.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => p.NumeroOrdem > 7, p => $"Campo \"{nameof(input.NumeroOrdem)}\" deve ser maior que {7}.")
            .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The E000A message template gets the pipeline's validation message as its
                // %mensagem value.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                };
                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // The into plus DefaultIfEmpty pair makes this a left join, so history rows whose
            // carrier code has no match in Transportadoras are still returned. Rows are sorted by
            // date, and rows on the same date are sorted by type code.
            var retorno = (from a in dbContext.HistoricosAtendimentosExpedicao
                           join b in dbContext.Transportadoras on a.CodigoTransportadora equals b.CodigoTran into tmpTransportadoras
                           from b in tmpTransportadoras.DefaultIfEmpty()
                           where a.NumeroOrdem == input.NumeroOrdem
                           orderby a.DataHistorico, a.TipoHistorico
                           select new OutputItem
                           {
                               DataHistorico = a.DataHistorico,
                               TipoHistorico = a.TipoHistorico,
                               TipoHistoricoDescricao = a.TipoHistorico == "1" ? "Faturada e aguardando liberação de mercardoria" : a.TipoHistorico == "2" ? "Selecionando transportadora e carregando" : a.TipoHistorico == "3" ? "Em poder da transportadora" : a.TipoHistorico == "4" ? "Já entregue" : a.TipoHistorico == "5" ? "Montagem prevista" : a.TipoHistorico == "6" ? "Montagem confirmada" : string.Empty,
                               Usuario = a.Usuario.TrimEnd(),
                               DataPrevisaoEntrega = a.DataPrevisaoEntrega,
                               ResponsavelEntrega = a.ResponsavelEntrega.TrimEnd(),
                               Historico = a.TextoLivre.TrimEnd(),
                               CodigoTransportadora = a.CodigoTransportadora.TrimEnd(),
                               NomeTransportadora = b.Nome.TrimEnd()
                           }).ToList();

            // ToList gives an empty list, not null, when the order has no history rows.
            return new Output { Historico = retorno };
        }
    }
}
