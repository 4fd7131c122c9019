/*
 * Derives the values and identifiers needed to register fixed-asset items from inbound invoice
 * lines. Acquisition, freight, ICMS and substitution ICMS values are computed per item, and each
 * is prorated when the registered quantity differs from the invoice line's quantity. The next
 * asset control number and asset code come from the highest values already stored. Lookups for the
 * currency, Tpo integrations and the accounting, managerial and CIAP accounts are static delegates
 * built with MemoizeOneArgument, so every call of the class shares them. _InserirHistorico only
 * adds a history row to the context; saving it is left to whoever saves the context.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Services;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.AtivoFixo
{
    public partial class CadastrarPatrimonioPendente : ICadastrarPatrimonioPendente
    {
        #region Input/Output DataContracts
        /// <summary>
        /// Mes and Ano become the history period text in _InserirHistorico, and UsuarioOid is
        /// stamped on each history row.
        /// </summary>
        public record Input
        {
            public int UsuarioOid { get; set; }
            public List<string> CodigosFiliais { get; set; }
            public int Mes { get; set; }
            public int Ano { get; set; }
        }

        public record Output
        {
            public bool Processado { get; set; }
        }

        private partial record ItemNotaFiscalEntrada
        {
            public int NumeroOrdem { get; set; }
            public int TpoOid { get; set; }
            public string HierarquiaMascara { get; set; }
            public string CodigoFilial { get; set; }
            public int FilialOid { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public int FornecedorOid { get; set; }
            public string NomeFornecedor { get; set; }
            public System.DateTime? DataChegada { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public string Item { get; set; }
        }

        #endregion

        #region Variáveis da classe

        /// <summary>
        /// Resolves the currency whose CasasDecimais drive every proration, from the MOEDA1
        /// parameter with OidItem 1. The context is the delegate's only argument.
        /// </summary>
        readonly static System.Func<EnterpriseDBContext, Moeda> _ObterMoeda = new MemoizeOneArgument<EnterpriseDBContext, Moeda>(
            dbContext =>
            {
                ObterParametroInput obterParametroInput = new ObterParametroInput()
                {
                    NomeInterno = Parametros.NucleoComum.Geral.MOEDA1,
                    OidItem = 1
                };
                ObterParametroOutput obterParametroOutput = new ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

                // A missing parameter output or a non-numeric Valor gives null, so the prorating
                // helpers depend on this parameter holding a numeric currency Oid.
                if (int.TryParse(obterParametroOutput?.Valor, out int oid))
                {
                    // AsNoTracking returns an entity the context does not track; FirstOrDefault
                    // gives null when no currency has that Oid.
                    return dbContext.Moedas.AsNoTracking().FirstOrDefault(p => p.Oid == oid);
                }
                else
                    return null;
            }
        ).Memoize();

        /// <summary>
        /// The tuple of a number and the context is passed as one argument to
        /// _ConsultarIntegracoesTpo through the same memoizing wrapper as the other lookups.
        /// </summary>
        readonly static System.Func<(int, EnterpriseDBContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>> _ObterIntegracoesTpo = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>>(_ConsultarIntegracoesTpo).Memoize();
        /// <summary>
        /// The whole tuple, including the context and service instances, is the single argument
        /// given to MemoizeOneArgument. Any reuse of a result therefore applies only to an
        /// identical combination of Tpo, branch, context and service.
        /// </summary>
        readonly static System.Func<(int, int, EnterpriseDBContext, IDefinirPlanoContaContabil), DefinirPlanoContaContabil.Output> _DefinirPlanoContaContabil = new MemoizeOneArgument<(int, int, EnterpriseDBContext, IDefinirPlanoContaContabil), DefinirPlanoContaContabil.Output>(
            (p) =>
            {
                (int tpoOid, int filialOid, EnterpriseDBContext dbContext, IDefinirPlanoContaContabil definirPlanoContaContabil) = p;

                DefinirPlanoContaContabil.Input definirPlanoContaContabilInput = new DefinirPlanoContaContabil.Input()
                {
                    TpoOid = tpoOid,
                    FilialOid = filialOid
                };
                DefinirPlanoContaContabil.Output definirPlanoContaContabilOutput = definirPlanoContaContabil.Executar(definirPlanoContaContabilInput, dbContext).RBang();

                return definirPlanoContaContabilOutput;
            }
        ).Memoize();

        /// <summary>
        /// Takes the accounting plan already chosen by _DefinirPlanoContaContabil, so that lookup
        /// must run first and its output be passed in here.
        /// </summary>
        readonly static System.Func<(int, int, DefinirPlanoContaContabil.Output, EnterpriseDBContext, IDefinirContaPlanoContaContabil), DefinirContaPlanoContaContabil.Output> _DefinirContaPlanoContaContabil = new MemoizeOneArgument<(int, int, DefinirPlanoContaContabil.Output, EnterpriseDBContext, IDefinirContaPlanoContaContabil), DefinirContaPlanoContaContabil.Output>(
            (p) =>
            {
                (int tpoOid, int filialOid, DefinirPlanoContaContabil.Output definirPlanoContaContabilOutput, EnterpriseDBContext dbContext, IDefinirContaPlanoContaContabil definirContaPlanoContaContabil) = p;

                // With no plan there is no plan Oid to resolve an account against, so the result
                // is null and the service is not called.
                if (definirPlanoContaContabilOutput != null)
                {
                    DefinirContaPlanoContaContabil.Input definirContaPlanoContaContabilInput = new DefinirContaPlanoContaContabil.Input()
                    {
                        TpoOid = tpoOid,
                        FilialOid = filialOid,
                        PlanoContaContabilOid = definirPlanoContaContabilOutput.Oid
                    };
                    DefinirContaPlanoContaContabil.Output definirContaPlanoContaContabilOutput = definirContaPlanoContaContabil.Executar(definirContaPlanoContaContabilInput, dbContext).RBang();

                    return definirContaPlanoContaContabilOutput;
                }

                return null;
            }
        ).Memoize();

        /// <summary>
        /// The managerial plan depends only on the branch, unlike the accounting plan, which also
        /// uses the Tpo.
        /// </summary>
        readonly static System.Func<(int, EnterpriseDBContext, IDefinirPlanoContaGerencial), DefinirPlanoContaGerencial.Output> _DefinirPlanoContaGerencial = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirPlanoContaGerencial), DefinirPlanoContaGerencial.Output>(
            (p) =>
            {
                (int filialOid, EnterpriseDBContext dbContext, IDefinirPlanoContaGerencial definirPlanoContaGerencial) = p;

                DefinirPlanoContaGerencial.Input definirPlanoContaContabilInput = new DefinirPlanoContaGerencial.Input()
                {
                    FilialOid = filialOid
                };
                DefinirPlanoContaGerencial.Output definirPlanoContaContabilOutput = definirPlanoContaGerencial.Executar(definirPlanoContaContabilInput, dbContext).RBang();

                return definirPlanoContaContabilOutput;
            }
        ).Memoize();

        /// <summary>
        /// The managerial account is resolved from the Tpo alone, without the plan or branch.
        /// </summary>
        readonly static System.Func<(int, EnterpriseDBContext, IDefinirContaPlanoContaGerencial), DefinirContaPlanoContaGerencial.Output> _DefinirContaPlanoContaGerencial = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirContaPlanoContaGerencial), DefinirContaPlanoContaGerencial.Output>(
            (p) =>
            {
                (int tpoOid, EnterpriseDBContext dbContext, IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial) = p;

                DefinirContaPlanoContaGerencial.Input definirContaPlanoContaContabilInput = new DefinirContaPlanoContaGerencial.Input()
                {
                    TpoOid = tpoOid
                };
                DefinirContaPlanoContaGerencial.Output definirContaPlanoContaContabilOutput = definirContaPlanoContaGerencial.Executar(definirContaPlanoContaContabilInput, dbContext).RBang();

                return definirContaPlanoContaContabilOutput;
            }
        ).Memoize();

        /// <summary>
        /// The CIAP credit account is resolved from the Tpo alone.
        /// </summary>
        readonly static System.Func<(int, EnterpriseDBContext, IDefinirContaCreditoCiap), DefinirContaCreditoCiap.Output> _DefinirContaCreditoCiap = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirContaCreditoCiap), DefinirContaCreditoCiap.Output>(
            (p) =>
            {
                (int tpoOid, EnterpriseDBContext dbContext, IDefinirContaCreditoCiap definirContaCreditoCiap) = p;

                DefinirContaCreditoCiap.Input definirContaCreditoCiapInput = new DefinirContaCreditoCiap.Input()
                {
                    TpoOid = tpoOid
                };
                DefinirContaCreditoCiap.Output definirContaCreditoCiapOutput = definirContaCreditoCiap.Executar(definirContaCreditoCiapInput, dbContext).RBang();

                return definirContaCreditoCiapOutput;
            }
        ).Memoize();

        /// <summary>
        /// The CIAP debit account is resolved from the Tpo alone; it mirrors the credit lookup
        /// above.
        /// </summary>
        readonly static System.Func<(int, EnterpriseDBContext, IDefinirContaDebitoCiap), DefinirContaDebitoCiap.Output> _DefinirContaDebitoCiap = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirContaDebitoCiap), DefinirContaDebitoCiap.Output>(
            (p) =>
            {
                (int tpoOid, EnterpriseDBContext dbContext, IDefinirContaDebitoCiap definirContaDebitoCiap) = p;

                DefinirContaDebitoCiap.Input definirContaDebitoCiapInput = new DefinirContaDebitoCiap.Input()
                {
                    TpoOid = tpoOid
                };
                DefinirContaDebitoCiap.Output definirContaDebitoCiapOutput = definirContaDebitoCiap.Executar(definirContaDebitoCiapInput, dbContext).RBang();

                return definirContaDebitoCiapOutput;
            }
        ).Memoize();
        #endregion

        /// <summary>
        /// Gives one more than the highest control number stored across all asset items, or 1 when
        /// none exists. For example, a highest value of 41 yields 42.
        /// </summary>
        private static int _ObterProximoNumeroControlePatrimonio(EnterpriseDBContext dbContext)
        {
            int controlePatrimonio = 1;

            // Only the top value is projected, so a single nullable number comes back; null means
            // no rows or a null top value.
            var inconsistenciaCadastroItemAtivoFixo = dbContext.CadastroItensAtivoFixo.OrderByDescending(p => p.ControlePatrimonio).Select(p => p.ControlePatrimonio).FirstOrDefault();

            if (inconsistenciaCadastroItemAtivoFixo != null)
                controlePatrimonio += (int)inconsistenciaCadastroItemAtivoFixo;

            return controlePatrimonio;
        }

        /// <summary>
        /// Codes have the form "numeroNota-n" within one order number and branch. For example, with
        /// "123-1" and "123-2" stored for note 123, the result is "123-3".
        /// </summary>
        private static string _ObterProximoCodigoPatrimonio(string codigoFilial, int numeroOrdem, string numeroNota, EnterpriseDBContext dbContext)
        {
            int upper = default;

            string codigoNota = $"{numeroNota}-";

            // The prefix is stripped and the remainder converted to an integer, so ordering is
            // numeric and "123-10" ranks above "123-9".
            var query = dbContext.CadastroItensAtivoFixo.Where(p => p.NumeroOrdem == numeroOrdem && p.CodigoFilial == codigoFilial && p.CodigoPatrimonio.StartsWith(codigoNota))
                .Select(p => Convert.ToInt32(p.CodigoPatrimonio.Replace(codigoNota, string.Empty))).OrderByDescending(p => p);

            // When no code matches, FirstOrDefault yields 0, so the first code is "numeroNota-1".
            upper = query.FirstOrDefault();

            return $"{codigoNota}{upper + 1}";
        }

        /// <summary>
        /// Acquisition value is total price plus IPI, included expenses and freight, minus
        /// substitution ICMS and discount.
        /// </summary>
        private static decimal _CalcularValorAquisicao(ItemNotaFiscalEntrada itemNotaFiscalEntrada, decimal quantidade, EnterpriseDBContext dbContext)
        {
            decimal valor = itemNotaFiscalEntrada.PrecoTotal + itemNotaFiscalEntrada.ValorIpi + itemNotaFiscalEntrada.ValorDespesasInclusas + itemNotaFiscalEntrada.ValorFrete - itemNotaFiscalEntrada.ValorSubstituicaoTributaria - itemNotaFiscalEntrada.ValorDesconto;

            // Proration runs only for partial quantities; a full quantity keeps the exact line
            // value without touching the currency.
            if (quantidade != itemNotaFiscalEntrada.Quantidade)
            {
                Moeda moeda = _ObterMoeda(dbContext);

                // Example with 2 currency decimals: 100 / 3 * 1 = 33.3333… is truncated to 33.333
                // and then rounded to 33.33. Math.Round uses its default midpoint-to-even rule.
                // The line Quantidade must be non-zero here.
                valor = Math.Round(_Truncar(valor / itemNotaFiscalEntrada.Quantidade * quantidade, moeda.CasasDecimais + 1), moeda.CasasDecimais);
            }

            return valor;
        }

        /// <summary>
        /// Prorates the line freight with the same truncate-then-round steps as the acquisition
        /// value.
        /// </summary>
        private static decimal _CalcularValorFreteItem(ItemNotaFiscalEntrada itemNotaFiscalEntrada, decimal quantidade, EnterpriseDBContext dbContext)
        {
            decimal valor = itemNotaFiscalEntrada.ValorFrete;

            if (quantidade != itemNotaFiscalEntrada.Quantidade)
            {
                Moeda moeda = _ObterMoeda(dbContext);

                valor = Math.Round(_Truncar(valor / itemNotaFiscalEntrada.Quantidade * quantidade, moeda.CasasDecimais + 1), moeda.CasasDecimais);
            }

            return valor;
        }

        /// <summary>
        /// A stated ICMS value wins. Otherwise ICMS is computed from the base-reduction percentage
        /// and the rate, and 0 is kept when either of them is not positive.
        /// </summary>
        private static decimal _CalcularValorIcms(ItemNotaFiscalEntrada itemNotaFiscalEntrada, decimal quantidade, EnterpriseDBContext dbContext)
        {
            decimal valorIcms = default;

            if (itemNotaFiscalEntrada.ValorIcms > 0)
            {
                valorIcms = itemNotaFiscalEntrada.ValorIcms;
            }
            else
            {
                if (itemNotaFiscalEntrada.BaseIcms > 0 && itemNotaFiscalEntrada.AliquotaIcms > 0)
                {
                    Moeda moeda = _ObterMoeda(dbContext);

                    // The calculation base is price plus freight plus included expenses minus
                    // discount; IPI and substitution ICMS are left out.
                    decimal valorBaseCalculo = (itemNotaFiscalEntrada.PrecoTotal + itemNotaFiscalEntrada.ValorFrete + itemNotaFiscalEntrada.ValorDespesasInclusas - itemNotaFiscalEntrada.ValorDesconto);
                    // BaseIcms is a percentage of the calculation base. For example, 1000 at 100%
                    // stays 1000, and at 60% becomes 600.
                    decimal valorBaseIcms = Math.Round(valorBaseCalculo * (itemNotaFiscalEntrada.BaseIcms / 100), moeda.CasasDecimais);

                    // Applies the rate and truncates rather than rounds. For example, 600 at 12%
                    // gives 72.00, and 333.33 at 12% gives 39.9996, truncated to 39.99.
                    valorIcms = _Truncar(valorBaseIcms * (itemNotaFiscalEntrada.AliquotaIcms / 100), moeda.CasasDecimais);
                }
            }

            // Proration applies to both the stated and the computed ICMS.
            if (quantidade != itemNotaFiscalEntrada.Quantidade)
            {
                Moeda moeda = _ObterMoeda(dbContext);

                valorIcms = Math.Round(_Truncar(valorIcms / itemNotaFiscalEntrada.Quantidade * quantidade, moeda.CasasDecimais + 1), moeda.CasasDecimais);
            }

            return valorIcms;
        }

        /// <summary>
        /// Prorates the line's substitution ICMS in the same way as the other value helpers.
        /// </summary>
        private static decimal _CalcularValorIcmsSubstituicaoTributaria(ItemNotaFiscalEntrada itemNotaFiscalEntrada, decimal quantidade, EnterpriseDBContext dbContext)
        {
            decimal valorIcms = itemNotaFiscalEntrada.ValorSubstituicaoTributaria;

            if (quantidade != itemNotaFiscalEntrada.Quantidade)
            {
                Moeda moeda = _ObterMoeda(dbContext);

                valorIcms = Math.Round(_Truncar(valorIcms / itemNotaFiscalEntrada.Quantidade * quantidade, moeda.CasasDecimais + 1), moeda.CasasDecimais);
            }

            return valorIcms;
        }

        /// <summary>
        /// The row is only added to the context, so it is persisted only when the caller saves.
        /// </summary>
        private static void _InserirHistorico(CadastroItemAtivoFixo cadastroItemAtivoFixo, DateTime dataHoraBD, Input input, EnterpriseDBContext dbContext)
        {
            // Periodo zero-pads the month to two digits and the year to four; Item zero-pads
            // Sequencial to five digits, so 7 becomes "00007".
            dbContext.ControleCreditoIcmsAtivoPermanenteHistorico.Add(new ControleCreditoIcmsAtivoPermanenteHistorico()
            {
                Periodo = $"{input.Mes:00}/{input.Ano:0000}",
                CodigoFilial = cadastroItemAtivoFixo.CodigoFilial,
                NumeroOrdem = cadastroItemAtivoFixo.NumeroOrdem,
                Item = $"{cadastroItemAtivoFixo.Sequencial:00000}",
                ControlePatrimonio = cadastroItemAtivoFixo.ControlePatrimonio,
                Historico = "Cadastro Patrimônio [" + cadastroItemAtivoFixo.CodigoPatrimonio + "] realizado pela rotina de processamento automático",
                AtualizadoEm = dataHoraBD,
                UsuarioOid = input.UsuarioOid
            });
        }

        /// <summary>
        /// Public instance method that passes one control number, user and period to the
        /// inconsistency check, together with every account resolver it needs.
        /// </summary>
        public void _VerificarInconsistencias(
            int controlePatrimonio,
            int usuarioOid,
            int mes,
            int ano,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IObterDataHoraBD obterDataHoraBD,
            IDefinirPlanoContaContabil definirPlanoContaContabil,
            IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial,
            IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap,
            IDefinirContaDebitoCiap definirContaDebitoCiap,
            IVerificarInconsistenciasCadastroAutomaticoPatrimonio verificarInconsistenciasCadastroAutomaticoPatrimonio)
        {
            var input = new VerificarInconsistenciasCadastroAutomaticoPatrimonio.Input()
            {
                ControlePatrimonio = controlePatrimonio,
                UsuarioOid = usuarioOid,
                Mes = mes,
                Ano = ano
            };

            // The check's result is discarded, and null is passed as its last argument.
            _ = verificarInconsistenciasCadastroAutomaticoPatrimonio.Executar(input, dbContext, transactionContext, obterDataHoraBD, definirPlanoContaContabil, definirContaPlanoContaContabil, definirPlanoContaGerencial, definirContaPlanoContaGerencial, definirContaCreditoCiap, definirContaDebitoCiap, null).RBang();
        }

        /// <summary>
        /// Cuts a value to casasDecimais places toward zero. For example, with 3 places 33.33339
        /// becomes 33.333, and -1.2399 becomes -1.239.
        /// </summary>
        private static decimal _Truncar(decimal valor, int casasDecimais)
        {
            // Math.Pow works on double; the cast to decimal is exact for the powers of ten used
            // for currency places.
            decimal fator = (decimal)Math.Pow(10, casasDecimais);
            // Scaling, truncating toward zero and dividing back drops the extra digits without any
            // rounding.
            return Math.Truncate(valor * fator) / fator;
        }
    }
}
