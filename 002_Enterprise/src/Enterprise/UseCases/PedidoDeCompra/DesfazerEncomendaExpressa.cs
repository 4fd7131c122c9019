/*
 * Clears the express-order flag on every complement item of one order and, when the order row
 * exists, adds a history entry, all inside one transaction. Executar validates first and returns a
 * failure without opening a transaction when the input is invalid. Otherwise it begins the
 * transaction, runs the update and commits. Any exception rolls back and becomes a failure result.
 * The history entry copies the sale status, check status and salesperson from the order row.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.PedidoDeCompra;
using HistoricoPedido = Enterprise.Models.HistoricoPedido;

public class DesfazerEncomendaExpressa : IDesfazerEncomendaExpressa
{
    /// <summary>
    /// Order numbers must be greater than 7, so 8 passes and 7 fails.
    /// </summary>
    const int minNumPedido = 7;
    /// <summary>
    /// User ids above 7 pass, and 1 is the only lower id accepted: 5 fails, while 1 and 8 pass.
    /// </summary>
    const int minUsuarioOid = 7;
    const int adminUsuarioOid = 1;
    const string mensagemErroParametroFaltante = "Campo \"CodigoFilial\" é obrigatório.";

    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD
    )
    {
        try
        {
            if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            transactionContext.BeginTransaction(dbContext);
            // The update and its SaveChanges run before Commit, so they belong to the open
            // transaction.
            ResultadoOperacao<Output> ret = ResultadoOperacao<Output>.Sucesso(
                _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD)
            );
            transactionContext.Commit();
            return ret;
        }
        catch (Exception exception)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(exception);
        }
    }

    /// <summary>
    /// Returns false with a filled error when any rule fails, and returns true with a null error
    /// otherwise.
    /// </summary>
    private static bool _ExecutarValidacoes(
        Input input,
        out ErroSistema erroSistema
    )
    {
        // Each rule pairs a predicate with its message. A failing rule's message reaches the
        // caller through the %mensagem placeholder of error E000A.
        ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(
                p => p is not null,
                $"Dados de entrada inválidos."
            )
            .Adicionar(
                p => p.NumeroPedido > minNumPedido,
                $"Número do pedido precisa ser maior do que {minNumPedido}."
            )
            .Adicionar(
                p => p.UsuarioOid > minUsuarioOid || p.UsuarioOid == adminUsuarioOid,
                p => $"ID [{p.UsuarioOid}] do usuário é inválido."
            )
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(p.CodigoFilial),
                p => mensagemErroParametroFaltante
            )
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    }
                )
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDataHoraBD obterDataHoraBD
    )
    {
        // These rows are loaded so that the flag changes below are written by the later
        // SaveChanges. No matching rows is not an error.
        List<ItemPedidoComplemento> itensComplemento = dbContext.ItensPedidosComplemento
            .Where(p => p.NumeroPedido == input.NumeroPedido).ToList();

        foreach (ItemPedidoComplemento itemComplemento in itensComplemento)
        {
            itemComplemento.EncomendaExpressa = false;
        }

        // Only the three columns the history needs are read. If there is no order row, the history
        // entry is skipped, but the item flags are still cleared.
        var pedido = dbContext.Pedidos.Where(p => p.NumeroPedido == input.NumeroPedido)
            .Select(p => new
            {
                p.SituacaoVenda,
                p.SituacaoConferencia,
                p.CodigoVendedor
            }).FirstOrDefault();

        if (pedido != null)
        {
            // The id comes from GerarOid and the timestamp from the database clock, both through
            // the same context. With VersaoSistema "2.1" and NomeSistema "X", the text ends in
            // "Versão: 2.1-X".
            var historico = new HistoricoPedido
            {
                Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
                Data = obterDataHoraBD.Executar(dbContext),
                CodigoFilial = input.CodigoFilial,
                NumeroPedido = input.NumeroPedido,
                OidUsuario = input.UsuarioOid,
                CodigoSenhaLiberacao = string.Empty,
                SituacaoVenda = pedido.SituacaoVenda,
                SituacaoConferencia = pedido.SituacaoConferencia,
                TipoLiberacao = string.Empty,
                Historico = $"Retirada encomenda expressa dos itens do pedido - Versão: {input.VersaoSistema}-{input.NomeSistema}",
                CodigoVendedor = pedido.CodigoVendedor
            };

            dbContext.HistoricosPedidos.Add(historico);
        }

        // One save writes both the flag updates and the optional history row.
        dbContext.SaveChanges();

        // Desfeito is true whenever no exception occurred, even when no items matched the order
        // number.
        return new Output
        {
            Desfeito = true
        };
    }
    #region Classes auxiliares
    /// <summary>
    /// NomeSistema and VersaoSistema are not validated and are only used in the history text.
    /// </summary>
    public record Input
    {
        public int NumeroPedido { get; set; }

        public int UsuarioOid { get; set; }

        public string CodigoFilial { get; set; }

        public string NomeSistema { get; set; }

        public string VersaoSistema { get; set; }
    }

    public record Output
    {
        public bool Desfeito { get; set; }
    }
    #endregion
}
