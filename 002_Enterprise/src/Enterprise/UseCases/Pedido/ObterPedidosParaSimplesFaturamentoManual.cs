/*
 * Lists orders that qualify for manual simple invoicing. Executar first runs a validation pipeline
 * that needs an order number or a start date. When that passes, _ContinuarAposValidacoes builds a
 * parameterized SQL query over the order tables and drops each row whose TPO fails a two-step
 * integration lookup. The remaining rows are mapped to output items. Validation failures come back
 * as an E000A error result, and exceptions are turned into a result by
 * ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;

namespace Enterprise.UseCases.Pedido
{
    public class ObterPedidosParaSimplesFaturamentoManual
    {
        /// <summary>
        /// Decides whether a TPO takes part in simple remittance. It reads integration 30412 for
        /// the given hierarchy number and parses that value as an int. It then reads integration
        /// 30413 for that int as TpoOid. The answer is true only when the second value is exactly
        /// "S".
        /// </summary>
        private Func<string, EnterpriseDBContext, bool> _TpoConfiguradoParaSimplesRemessa = new Memoize<string, EnterpriseDBContext, bool>((string hierarquiaNumero, EnterpriseDBContext dbContext) =>
        {
            var resultadoTpo = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput()
            {
                TPO = hierarquiaNumero,
                OidTpoIntegracao = 30412,
            }, dbContext, true);

            var tipoOperacao = resultadoTpo.RBang();
            int valTPO;
            // A missing row, an empty value or a non-numeric value such as "A1" stops the check
            // here and returns false.
            if (tipoOperacao == null || string.IsNullOrEmpty(tipoOperacao.Valor) || !int.TryParse(tipoOperacao.Valor, out valTPO))
                return false;

            ObterValorIntegracaoTpOOutput resultado = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput()
            {
                TpoOid = int.TryParse(tipoOperacao.Valor, out int valTPOInt) ? valTPOInt : -1,
                OidTpoIntegracao = 30413,
            }, dbContext, true).RBang();

            // The comparison is exact and case-sensitive, so "s", "N" and null all give false.
            return resultado != null && resultado.Valor == "S";
        })._();

        public ResultadoOperacao<ObterPedidosParaSimplesFaturamentoManualOutput> Executar(
            ObterPedidosParaSimplesFaturamentoManualInput input,
            EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                // Only valid input reaches the query. Otherwise the pipeline's message is
                // substituted for %mensagem in the E000A text.
                if (resultadoValidacao.DadosValidos)
                {
                    return _ContinuarAposValidacoes(input, dbContext);
                }
                else
                {
                    return new ResultadoOperacao<ObterPedidosParaSimplesFaturamentoManualOutput>()
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultadoValidacao.Mensagem } }),
                        }
                    };
                }
            }
            catch (Exception excessao)
            {
                return ObterResultadoOperacaoParaExcecao<ObterPedidosParaSimplesFaturamentoManualOutput>.Obter(excessao);
            }

        }

        public ResultadoValidacao<ObterPedidosParaSimplesFaturamentoManualInput> _ExecutarValidacoes(
            ObterPedidosParaSimplesFaturamentoManualInput input,
            EnterpriseDBContext dbContext)
        {
            // default(DateTime) is the minimum date. An input with NumeroPedido 0 and no
            // DataInicial therefore fails this rule.
            var resultadoValidacao = new PipelineValidacoes<ObterPedidosParaSimplesFaturamentoManualInput>(input)
                .Adicionar(p => input.DataInicial > default(DateTime) || input.NumeroPedido > 0, "Informe o número do pedido ou a data inicial", null)
                .Executar();

            return resultadoValidacao;
        }

        private ResultadoOperacao<ObterPedidosParaSimplesFaturamentoManualOutput> _ContinuarAposValidacoes(
            ObterPedidosParaSimplesFaturamentoManualInput input,
            EnterpriseDBContext dbContext)
        {
            var parametros = new List<ParametroSQL>();
            var log = new Log("X", null, false, false);
            var query = @"SELECT p.Filial CodigoFilial, p.NumPed NumeroPedido, v.DtVen DataVenda, p.razaocli NomeCliente, nv.Nome NomeVendedor, p.Valped TotalPedido, p.TPO
                        FROM PEDICLICAD p
                        LEFT JOIN Vendasscad v ON v.numped = p.NumPed and v.filial = p.filial        
                        LEFT JOIN vendedocad nv on nv.codvend = p.CodVend
                        LEFT JOIN PediCliComplemento c on c.numped = p.numped
                        WHERE ";
            // An order number takes priority: the date, branch, client and seller filters are all
            // ignored when it is set.
            if (input.NumeroPedido > 0)
            {
                parametros.Add(new ParametroSQL() { Nome = "@NUMPED", Valor = input.NumeroPedido });
                query += "p.NumPed = @NUMPED AND ";
            }
            else
            {
                parametros.Add(new ParametroSQL() { Nome = "@DATAINICIAL", Valor = input.DataInicial });
                if (input.DataFinal > default(DateTime))
                {
                    parametros.Add(new ParametroSQL() { Nome = "@DATAFINAL", Valor = input.DataFinal });
                }
                // A branch code is applied only when it is longer than one character, so a
                // single-character code adds no filter.
                if (input.CodigoFilial != null && input.CodigoFilial.Length > 1)
                {
                    parametros.Add(new ParametroSQL() { Nome = "@CODIGOFILIAL", Valor = input.CodigoFilial });
                }
                if (input.Clientes != null && input.Clientes.Count > 0)
                {
                    // Parameter names are numbered from zero in list order. This matches the
                    // indexes used when the IN list is built further down.
                    var indiceCliente = 0;
                    foreach (var cliente in input.Clientes)
                        parametros.Add(new ParametroSQL() { Nome = "@CLIENTE" + indiceCliente++, Valor = cliente });
                }
                if (input.Vendedores != null && input.Vendedores.Count > 0)
                {
                    var indiceVendedor = 0;
                    foreach (var vendedor in input.Vendedores)
                        parametros.Add(new ParametroSQL() { Nome = "@VENDEDOR" + indiceVendedor++, Valor = vendedor });
                }

                // Every fragment ends in "AND " so that the next condition can follow. The NOT
                // EXISTS clause closes the WHERE without one.
                query += "v.DtVen >= @DATAINICIAL AND ";
                query += input.DataFinal > default(DateTime) ? " v.DtVen <= @DATAFINAL AND " : "";
                //SOMENTE PEDIDOS ABERTOS
                query += "ISNULL(c.SimplesFaturamento, 0) = 0 AND ";
                query += input.CodigoFilial != null && input.CodigoFilial.Length > 1 ? " p.Filial = @CODIGOFILIAL AND " : "";
                // With two clients this adds "p.CodClie IN (@CLIENTE0,@CLIENTE1) AND ". Both
                // places enumerate the same list, so names and values line up.
                query += input.Clientes != null && input.Clientes.Count > 0 ? " p.CodClie IN (" + string.Join(",", input.Clientes.Select((cliente, i) => "@CLIENTE" + i)) + ") AND " : "";
                query += input.Vendedores != null && input.Vendedores.Count > 0 ? " p.CodVend IN (" + string.Join(",", input.Vendedores.Select((vendedor, i) => "@VENDEDOR" + i)) + ") AND " : "";
            }
            // These conditions apply in both branches: the sale situation must be '2' and the TPO
            // must start with '2'.
            query += "p.Sitven = '2' AND p.TPO like '2%' AND ";
            // Excludes an order when any of its items has a delivery type other than 'F' or an
            // invoicing situation above zero.
            query += @"NOT EXISTS (SELECT 1 FROM Itemclicad ic WHERE ic.NumPed = p.NumPed AND (ic.TipoEntr <> 'F' OR ic.sitFat > 0)) ";

            var resultadoInterno = ExecutarSQL.ReadAsDynamic(query, dbContext, parametros, false, false);

            // The TPO check runs in memory for each returned row, after the SQL filtering, using
            // the function held in _TpoConfiguradoParaSimplesRemessa.
            resultadoInterno = resultadoInterno.Where(p => _TpoConfiguradoParaSimplesRemessa(p.TPO, dbContext)).ToList();

            // The column aliases in the SELECT feed these properties by name, and the TPO column
            // becomes TPOPedido.
            var queryOutput = new ObterPedidosParaSimplesFaturamentoManualOutput()
            {
                Pedidos = resultadoInterno.Select(p => new ObterPedidoParaSimplesFaturamentoManualOutput()
                {
                    CodigoFilial = p.CodigoFilial,
                    NumeroPedido = p.NumeroPedido,
                    DataVenda = p.DataVenda,
                    NomeCliente = p.NomeCliente,
                    NomeVendedor = p.NomeVendedor,
                    TotalPedido = p.TotalPedido,
                    TPOPedido = p.TPO
                }).ToList()
            };
            // Success is returned even when no order matches, and in that case Pedidos is an empty
            // list.
            return new ResultadoOperacao<ObterPedidosParaSimplesFaturamentoManualOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = queryOutput,
                Erro = null,
            };
        }
    }
}
