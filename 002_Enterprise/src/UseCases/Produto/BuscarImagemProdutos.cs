/*
 * Lists the still images of one product code in display order. Executar first checks that the
 * product exists. If the check passes, _ObterNoBanco reads ImagensProdutos, drops video entries,
 * sorts by Ordem and converts each row with ConversorImagemProdutoOutput. A failed check gives an
 * E000A ERRO result whose message carries the validation text, and an exception is turned into a
 * result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto {
    public class BuscarImagemProdutos {
        /// <summary>
        /// A non-existent code is reported through the error result, whereas an existing product
        /// with no images returns SUCESSO with an empty ImagemProdutos list.
        /// </summary>
        public ResultadoOperacao<BuscarImagemProdutosOutput> Executar(string codigoProduto, EnterpriseDBContext dbContext) {
            try {
                ResultadoValidacao<string> validacoes = _ExecutarValidacoes(codigoProduto, dbContext);

                if (validacoes.DadosValidos)
                    return _ObterNoBanco(codigoProduto, dbContext);
                else {
                    var resultado = new ResultadoOperacao<BuscarImagemProdutosOutput>();
                    resultado.Resultado = null;
                    resultado.Status = StatusOperacao.ERRO;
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
                return ObterResultadoOperacaoParaExcecao<BuscarImagemProdutosOutput>.Obter(Ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, EnterpriseDBContext dbContext) {
            // The existence lookup is evaluated eagerly, and the pipeline predicate reads its
            // captured result. A lookup that returns an error status therefore also fails
            // validation.
            var existenciaProduto = new ValidarExistenciaProduto().Executar(codigoProduto, dbContext);

            return new PipelineValidacoes<string>(codigoProduto)
                .Adicionar(_ => existenciaProduto is not null && existenciaProduto.Status == StatusOperacao.SUCESSO && existenciaProduto.Resultado,
                           $"Produto não encontrado para o codigo ({codigoProduto}) informado.")
                .Executar();
        }

        public ResultadoOperacao<BuscarImagemProdutosOutput> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext) {
            ConversorImagemProdutoOutput conversor = new ConversorImagemProdutoOutput();
            // A null Video counts as false, so rows without the flag are kept and only rows with
            // Video true are excluded. For example, Video null gives (null ?? false) == false,
            // which is true, so the row is included. Video true gives false, so the row is
            // dropped. The rows are then sorted by ascending Ordem.
            var listaImagensProdutos = dbContext.ImagensProdutos.Where(x => x.CodigoProduto == codigoProduto && (x.Video ?? false) == false).OrderBy(x => x.Ordem).ToList();
            List<ImagemProdutoOutput> listaDtoImagensProduto = new List<ImagemProdutoOutput>();

            listaImagensProdutos?.ForEach(imagem => {
                // Conversion follows the sorted order, so the output list keeps the Ordem
                // sequence.
                listaDtoImagensProduto.Add(conversor.ConverterObjetoImagemProdutoEmImagemProdutoOutput(imagem, dbContext));
            });

            return new ResultadoOperacao<BuscarImagemProdutosOutput>() {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarImagemProdutosOutput() {
                    ImagemProdutos = listaDtoImagensProduto
                }
            };
        }
    }

    public record BuscarImagemProdutosOutput {
        public List<ImagemProdutoOutput>? ImagemProdutos { get; set; }
    } // record
} // namespace
