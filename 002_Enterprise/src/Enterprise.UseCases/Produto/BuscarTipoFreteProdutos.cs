using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    ///     Classe referente a funcionalidade de buscar tipo de frete  produtos
    /// </summary>
    public class BuscarTipoFreteProdutos
    {
        /// <summary>
        ///     Método que inicia a funcionalidade da busca do tipo de frete  de produtos.
        /// </summary>
        /// <param name="codigoProduto">Código do produto cujo tipo de frete será consultado.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>Retorna um objeto do tipo ResultadoOperacao, retorna incorreto caso alguma validação esteja incorreta ou erro caso aconteça algum erro durante a execução.</returns>
        public ResultadoOperacao<BuscarTiposFreteProdutosOutput> Executar(string codigoProduto, EnterpriseDBContext dbContext)
        {
            // Any exception from validation or the query is caught below and returned as an error
            // result, so callers never receive a thrown exception.
            try
            {
                ResultadoValidacao<string> validacoes = _ExecutarValidacoes(codigoProduto, dbContext);
                // The product must exist before its freight types are read; otherwise an unknown
                // code would return an empty success list, the same as a product with no freight
                // types.
                if (validacoes.DadosValidos)
                    return _ObterNoBanco(codigoProduto, dbContext);

                // Failed validation is reported with status ERRO and code E000A; the validation
                // message fills the %mensagem placeholder in the error text.
                return new ResultadoOperacao<BuscarTiposFreteProdutosOutput>()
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
                return ObterResultadoOperacaoParaExcecao<BuscarTiposFreteProdutosOutput>.Obter(e);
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
            // The existence check has already run above, and the pipeline only reads its captured
            // result. A null result or a non-SUCESSO status from the check also counts as product
            // not found.
            var pipeline = new PipelineValidacoes<string>(codigoProduto);

            return pipeline
                .Adicionar(_ => validarExistenciaProduto is not null && validarExistenciaProduto.Status == StatusOperacao.SUCESSO && validarExistenciaProduto.Resultado == true, "Produto não encontrado para o codigo (" + codigoProduto + ") informado.")
                .Executar();
        }


        /// <summary>
        ///     Método responsável por buscar os dados do tipo de frete do produto no banco.
        /// </summary>
        /// <param name="codigoProduto">Código do produto que será buscado os dados do tipo de frete.</param>
        /// <param name="dbContext">Contexto de conexão com o banco.</param>
        /// <returns>ResultadoOperacao contendo os dados da busca.</returns>
        public ResultadoOperacao<BuscarTiposFreteProdutosOutput> _ObterNoBanco(string codigoProduto, EnterpriseDBContext dbContext)
        {
            // Ordering by ID keeps the list order stable between calls. A product with no rows
            // still gives SUCESSO, with an empty list.
            var query = dbContext.TiposFreteProdutos
                   .Where(x => x.CodigoProduto == codigoProduto)
                   .OrderBy(x => x.ID)
                   .ToList();


            return new ResultadoOperacao<BuscarTiposFreteProdutosOutput>()
            {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = new BuscarTiposFreteProdutosOutput()
                {
                    TiposFreteProdutos = query
                }
            };
        }

    }


    /// <summary>
    ///     Contrato de resposta da funcionalidade de buscar tipo de frete  do produto.
    /// </summary>
    public record BuscarTiposFreteProdutosOutput
    {
        /// <summary>
        ///     Coleção dos tipos de frete do produto
        /// </summary>
        public List<TipoFreteProduto> TiposFreteProdutos { get; set; }
    }
}
