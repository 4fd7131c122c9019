/*
 * Loads an offer by id along with its products and each product's batches, wrapped in a
 * ResultadoOperacao. Executar raises the command timeout and checks through _ExecutarValidacoes
 * that the offer exists. It calls _ContinuarAposValidacoes only if the offer exists; otherwise it
 * builds an ERRO result with code E000A and the validation message. Any exception is turned into a
 * result instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Obtem os produtos de uma oferta informada. Se não encontrar a oferta, retorna um erro.
    /// </summary>
    public class BuscarProdutosOferta
    {
        /// <summary>
        /// Obtem o cadastro de uma oferta informada.
        /// </summary>
        /// <param name="oidOferta">Identificador da oferta para realizar a busca</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        /// <returns>Retorna dados da oferta informada.</returns>
        public ResultadoOperacao<BuscarProdutosOfertaOutput> Executar(int oidOferta, EnterpriseDBContext dbContext)
        {
            try
            {
                // This is applied to the context before the first query, so the existence check
                // and the product load both get five minutes.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(oidOferta, dbContext);

                ResultadoOperacao<BuscarProdutosOfertaOutput> resultadoOperacao;

                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(oidOferta, dbContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<BuscarProdutosOfertaOutput>();
                    resultadoOperacao.Resultado = null;
                    resultadoOperacao.Status = StatusOperacao.ERRO;
                    // The pipeline's message is passed as the %mensagem entry for the E000A
                    // template.
                    resultadoOperacao.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                                                                                                { "%mensagem", resultadoValidacao.Mensagem }
                                                                                            })
                    };
                }

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<BuscarProdutosOfertaOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // Only existence is tested, so an offer with no products still passes and yields an
            // empty product list.
            return new PipelineValidacoes<int>(oidOferta)
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == oidOferta), "Oferta não cadastrada.")
                .Executar();
        }

        /// <summary>
        /// Products are filtered by OidPromocao. Their batches come through Include in the same
        /// query, not through a per-row Load as in the client and payment lookups. The entities are
        /// returned directly instead of being mapped to output objects.
        /// </summary>
        public ResultadoOperacao<BuscarProdutosOfertaOutput> _ContinuarAposValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // Busca a promoção
            Promocao oferta = dbContext.Promocoes.Find(oidOferta);

            // Busca todos os produtos da promoção
            List<ProdutoPromocao> listaProdutoPromocao = dbContext.ProdutosPromocao
                                                      .Include(p => p.LotesPromocao) // Carrega os lotes relacionados a cada produto
                                                      .Where(i => i.OidPromocao == oidOferta)
                                                      .ToList();

            // Promocao comes from Find and ProdutosPromocao from the query. Status is SUCESSO
            // whether or not any products were found.
            return new ResultadoOperacao<BuscarProdutosOfertaOutput>
            {
                Resultado = new BuscarProdutosOfertaOutput
                {
                    Promocao = oferta,
                    ProdutosPromocao = listaProdutoPromocao
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
