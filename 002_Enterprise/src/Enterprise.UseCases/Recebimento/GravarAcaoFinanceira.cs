/*
 * Records a payment against a source document inside one transaction. It creates an AcaoFinanceira
 * row. When the amount due equals the original amount, it marks the source document as paid. It
 * updates the matching receivable's payment date and accumulated credit. It then adds one
 * Pagamento for the main value, plus one Pagamento and one Encargo for each charge and each
 * discount. Executar opens the transaction and _Executar stages every entity on the shared
 * dbContext before calling SaveChanges once; the helpers only Add entities, so they depend on that
 * final save. Any exception rolls the transaction back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Collections.Generic;
using System;
using System.Linq;
using Enterprise.Logging;
using Enterprise.Oids;

namespace Enterprise.UseCases.Recebimento
{
    public record GravarAcaoFinanceiraInput
    {
        public bool Devolucao { get; set; }
        public int OidAtoFinanceiro { get; set; }
        public int OidDocumentoDeOrigem { get; set; }
        public decimal ValorDevido { get; set; }
        public decimal ValorDevidoOriginal { get; set; }
        public DateTime DataPagamento { get; set; }
        public int OidPortador { get; set; }
        public int OidMoeda { get; set; }
        public List<GravarAcaoFinanceiraInputEncargoDesconto> Encargos { get; set; }
        public List<GravarAcaoFinanceiraInputEncargoDesconto> Descontos { get; set; }
    }

    public record GravarAcaoFinanceiraOutput { }

    public class GravarAcaoFinanceira
    {
        /// <summary>
        /// BeginTransaction runs before _Executar so that its SaveChanges falls inside the
        /// transaction, and Commit runs only after _Executar returns. On any exception, Rollback
        /// discards the staged work and ObterResultadoOperacaoParaExcecao turns the exception into
        /// the returned result.
        /// </summary>
        public ResultadoOperacao<GravarAcaoFinanceiraOutput> Executar(GravarAcaoFinanceiraInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);
                var resultado = new ResultadoOperacao<GravarAcaoFinanceiraOutput>()
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _Executar(input, dbContext)
                };
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GravarAcaoFinanceiraOutput>.Obter(ex);
            }
        }

        private static GravarAcaoFinanceiraOutput _Executar(GravarAcaoFinanceiraInput input, EnterpriseDBContext dbContext)
        {
            // The new Oid comes from GerarOid on the same context. ContaOid takes
            // OidDocumentoDeOrigem, which is also the key used below to look up both
            // DocumentosDeOrigem and ContasAReceber.
            var acaoFinanceira = new AcaoFinanceira()
            {
                Oid = new GerarOid().Executar<AcaoFinanceira>(dbContext),
                AtoFinanceiroOid = input.OidAtoFinanceiro,
                ContaOid = input.OidDocumentoDeOrigem
            };
            dbContext.AcoesFinanceiras.Add(acaoFinanceira);

            // Equal amounts mean a full payment. With 100 and 100 the document becomes PAGO and
            // the main payment is typed PRINCIPAL. With 60 and 100 the situation is left unchanged
            // and the payment is typed CREDITO. If no document matches, nothing is changed here.
            if (input.ValorDevido == input.ValorDevidoOriginal)
            {
                var documentoDeOrigem = dbContext.DocumentosDeOrigem.FirstOrDefault(p => p.Oid == input.OidDocumentoDeOrigem);

                if (documentoDeOrigem != null)
                {
                    documentoDeOrigem.SituacaoOid = Oid.Categoria.SituacaoContasReceberPagar.PAGO;
                }
            }

            // A missing receivable only skips these updates; the payments below are still created.
            // The credit accumulates, so a receivable holding 40 that receives 60 ends at 100.
            var contaAReceber = dbContext.ContasAReceber.FirstOrDefault(p => p.Oid == input.OidDocumentoDeOrigem);
            if (contaAReceber != null)
            {
                contaAReceber.Pagamento = input.DataPagamento;
                contaAReceber.CreditoAcumulado += input.ValorDevido;

                // The portador is replaced only when the input is flagged as a devolução.
                if (input.Devolucao)
                {
                    contaAReceber.PortadorOid = input.OidPortador;
                }
            }

            _GerarPagamento(
                acaoFinanceira.Oid,
                input.OidDocumentoDeOrigem,
                input.ValorDevido,
                input.ValorDevido == input.ValorDevidoOriginal ?
                    Oid.Categoria.Recebimento.PRINCIPAL :
                    Oid.Categoria.Recebimento.CREDITO,
                input.OidMoeda,
                dbContext);

            // Encargos and Descontos must not be null, because foreach over null throws and the
            // transaction then rolls back. Each item produces a Pagamento from ValorCalculado and
            // an Encargo from Valor. Discounts are also stored as Encargo rows, told apart only by
            // OidTipo.
            foreach (var encargo in input.Encargos)
            {
                _GerarPagamento(acaoFinanceira.Oid, input.OidDocumentoDeOrigem, encargo.ValorCalculado, encargo.OidTipo, input.OidMoeda, dbContext);
                _GerarEncargoOuDesconto(input.OidAtoFinanceiro, encargo, dbContext);
            }

            foreach (var desconto in input.Descontos)
            {
                _GerarPagamento(acaoFinanceira.Oid, input.OidDocumentoDeOrigem, desconto.ValorCalculado, desconto.OidTipo, input.OidMoeda, dbContext);
                _GerarEncargoOuDesconto(input.OidAtoFinanceiro, desconto, dbContext);
            }

            // This single SaveChanges persists the action, the situation change, the receivable
            // updates and every staged payment and charge together.
            dbContext.SaveChanges();

            return new GravarAcaoFinanceiraOutput();
        }

        /// <summary>
        /// Adds, without saving, a payment in situation EFETIVADO that is tied to the given action
        /// and source document.
        /// </summary>
        static private void _GerarPagamento(int oidAcaoFinanceira,
                                                int oidDocumentoDeOrigem,
                                                decimal valorDevido,
                                                int oidTipo,
                                                int oidMoeda,
                                                EnterpriseDBContext dbContext)
        {
            var pagamento = new Pagamento()
            {
                Oid = new GerarOid().Executar<Pagamento>(dbContext),
                AcaoFinanceiraOid = oidAcaoFinanceira,
                DocumentoDeOrigemOid = oidDocumentoDeOrigem,
                Valor = valorDevido,
                TipoOid = oidTipo,
                SituacaoOid = Oid.Categoria.SituacaoContasReceberPagar.EFETIVADO,
                MoedaOid = oidMoeda,
            };
            dbContext.Pagamentos.Add(pagamento);
        }

        /// <summary>
        /// The Encargo's OidItem is set to the ato financeiro Oid, not to the new ação Oid. Its
        /// value is Valor, whereas the matching payment uses ValorCalculado.
        /// </summary>
        static private void _GerarEncargoOuDesconto(int oidAtoFinanceiro, GravarAcaoFinanceiraInputEncargoDesconto encargoOuDesconto, EnterpriseDBContext dbContext)
        {
            var encargo = new Encargo
            {
                Oid = new GerarOid().Executar<Encargo>(dbContext),
                OidTipoDocumento = encargoOuDesconto.OidTipo,
                OidItem = oidAtoFinanceiro,
                Valor = encargoOuDesconto.Valor
            };
            dbContext.Encargos.Add(encargo);
        }
    }
}
