using Enterprise.DB;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    ///     Classe referente a funcionalidade de buscar vídeo  produtos
    /// </summary>
    public class BuscarVideoProdutos
    {
        /// <summary>
        ///     Método que inicia a funcionalidade da busca do vídeo de produtos.
        /// </summary>
        /// <param name="codigoProduto">Código do produto cujos vídeos serão consultados.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>Retorna um objeto do tipo ResultadoOperacao, retorna incorreto caso alguma validação esteja incorreta ou erro caso aconteça algum erro durante a execução.</returns>
        public ResultadoOperacao<BuscarVideoProdutosOutput> Executar(string codigoProduto, EnterpriseDBContext dbContext)
        {
            // Exceptions from validation, the query or the per-video conversion are caught below
            // and returned as an error result instead of being thrown.
            try
            {
                ResultadoValidacao<string> validacoes = _ExecutarValidacoes(codigoProduto, dbContext);
                // Videos are read only after the product is confirmed to exist, so an unknown code
                // gives an ERRO result rather than an empty success.
                if (validacoes.DadosValidos)
                    return _ObterNoBanco(codigoProduto, dbContext);

                // Status ERRO with code E000A; the validation message fills the %mensagem
                // placeholder.
                return new ResultadoOperacao<BuscarVideoProdutosOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new()
                       {
                           {"%mensagem", validacoes.Mensagem }
                       })
                    }
                };

            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<BuscarVideoProdutosOutput>.Obter(e);
            }
        }

        /// <summary>
        ///     Método responsável por executar as validações.
        /// </summary>
        /// <param name="codigoProduto">Código do produto.</param>
        /// <param name="dbContext">Contecto de conexão com o banco.</param>
        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var validarExistenciaProduto = new ValidarExistenciaProduto().Executar(codigoProduto, dbContext);
            // The pipeline checks the existence result captured above. A null result, a
            // non-SUCESSO status or a false flag all fail with the not-found message.
            var pipeline = new PipelineValidacoes<string>(codigoProduto);

            return pipeline
                .Adicionar(_ => validarExistenciaProduto is not null && validarExistenciaProduto.Status == StatusOperacao.SUCESSO && validarExistenciaProduto.Resultado == true, "Produto não encontrado para o codigo (" + codigoProduto + ") informado.")
                .Executar();
        }


        /// <summary>
        ///     Método responsável por buscar os dados dos vídeos no banco.
        /// </summary>
        /// <param name="codigoProduto">Código do produto que será buscado os dados dos vídeos.</param>
        /// <param name="dbContext">Contexto de conexão com o banco.</param>
        /// <returns>ResultadoOperacao contendo os dados da busca.</returns>
        public ResultadoOperacao<BuscarVideoProdutosOutput> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext)
        {
            // Videos are stored in the image table and marked by Video being true; sorting by
            // Ordem sets the order the caller receives.
            var queryImagens = dbContext.ImagensProdutos
                   .Where(x => x.CodigoProduto == codigoProduto && x.Video == true)
                   .OrderBy(x => x.Ordem)
                   .ToList();

            var listaVideos = new List<ImagemProdutoOutput>();
            // Each row is converted with the database context, keeping the query order. No rows
            // give an empty list, still with SUCESSO.
            queryImagens?.ForEach(imagem => listaVideos.Add(new ConversorImagemProdutoOutput().ConverterObjetoImagemProdutoEmImagemProdutoOutput(imagem, dbContext)));

            return new ResultadoOperacao<BuscarVideoProdutosOutput>()
            {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarVideoProdutosOutput()
                {
                    VideoProdutos = listaVideos
                }
            };
        }

    }


    /// <summary>
    ///     Contrato de resposta da funcionalidade de buscar vídeo  do produto.
    /// </summary>
    public record BuscarVideoProdutosOutput
    {
        /// <summary>
        ///     Coleção dos vídeos do produto
        /// </summary>
        public List<ImagemProdutoOutput> VideoProdutos { get; set; }
    }
}
