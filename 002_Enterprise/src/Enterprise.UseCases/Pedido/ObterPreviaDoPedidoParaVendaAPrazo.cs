/*
 * Builds the installment preview for a credit sale order. Executar runs a validation pipeline over
 * the filial, order number and document type. It then returns an empty preview for order numbers 0
 * and 7, or reads the matching PrevisoesPedidos rows and maps each one to an output entry carrying
 * its document type name. The filial, order and document type lookups go through functions built
 * by Memoize and held in instance fields. A validation failure comes back as an E000A error with
 * the pipeline message, and any exception is turned into a result by
 * ObterResultadoOperacaoParaExcecao.
 */
using GalraRo.Core;
using System.ComponentModel.DataAnnotations;
using Enterprise.Validacoes;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using System.Linq.Expressions;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.TipoDocumento;
using Microsoft.EntityFrameworkCore;


namespace Enterprise.UseCases.Pedido
{
    using Filial = Enterprise.Models.Filial;
    public class ObterPreviaDoPedidoParaVendaAPrazo
    {
        /// <summary>
        /// The result is always a ResultadoOperacao, so callers read Status instead of catching.
        /// The catch block converts every exception, including those thrown when SingleOrDefault
        /// finds several rows.
        /// </summary>
        public ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut> Executar(PreviaDoPedidoParaVendaAPrazoInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                return resultadoValidacao.DadosValidos ?
                    _ContinuarAposValidacoes(filtros, dbContext)
                    :
                    new ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = ErrosPadraoEnum.E000A.Value,
                            Mensagem = new ObterMensagemErro().Executar(ErrosPadraoEnum.E000A.Value, new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarPreviaDoPedidoParaVendaAPrazoOutPut>.Obter(ex);
            }
        }

        /// <summary>
        /// Order numbers 0 and 7 skip the filial and order checks and get an empty preview. The
        /// mapping step also tests ClienteOid against this same set.
        /// </summary>
        private static readonly List<int> ListaOidSemPedido = new() { 0, 7 };

        public ResultadoValidacao<string> _ExecutarValidacoes(PreviaDoPedidoParaVendaAPrazoInput filtros, EnterpriseDBContext dbContext)
        {            
             // Each check pairs a predicate with its message. The messages are interpolated once,
             // when the pipeline is built, from the input values at that moment.
             var validacoes = new PipelineValidacoes<string>(null).
                Adicionar(m => 
                    {
                        // With NumeroPedido 7 and no filial this check passes. With NumeroPedido
                        // 15 and an empty CodigoFilial it fails.
                        return ListaOidSemPedido.Contains(filtros.NumeroPedido) || ! string.IsNullOrEmpty(filtros.CodigoFilial);
                    }, 
                    "É obrigatório informar o código da filial.").
                Adicionar(m => 
                    {
                        return ListaOidSemPedido.Contains(filtros.NumeroPedido) || _ObterFilialPeloCodigo(filtros.CodigoFilial, dbContext) != null;
                    }, 
                    $"Filial não encontrada: {filtros.CodigoFilial}.").
                Adicionar(m => 
                    {
                        // The order is looked up by number only, so this check passes if that
                        // number exists under any filial.
                        return ListaOidSemPedido.Contains(filtros.NumeroPedido) || _ObterPedido(filtros.NumeroPedido, dbContext) != null;
                    }, 
                    $"Pedido [{filtros.NumeroPedido}] não encontrado.").
                Adicionar(m => 
                    {
                        // This check runs even for orders 0 and 7, so a zero or negative document
                        // type fails every request.
                        return filtros.OidTipoDocumento > 0;
                    }, 
                    $"Oid tipo documento precisa ser maior que 0.");

             return validacoes.Executar();
        }

        public ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut> _ContinuarAposValidacoes(PreviaDoPedidoParaVendaAPrazoInput filtros, EnterpriseDBContext dbContext)
        {
            var listaPedidosZerados = new List<int> { 0, 7 };
            if (listaPedidosZerados.Contains(filtros.NumeroPedido))
            {
                return _RetornarPrevisaoSemPedido(filtros, dbContext);
            }

            return _RetornarPrevisaoComPedido(filtros, dbContext);
        }

