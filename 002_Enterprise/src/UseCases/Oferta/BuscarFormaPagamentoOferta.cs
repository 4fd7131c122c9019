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
    /// Obtem as formas de pagamento de uma oferta informada. Se não encontrar a oferta, retorna um erro.
    /// </summary>
    public class BuscarFormaPagamentoOferta
    {
        /// <summary>
        /// Obtem o cadastro de uma oferta informada.
        /// </summary>
        /// <param name="oidOferta">Identificador da oferta para realizar a busca</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        /// <returns>Retorna dados da oferta informada.</returns>
        public ResultadoOperacao<ListaFormaPagamentoOutput> Executar(int oidOferta, EnterpriseDBContext dbContext)
        {
            try
            {
                // The five-minute timeout remains on this context for every later command the
                // caller runs with it.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                // Loading relies on this check having passed, because Find returns null for an
                // unknown id.
                ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(oidOferta, dbContext);

                ResultadoOperacao<ListaFormaPagamentoOutput> resultadoOperacao;

                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(oidOferta, dbContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<ListaFormaPagamentoOutput>();
                    resultadoOperacao.Resultado = null;
                    resultadoOperacao.Status = StatusOperacao.ERRO;
                    // A failed check yields code E000A with the validation message in %mensagem
                    // and no Resultado.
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
                // Any exception, including a timeout, is turned into an error result instead of
                // being thrown.
                return ObterResultadoOperacaoParaExcecao<ListaFormaPagamentoOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<int>(oidOferta)
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == oidOferta), "Oferta não cadastrada.")
                .Executar();
        }

        /// <summary>
        /// If this is called directly, the existence check is skipped and Promocao may be null.
        /// </summary>
        public ResultadoOperacao<ListaFormaPagamentoOutput> _ContinuarAposValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // Busca a promoção
            Promocao oferta = dbContext.Promocoes.Find(oidOferta);

            // Busca todos os itens da promoção
            List<PromocaoPlano> listaPromocaoPlano = dbContext.PromocoesPlano
                                                   .Where(i => i.OidPromocao == oidOferta)
                                                   .ToList();
            // Utiliza um loop para carregar as propriedades FormaDePagamento e TipoDocumento
            listaPromocaoPlano.ForEach(promocaoPlano =>
            {
                // Each plan row triggers two explicit loads, so N plans cost 2N extra queries; for
                // example, 50 plans mean 100 round trips.
                dbContext.Entry(promocaoPlano).Reference(p => p.FormaDePagamento).Load();
                // A missing payment method or document type leaves the reference null. The output
                // name then becomes null instead of raising an error.
                dbContext.Entry(promocaoPlano).Reference(p => p.TipoDocumento).Load();
            });

            // Cria a lista de saída com os dados de forma de pagamento
            List<DadosFormaPagamentoOutput> listaFormasPagamento = listaPromocaoPlano.Select(promocaoPlano => new DadosFormaPagamentoOutput
            {
                // Objeto que possui dados da promoção
                PromocaoPlano = promocaoPlano,
                // Nome da forma de pagamento
                NomeFormaDePagamento = promocaoPlano.FormaDePagamento?.Nome,
                NomeTipoDocumento = promocaoPlano.TipoDocumento?.Nome
            }).ToList();

            // An offer without plans still returns success, with an empty list.
            return new ResultadoOperacao<ListaFormaPagamentoOutput>
            {
                Resultado = new ListaFormaPagamentoOutput
                {
                    Promocao = oferta, // Dados da promoção
                    ListaPromocoesPlano = listaFormasPagamento // Lista de formas de pagamento com os dados necessários
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }

}
