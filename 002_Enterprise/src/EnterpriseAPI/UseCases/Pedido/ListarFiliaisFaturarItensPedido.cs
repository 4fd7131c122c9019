/*
 * Lists the items of one sales order with the branch code each item should be invoiced from.
 * Executar first validates the order number and company, then reads a per-company parameter. When
 * that parameter is "S", _ObterCodigoFilial picks each item's branch from its transfer, pickup or
 * main branch; otherwise the item's main branch is used. Items come back sorted by item number,
 * and both validation failures and exceptions become error results instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Enterprise.UseCases.Pedido
{
    public class ListarFiliaisFaturarItensPedido
    {
        public ResultadoOperacao<ListarFiliaisFaturarItensPedidoOutput> Executar(ListarFiliaisFaturarItensPedidoInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);
                // Failed validation yields error E000A, whose message template receives the
                // validation text through the %mensagem placeholder.
                var resultado = resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext)
                    : new()
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                {"%mensagem", resultadoValidacoes.Mensagem }
                            })
                        }
                    };

                return resultado;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarFiliaisFaturarItensPedidoOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<ListarFiliaisFaturarItensPedidoInput> _ExecutarValidacoes(ListarFiliaisFaturarItensPedidoInput input, EnterpriseDBContext dbContext)
        {
            // Both rules must hold, so a zero or negative order number or company id fails
            // validation.
            var validador = new PipelineValidacoes<ListarFiliaisFaturarItensPedidoInput>(input)
                .Adicionar(p => input.NumeroPedido > 0, "Informe o número do pedido")
                .Adicionar(p => input.EmpresaOid > 0, "Informe a empresa");
            return validador.Executar();
        }

        private ResultadoOperacao<ListarFiliaisFaturarItensPedidoOutput> _ContinuarAposValidacoes(
            ListarFiliaisFaturarItensPedidoInput input, EnterpriseDBContext dbContext)
        {
            // The parameter is looked up for the requested company, so the branch rule can differ
            // from one company to another.
            var parametro = new ObterParametros().Executar(new()
            {
                NomeInterno = "EMITIR_NF_SIMPLES_FATURAMENTO_FILIAL_ENTREGA",
                OidItem = input.EmpresaOid
            }, dbContext);

            var log = new Log(MethodBase.GetCurrentMethod().Name);
            log.Info($"Valor do parâmetro EMITIR_NF_SIMPLES_FATURAMENTO_FILIAL_ENTREGA para empresa {input.EmpresaOid}: {parametro.Resultado.ValorTexto}");

            var queryParametros = new List<ParametroSQL>();
            const string query = @"
        SELECT I.NUMPED, I.ITEM, I.FILIAL, I.FILIALRETIRADA, I.FILIALTRANSFERENCIA, 
        	I.FATURAMENTODIRETO
            FROM ITEMCLICAD I
            WHERE I.NUMPED = @NUMPED";
            queryParametros.Add(new() { Nome = "@NUMPED", Valor = input.NumeroPedido });
            var itensBruto = ExecutarSQL.ReadAsDynamic(query, dbContext, queryParametros);

            // Rows are read as dynamic objects, so column names are bound only at run time. The
            // Select is lazy and runs only when ToList is called below.
            var itensBanco = itensBruto.Select(p => new ListarFiliaisFaturarItemPedidoOutput()
            {
                CodigoFilial = (parametro.Resultado.ValorTexto.ToUpper() == "S") 
                    ? _ObterCodigoFilial(p.FILIAL, p.FILIALRETIRADA, p.FILIALTRANSFERENCIA, p.FATURAMENTODIRETO) 
                    : p.FILIAL,
                NumeroPedido = p.NUMPED,
                Item = p.ITEM
            });

            var data = new ListarFiliaisFaturarItensPedidoOutput()
            {
                Itens = itensBanco.OrderBy(p => p.Item).ToList()
            };

            ResultadoOperacao<ListarFiliaisFaturarItensPedidoOutput> resultado = new() { Status = StatusOperacao.SUCESSO, Resultado = data, Erro = null };
            return resultado;
        }

        /// <summary>
        /// With direct invoicing equal to 1, a transfer branch wins over a pickup branch. Either
        /// one is used only if it has more than one character after trailing spaces are trimmed;
        /// for example, transfer "7 " and pickup "02" give "02". A null or any other
        /// direct-invoicing value returns the main branch.
        /// </summary>
        private string _ObterCodigoFilial(string filial, string filialRetirada, string filialTransferencia, decimal? faturamentoDireto = 0)
        {
            if (faturamentoDireto == 1 && !string.IsNullOrEmpty(filialTransferencia) && filialTransferencia.TrimEnd().Length > 1)
            {
                return filialTransferencia;
            }

            if (faturamentoDireto == 1 && !string.IsNullOrEmpty(filialRetirada)  && filialRetirada.TrimEnd().Length > 1)
            {
                return filialRetirada;
            }

            return filial;
        }
    }

    public record ListarFiliaisFaturarItensPedidoInput
    {
        public int NumeroPedido { get; set; }
        public int EmpresaOid { get; set; }
    }
}