        /// <summary>
        /// Returns an empty list, whereas _RetornarPrevisaoComPedido sets the list to null when no
        /// rows match.
        /// </summary>
        public ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut> _RetornarPrevisaoSemPedido(PreviaDoPedidoParaVendaAPrazoInput filtros, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut>
            {
                Resultado = new ListarPreviaDoPedidoParaVendaAPrazoOutPut
                {
                    PrevisoesPedidos = new List<PreviaDoPedidoParaVendaAPrazoOutPut>(),
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut> _RetornarPrevisaoComPedido(PreviaDoPedidoParaVendaAPrazoInput filtros, EnterpriseDBContext dbContext)
        {
            var listaOidSemCliente = new List<int> { 0, 7 };

            // The document type test depends on the client. When ClienteOid is 0 or 7, the row's
            // TipoDocumento must equal the filter; otherwise ClienteOid itself must. For example,
            // ClienteOid 7 with TipoDocumento 3 matches filter 3, while ClienteOid 12 matches only
            // filter 12. Rows whose order has SituacaoVenda "2", or whose TipoParcela is not 2,
            // are left out.
            var previsoesResult = dbContext.PrevisoesPedidos.
                AsNoTracking().
                Where(p =>
                    filtros.OidTipoDocumento == (listaOidSemCliente.Contains(p.ClienteOid) ? p.TipoDocumento : p.ClienteOid) &&
                    p.NumeroPedido == filtros.NumeroPedido &&
                    p.CodigoFilial == filtros.CodigoFilial &&
                    p.Pedido.SituacaoVenda != "2" &&
                    p.TipoParcela == 2).
                ToList();


            // An empty query result sets PrevisoesPedidos to null, while Status stays SUCESSO.
            return new ResultadoOperacao<ListarPreviaDoPedidoParaVendaAPrazoOutPut>
            {
                Resultado = new ListarPreviaDoPedidoParaVendaAPrazoOutPut
                {
                    PrevisoesPedidos = previsoesResult == null || previsoesResult.Count == 0 ?
                        null :
                        _MontarListaPrevisaoPedidoOutput(previsoesResult, dbContext),
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private List<PreviaDoPedidoParaVendaAPrazoOutPut> _MontarListaPrevisaoPedidoOutput(List<PrevisaoPedido> previsoesPedido, EnterpriseDBContext dbContext)
        {
            var listaPreviasPedido = new List<PreviaDoPedidoParaVendaAPrazoOutPut>();
            // The document types are fetched once for the whole list. When ListarTiposDocumentos
            // does not succeed this is null, which leaves every name and Tipo null.
            var ListaTipoDeDocumentos = _ObterTiposDeDocumentos(dbContext);

            previsoesPedido?.ForEach(p =>
            {
                // Picks the document type by the same rule as the query: TipoDocumento for clients
                // 0 and 7, ClienteOid otherwise. If more than one type shares that Oid,
                // SingleOrDefault throws.
                TipoDocumentoOutPut tipoDocumento = ListaTipoDeDocumentos == null ? null : ListaTipoDeDocumentos.TiposDocumentos.Where
                        (d => ListaOidSemPedido.Contains(p.ClienteOid) ? d.Oid == p.TipoDocumento : d.Oid == p.ClienteOid ).SingleOrDefault();

                // OidTipoDocumento always carries the row's TipoDocumento, even when the type name
                // above was found through ClienteOid.
                var previaPedido = new PreviaDoPedidoParaVendaAPrazoOutPut
                {
                    OidTipoDocumento = p.TipoDocumento,
                    NomeTipoDocumento = tipoDocumento?.Nome,
                    DataPrevisaoRecebimento = p.DataPrevisto,
                    ValorPrevisto = p.ValorPrevisto,
                    ReceberNaEntrega = p.ReceberNaEntrega,
                    NumeroParcela = p.NumeroParcelas,
                    Item = p.Item,
                    Tipo = tipoDocumento?.TipoOid
                };

                listaPreviasPedido.Add(previaPedido);
            });

            return listaPreviasPedido;
        }

        /// <summary>
        /// Calls ListarTiposDocumentos with argument 0 and keeps the result only when it succeeds;
        /// the function is wrapped by Memoize.
        /// </summary>
        private Func<EnterpriseDBContext, ListarTiposDocumentosOutPut> _ObterTiposDeDocumentos = new Memoize<EnterpriseDBContext, ListarTiposDocumentosOutPut>(dbContext =>
        {
            var resultadoOperacao = new ListarTiposDocumentos().Executar(0, dbContext);
            if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
            {
                return null;
            }
            return resultadoOperacao.Resultado;
        })._();

        /// <summary>
        /// Returns the filial with the given code, or null if there is none. A code shared by
        /// several filiais makes SingleOrDefault throw. The result is used only as a non-null check
        /// during validation.
        /// </summary>
        private Func<string, EnterpriseDBContext, Filial> _ObterFilialPeloCodigo = new Memoize<string, EnterpriseDBContext, Filial>((codigoFilial, dbContext) =>
        {
            var result = dbContext.Filiais.Where(x => x.CodigoFilial == codigoFilial).SingleOrDefault();
            dbContext.DisposeEntity(result);
            return result;
        })._();

        private Func<int, EnterpriseDBContext, Enterprise.Models.Pedido> _ObterPedido = new Memoize<int, EnterpriseDBContext, Enterprise.Models.Pedido>((numeroPedido, dbContext) =>
        {
            var result = dbContext.Pedidos.Where(x => x.NumeroPedido == numeroPedido).SingleOrDefault();
            dbContext.DisposeEntity(result);
            return result;
        })._();

    }
}
