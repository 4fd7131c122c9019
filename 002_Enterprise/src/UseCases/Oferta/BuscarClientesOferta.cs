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
    /// Obtem os clientes de uma oferta informada. Se não encontrar a oferta, retorna um erro.
    /// </summary>
    public class BuscarClientesOferta
    {
        /// <summary>
        /// Obtem o cadastro de uma oferta informada.
        /// </summary>
        /// <param name="oidOferta">Identificador da oferta para realizar a busca</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        /// <returns>Retorna dados da oferta informada.</returns>
        public ResultadoOperacao<ListaPromocaoClienteOutput> Executar(int oidOferta, EnterpriseDBContext dbContext)
        {
            try
            {
                // The timeout is not reset afterwards, so later commands that the caller sends
                // through this same context also get five minutes.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                // The existence check runs as its own query before anything is loaded. The loading
                // step depends on it, because Find yields null for an unknown id.
                ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(oidOferta, dbContext);

                ResultadoOperacao<ListaPromocaoClienteOutput> resultadoOperacao;

                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(oidOferta, dbContext);
                }
                else
                {
                    // When the check fails, the result carries no data and error code E000A. The
                    // validation message is substituted for the %mensagem placeholder.
                    resultadoOperacao = new ResultadoOperacao<ListaPromocaoClienteOutput>();
                    resultadoOperacao.Resultado = null;
                    resultadoOperacao.Status = StatusOperacao.ERRO;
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
                // Any exception, including a command timeout, is returned as a result instead of
                // being thrown, so callers must inspect Status.
                return ObterResultadoOperacaoParaExcecao<ListaPromocaoClienteOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<int>(oidOferta)
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == oidOferta), "Oferta não cadastrada.")
                .Executar();
        }

        /// <summary>
        /// This method is public and can be called on its own. In that case nothing checks that the
        /// offer exists, and Promocao may come back null.
        /// </summary>
        public ResultadoOperacao<ListaPromocaoClienteOutput> _ContinuarAposValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // Busca a promoção
            Promocao oferta = dbContext.Promocoes.Find(oidOferta);

            // Busca todos os clientes associados à promoção
            List<PromocaoCliente> listaPromocaoCliente = dbContext.PromocoesCliente
                                                   .Where(i => i.OidPromocao == oidOferta)
                                                   .ToList();
            // Inclui os clientes
            listaPromocaoCliente.ForEach(promocaoCliente =>
            {
                // Explicit loading sends one query per row, so an offer with 500 clients costs 500
                // extra round trips after the list query.
                dbContext.Entry(promocaoCliente).Reference(p => p.ClienteCadastrado).Load();
            });

            // Cria a lista de saída com os dados de cliente
            List<DadosPromocaoClienteOutput> listaClientes = listaPromocaoCliente.Select(promocaoCliente => new DadosPromocaoClienteOutput
            {
                // Objeto que possui dados da promoção
                PromocaoCliente = promocaoCliente,
                // Dados do cliente
                CPFCNPJ = promocaoCliente.ClienteCadastrado?.CPFCNPJ,
                NomeCliente = promocaoCliente.ClienteCadastrado?.Nome
            }).ToList();

            // An offer with no clients still succeeds, with an empty list.
            return new ResultadoOperacao<ListaPromocaoClienteOutput>
            {
                Resultado = new ListaPromocaoClienteOutput
                {
                    Promocao = oferta, // Dados da promoção
                    ListaPromocoesClientes = listaClientes // Lista de clientes com os dados necessários
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }


}
