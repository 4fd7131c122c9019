/*
 * Looks up a branch's Oid from an order number or a branch code, and reads named system parameters
 * for the item-splitting use case, each through a static delegate. Every delegate wraps a lambda
 * in MemoizeOneArgument and calls Memoize() on it. Each delegate takes a single argument, usually
 * a tuple that carries the EnterpriseDBContext next to the key, so the context travels with every
 * call. The parameter readers build an ObterParametroInput from an internal name and an item Oid
 * and pass it to ObterParametros.Executar with the flag true. Some readers return the whole
 * ResultadoOperacao for the caller to inspect, and others reduce it to whether the value equals
 * "S". Because the fields are static, one set of delegates serves every DesdobrarItemPedido
 * instance.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace Enterprise.UseCases.DesdobrarItemPedido
{
    public partial class DesdobrarItemPedido
    {
        /// <summary>
        /// Resolves the Oid of the branch that owns an order. It returns 0 when no order has this
        /// NumeroPedido or when the order's Filial code matches no branch, so callers must treat 0
        /// as not found rather than as a real Oid.
        /// </summary>
        private static Func<(int NumeroPedido, EnterpriseDBContext DbContext), int> _ObterOidFilial = new MemoizeOneArgument<(int NumeroPedido, EnterpriseDBContext DbContext), int>(new Func<(int NumeroPedido, EnterpriseDBContext DbContext), int>(input =>
        {
            // Nothing runs here yet: LINQ defers execution, so the filter, the join and
            // FirstOrDefault are only evaluated when FirstOrDefault is called below.
            var pedido = input.DbContext.Pedidos.Where(pedido => pedido.NumeroPedido == input.NumeroPedido);
            var filial = input.DbContext.Filiais;

            // The join pairs the order's Filial code with a branch's CodigoFilial and keeps only
            // the branch Oid. For example, order 500 with Filial "02" and a branch with
            // CodigoFilial "02" and Oid 14 gives 14. If several rows match, the first one wins.
            // With no match, the null-conditional yields null and ?? turns it into 0.
            return pedido.Join(filial, p => p.Filial, f => f.CodigoFilial, (p, f) => new { f.Oid })
                         .FirstOrDefault()?.Oid ?? 0;
        })).Memoize();
        /// <summary>
        /// Gives the same kind of result as the lookup above, but it starts from the branch code
        /// itself with no order involved; an unknown code gives 0.
        /// </summary>
        private static Func<(string CodigoFilial, EnterpriseDBContext DbContext), int> _ObterOidFilialPeloCodigo = new MemoizeOneArgument<(string CodigoFilial, EnterpriseDBContext DbContext), int>(new Func<(string CodigoFilial, EnterpriseDBContext DbContext), int>(input =>
        {
            // The lambda parameter named pedido is a row from Filiais; only its Oid is read, and
            // the first match wins when a code repeats.
            return input.DbContext.Filiais.Where(pedido => pedido.CodigoFilial == input.CodigoFilial)
                                          .FirstOrDefault()?.Oid ?? 0;
        })).Memoize();
        /// <summary>
        /// Returns the full operation result instead of a yes/no flag, so the caller can read the
        /// parameter's actual value and anything else ResultadoOperacao carries. The internal name
        /// is written as a literal rather than taken from the Parametros constants that some of the
        /// other readers use.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>> _ParametroAtacadoVarejoBancoDadosSincronizacao = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(new Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "ATACADO_VAREJO_BANCO_DADOS_SINCRONIZACAO",
                OidItem = input.OidItem
            };

            // A new ObterParametros is created on each run of the lambda, and every reader in this
            // file passes true as the third argument.
            return new ObterParametros().Executar(Input, input.DbContext, true);
        })).Memoize();
        /// <summary>
        /// Boolean reader for the parameter named by
        /// Parametros.SistemaVendas.Empresa.ATACADO_VAREJO_INTEGRADO, looked up for the item Oid
        /// the caller gives.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroAtacadoVarejoIntegrado = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Parametros.SistemaVendas.Empresa.ATACADO_VAREJO_INTEGRADO,
                OidItem = input.OidItem
            };

            // Only the exact string "S" counts as true. "N", a lowercase "s", an empty value or a
            // null Valor all give false.
            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Like the synchronization reader above, this returns the whole result, so callers decide
        /// how to interpret Valor.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>> _ParametroAtacadoVarejoSegmentoAtuacao = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(new Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "ATACADO_VAREJO_SEGMENTO_ATUACAO",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true);
        })).Memoize();
        /// <summary>
        /// Reads CAPACIDADE_CARGA_DESCONSIDERAR_ITENS_SEM_RESERVA for the given item and reduces it
        /// to true only when the value is "S".
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroCapacidadeCargaDesconsiderarItensSemReserva = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "CAPACIDADE_CARGA_DESCONSIDERAR_ITENS_SEM_RESERVA",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// The tuple still carries an OidItem, but the lookup below ignores it and always asks for
        /// item 1. Two calls with different OidItem values and the same context therefore run the
        /// same parameter query.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroControleValidadeProdutos = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.CONTROLE_VALIDADE_PRODUTOS,
                OidItem = 1
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroDataMarcadaObrigatoriaOrcamento = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "DATA_MARCADA_OBRIGATORIA_ORCAMENTO",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Takes the context alone, because the item is fixed to Oid.Categoria.GERAL, so the
        /// context by itself is the whole argument handed to the memoizing wrapper.
        /// </summary>
        private static Func<EnterpriseDBContext, bool> _ParametroDefinirPrevisaoEntregaPorItem = new MemoizeOneArgument<EnterpriseDBContext, bool>(new Func<EnterpriseDBContext, bool>(dbContext =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Geral.DEFINIR_PREVISAO_ENTREGA_POR_ITEM,
                OidItem = Enterprise.Oids.Oid.Categoria.GERAL
            };

            return new ObterParametros().Executar(Input, dbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Returns the whole result for MODALIDADE_ENTREGA_PADRAO_ORCAMENTO, whose value the caller
        /// reads directly rather than as an "S" flag.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>> _ParametroModalidadeEntregaPadraoOrcamento = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(new Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "MODALIDADE_ENTREGA_PADRAO_ORCAMENTO",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true);
        })).Memoize();
        /// <summary>
        /// Flag whose name constant sits under Parametros.ControleDeEstoque.Filial; the item Oid
        /// from the caller is passed through unchanged.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroPcpPermitirDesdobrarTrocarLocalRetPedidosComOp = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.PCP_PERMITIR_DESDOBRAR_TROCAR_LOCAL_RET_PEDIDOS_COM_OP,
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Flag read under the Parametros.NucleoComercial.Filial name constant, true only when the
        /// stored value is "S".
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroRelacionaPedidoCompraOrcamentoSobEncomenda = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.RELACIONA_PEDIDO_COMPRA_ORCAMENTO_SOB_ENCOMENDA,
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Literal-named flag. As with every boolean reader here, any value other than exactly "S"
        /// reads as false.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroRoteiroObrigatorioOrcamento = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "ROTEIRO_OBRIGATORIO_ORCAMENTO",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Literal-named flag for the given item Oid, reduced by the same "S" comparison.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroTrabalhaFretePorFaixaPesoCubagem = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// The name constant comes from Parametros.SistemaVendas.Empresa, the same group used by
        /// the integrated, lot and tint readers.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroTratamentoDiferenciadoDatasMarcadasPrevistasOrcamento = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.TRATAMENTO_DIFERENCIADO_DATAS_MARCADAS_PREVISTAS_ORCAMENTO,
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Returns the whole result, so the caller can inspect the value of
        /// TRATAR_VENDAS_SOB_ENCOMENDA beyond a single "S" test.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>> _ParametroTratarVendasSobEncomenda = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(new Func<(int OidItem, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Empresa.TRATAR_VENDAS_SOB_ENCOMENDA,
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true);
        })).Memoize();
        /// <summary>
        /// Literal-named flag; the item Oid and the context together form the single argument.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroUtilizaGerenciamentoCapacidadeCarga = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "UTILIZA_GERENCIAMENTO_CAPACIDADE_CARGA",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Literal-named flag read for the given item and compared to "S".
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroUtilizaModalidadeEntregaOrcamento = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "UTILIZA_MODALIDADE_ENTREGA_ORCAMENTO",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
        /// <summary>
        /// Flag read under the Parametros.SistemaVendas.Empresa.CONTROLE_LOTE_TONALIDADE constant
        /// for the caller's item Oid.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroControleLoteTonalidade = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno =  Enterprise.Utils.Parametros.SistemaVendas.Empresa.CONTROLE_LOTE_TONALIDADE,
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";

        })).Memoize();
        /// <summary>
        /// Flag read under Parametros.SistemaVendas.Empresa.UTILIZA_SISTEMA_TINTOMETRICO for the
        /// caller's item Oid.
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroUtilizaSistemaTintometrico = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno =  Enterprise.Utils.Parametros.SistemaVendas.Empresa.UTILIZA_SISTEMA_TINTOMETRICO,
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";

        })).Memoize();
        /// <summary>
        /// Literal-named flag read for the given item Oid, true only on "S".
        /// </summary>
        private static Func<(int OidItem, EnterpriseDBContext DbContext), bool> _ParametroVendaComEntregaPosteriorPorItem = new MemoizeOneArgument<(int OidItem, EnterpriseDBContext DbContext), bool>(new Func<(int OidItem, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = "VENDA_COM_ENTREGA_POSTERIOR_POR_ITEM",
                OidItem = input.OidItem
            };

            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();

        /// <summary>
        /// General-purpose reader for any parameter: the caller supplies both the Oid and the
        /// internal name, so one delegate covers names that have no dedicated field. Because the
        /// name is part of the tuple, calls for different names are different arguments to the
        /// wrapper.
        /// </summary>
        private static Func<(int Oid, string NomeInterno, EnterpriseDBContext DbContext), bool> _ObterParametro = new MemoizeOneArgument<(int Oid, string NomeInterno, EnterpriseDBContext DbContext), bool>(new Func<(int Oid, string NomeInterno, EnterpriseDBContext DbContext), bool>(input =>
        {
            var Input = new ObterParametroInput
            {
                NomeInterno = input.NomeInterno,
                OidItem = input.Oid
            };

            // Uses the same "S" test as the dedicated readers, so a value such as "Y" or "1" gives
            // false.
            return new ObterParametros().Executar(Input, input.DbContext, true).Resultado.Valor == "S";
        })).Memoize();
    }
}
