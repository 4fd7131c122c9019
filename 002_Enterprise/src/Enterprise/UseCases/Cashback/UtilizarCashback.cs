/*
 * Applies a signed cashback amount to a client's cashback balance and records the movement as a
 * detail row, all inside one transaction. Executar opens the transaction, then runs the validation
 * pipeline. On success, _ContinuarAposValidacoes changes the balance and saves; on failure, an
 * E000A error result carries the pipeline's message. Any exception rolls back and is turned into
 * an error result. The validations depend on Tipo: types 1 and 4 need an existing order, 2 and 5
 * an outgoing invoice, and 3 and 6 an incoming return invoice; further checks cover the sign of
 * the amount, the balance, expiry, repeated use and reversals.
 */
using System.Transactions;
using System;
using System.Linq;
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Collections.Generic;

namespace Enterprise.UseCases.Cashback
{
    public class UtilizarCashback
    {
        public ResultadoOperacao<UtilizarCashbackOutput> Executar(UtilizarCashbackInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation, so the validation reads and the later
                // writes all run within it.
                transactionContext.BeginTransaction(dbContext);

                var validacoes = _ExecutarValidacoes(filtros, dbContext);

                ResultadoOperacao<UtilizarCashbackOutput> resultado;

                if (validacoes.DadosValidos)
                {
                    resultado = _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    resultado = new ResultadoOperacao<UtilizarCashbackOutput>();
                    resultado.Resultado = null;
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })
                    };
                }

                // Commit also runs when validation fails, though nothing has been written in that
                // case.
                transactionContext.Commit();

                return resultado;
            }
            catch(Exception ex)
            {
                // Any exception is rolled back here, including one from SaveChanges or from
                // SingleOrDefault finding more than one control row.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<UtilizarCashbackOutput>.Obter(ex);
            }            
        }
        public ResultadoValidacao<UtilizarCashbackInput> _ExecutarValidacoes(UtilizarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            // SingleOrDefault throws if the client has more than one control row, and Executar's
            // catch handles that.
            var controleCashback = dbContext.ControleCashbacks.Where(i => i.OidCliente == filtros.OidCliente).SingleOrDefault();
            // Expiry is compared against the database clock rather than the local machine time.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            // Each Adicionar pairs a predicate with its message; the returned DadosValidos and
            // Mensagem decide which branch Executar takes.
            return new PipelineValidacoes<UtilizarCashbackInput>(filtros)
                .Adicionar(i => i.Valor.HasValue ? i.Valor.Value != 0 : true, $"Não é permitido informar valor igual à zero")
                .Adicionar(i => dbContext.Pessoas.Any(i => i.Oid == filtros.OidCliente), $"Cliente [{filtros.OidCliente}] não cadastrado.")
                .Adicionar(i => controleCashback != null, $"Cliente {filtros.OidCliente} não possui cashback.")
                .Adicionar(i => 
                {
                    // Order and order-cancellation types (1 and 4) must reference an existing
                    // order number; other types pass this rule.
                    if(filtros.Tipo != 1 && filtros.Tipo != 4)
                    {
                        return true;
                    }

                    return dbContext.Pedidos.Any(i => i.NumeroPedido == filtros.IdentificadorOperacao);
                }, "Identificador não encontrado em PediCLICAD.NumPed. Deve ser informado um identificador referente a um orçamento.")
                .Adicionar(i =>
                {
                    // NaoValidarTipo skips only this outgoing-invoice check, not the other
                    // per-type rules.
                    if (filtros.NaoValidarTipo || (filtros.Tipo != 2 && filtros.Tipo != 5))
                    {
                        return true;
                    }

                    return dbContext.NotasFiscaisSaidas.Any(i => i.NumeroOrdem == filtros.IdentificadorOperacao);
                }, "Identificador não encontrado em NFSaidaCad.NumOrd. Deve ser informado um identificador referente a uma NF de saída.")
                .Adicionar(i =>
                {
                    if (filtros.Tipo != 3 && filtros.Tipo != 6)
                    {
                        return true;
                    }

                    // Only incoming invoices whose TPO starts with "6" count, so other entry notes
                    // are rejected.
                    return dbContext.NotasFiscaisEntradas.Any(i => i.NumeroOrdem == filtros.IdentificadorOperacao && i.TPO.StartsWith("6"));
                }, "Identificador não encontrado em NFEntraCad.NumOrd. Deve ser informado um identificador referente a uma NF de devolução de venda.")
                .Adicionar(i => new int[] { 1, 2, 3, 4, 5, 6 }.Contains(filtros.Tipo), "Tipo inválido")
                .Adicionar(i => _ValidarValorPeloTipo(filtros), $"Não é permitido informar valor negativo/positivo para tipo [{_ConverterTipo(filtros.Tipo)}]")
                .Adicionar(i =>
                {
                    // Debits (negative amounts), except type 6, must fit the balance. For example,
                    // Valor -50 with Saldo 30 fails because 50 <= 30 is false. A missing control
                    // row gives a null comparison, which also fails.
                    return (!(filtros.Valor < 0) || filtros.Tipo == 6) ? true : Math.Abs(filtros.Valor.Value) <= controleCashback?.Saldo;
                }, $"Não é permitido valor R$ {filtros.Valor} maior que o saldo de cashback do cliente {controleCashback?.Saldo}")
                .Adicionar(i => !(filtros.Valor < 0) ? true : controleCashback?.Validade >= dataHoraBD, $"Cashback vencido em  {controleCashback?.Validade}, saldo {controleCashback?.Saldo}")
                .Adicionar(i => filtros.Valor.HasValue ? new ObterNumeroCasasDecimais().Executar(filtros.Valor.Value) <= 2 : true, "Valor deve ter no máximo 2 casas decimais.")
                .Adicionar(i => _ValidarUtilizacaoRepetidaNF(filtros, dbContext), $"Esta Nota já atualizou o saldo do Cahsback para o tipo [{_ConverterTipo(filtros.Tipo)}].")
                .Adicionar(i => _ValidarEstornoValido(filtros, dbContext), $"Cancelamento de cashback não pode ser realizado, não há o que estornar.")
                .Executar();
        }        
        /// <summary>
        /// Enforces the sign per type: types 3, 4 and 5 credit, types 2 and 6 debit, and type 1
        /// only excludes zero. For example, Tipo 2 with Valor 10 fails because 10 &gt;= 0. A null
        /// Valor makes every comparison false, so it passes here.
        /// </summary>
        public bool _ValidarValorPeloTipo(UtilizarCashbackInput filtros)
        {
            if(filtros.Tipo == 3 || filtros.Tipo == 4 || filtros.Tipo == 5)
            {
                // método de utilizar cashback para tipos 3,4 e 5 só pode ser chamado com o valor positivo
                if(filtros.Valor <= 0)
                {
                    return false;
                }
            }

            if(filtros.Tipo == 1)
            {
                // Valor não pode ser igual a zero no tipo 1
                if(filtros.Valor == 0)
                {
                    return false;
                }
            }

            // Pedido de devolução recebe valor como se fosse devolvido (1 - utilizado e -1 - gerado)
            if(filtros.Tipo == 2 || filtros.Tipo == 6)
            {
                // método de utilizar cashback para tipos 2 e 6 só pode ser chamado com o valor negativo
                if(filtros.Valor >= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unknown types yield null, which appears as empty text inside the interpolated messages.
        /// </summary>
        public string _ConverterTipo(int tipo)
        {
            var map = new Dictionary<int, string>()
            {
                { 1, "Pedido" },
                { 2, "NF saída" },
                { 3, "Devolução de venda" },
                { 4, "Cancelamento de Pedido" },
                { 5, "Cancelamento NF saida" },
                { 6, "Cancelamento Devolução de Venda" },
            };

            if(map.ContainsKey(tipo))
            {
                return map[tipo];
            }

            return null;
        }
        /// <summary>
        /// Types 2, 3, 5 and 6 may update the balance only once per identifier and type. Types 1
        /// and 4 are not checked here.
        /// </summary>
        public bool _ValidarUtilizacaoRepetidaNF(UtilizarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            if(filtros.Tipo == 2 || filtros.Tipo == 3 || filtros.Tipo == 5 || filtros.Tipo == 6)
            {
                // identificar se já foi realizado outro processo atualizando o controle de cashback para esse identificador de operação e tipo
                var registro = dbContext.ControleCashbacksDetalhes.Where(i => i.IdentificadorOperacao == filtros.IdentificadorOperacao && i.Tipo == filtros.Tipo).FirstOrDefault();
                if(registro != null)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// A cancellation is valid only if its original movement exists for the same identifier.
        /// Type 4 maps to 1, 5 to 2, and 6 to 3; for example, Tipo 5 with identifier 900 needs a
        /// detail row with Tipo 2 and identifier 900.
        /// </summary>
        public bool _ValidarEstornoValido(UtilizarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            if (filtros.Tipo == 4 || filtros.Tipo == 5 || filtros.Tipo == 6)
            {
                // identificar se já foi realizado outro processo atualizando o controle de cashback para esse identificador de operação e tipo (o original)
                var tipo =
                    filtros.Tipo == 4 ? 1 :
                    filtros.Tipo == 5 ? 2 : 3;

                var registro = dbContext.ControleCashbacksDetalhes.Where(i => i.IdentificadorOperacao == filtros.IdentificadorOperacao && i.Tipo == tipo).FirstOrDefault();
                if (registro == null)
                {
                    return false;
                }
            }

            return true;
        }

        public ResultadoOperacao<UtilizarCashbackOutput> _ContinuarAposValidacoes(UtilizarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            // The control row is read again for the update; validation has already required that
            // it exists.
            var controleCashback = dbContext.ControleCashbacks.Where(i => i.OidCliente == filtros.OidCliente).FirstOrDefault();
            // The amount is added with its sign, so Saldo 100 with Valor -30 becomes 70, and Valor
            // 20 makes it 120.
            controleCashback.Saldo += filtros.Valor.GetValueOrDefault();
            // A flag of 0 becomes 2, and any other value becomes 1.
            controleCashback.Utilizado = (byte)(controleCashback.Utilizado == 0 ? 2 : 1);

            // Positive amounts are described as a reversal ("Estorno"), and others as usage. The
            // text shows the absolute value and the expiry date formatted day/month/year.
            var observacao = filtros.Valor > 0 ?
                $"[{_ConverterTipo(filtros.Tipo)}] Estorno cashback no valor de R$ {Math.Abs(filtros.Valor.Value)}, validade {controleCashback.Validade.Value.ToString("dd/MM/yyyy")}." :
                $"[{_ConverterTipo(filtros.Tipo)}] Utilizado cashback no valor de R$ {Math.Abs(filtros.Valor.Value)}, validade {controleCashback.Validade.Value.ToString("dd/MM/yyyy")}.";


            // The detail row stores the signed amount and the type. The duplicate and reversal
            // checks above search these rows by identifier and type.
            var detalheCashback = new ControleCashbackDetalhe()
            {
                OidCliente = filtros.OidCliente,
                Valor = filtros.Valor.GetValueOrDefault(),
                Observacao = observacao,
                CriadoEm = new ObterDataHoraBD().Executar(dbContext),
                OidUsuario = filtros.OidUsuario.Value,
                IdentificadorOperacao = filtros.IdentificadorOperacao,
                Tipo = (byte)filtros.Tipo
            };

            // The new detail and the balance change go out in one SaveChanges, and both become
            // permanent only when Executar commits.
            dbContext.Add(detalheCashback);
            dbContext.Update(controleCashback);
            dbContext.SaveChanges();

            // The output carries the updated control entity, including its new balance.
            return new ResultadoOperacao<UtilizarCashbackOutput>()
            {
                Resultado = new UtilizarCashbackOutput()
                {
                    ControleCashback = controleCashback
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
