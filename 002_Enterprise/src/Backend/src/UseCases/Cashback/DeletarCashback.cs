/*
 * Removes a client's cashback balance record and writes a negative ledger entry for the removed
 * amount, all inside one transaction opened on the supplied context. Executar starts the
 * transaction, runs the validation pipeline and then either calls _ContinuarAposValidacoes or
 * builds an E000A error result that carries the validation message. The commit runs in both
 * branches. Any exception rolls back and is turned into an error result by
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Cashback
{
    public class DeletarCashback
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarCashbackInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);
                // Validation runs after BeginTransaction, so its existence checks read through the
                // same transaction that later deletes the record.
                ResultadoValidacao<DeletarCashbackInput> validacoes = _ExecutarValidacoes(filtros, dbContext);
                ResultadoOperacao<GenericDeletarOutput> resultado = validacoes.DadosValidos
                    ? _ContinuarAposValidacoes(filtros, dbContext)
                    : new ResultadoOperacao<GenericDeletarOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = CodigosErros.E000A,
                            Mensagem = new ObterMensagemErro().Executar(
                                CodigosErros.E000A,
                                new Dictionary<string, string>()
                                {
                                    { "%mensagem", validacoes.Mensagem },
                                })
                        }
                    };
                // On the validation-failure branch nothing was changed, so this commit closes an
                // empty unit of work.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception excecao)
            {
                // Both SaveChanges calls in _ContinuarAposValidacoes run in this transaction. If
                // the ledger insert fails after the removal was saved, this rollback restores the
                // removed balance record.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Two existence queries: the client must exist in Pessoas and must have a
        /// ControleCashbacks row. Each message embeds the client id.
        /// </summary>
        public ResultadoValidacao<DeletarCashbackInput> _ExecutarValidacoes(DeletarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<DeletarCashbackInput>(filtros)
                .Adicionar(_ => dbContext.Pessoas.Any(i => i.Oid == filtros.OidCliente), $"Cliente [{filtros.OidCliente}] não cadastrado.")
                .Adicionar(_ => dbContext.ControleCashbacks.Any(i => i.OidCliente == filtros.OidCliente), $"Cliente [{filtros.OidCliente}] não possui cashback.")
                .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            // The null-forgiving operator relies on the validation above having found a row for
            // this client. If several rows match, only the first one returned is removed.
            ControleCashback cashbackExcluido = dbContext.ControleCashbacks
                .Where(i => i.OidCliente == filtros.OidCliente)
                .FirstOrDefault()!;
            // The ledger amount is the balance negated, so a Saldo of 25.50 is recorded as -25.50.
            // OidUsuario!.Value throws if no user was set; Executar catches that and rolls back.
            ControleCashbackDetalhe controleCashbackDetalhe = new ControleCashbackDetalhe
            {
                OidCliente = filtros.OidCliente,
                Valor = cashbackExcluido.Saldo * -1,
                Observacao = $"Excluido cashback no valor de {cashbackExcluido.Saldo}. Validade: {cashbackExcluido.Validade}",
                CriadoEm = new ObterDataHoraBD().Executar(dbContext),
                OidUsuario = filtros.OidUsuario!.Value,
                Tipo = (int)TipoCashBack.EXCLUIDO,
            };

            // The removal is saved first and the ledger entry second. Because both saves share the
            // open transaction, they commit or roll back together.
            dbContext.Remove(cashbackExcluido);
            dbContext.SaveChanges();

            dbContext.Add(controleCashbackDetalhe);
            dbContext.SaveChanges();

            return new ResultadoOperacao<GenericDeletarOutput>
            {
                Resultado = new GenericDeletarOutput
                {
                    Excluido = true,
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
