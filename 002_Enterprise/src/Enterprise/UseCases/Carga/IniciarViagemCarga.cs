/*
 * Starts or cancels a load's trip inside one database transaction. Executar opens the transaction
 * and runs _ExecutarValidacoes over the load's invoiced items. It then either applies the change
 * through _ContinuarAposValidacoes or builds an E000A error result, commits in both cases, and
 * rolls back only when an exception escapes. Every item list comes from
 * _ObterItensFaturadosPedidoCarga, keyed on the load number and the context. Applying the change
 * flags the items with SituacaoManutencao "1", updates their trip and audit fields, writes order
 * history for each item, then clears the flag.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Carga;

public class IniciarViagemCarga
{
    /// <summary>
    /// Returns the pipeline result for numeroCarga, and Executar reads DadosValidos and Mensagem
    /// from it. viagemIniciada is the requested new state, so the same checks serve both starting
    /// and cancelling.
    /// </summary>
    public ResultadoValidacao<int> _ExecutarValidacoes(
        int numeroCarga,
        bool viagemIniciada,
        EnterpriseDBContext dbContext
    )
    {
        // Local shortcut so every check reads the item list through the shared field with this
        // call's context.
        List<ItemFaturado> _ObterItensFaturadosCarga(int numeroCarga) =>
            _ObterItensFaturadosPedidoCarga((numeroCarga, dbContext));

        // Order numbers that have at least one item without DataFaturamento, de-duplicated and
        // comma-joined. For example, unbilled items of orders 10, 10 and 12 give "10, 12". The
        // result is an empty string when there are none.
        string itens_nao_faturados()
        {
            var itens_faturados = _ObterItensFaturadosCarga(numeroCarga);

            var numeros_pedidos = itens_faturados
                .Where(i => !i.DataFaturamento.HasValue)
                .Select(i => i.NumeroPedido)
                .Distinct()
                .ToList();

            return string.Join(", ", numeros_pedidos);
        }

        // The item-level flag "1" is the value _ContinuarAposValidacoes sets while it works, so a
        // load in mid-update is rejected here.
        string itens_em_uso()
        {
            var itens_faturados = _ObterItensFaturadosCarga(numeroCarga);

            var numeros_pedidos = itens_faturados
                .Where(i => i.SituacaoManutencao == "1")
                .Select(i => i.NumeroPedido)
                .Distinct()
                .ToList();

            return string.Join(", ", numeros_pedidos);
        }

        // Order-level flag where any non-blank value counts. Pedido is available because the query
        // includes it.
        string pedidos_em_uso()
        {
            var itens_faturados = _ObterItensFaturadosCarga(numeroCarga);

            var numeros_pedidos = itens_faturados
                .Where(i => !string.IsNullOrWhiteSpace(i.Pedido.SituacaoManutencao))
                .Select(i => i.NumeroPedido)
                .Distinct()
                .ToList();

            return string.Join(", ", numeros_pedidos);
        }

        // Each check pairs a predicate with its failure message. The messages are interpolated
        // while the pipeline is built, so the helpers also run at that point. The second check
        // fails when any item already has the requested ViagemIniciada, with null read as false.
        // Starting a load with one item already true fails, and cancelling a load with any item
        // null or false fails. The third check queries the context directly for items with
        // Roteirizador 1.
        var resultado_validacao = new PipelineValidacoes<int>(numeroCarga)
            .Adicionar(
                _ => _ObterItensFaturadosCarga(numeroCarga).Count() > 0,
                $"Carga [{numeroCarga}] não encontrada."
            )
            .Adicionar(
                _ =>
                    !_ObterItensFaturadosCarga(numeroCarga)
                        .Any(i => i.ViagemIniciada.GetValueOrDefault() == viagemIniciada),
                $@"Carga [{numeroCarga}] {(viagemIniciada ? "já" : "não")} teve viagem iniciada."
            )
            .Adicionar(
                _ =>
                    !dbContext.ItensFaturados.Where(
                        i => i.NumeroCarga == numeroCarga && i.Roteirizador == 1
                    ).Any(),
                $"Carga [{numeroCarga}] referente a integração com o Fusion não poderá ter viagem {(viagemIniciada ? "iniciada" : "cancelada")}."
            )
            .Adicionar(
                _ => string.IsNullOrWhiteSpace(itens_nao_faturados()),
                $"Existem pedidos na carga que não possuem nota fiscal de venda emitida. Pedido(s): [{itens_nao_faturados()}]."
            )
            .Adicionar(
                _ => string.IsNullOrWhiteSpace(itens_em_uso()),
                $"Existem pedidos que estão em uso na Montagem de Carga / Faturamento. Pedido(s): [{itens_em_uso()}]."
            )
            .Adicionar(
                _ => string.IsNullOrWhiteSpace(pedidos_em_uso()),
                $"Existem pedidos que estão em uso no sistema. Pedido(s): [{pedidos_em_uso()}]."
            )
            .Executar();

        return resultado_validacao;
    }

    /// <summary>
    /// Keeps validation and update in one transaction. A failed validation is still committed and
    /// returned as a normal error result, not thrown.
    /// </summary>
    public ResultadoOperacao<bool> Executar(
        int numeroCarga,
        bool viagemIniciada,
        string enderecoIpApiEnterprise,
        UsuarioLogado usuarioLogado,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext
    )
    {
        try
        {
            // The transaction starts before validation so that the reads and writes share it.
            transactionContext.BeginTransaction(dbContext);

            var resultado_validacao = _ExecutarValidacoes(
                numeroCarga,
                viagemIniciada,
                dbContext
            );

            ResultadoOperacao<bool> resultado_operacao;
            if (resultado_validacao.DadosValidos)
            {
                resultado_operacao = _ContinuarAposValidacoes(
                    numeroCarga,
                    viagemIniciada,
                    enderecoIpApiEnterprise,
                    usuarioLogado,
                    dbContext
                );
            }
            else
            {
                // The validation message replaces the %mensagem placeholder of error E000A.
                var mensagem_erro = new ObterMensagemErro()
                    .Executar("E000A",
                        new Dictionary<string, string>
                        {
                            { "%mensagem", resultado_validacao.Mensagem }
                        }
                    );

                resultado_operacao = new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = mensagem_erro
                    }
                };
            }

            transactionContext.Commit();

            return resultado_operacao;
        }
        catch (Exception exc)
        {
            // Any exception undoes the transaction before it is turned into a result. This
            // includes one rethrown from _ContinuarAposValidacoes after its finally block has run.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(exc);
        }
    }

    /// <summary>
    /// Assumes validation passed and returns success unless an exception escapes.
    /// </summary>
    public ResultadoOperacao<bool> _ContinuarAposValidacoes(
        int numeroCarga,
        bool viagemIniciada,
        string enderecoIpApiEnterprise,
        UsuarioLogado usuarioLogado,
        EnterpriseDBContext dbContext
    )
    {
        List<ItemFaturado> _ObterItensFaturadosCarga(int numeroCarga) =>
            _ObterItensFaturadosPedidoCarga((numeroCarga, dbContext));

        // The items are flagged and saved first, so the in-use check in _ExecutarValidacoes would
        // reject this load while the update runs.
        _ObterItensFaturadosCarga(numeroCarga).ForEach(i => i.SituacaoManutencao = "1");
        dbContext.SaveChanges();

        var resultado_operacao = new ResultadoOperacao<bool>
        {
            Resultado = true,
            Status = StatusOperacao.SUCESSO
        };

        try
        {
            var itens_faturados = _ObterItensFaturadosCarga(numeroCarga);

            foreach (var u in itens_faturados)
            {
                u.ViagemIniciada = viagemIniciada;
                u.UsuarioAlterouSitucaoManutencao = usuarioLogado.Nome;
                // The timestamp comes from the database through ObterDataHoraBD, which is queried
                // once per item.
                u.DataAlterouSitucaoManutencao = new ObterDataHoraBD().Executar(dbContext);
                u.EstacaoAlterouSitucaoManutencao = enderecoIpApiEnterprise;
                u.ProgramaAlterouSitucaoManutencao =
                    "API Enterprise - POST api/Carga/IniciarViagemCarga";

                // Writes one history entry per item, using the logged user's Oid, or 0 when it is
                // null.
                _GerarHistoricoPedido(
                    u.Pedido.NumeroPedido,
                    u.NumeroCarga,
                    viagemIniciada,
                    u.CodigoProduto,
                    u.Item,
                    usuarioLogado.OidUsuario.GetValueOrDefault(),
                    dbContext
                );
            }

            dbContext.SaveChanges();
        }
        catch (Exception)
        {
            // Rethrows with the original stack, and the finally block runs before the exception
            // reaches Executar.
            throw;
        }
        finally
        {
            // Clears the flag whether or not the update succeeded, so the items are not left
            // marked "1".
            _ObterItensFaturadosCarga(numeroCarga).ForEach(i => i.SituacaoManutencao = "");
            dbContext.SaveChanges();
        }

        return resultado_operacao;
    }

    private void _GerarHistoricoPedido(
        int numeroPedido,
        int numeroCarga,
        bool viagemIniciada,
        string codigoProduto,
        int item,
        int usuarioOid,
        EnterpriseDBContext dbContext
    )
    {
        // A cancel produces "Iniciada Cancelada" in the text and a CancelarViagemCarga route
        // label.
        var input_gerar_historico = new GerarHistoricoPedidoInput
        {
            NumeroPedido = numeroPedido,
            Historico = $"Viagem {(viagemIniciada ? "Iniciada" : "Iniciada Cancelada")}! Lista: {numeroCarga} - Produto: {codigoProduto} - Item: {item} - Versão: {ObterVersao._()}-[POST - api/Carga/{(viagemIniciada ? "Iniciar" : "Cancelar")}ViagemCarga]",
            OidUsuario = usuarioOid,
            DbContext = dbContext
        };

        var resultado_gerar_historico = new GerarHistoricoPedido()
            .Executar(input_gerar_historico);

        resultado_gerar_historico.RBang();
    }

    /// <summary>
    /// Loads a load's items together with their Pedido. The query is wrapped by MemoizeOneArgument,
    /// whose key pairs the load number with the context instance.
    /// </summary>
    private Func<(int, EnterpriseDBContext), List<ItemFaturado>> _ObterItensFaturadosPedidoCarga =
        new MemoizeOneArgument<(int, EnterpriseDBContext), List<ItemFaturado>>(input =>
        {
            var itens_faturados = (
                from i in input.Item2.ItensFaturados.Include(i => i.Pedido)
                where i.NumeroCarga == input.Item1
                select i
            ).ToList();

            return itens_faturados;
        }).Memoize();
}
