/*
 * Bridges a Fox caller to the Produto use case that saves mix changes per product and branch. The
 * Fox array in itens is converted into a list of InputItem rows and wrapped in an Input with the
 * user and system identifiers. That Input is run against a database context opened for this call
 * only. The outcome is flattened into a ResultadoOperacaoFox whose Resultado is a single boolean,
 * and any exception becomes an error result instead of propagating.
 */
using System;
using System.Linq;
using Enterprise.Fox.UseCases;
using Enterprise.UseCases;
using Enterprise.UseCases.Produto;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;


namespace Enterprise.Fox.UseCases.Produto
{
    public class SalvarAlteracoesMixProdutosFilial
    {
        public ResultadoOperacaoFox Executar(ref Object itens
                                            , int usuarioOid, string sistema, string opcaoSistema, string versaoSistema
                                            , bool testeUnitario)
        {
            ResultadoOperacaoFox ret;


            try
            {
                using (EnterpriseDBContext dbc = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new Enterprise.UseCases.Produto.SalvarAlteracoesMixProdutosFilial();

                    // ToList materialises every converted row before the use case runs, so a
                    // conversion failure surfaces here, inside the try, before anything is saved.
                    var inp = new Enterprise.UseCases.Produto.SalvarAlteracoesMixProdutosFilial.Input
                    {
                        Itens = CursorFox.ConverterArrayFoxParaLista<Enterprise.UseCases.Produto.SalvarAlteracoesMixProdutosFilial.InputItem>(itens, new[] { "CodigoProduto", "CodigoFilial", "EstoqueMinimo", "EstoqueMaximo", "LoteEconomico", "SaldoMinimoEstoque", "QuantidadeMinimaCompra", "QuantidadeMinimaVenda", "Localizacao", "TipoEntrega", "ControlaLote", "ParticipaSugestaoCompras", "BloqueiaEntregaFutura", "BloqueiaSolicitacaoTransferencia", "BloquearVenda", "BloqueiaReservaLote", "BloqueiaSugestaoAbastecimento", "ControlaValidade", "BloquearCompra", "BloquearRecebimentoTransferencia", "Excluir" }).ToList(),
                        UsuarioOid = usuarioOid,
                        Sistema = sistema,
                        OpcaoSistema = opcaoSistema,
                        VersaoSistema = versaoSistema
                    };

                    // The TransactionContext and ObterDataHoraBD instances are created fresh for
                    // each call and are not shared between calls.
                    var res = caso.Executar(inp, dbc, new TransactionContext(), new ObterDataHoraBD());

                    ret = new ResultadoOperacaoFox
                    {
                        Status = res.Status,
                        Erro = res.Erro,
                        Resultado = (res.Status == StatusOperacao.SUCESSO) && res.Resultado.Gravou
                    };
                }
            }
            catch (Exception e)
            {
                // Catches failures from opening the context, converting the array or running the
                // use case; the using block has already disposed the context when this runs.
                ret = ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }

            return ret;
        }
    }
}
