/*
 * Searches release records by exact code, by part of the authorized name, or by both, and returns
 * them as code and name pairs. Executar validates the two filters and returns an E000A error when
 * they fail. Otherwise _ContinuarAposValidacao runs the query through _obterListaLiberadosPor and
 * maps each entity to a LiberacaoOutput. Exceptions are converted into a result by
 * ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using System.Linq.Expressions;

namespace Enterprise.UseCases.SenhaDeLiberacao
{
    public class PesquisarLiberacao
    {
        public ResultadoOperacao<List<LiberacaoOutput>> Executar(string? codsen, string? nomeaut, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(codsen, nomeaut, dbContext);
                if (!resultadoValidacao.DadosValidos)
                {
                    return new ResultadoOperacao<List<LiberacaoOutput>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }

                            })
                        }
                    };
                }
                return _ContinuarAposValidacao(codsen, nomeaut, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<LiberacaoOutput>>.Obter(ex);
            }
        }

        private Validacoes.ResultadoValidacao<string> _ExecutarValidacoes(string? codsen, string? nomeaut, EnterpriseDBContext dbContext)
        {
            // At least one filter must be non-null, and a given name must have 3 or more
            // characters, so a nomeaut of "Al" fails. An empty codsen with a null nomeaut passes
            // these rules but matches nothing in the query, which gives an empty list.
            var pipeline = new PipelineValidacoes<string>(codsen)
                .Adicionar(_ => codsen != null || nomeaut != null, _ => "Nenhum parâmetro fornecido", null)
                .Adicionar(_ => nomeaut == null || nomeaut.Length >= 3, _ => "Nome do autorizado deve ter no mínimo 3 caracteres", null);

            return pipeline.Executar();
        }

        private ResultadoOperacao<List<LiberacaoOutput>> _ContinuarAposValidacao(string? codsen, string? nomeAutorizado, EnterpriseDBContext dBContext)
        {
            // The three values are passed as one tuple because the stored function takes a single
            // tuple argument.
            var liberacoes = _obterListaLiberadosPor((codsen, nomeAutorizado, dBContext));
            var output = new List<LiberacaoOutput>();
            // The query already sorted the records by authorized name, and the output list keeps
            // that order.
            liberacoes.ForEach(liberacao =>
            {
                var item = new LiberacaoOutput
                {
                    CodigoSen = liberacao.CodigoSenha,
                    NomeAut = liberacao.NomeAutorizado
                };
                output.Add(item);
            });
            return new ResultadoOperacao<List<LiberacaoOutput>>
            {
                Resultado = output,
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        public record LiberacaoPorOutput
        {
            public List<LiberacaoOutput> Liberacoes { get; set; }
        }
        public class LiberacaoOutput
        {
            public string? CodigoSen { get; set; }
            public string? NomeAut { get; set; }
        }

        /// <summary>
        /// The query function is wrapped by MemoizeOneArgument and Memoize, with the whole tuple,
        /// including the context, as its one argument. The field belongs to each PesquisarLiberacao
        /// instance.
        /// </summary>
        private Func<(string? codsen, string? nomeaut, EnterpriseDBContext dBContext), List<Enterprise.Models.SenhaDeLiberacao>> _obterListaLiberadosPor =
        new MemoizeOneArgument<(string? codsen, string? nomeaut, EnterpriseDBContext dBContext), List<Enterprise.Models.SenhaDeLiberacao>>(input =>
        {
            // A record matches when codsen is non-empty and equals its code, or when nomeaut is
            // non-empty and occurs within its name. With codsen "A1" and nomeaut "Sil", the result
            // holds the A1 record plus every record whose name contains "Sil", sorted by name.
            var liberacoes = input.dBContext.Liberacoes
            .Where(
            l => (( !String.IsNullOrEmpty(input.codsen)) && (l.CodigoSenha == input.codsen))
            ||
            ((!String.IsNullOrEmpty(input.nomeaut)) && (l.NomeAutorizado.Contains(input.nomeaut ?? "")))
            )
            .OrderBy(d => d.NomeAutorizado).ToList();
            return liberacoes;
        }
        ).Memoize();
    }
}
