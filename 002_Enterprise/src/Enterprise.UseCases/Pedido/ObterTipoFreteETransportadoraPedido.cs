/*
 * Reads one order by filial and number and reports its freight type, carrier, client and status
 * fields. Executar first checks that a filial code and a nonzero order number were given.
 * _ListarDadosPedido then loads the order and, when it is found, looks up the carrier name, the
 * freight type description and whether any billed items exist for that order number. The output
 * holds a list with zero or one item, and a missing order still returns SUCESSO. Validation
 * failures become an E000A error, and exceptions are converted by
 * ObterResultadoOperacaoParaExcecao.
 */
using GalraRo.Core;
using System.ComponentModel.DataAnnotations;
using Enterprise.Validacoes;
using Enterprise.DB;
using System.Data;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.Pedido
{
    public class ObterTipoFreteETransportadoraPedido
    {
        public ResultadoOperacao<TipoFreteETransportadoraPedidoOutput> Executar(string filial, int pedido, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(filial, pedido, dbContext);

                return resultadoValidacao.DadosValidos ?
                    _ContinuarAposValidacoes(filial, pedido, dbContext)
                    :
                    new ResultadoOperacao<TipoFreteETransportadoraPedidoOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = ErrosPadraoEnum.E000A.Value,
                            Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar(ErrosPadraoEnum.E000A.Value, new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<TipoFreteETransportadoraPedidoOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(string filial, int pedido, EnterpriseDBContext dbContext)
        {
            // Only presence is checked, and neither check touches the database. A blank filial
            // fails, while any nonzero order number, negative ones included, passes.
            var validacoes = new PipelineValidacoes<int>(0)
                .Adicionar(
                    m => !string.IsNullOrWhiteSpace(filial),
                    "Código de filial deve ser informado")
                .Adicionar(
                    p => pedido != 0,
                    "Número do pedido deve ser informado");

            return validacoes.Executar();
        }

        public ResultadoOperacao<TipoFreteETransportadoraPedidoOutput> _ContinuarAposValidacoes(string filial, int pedido, EnterpriseDBContext dbContext)
        {
            // The next assignment replaces this empty list; it already yields an empty list when
            // the order is missing.
            List<TipoFreteETransportadoraPedidoOutputItem> PedidoEncontrado = new List<TipoFreteETransportadoraPedidoOutputItem>();

            PedidoEncontrado = _ListarDadosPedido(filial, pedido, dbContext);

            return new ResultadoOperacao<TipoFreteETransportadoraPedidoOutput>
            {
                Resultado = new TipoFreteETransportadoraPedidoOutput
                {
                    DadosPedido = PedidoEncontrado
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO,
            };
        }


        public List<TipoFreteETransportadoraPedidoOutputItem> _ListarDadosPedido(string filial, int pedido, EnterpriseDBContext dbContext)
        {
            // Filial and number together must match at most one order. A second match makes
            // SingleOrDefault throw, which Executar turns into an error result.
            var PedidoSelecionado = dbContext.Pedidos
                .Where(p => p.Filial == filial)
                .Where(p => p.NumeroPedido == pedido)
                .SingleOrDefault();

            var listaRetorno = new List<TipoFreteETransportadoraPedidoOutputItem>();

            if (PedidoSelecionado != null)
            {
                // Each lookup here yields null when nothing matches, so a missing carrier or
                // freight type leaves only its description empty.
                var nomeTransportadora = dbContext.Transportadoras
                .Where(t => t.CodigoTran == PedidoSelecionado.CodigoTransportadora)
                .Select(p => p.Nome)
                .SingleOrDefault();

                // The order's TipoFrete is converted with ToDecimal so it can be compared with the
                // numeric Codigo of the freight modality.
                var descTipoFrete = dbContext.ModalidadesFrete
                .Where(p => p.Codigo == PedidoSelecionado.TipoFrete.ToDecimal())
                .Select(p => p.Descricao)
                .SingleOrDefault();

                // Billed items are matched by order number alone, without the filial, so an item
                // with the same number in another filial also counts.
                var hasCarga = dbContext.ItensFaturados
                    .Where(p => p.NumeroPedido == pedido)
                    .Any();

                // PedidoTemCarga is reported as 1 or 0 rather than as a boolean.
                var pedidoEncontrado = new TipoFreteETransportadoraPedidoOutputItem
                {
                    CodigoFilial = PedidoSelecionado.Filial,
                    NumeroPedido = PedidoSelecionado.NumeroPedido,
                    Tpo = PedidoSelecionado.TPO,
                    NomeCliente = PedidoSelecionado.RazaoCliente,
                    ClienteOid = PedidoSelecionado.ClienteOid,
                    Destino = PedidoSelecionado.Destino,
                    ValorPedido = PedidoSelecionado.TotalPedido,
                    ValorFrete = PedidoSelecionado.FreteOrcamento,
                    DataPedido = PedidoSelecionado.DataPedido,
                    SituacaoVenda = PedidoSelecionado.SituacaoVenda,
                    SituacaoManutencao = PedidoSelecionado.SituacaoManutencao,
                    SituacaoConferencia = PedidoSelecionado.SituacaoConferencia,
                    TipoFrete = PedidoSelecionado.TipoFrete,
                    DescricaoTipoFrete = descTipoFrete,
                    CodigoTransportadora = PedidoSelecionado.CodigoTransportadora,
                    DescricaoTransportadora = nomeTransportadora,
                    PedidoTemCarga = hasCarga ? 1 : 0,
                };

                listaRetorno.Add(pedidoEncontrado);
            }

            return listaRetorno;
        }
    }
}
