/*
 * Processes a Neocredit response for a stored ProcessamentoNeocredit record. Executar opens a
 * transaction, checks the request and that the record exists, then picks a route from the stored
 * record: order approval when its NumeroPedido is above zero, credit limit release otherwise. Each
 * route runs its own validation pipeline against the record, the customer's Neocredit parameter
 * and the response. It writes the order and its history, or a new FichaDeCredito, only when
 * validation passes and Neocredit's status is a positive one. Afterwards the record's status,
 * score, raw JSON and history are updated, and both results are merged into one output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;
using Enterprise.Validacoes;

using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json;

namespace Enterprise.UseCases.ProcessamentoNeoCredit
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.* de mesmo nome
    /// <summary>
    /// The lookup wrappers below are instance fields, so whatever they hold lives as long as one
    /// ProcessarRetornoNeocredit object, and a new instance starts with fresh wrappers.
    /// </summary>
    public class ProcessarRetornoNeocredit
    {
        private Log log = new Log("ProcessarRetornoNeocredit");
        /// <summary>
        /// Loads the record by Id. SingleOrDefault yields null when no row matches, which the third
        /// rule of _ExecutarValidacoes reports, and throws if more than one row has the Id. Every
        /// later step reads OidStatus, Documento, NumeroPedido, OidCliente and ValorLimiteCredito
        /// through this same Func.
        /// </summary>
        private Func<(int IdProcessamento, EnterpriseDBContext EnterpriseDBContext), Enterprise.Models.ProcessamentoNeoCredit> _ObterProcessamentoPorId = new MemoizeOneArgument<(int IdProcessamento, EnterpriseDBContext EnterpriseDBContext), Enterprise.Models.ProcessamentoNeoCredit>(input =>
        {
            var processamentoNeocredit = input.EnterpriseDBContext.ProcessamentosNeoCredit
                                                                  .SingleOrDefault(x => x.Id == input.IdProcessamento);
            input.EnterpriseDBContext.DisposeEntity(processamentoNeocredit);

            return processamentoNeocredit;
        }).Memoize();

        /// <summary>
        /// Finds the order by its number. Callers convert dados.NumeroPedido with Convert.ToInt32
        /// before calling, so a non-numeric string throws FormatException before the query runs. A
        /// null result is what the "Pedido não encontrado" rule in _ValidarAprovacaoPedido reports.
        /// </summary>
        private Func<(int NumeroPedido, EnterpriseDBContext EnterpriseDBContext), Pedido> _ObterPedido = new MemoizeOneArgument<(int NumeroPedido, EnterpriseDBContext EnterpriseDBContext), Pedido>(input =>
        {
            return input.EnterpriseDBContext.Pedidos
                                            .SingleOrDefault(x => x.NumeroPedido == input.NumeroPedido);
        }).Memoize();

        /// <summary>
        /// Resolves the default currency in two steps. The additive row of category MOEDA_1 with
        /// ItemOid 1 holds a currency Oid as text in ValorTexto, which is converted to int and used
        /// to find the Moeda. Both queries use SingleOrDefault, so a second matching row throws
        /// InvalidOperationException. The result is read only when a FichaDeCredito is built.
        /// </summary>
        private Func<EnterpriseDBContext, Moeda> _ObterMoedaPadrao = new MemoizeOneArgument<EnterpriseDBContext, Moeda>(dbContext =>
        {
            var aditivoMoeda1 = dbContext.Aditivos
                                         .Select(x => x)
                                         .Include(x => x.DadoAdicional)
                                         .Where(x => x.DadoAdicional.CategoriaOid == Oid.Categoria.Parametro.MOEDA_1 && x.ItemOid == 1)
                                         .SingleOrDefault();
            dbContext.DisposeEntity(aditivoMoeda1);

            var moedaPadrao = dbContext.Moedas
                                       .Where(x => x.Oid == Convert.ToInt32(aditivoMoeda1.ValorTexto))
                                       .SingleOrDefault();
            dbContext.DisposeEntity(moedaPadrao);

            return moedaPadrao;
        }).Memoize();

        /// <summary>
        /// Reads the per-customer parameter that enables automatic release of the order's crediário
        /// situation. OidItem is the customer Oid and considerarMasterLogin is passed as true.
        /// _ValidarAprovacaoPedido requires this lookup to succeed and its Valor to equal "S".
        /// </summary>
        private Func<(int OidCliente, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroLiberacaoAutomaticaNeocredit = new MemoizeOneArgument<(int OidCliente, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var input_buscaParametro = new ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.SistemaVendas.Cliente.NEOCREDIT_LIBERACAO_AUTOMATICA_SITUACAO_CREDIARIO,
                OidItem = input.OidCliente
            };

            return new ObterParametros().Executar(input_buscaParametro, input.dbContext, considerarMasterLogin: true);
        }).Memoize();

        /// <summary>
        /// Same lookup shape as the release parameter above, but for the parameter that enables
        /// automatic credit limit update. _ValidarLiberacaoLimite requires it to succeed with Valor
        /// "S".
        /// </summary>
        private Func<(int OidCliente, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroAtualizacaoAutomaticaLimiteNeocredit = new MemoizeOneArgument<(int OidCliente, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var input_buscaParametro = new ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.SistemaVendas.Cliente.NEOCREDIT_ATUALIZACAO_AUTOMATICA_LIMITE_CREDIARIO,
                OidItem = input.OidCliente
            };

            return new ObterParametros().Executar(input_buscaParametro, input.dbContext, considerarMasterLogin: true);
        }).Memoize();

        /// <summary>
        /// Entry point. The transaction begun here covers validation, the approval writes and the
        /// record update, and it is committed whether validation passed or not, so an invalid
        /// request returns normally with error E000A. An exception from any step, for example from
        /// SaveChanges or from a Convert.ToInt32 on a malformed number, leads to Rollback and is
        /// turned into an error result.
        /// </summary>
        public ResultadoOperacao<ProcessarRetornoNeocreditOutput> Executar(int idProcessamento,
                                                                           int oidUsuario,
                                                                           ProcessarRetornoNeocreditInput dados,
                                                                           EnterpriseDBContext dbContext,
                                                                           ITransactionContext transactionContext)
        {
            try
            {
                // The request is logged before any check, so even a request that fails validation
                // leaves a trace carrying its id.
                log.Info($"Processando retorno Neocredit idProcessamento {idProcessamento}.: [{dados}]");
                transactionContext.BeginTransaction(dbContext);

                // These checks guard everything after them: the route methods dereference dados
                // and the stored record without testing them for null again.
                var validacao = _ExecutarValidacoes(idProcessamento, dados, dbContext);
                // On failure no route runs, and the E000A message template gets the validation
                // message in place of its %mensagem placeholder.
                var resultado = validacao.DadosValidos ? _ContinuarAposValidacoes(idProcessamento, oidUsuario, dados, dbContext, transactionContext)
                                                       : new ResultadoOperacao<ProcessarRetornoNeocreditOutput>()
                                                       {
                                                           Resultado = null,
                                                           Status = StatusOperacao.ERRO,
                                                           Erro = new ErroSistema()
                                                           {
                                                               CodigoErro = "E000A",
                                                               Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                                                               {
                                                                   { "%mensagem", validacao.Mensagem }
                                                               })
                                                           }
                                                       };

                transactionContext.Commit();

                // SUCESSO is logged only when the output's Sucesso flag is true. On the E000A path
                // Resultado is null, so the null-conditional falls to the error branch and the
                // error message is printed.
                log.Info($"Processamento retorno Neocredit idProcessamento {idProcessamento} executado com [{(resultado.Resultado?.Sucesso == true ? "SUCESSO" : "ERRO: " + resultado.Erro?.Mensagem)}].");

                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                // Callers get the same ResultadoOperacao type on an exception as on a normal
                // return.
                return Utils.ObterResultadoOperacaoParaExcecao<ProcessarRetornoNeocreditOutput>.Obter(ex);
            }
        }

        #region METODOS PRIVADOS DE AUXILIO

        /// <summary>
        /// Basic request checks, run before any route is chosen. The third rule loads the record,
        /// so a missing record is reported here, and Executar then never reaches
        /// _ContinuarAposValidacoes, which reads NumeroPedido from that record without a null test.
        /// </summary>
        public ResultadoValidacao<ProcessarRetornoNeocreditInput> _ExecutarValidacoes(int idProcessamento, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<ProcessarRetornoNeocreditInput>(dados)
                        .Adicionar(_ => idProcessamento > 0, _ => "O 'idProcessamento' deve ser maior que 0.")
                        .Adicionar(_ => dados != null, _ => "Os dados de entrada não podem ser vazios.")
                        .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)) != null, _ => $"ProcessamentoNeocredit não encontrado para o 'idProcessamento' [{idProcessamento}].")
                        .Executar();
        }

        public ResultadoOperacao<ProcessarRetornoNeocreditOutput> _ContinuarAposValidacoes(int idProcessamento,
                                                                                           int oidUsuario,
                                                                                           ProcessarRetornoNeocreditInput dados,
                                                                                           EnterpriseDBContext dbContext,
                                                                                           ITransactionContext transactionContext)
        {
            // The route comes from the stored record, not from dados: a record with NumeroPedido
            // 1234 goes to order approval, while one with 0 goes to credit limit release. The
            // request's NumeroPedido is only compared against the stored value later.
            Func<bool> OPERAR_COMO_APROVACAO_PEDIDO = () => _ObterProcessamentoPorId((idProcessamento, dbContext)).NumeroPedido > 0;

            var resultadoAprovacao = OPERAR_COMO_APROVACAO_PEDIDO() ? _AprovarPedido(idProcessamento, oidUsuario, dados, dbContext)
                                                                    : _AprovarLimiteCliente(idProcessamento, oidUsuario, dados, dbContext);

            // Runs on both routes and whether or not approval succeeded, so the record gets a
            // processed status and the response JSON even when Neocredit refused or validation
            // failed.
            var resultadoAtualizacaoProcessamento = _AtualizarStatusProcessamento(idProcessamento, dados, resultadoAprovacao, dbContext, transactionContext);

            // A failed record update triggers a Rollback here, after the approval step may already
            // have saved order or credit rows. The combined result is still built and returned.
            if (resultadoAtualizacaoProcessamento.Status == StatusOperacao.ERRO)
            {
                log.Error($"Erro ao atualizar Status Processamento ");
                transactionContext.Rollback();
            }

            // Status only says whether both steps ran without error, while Sucesso also needs
            // SucessoAprovacao. Example: a valid order response with BLOQUEADO gives approval
            // Status SUCESSO, SucessoAprovacao false and a refusal Erro, and the record update
            // succeeds. The output then has Status SUCESSO, Sucesso false and an E000C error. That
            // error is built when either step carries an Erro, joining both messages with " | ",
            // and a missing message leaves its side empty.
            var resultadoFinal = new ResultadoOperacao<ProcessarRetornoNeocreditOutput>()
            {
                Status = resultadoAprovacao.Status == StatusOperacao.SUCESSO && resultadoAtualizacaoProcessamento.Status == StatusOperacao.SUCESSO ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Resultado = new ProcessarRetornoNeocreditOutput()
                {
                    Sucesso = resultadoAprovacao.Status == StatusOperacao.SUCESSO && resultadoAtualizacaoProcessamento.Status == StatusOperacao.SUCESSO 
                              && resultadoAprovacao.Status == StatusOperacao.SUCESSO 
                              && resultadoAprovacao.Resultado.SucessoAprovacao,
                    NumeroPedido = dados.NumeroPedido,
                    Documento = dados.Documento
                },
                Erro = resultadoAprovacao.Erro == null && resultadoAtualizacaoProcessamento.Erro == null ? null : new ErroSistema()
                {
                    CodigoErro = "E000C",
                    Mensagem = $"{resultadoAprovacao?.Erro?.Mensagem} | {resultadoAtualizacaoProcessamento?.Erro?.Mensagem}"
                }
            };

            return resultadoFinal;
        }

        /// <summary>
        /// Order route with three outcomes. If validation fails, the result has Status ERRO and the
        /// validation message. If validation passes but Neocredit did not answer LIBERADO, it has
        /// Status SUCESSO, SucessoAprovacao false and a refusal message. If validation passes with
        /// LIBERADO, the order is written.
        /// </summary>
        public ResultadoOperacao<StatusProcessamentoNeocredit> _AprovarPedido(int idProcessamento, int oidUsuario, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            var validacoesAprovarPedido = _ValidarAprovacaoPedido(idProcessamento, dados, dbContext);

            if (validacoesAprovarPedido.DadosValidos)
            {
                // Neocredit's status is uppercased before it is compared with the LIBERADO
                // constant, and the null-conditionals turn a missing Resultado or Status into a
                // non-match.
                var dadosNeocreditoAprovado = dados.Resultado?.Status?.ToUpper() == Utils.Constantes.Neocredit.Status.Pedido.LIBERADO;

                if (dadosNeocreditoAprovado)
                {
                    return _ExecutarAprovacaoPedido(dados, oidUsuario, dbContext);
                }
            }

            // A refusal on valid data counts as SUCESSO at this level, so the record is later
            // marked as processed successfully and only SucessoAprovacao marks the refusal. The
            // ternary evaluates dados.Resultado only when validation passed, and the rules require
            // it to be non-null then.
            var resultadoAprovacao = new ResultadoOperacao<StatusProcessamentoNeocredit>()
            {
                Resultado = new StatusProcessamentoNeocredit()
                {
                    TipoAprovacao = TipoAprovacao.PEDIDO,
                    SucessoAprovacao = false
                },
                Status = validacoesAprovarPedido.DadosValidos ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Erro = new ErroSistema() { Mensagem = validacoesAprovarPedido.DadosValidos ?
                                                        $"O pedido [{dados.NumeroPedido}] não foi liberado pela Neocredit (Status: {dados.Resultado.Status} | Msg: {dados.Resultado.Mensagem})."
                                                      : validacoesAprovarPedido.Mensagem }
            };

            return resultadoAprovacao;
        }

        /// <summary>
        /// The rules are listed so each relies on the earlier ones. The Status rules dereference
        /// dados.Resultado, which the second rule requires. The order rules convert
        /// dados.NumeroPedido, which the fourth rule has already matched against the stored
        /// integer.
        /// </summary>
        public ResultadoValidacao<ProcessarRetornoNeocreditInput> _ValidarAprovacaoPedido(int idProcessamento, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            // The NumeroPedido rule compares the stored int's ToString with the request text, so
            // stored 1234 matches "1234" but not "01234". The parameter rules use the customer
            // from the stored record, not from the request. The order must still be in
            // SituacaoVenda "0" with a blank SituacaoManutencao.
            var resultadoValidacao = new PipelineValidacoes<ProcessarRetornoNeocreditInput>(dados)
                        .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)).OidStatus == Oid.StatusIntegracao.ENVIADO,
                                   _ => $"O registro de ProcessamentoNeocredit não pode ser processado pois seu status é diferente de 38619 - Enviado. Status atual: [{_ObterProcessamentoPorId((idProcessamento, dbContext)).OidStatus}].")
                        .Adicionar(_ => dados.Resultado != null, _ => "O campo 'Resultado' do retorno da API Neocredit está vazio. Verifique o JSON enviado por eles.")
                        .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)).Documento == dados.Documento, _ => $"O campo 'Documento' informado [{dados.Documento}] não coincide com o campo 'Documento' [{_ObterProcessamentoPorId((idProcessamento, dbContext)).Documento}] do Processamento de ID ({idProcessamento}).")
                        .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)).NumeroPedido.ToString() == dados.NumeroPedido, _ => $"O campo 'NumeroPedido' informado [{dados.NumeroPedido}] não coincide com o campo 'NumeroPedido' [{_ObterProcessamentoPorId((idProcessamento, dbContext)).NumeroPedido}] do Processamento de ID ({idProcessamento}).")
                        .Adicionar(_ => !String.IsNullOrWhiteSpace(dados.Resultado.Status), _ => "Status não informado no retorno da API Neocredit.")
                        .Adicionar(_ => Utils.Constantes.Neocredit.Status.Pedido.Validos.Contains(dados.Resultado.Status.ToUpper()), _ => $"O Status informado [" + dados.Resultado.Status + "] não é válido ('LIBERADO' ou 'BLOQUEADO').")
                        .Adicionar(_ => ValidarResultadoOperacao.Executar(_BuscarParametroLiberacaoAutomaticaNeocredit((_ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente, dbContext))), _ => _BuscarParametroLiberacaoAutomaticaNeocredit((_ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente, dbContext)).Erro.Mensagem)
                        .Adicionar(_ => _BuscarParametroLiberacaoAutomaticaNeocredit((_ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente, dbContext)).Resultado.Valor == "S", _ => "O parâmentro 'Neocredit - Liberação automática da situação de crediário do orçamento' não está ativo ('S').")
                        .Adicionar(_ => _ObterPedido((Convert.ToInt32(dados.NumeroPedido), dbContext)) != null, _ => "Pedido não encontrado para o número de pedido [" + dados.NumeroPedido + "].")
                        .Adicionar(_ => _ObterPedido((Convert.ToInt32(dados.NumeroPedido), dbContext)).SituacaoVenda == "0", _ => "A situação de venda (SitVen) do pedido [" + dados.NumeroPedido + "] está diferente de 'Aguardando Aprovação' (0).")
                        .Adicionar(_ => String.IsNullOrWhiteSpace(_ObterPedido((Convert.ToInt32(dados.NumeroPedido), dbContext)).SituacaoManutencao), _ => "O pedido [" + dados.NumeroPedido + "] está sendo utilizado em outro processo (situação de manutenção (SitManut) != '').")
                        .Executar();

            return resultadoValidacao;
        }

        /// <summary>
        /// Marks the order as approved, adds a history row for it and saves both with one
        /// SaveChanges, inside the transaction opened by Executar.
        /// </summary>
        private ResultadoOperacao<StatusProcessamentoNeocredit> _ExecutarAprovacaoPedido(ProcessarRetornoNeocreditInput dados, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // The order object comes from the same _ObterPedido wrapper the validation used,
            // called with the same number and context.
            var pedido = _ObterPedido((Convert.ToInt32(dados.NumeroPedido), dbContext));
                // SituacaoVenda "1" here matches the value written into the new history row.
                pedido.SituacaoVenda = "1";
                pedido.SituacaoCrediario = "111";

            dbContext.Update(pedido);
            // The history row is built before SaveChanges, so its lookup of the previous entry
            // sees only rows already stored, not this one.
            dbContext.Add(_GerarHistoricoPedido(dados, oidUsuario, dbContext));
            dbContext.SaveChanges();

            var resultado = new ResultadoOperacao<StatusProcessamentoNeocredit>()
            {
                Resultado = new StatusProcessamentoNeocredit()
                {
                    TipoAprovacao = TipoAprovacao.PEDIDO,
                    SucessoAprovacao = true
                },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };

            return resultado;
        }

        /// <summary>
        /// Builds the history row by copying branch, release password code, conference situation,
        /// release type and salesperson from the order's latest earlier entry.
        /// </summary>
        private HistoricoPedido _GerarHistoricoPedido(ProcessarRetornoNeocreditInput dados, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // OrderByDescending on Data followed by FirstOrDefault picks the most recent entry.
            // Entries sharing the same Data leave the choice to the database.
            var historicoPedidoAnterior = dbContext.HistoricosPedidos
                                                   .Where(x => x.NumeroPedido == Convert.ToInt32(dados.NumeroPedido))
                                                   .OrderByDescending(x => x.Data)
                                                   .FirstOrDefault();
            dbContext.DisposeEntity(historicoPedidoAnterior);

            // With no earlier entry, the string fields become empty, SituacaoConferencia becomes 0
            // and NumeroPedido comes from the request. Oid comes from GerarOid and Data from
            // ObterDataHoraBD, the same time source used for the record and credit rows.
            var historicoPedido = new HistoricoPedido()
            {
                Oid = new GerarOid().Executar<HistoricoPedido>(dbContext),
                Data = new ObterDataHoraBD().Executar(dbContext),
                CodigoFilial = historicoPedidoAnterior?.CodigoFilial ?? String.Empty,
                NumeroPedido = historicoPedidoAnterior?.NumeroPedido ?? Convert.ToInt32(dados.NumeroPedido),
                OidUsuario = oidUsuario,
                CodigoSenhaLiberacao = historicoPedidoAnterior?.CodigoSenhaLiberacao ?? String.Empty,
                SituacaoVenda = "1",
                SituacaoConferencia = historicoPedidoAnterior?.SituacaoConferencia ?? 0,
                TipoLiberacao = historicoPedidoAnterior?.TipoLiberacao ?? String.Empty,
                Historico = "Aprovação do orçamento automático (Neocredit).",
                CodigoVendedor = historicoPedidoAnterior?.CodigoVendedor ?? String.Empty
            };

            return historicoPedido;
        }

        /// <summary>
        /// Credit limit route, shaped like _AprovarPedido. APROVADO and APROVADO_PARCIALMENTE both
        /// release the limit. NEGADO on valid data returns Status SUCESSO with SucessoAprovacao
        /// false and a refusal message.
        /// </summary>
        public ResultadoOperacao<StatusProcessamentoNeocredit> _AprovarLimiteCliente(int idProcessamento, int oidUsuario, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            var foiAprovadoPelaNeocredit = false;
            var validacoesLiberarLimite = _ValidarLiberacaoLimite(idProcessamento, dados, dbContext);

            if (validacoesLiberarLimite.DadosValidos)
            {
                // dados.Resultado.Status is read without null checks because this branch runs only
                // after validation has required both to be present.
                foiAprovadoPelaNeocredit = dados.Resultado.Status.ToUpper() == Utils.Constantes.Neocredit.Status.LimiteCredito.APROVADO
                                           || dados.Resultado.Status.ToUpper() == Utils.Constantes.Neocredit.Status.LimiteCredito.APROVADO_PARCIALMENTE;

                if (foiAprovadoPelaNeocredit)
                {
                    return _ExecutarLiberacaoLimite(idProcessamento, oidUsuario, dados, dbContext);
                }
            }

            var resultadoAprovacao = new ResultadoOperacao<StatusProcessamentoNeocredit>()
            {
                Resultado = new StatusProcessamentoNeocredit()
                {
                    TipoAprovacao = TipoAprovacao.LIMITE_CREDITO,
                    SucessoAprovacao = false
                },
                Status = validacoesLiberarLimite.DadosValidos ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Erro = new ErroSistema() { Mensagem = validacoesLiberarLimite.DadosValidos ?
                                                        $"Limite de crédito não aprovado pela Neocredit (Status: {dados.Resultado.Status} | Msg: {dados.Resultado.Mensagem})."
                                                      : validacoesLiberarLimite.Mensagem }
            };

            return resultadoAprovacao;
        }

        /// <summary>
        /// There is no NumeroPedido comparison on this route, because it runs only for records
        /// whose stored NumeroPedido is not above zero.
        /// </summary>
        public ResultadoValidacao<ProcessarRetornoNeocreditInput> _ValidarLiberacaoLimite(int idProcessamento, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            // In the last rule the condition parses as (APROVADO || APROVADO_PARCIALMENTE) ?
            // ValorAprovado > 0 : true. An approved status with ValorAprovado 0 therefore fails,
            // while NEGADO passes with any value, including 0.
            var resultadoValidacao = new PipelineValidacoes<ProcessarRetornoNeocreditInput>(dados)
                        .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)).OidStatus == Oid.StatusIntegracao.ENVIADO,
                           _ => $"O registro de ProcessamentoNeocredit não pode ser processado pois seu status é diferente de 38619 - Enviado. Status atual: [{_ObterProcessamentoPorId((idProcessamento, dbContext)).OidStatus}].")
                        .Adicionar(_ => dados.Resultado != null, _ => "O campo 'Resultado' do retorno da API Neocredit está vazio. Verifique o JSON enviado por eles.")
                        .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)).Documento == dados.Documento, _ => $"O campo 'Documento' informado [{dados.Documento}] não coincide com o campo 'Documento' [{_ObterProcessamentoPorId((idProcessamento, dbContext)).Documento}] do Processamento de ID ({idProcessamento}).")
                        .Adicionar(_ => !String.IsNullOrWhiteSpace(dados.Resultado.Status), _ => "Status não informado no retorno da API Neocredit.")
                        .Adicionar(_ => Utils.Constantes.Neocredit.Status.LimiteCredito.Validos.Contains(dados.Resultado.Status.ToUpper()), _ => $"O Status informado [" + dados.Resultado.Status + "] não é válido ('APROVADO', 'APROVADO_PARCIALMENTE' ou 'NEGADO').")
                        .Adicionar(_ => ValidarResultadoOperacao.Executar(_BuscarParametroAtualizacaoAutomaticaLimiteNeocredit((_ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente, dbContext))), _ => _BuscarParametroAtualizacaoAutomaticaLimiteNeocredit((_ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente, dbContext)).Erro.Mensagem)
                        .Adicionar(_ => _BuscarParametroAtualizacaoAutomaticaLimiteNeocredit((_ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente, dbContext)).Resultado.Valor == "S", _ => "O parâmentro 'Neocredit - Atualização automática de Limite/tipo de crediário' não está ativo ('S').")
                        .Adicionar(_ => dados.Resultado.Status.ToUpper() == Utils.Constantes.Neocredit.Status.LimiteCredito.APROVADO 
                                        || dados.Resultado.Status.ToUpper() == Utils.Constantes.Neocredit.Status.LimiteCredito.APROVADO_PARCIALMENTE 
                                            ? dados.Resultado.ValorAprovado > 0M : true, 
                                  _ => $"O limite aprovado não foi maior que 0 ({dados.Resultado.ValorAprovado}).")
                        .Executar();

            return resultadoValidacao;
        }

        /// <summary>
        /// Adds one FichaDeCredito row and saves it within Executar's transaction. No other
        /// customer data is changed here.
        /// </summary>
        private ResultadoOperacao<StatusProcessamentoNeocredit> _ExecutarLiberacaoLimite(int idProcessamento, int oidUsuario, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            dbContext.Add(_GerarRegistroFichaDeCredito(idProcessamento, oidUsuario, dados, dbContext));
            dbContext.SaveChanges();

            var resultado = new ResultadoOperacao<StatusProcessamentoNeocredit>()
            {
                Resultado = new StatusProcessamentoNeocredit()
                {
                    TipoAprovacao = TipoAprovacao.LIMITE_CREDITO,
                    SucessoAprovacao = true
                },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };

            return resultado;
        }

        /// <summary>
        /// One database timestamp fills both Data and DataRegistroLimiteDeCredito, so the two are
        /// equal. The approved value becomes both LimiteDeCredito and LimiteMensal, and the person
        /// is the stored record's OidCliente.
        /// </summary>
        private FichaDeCredito _GerarRegistroFichaDeCredito(int idProcessamento, int oidUsuario, ProcessarRetornoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            var dataRegistroFichaDeCredito = new ObterDataHoraBD().Executar(dbContext);

            // Observacao records the old and new limits. A record with ValorLimiteCredito 1000 and
            // an approved 2500 gives "...de <1000> para <2500>", with each number formatted by
            // string interpolation under the current culture.
            var fichaDeCredito = new FichaDeCredito()
            {
                Oid = new GerarOid().Executar<FichaDeCredito>(dbContext),
                Data = dataRegistroFichaDeCredito,
                OidPessoa = _ObterProcessamentoPorId((idProcessamento, dbContext)).OidCliente,
                OidMoeda = _ObterMoedaPadrao(dbContext).Oid,
                OidUsuario = oidUsuario,

                DataRegistroLimiteDeCredito = dataRegistroFichaDeCredito,
                LimiteDeCredito = dados.Resultado.ValorAprovado,
                TipoDeCredito = 3,
                LimiteMensal = dados.Resultado.ValorAprovado,
                Observacao = $"O valor do limite de crédito foi alterado automaticamente pela Neocredit de <{_ObterProcessamentoPorId((idProcessamento, dbContext)).ValorLimiteCredito}> para <{dados.Resultado.ValorAprovado}>"
            };

            return fichaDeCredito;
        }

        /// <summary>
        /// Writes the outcome back to the record through AtualizarProcessamentoNeocredit, passing
        /// the same transaction context. OidStatus follows resultadoAprovacao.Status, so a
        /// Neocredit refusal on valid data is stored as PROCESSADO_COM_SUCESSO and a failed
        /// validation as PROCESSADO_COM_ERRO.
        /// </summary>
        private ResultadoOperacao<ProcessamentoNeocreditOutput> _AtualizarStatusProcessamento(int idProcessamento, ProcessarRetornoNeocreditInput dadosRetornoProcessamento, ResultadoOperacao<StatusProcessamentoNeocredit> resultadoAprovacao, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The null-conditional reads store nulls when Resultado is missing. JsonRetorno keeps
            // the whole request, including fields that have no column of their own. Historico
            // takes Neocredit's own message on approval. Otherwise it reads "Não foi possível
            // aprovar pedido: <erro>" or the "limite de crédito" form, which depends on both
            // refusal paths having set Erro.
            var input_atualizacaoProcessamento = new AtualizarProcessamentoNeocreditInput()
            {
                OidStatus = resultadoAprovacao.Status == StatusOperacao.SUCESSO ? Oid.StatusIntegracao.PROCESSADO_COM_SUCESSO : Oid.StatusIntegracao.PROCESSADO_COM_ERRO,
                StatusNeocredit = dadosRetornoProcessamento?.Resultado?.Status,
                Score = dadosRetornoProcessamento?.Resultado?.TotalPontos,
                Merito = dadosRetornoProcessamento?.Resultado?.Merito,
                Demerito = dadosRetornoProcessamento?.Resultado?.Demerito,
                LimiteAprovado = dadosRetornoProcessamento?.Resultado?.ValorAprovado,
                DataProcessamento = new ObterDataHoraBD().Executar(dbContext),
                JsonRetorno = JsonConvert.SerializeObject(dadosRetornoProcessamento),
                Historico = resultadoAprovacao.Status == StatusOperacao.SUCESSO && resultadoAprovacao.Resultado.SucessoAprovacao ? dadosRetornoProcessamento.Resultado.Mensagem :
                $"Não foi possível aprovar " +
                (resultadoAprovacao.Resultado.TipoAprovacao == TipoAprovacao.PEDIDO ? "pedido" : "limite de crédito") + ": " + resultadoAprovacao.Erro.Mensagem
            };

            // The update's own ResultadoOperacao is returned unchanged, and
            // _ContinuarAposValidacoes checks its Status and Erro.
            return new AtualizarProcessamentoNeocredit().Executar(idProcessamento, input_atualizacaoProcessamento, dbContext, transactionContext);
        }

        #endregion
    }
}
