/*
 * Returns the packaging volumes recorded for one product code, wrapped in a ResultadoOperacao.
 * Executar first checks that the product exists through ValidarExistenciaProduto and a one-rule
 * PipelineValidacoes. Only when that check passes does _ObterNoBanco query VolumesProdutos and
 * convert each row with ConversorVolumeProdutoOutput. A failed check becomes an E000A error
 * result, and an exception thrown along the way is turned into a result by
 * ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto {
    public class BuscarEmbalagensProduto {
        /// <summary>
        /// Callers get a result object on each path: SUCESSO with the list, ERRO with E000A when
        /// validation fails, or whatever ObterResultadoOperacaoParaExcecao builds from a caught
        /// exception.
        /// </summary>
        public ResultadoOperacao<BuscarEmbalagensProdutoOutput> Executar(string codigoProduto, EnterpriseDBContext dbContext) {
            try {
                ResultadoValidacao<string> validacoes = _ExecutarValidacoes(codigoProduto, dbContext);

                if (validacoes.DadosValidos)
                    return _ObterNoBanco(codigoProduto, dbContext);
                else {
                    var resultado = new ResultadoOperacao<BuscarEmbalagensProdutoOutput>();
                    resultado.Resultado = null;
                    resultado.Status = StatusOperacao.ERRO;
                    // The validation text goes to the message lookup under the %mensagem key, so
                    // the reason for the failure reaches the caller inside the E000A message.
                    resultado.Erro = new ErroSistema() {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                                            new Dictionary<string, string>() {
                                                { "%mensagem", validacoes.Mensagem }
                                            })
                    };

                    return resultado;
                }
            }
            catch (Exception Ex) {
                return ObterResultadoOperacaoParaExcecao<BuscarEmbalagensProdutoOutput>.Obter(Ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, EnterpriseDBContext dbContext) {
            // The existence lookup runs here, before the pipeline is built. The rule below ignores
            // its argument and reads this captured result. It fails when the lookup returned null,
            // a status other than SUCESSO, or a false Resultado, so an error inside the lookup is
            // also reported as product not found.
            var existenciaProduto = new ValidarExistenciaProduto().Executar(codigoProduto, dbContext);

            return new PipelineValidacoes<string>(codigoProduto)
                .Adicionar(_ => existenciaProduto is not null && existenciaProduto.Status == StatusOperacao.SUCESSO && existenciaProduto.Resultado,
                           _ => $"Produto não encontrado para o codigo ({codigoProduto}) informado.")
                .Executar();
        }

        public ResultadoOperacao<BuscarEmbalagensProdutoOutput> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext) {
            ConversorVolumeProdutoOutput conversor = new ConversorVolumeProdutoOutput();
            // An existing product with no volume rows yields an empty list and still a SUCESSO
            // result.
            var listaEmbalagens = dbContext.VolumesProdutos.Where(x => x.CodigoProduto == codigoProduto).ToList();
            List<VolumeProdutoOutput> listaDtoEmbalagens = new List<VolumeProdutoOutput>();

            listaEmbalagens?.ForEach(embalagem => {
                listaDtoEmbalagens.Add(conversor.ConverterObjetoVolumeProdutoEmVolumeProdutoOutput(embalagem, dbContext));
            });

            return new ResultadoOperacao<BuscarEmbalagensProdutoOutput>() {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarEmbalagensProdutoOutput() {
                    VolumeProdutos = listaDtoEmbalagens
                }
            };
        }
    }

    public record BuscarEmbalagensProdutoOutput {
        public List<VolumeProdutoOutput>? VolumeProdutos { get; set; }
    } // record
} // namespace
