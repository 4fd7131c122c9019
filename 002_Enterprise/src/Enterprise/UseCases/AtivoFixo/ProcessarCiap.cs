/*
 * Closes one month of ICMS fixed-asset credit for a set of branches inside a single database
 * transaction. It validates the input, drops branches that have unresolved registration
 * inconsistencies for the period, and runs the value-calculation step for the rest. It then walks
 * each unprocessed control record of the month, joined to its branch and the branch's open asset
 * items, and adds installment items, closing items and paired credit/debit movements. Each
 * branch's control record is marked processed and gets a history row. Changes are saved once, and
 * the caller commits or rolls back depending on the result status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.AtivoFixo;

public class ProcessarCiap : IProcessarCiap
{
    public record Input
    {
        public int UsuarioOid { get; set; }
        /// <summary>
        /// Branch codes to process; the list must hold at least one code, and codes with open
        /// inconsistencies are filtered out later.
        /// </summary>
        public List<string> CodigosFiliais { get; set; }
        public int Mes { get; set; }
        public int Ano { get; set; }
        /// <summary>
        /// Only selects which history text is written when a control record is marked processed; it
        /// does not change which rows are selected.
        /// </summary>
        public bool Reprocessar { get; set; }
    }

    /// <summary>
    /// FiliaisProcessadas lists only branches whose control record ended the run with Processado
    /// set, one entry per branch code.
    /// </summary>
    public record Output
    {
        public bool Processado { get; set; }
        public List<Filial> FiliaisProcessadas { get; set; }
        public List<Filial> FiliaisInconsistenciasCadastro { get; set; }
    }

    public record Filial
    {
        public string CodigoFilial { get; set; }
        public string Nome { get; set; }
    }
    
    /// <summary>
    /// Reads the per-branch parameter that allows an installment in a month that has a write-off.
    /// It returns true only when the value is "S", compared case-insensitively. A null output or
    /// null value gives false.
    /// </summary>
    private static readonly Func<(int, EnterpriseDBContext), bool> _ObterParametroApuraCiapMesBaixa =
        (
        ((int, EnterpriseDBContext) p) =>
        {
            var (filialOid, dbContext) = p;

            var parametroInput = new Parametro.ObterParametroInput()
            {
                NomeInterno = "APURA_CIAP_MES_BAIXA",
                OidItem = filialOid,
            };

            var output = new Parametro.ObterParametros()
                .Executar(parametroInput, dbContext, true)
                .RBang();

            if (output?.Valor is not null
                && string.Compare(output.Valor, "S", true) == 0)
                return true;
            
            return false;
        });

    /// <summary>
    /// Resolves the date used on the accounting movements for a branch and month through the
    /// injected calendar use case.
    /// </summary>
    private static readonly Func<(int, int, int, EnterpriseDBContext, Calendario.IObterUltimoDiaUtilMes), DateTime> _ObterUltimoDiaUtilMes =
        (
        ((int, int, int, EnterpriseDBContext, Calendario.IObterUltimoDiaUtilMes) p) =>
        {
            var (mes, ano, filialOid, dbContext, obterUltimoDiaUtilMes) = p;

            var input = new Calendario.ObterUltimoDiaUtilMes.Input()
                { Mes = mes, Ano = ano, FilialOid = filialOid };

            var output = obterUltimoDiaUtilMes.Executar(input, dbContext).RBang();

            return output.UltimoDiaUtilMes;
        });

    /// <summary>
    /// Validation runs before BeginTransaction, so invalid input returns a failure without opening
    /// a transaction.
    /// </summary>
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IApurarValoresCiap apurarValoresCiap,
        IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap,
        Calendario.IObterUltimoDiaUtilMes obterUltimoDiaUtilMes,
        Progresso.IMonitorProgresso monitorProgresso,
        IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            if (!_ExecutarValidacoes(input, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            transactionContext.BeginTransaction(dbContext);

            var r = _ContinuarAposValidacoes(input, dbContext,
                transactionContext, apurarValoresCiap,
                obterQueryNotasFiscaisApuracaoCiap, obterUltimoDiaUtilMes,
                monitorProgresso, obterDataHoraBD);

            // The inner step reports errors through Status rather than by throwing, so an ERRO
            // result rolls back everything it added, including the work of apurarValoresCiap.
            if (r.Status is StatusOperacao.ERRO)
                transactionContext.Rollback();
            else
                transactionContext.Commit();

            return r;
        }
        catch (Exception e)
        {
            // Any exception discards the pending work and is turned into a failed
            // ResultadoOperacao instead of propagating.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Builds the rules that a valid request must meet. On failure it wraps the pipeline message
    /// into error E000A through the %mensagem placeholder and returns false.
    /// </summary>
    private static bool _ExecutarValidacoes(
        Input input,
        out ErroSistema erroSistema)
    {
        // The year rule checks the digit count of the number, so 2024 passes and 999 fails. Users
        // pass when their id is above 7 or exactly 1.
        var r = new PipelineValidacoes<Input>(input)
            .Adicionar(
                (p) => p is not null,
                "Dados de entrada inválidos.")
            .Adicionar(
                (p) => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                (p) => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(
                (p) => p.CodigosFiliais is not null && p.CodigosFiliais.Count > 0,
                "Informe ao menos uma filial.")
            .Adicionar(
                (p) => p.Ano > 0,
                "Informe o ano.")
            .Adicionar(
                (p) => p.Ano.ToString().Length == 4,
                "Informe o ano com 4 dígitos.")
            .Adicionar(
                (p) => p.Mes is >= 1 and <= 12,
                "Mês inválido.")
            .Executar();

        if (!r.DadosValidos)
        {
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                    new Dictionary<string, string>()
                    {
                        ["%mensagem"] = r.Mensagem,
                    }),
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Does the actual work inside the open transaction; the caller decides commit or rollback from
    /// the returned status.
    /// </summary>
    private static ResultadoOperacao<Output> _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IApurarValoresCiap apurarValoresCiap,
        IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap,
        Calendario.IObterUltimoDiaUtilMes obterUltimoDiaUtilMes, 
        Progresso.IMonitorProgresso monitorProgresso,
        IObterDataHoraBD obterDataHoraBD)
    {
        // Both lookups are wrapped in MemoizeOneArgument, keyed by their whole argument tuple, and
        // the wrappers are created inside this call, so anything they keep lasts only for this
        // run.
        var obterParametroApuraCiapMesBaixa =
            new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(
                _ObterParametroApuraCiapMesBaixa).Memoize();
        var obterUltimoDiaUtilMesCache =
            new MemoizeOneArgument<(int, int, int, EnterpriseDBContext, Calendario.IObterUltimoDiaUtilMes), DateTime>(
                _ObterUltimoDiaUtilMes).Memoize();

        var filiaisInconsistenciasCadastro =
            _ObterFiliaisInconsistenciasCadastro(input, dbContext);

        // Keeps the input order of the remaining codes. If every code is excluded, the calculation
        // step is skipped, the query below returns no rows, and the result succeeds with an empty
        // processed list.
        var filiaisProcessar = input.CodigosFiliais
            .Where(p => !filiaisInconsistenciasCadastro
                .Select(q => q.CodigoFilial).Contains(p))
            .ToList();

        if (filiaisProcessar.Count > 0)
        {
            var apurarValoresCiapInput = new ApurarValoresCiap.Input()
            {
                UsuarioOid = input.UsuarioOid,
                CodigosFiliais = filiaisProcessar,
                Mes = input.Mes,
                Ano = input.Ano,
            };

            var apurarValoresCiapOutput = apurarValoresCiap.Executar(
                apurarValoresCiapInput,
                dbContext,
                transactionContext, 
                obterQueryNotasFiscaisApuracaoCiap,
                obterDataHoraBD);

            // A failed calculation stops here, before any item is written, and its error is passed
            // up unchanged.
            if (apurarValoresCiapOutput.Status is StatusOperacao.ERRO)
                return ResultadoOperacao<Output>.Falha(apurarValoresCiapOutput.Erro);
        }

        // Sets the acquisition cutoff to the last calendar day of the month. For example, Mes 2
        // and Ano 2024 give 29/02/2024, and since only the date part of DataAquisicao is compared,
        // purchases made at any time that day are included.
        var ultimoDiaMes = new DateTime(input.Ano, input.Mes,
            DateTime.DaysInMonth(input.Ano, input.Mes));

        // Inner-joins control records to branches, then left-joins the branch's open items:
        // installments remaining, not written off, and acquired by the cutoff. A control record
        // with no eligible item still yields one row with a null item, so its branch is still
        // marked processed. Ordering by branch code keeps each branch's rows contiguous, which the
        // boundary logic in the loop relies on. The index is attached after ToList, in that order.
        var lista = dbContext.ControleCreditoIcmsAtivoPermanente
            .Join(
                dbContext.Filiais,
                a => a.CodigoFilial,
                b => b.CodigoFilial,
                (a, b) => new { ControleCreditoIcmsAtivoPermanente = a, Filial = b })
            .GroupJoin(
                dbContext.CadastroItensAtivoFixo
                    .Where(p => p.UltimaParcelaCiap < p.NumeroParcelasCiap)
                    .Where(p => !p.BaixaCiap)
                    .Where(p => p.DataAquisicao.Value.Date <= ultimoDiaMes),
                a => a.ControleCreditoIcmsAtivoPermanente.CodigoFilial,
                b => b.CodigoFilial,
                (a, b) => new { a.ControleCreditoIcmsAtivoPermanente, a.Filial, CadastroItemAtivoFixo = b })
            .SelectMany(p => p.CadastroItemAtivoFixo.DefaultIfEmpty(),
                (p, q) => new { p.ControleCreditoIcmsAtivoPermanente, p.Filial, CadastroItemAtivoFixo = q })
            .Where(p => filiaisProcessar.Contains(p.Filial.CodigoFilial))
            .Where(p => p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Month == input.Mes)
            .Where(p => p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Year == input.Ano)
            .Where(p => !p.ControleCreditoIcmsAtivoPermanente.Processado)
            .OrderBy(p => p.Filial.CodigoFilial)
            .ToList()
            .Select((p, index) => ( Index: index,
                p.ControleCreditoIcmsAtivoPermanente, p.Filial,
                p.CadastroItemAtivoFixo ))
            .ToList();

        // Holds the control record of the branch group currently being walked, so it can be marked
        // processed once the branch code changes.
        ControleCreditoIcmsAtivoPermanente ciapFilialAnterior = null;
        int progressoContagem = 0;

        if (monitorProgresso is not null)
            monitorProgresso.Iniciar(lista.Count, null);

        foreach(var p in lista)
        {
            var index = p.Index;
            var ciap = p.ControleCreditoIcmsAtivoPermanente;
            var filial = p.Filial;
            var itemAtivoFixo = p.CadastroItemAtivoFixo;

            // A null item comes from the left join and means the branch has nothing to apportion;
            // only the branch-boundary handling below runs for it.
            if (itemAtivoFixo is not null)
            {
                // Takes the write-off type of any movement of this asset dated in the processed
                // month that has a non-blank type.
                var tipoBaixa = dbContext.MovimentacoesAtivoFixo
                    .Where(p => p.CodigoPatrimonio == itemAtivoFixo.CodigoPatrimonio)
                    .Where(p => !string.IsNullOrWhiteSpace(p.TipoBaixa))
                    .Where(p => p.DataLancamento.Value.Year == input.Ano)
                    .Where(p => p.DataLancamento.Value.Month == input.Mes)
                    .Select(p => p.TipoBaixa)
                    .FirstOrDefault();

                // An installment is written when the asset has no write-off in the month, or when
                // the branch parameter allows apportioning in the write-off month.
                if (string.IsNullOrWhiteSpace(tipoBaixa) ||
                    obterParametroApuraCiapMesBaixa((filial.Oid, dbContext)))
                {
                    // Installment value is (ValorIcms + DiferencialAliquota) / NumeroParcelasCiap
                    // rounded to cents away from zero, e.g. (1000 + 0) / 48 = 20.8333 gives 20.83.
                    // The coefficient is taxed outputs over total outputs, e.g. 60000 / 80000 =
                    // 0.75. When total outputs are zero it is 1, which avoids dividing by zero.
                    var item = new ControleCreditoIcmsAtivoPermanenteItem()
                    {
                        CodigoPatrimonio = itemAtivoFixo.CodigoPatrimonio.TrimEnd(),
                        MesAnoParcela = ciap.MesAnoCalculo,
                        NumeroParcela = itemAtivoFixo.UltimaParcelaCiap + 1,
                        ValorIcmsApropriar = Math.Round(
                            ((itemAtivoFixo.ValorIcms + itemAtivoFixo.DiferencialAliquota) / itemAtivoFixo.NumeroParcelasCiap), 2, MidpointRounding.AwayFromZero),
                        CoeficienteAproveitamentoIcms = ciap.ValorTotalSaidas == 0 ? 1 : ciap.ValorTotalSaidasTributadas / ciap.ValorTotalSaidas,
                        CiapOid = ciap.Oid,
                        MotivoBaixa = string.Empty,
                    };

                    // Continuing the example, 20.83 * 0.75 = 15.6225, which is stored as 15.62.
                    item.ValorIcmsApropriado = Math.Round(
                        (item.ValorIcmsApropriar * item.CoeficienteAproveitamentoIcms), 2, MidpointRounding.AwayFromZero);

                    dbContext.ControleCreditoIcmsAtivoPermanenteItens.Add(item);

                    // The asset is a tracked entity, so this increment is persisted by the
                    // SaveChanges at the end of the run.
                    itemAtivoFixo.UltimaParcelaCiap += 1;

                    // On the final installment (e.g. 48 of 48), a zero-value item with motive "BA"
                    // is added. BaixaCiap is set, which keeps the asset out of later runs' query.
                    if (itemAtivoFixo.UltimaParcelaCiap == itemAtivoFixo.NumeroParcelasCiap)
                    {
                        dbContext.ControleCreditoIcmsAtivoPermanenteItens.Add(
                            new ControleCreditoIcmsAtivoPermanenteItem()
                            {
                                CodigoPatrimonio = itemAtivoFixo.CodigoPatrimonio.TrimEnd(),
                                MesAnoParcela = ciap.MesAnoCalculo,
                                NumeroParcela = 0,
                                ValorIcmsApropriar = 0,
                                CoeficienteAproveitamentoIcms = 0,
                                ValorIcmsApropriado = 0,
                                CiapOid = ciap.Oid,
                                MotivoBaixa = "BA",
                            });
                        itemAtivoFixo.BaixaCiap = true;
                    }

                    // Nullable ids that are null fail these comparisons, so no movements are
                    // written unless all three accounts are set above 7.
                    if (itemAtivoFixo.PlanoContaContabilOid > 7 &&
                        itemAtivoFixo.ContaCreditoCiapOid > 7 &&
                        itemAtivoFixo.ContaDebitoCiapOid > 7)
                    {
                        // Credit entry of the appropriated value. The debit entry below mirrors it
                        // with the debit account, and both carry the branch's resolved
                        // business-day date and fall back to 7 for missing management ids.
                        dbContext.MovimentacoesAtivoFixo.Add(
                            new MovimentacaoAtivoFixo()
                            {
                                NumeroOrdem = itemAtivoFixo.NumeroOrdem,
                                CodigoFilial = itemAtivoFixo.CodigoFilial,
                                CodigoPatrimonio = itemAtivoFixo.CodigoPatrimonio.TrimEnd(),
                                PlanoContaOid = itemAtivoFixo.PlanoContaContabilOid.Value,
                                NumeroContaOid = itemAtivoFixo.ContaCreditoCiapOid.Value,
                                PlanoGerencialOid =
                                    itemAtivoFixo.PlanoContaGerencialOid ?? 7,
                                CentroCustoOid = itemAtivoFixo.ContaGerencialCiapOid ?? 7,
                                DataLancamento = obterUltimoDiaUtilMesCache((
                                    input.Mes,
                                    input.Ano,
                                    filial.Oid,
                                    dbContext,
                                    obterUltimoDiaUtilMes)),
                                TipoLancamento = "C",
                                CodigoOperacao = "CI",
                                ControlePatrimonio = itemAtivoFixo.ControlePatrimonio.Value,
                                ValorLancamento1 = item.ValorIcmsApropriado,
                                CiapOid = ciap.Oid,
                            });

                        dbContext.MovimentacoesAtivoFixo.Add(
                            new MovimentacaoAtivoFixo()
                            {
                                NumeroOrdem = itemAtivoFixo.NumeroOrdem,
                                CodigoFilial = itemAtivoFixo.CodigoFilial,
                                CodigoPatrimonio = itemAtivoFixo.CodigoPatrimonio.TrimEnd(),
                                PlanoContaOid = itemAtivoFixo.PlanoContaContabilOid.Value,
                                NumeroContaOid = itemAtivoFixo.ContaDebitoCiapOid.Value,
                                PlanoGerencialOid =
                                    itemAtivoFixo.PlanoContaGerencialOid ?? 7,
                                CentroCustoOid = itemAtivoFixo.ContaGerencialCiapOid ?? 7,
                                DataLancamento = obterUltimoDiaUtilMesCache((
                                    input.Mes,
                                    input.Ano,
                                    filial.Oid,
                                    dbContext,
                                    obterUltimoDiaUtilMes)),
                                TipoLancamento = "D",
                                CodigoOperacao = "CI",
                                ControlePatrimonio = itemAtivoFixo.ControlePatrimonio.Value,
                                ValorLancamento1 = item.ValorIcmsApropriado,
                                CiapOid = ciap.Oid,
                            });
                    }
                }
                else
                {
                    // The asset has a write-off this month and the parameter does not allow an
                    // installment, so a zero item records the write-off type as motive and the
                    // asset is closed without a final installment.
                    dbContext.ControleCreditoIcmsAtivoPermanenteItens.Add(
                        new ControleCreditoIcmsAtivoPermanenteItem()
                        {
                            CodigoPatrimonio = itemAtivoFixo.CodigoPatrimonio.TrimEnd(),
                            MesAnoParcela = ciap.MesAnoCalculo,
                            NumeroParcela = 0,
                            ValorIcmsApropriar = 0,
                            CoeficienteAproveitamentoIcms = 0,
                            ValorIcmsApropriado = 0,
                            CiapOid = ciap.Oid,
                            MotivoBaixa = tipoBaixa, 
                        });
                    itemAtivoFixo.BaixaCiap = true;
                }
            }

            // Runs on a group's first row and on the last row. Tracing rows A0, A1, B2: A0 stores
            // A's record; A1 is skipped; B2 marks A processed because the branch changed, then
            // marks B because it is the last row. A single-row list marks its record directly at
            // index 0.
            if (index == 0 || ciap.CodigoFilial != ciapFilialAnterior.CodigoFilial ||
                index == lista.Count - 1)
            {
                if (index != 0 && ciap.CodigoFilial != ciapFilialAnterior.CodigoFilial)
                    _DefinirCiapProcessado(ciapFilialAnterior, input, dbContext, obterDataHoraBD);

                if (index == lista.Count - 1)
                    _DefinirCiapProcessado(ciap, input, dbContext, obterDataHoraBD);
                else
                    ciapFilialAnterior = ciap;
            }

            // The counter is incremented before each report, so it runs from 1 up to the total
            // given to Iniciar.
            if (monitorProgresso is not null)
                monitorProgresso.ReportarProgresso(progressoContagem += 1, null);
        }

        // One save persists every item, movement, asset update and history row; committing is left
        // to Executar.
        dbContext.SaveChanges();

        // Processed flags set in memory by _DefinirCiapProcessado are read back here to build the
        // list of branches that finished.
        return ResultadoOperacao<Output>.Sucesso(new Output()
        {
            Processado = true,
            FiliaisProcessadas = lista
                .Where(p => p.ControleCreditoIcmsAtivoPermanente.Processado)
                .DistinctBy(p => p.ControleCreditoIcmsAtivoPermanente.CodigoFilial)
                .Select(p => new Filial
                {
                    CodigoFilial = p.ControleCreditoIcmsAtivoPermanente.CodigoFilial,
                    Nome = p.Filial.Nome.TrimEnd()
                })
                .ToList(),
            FiliaisInconsistenciasCadastro = filiaisInconsistenciasCadastro,
        });
    }

    /// <summary>
    /// Finds the requested branches that have unresolved inconsistencies for the period, e.g. Mes 3
    /// and Ano 2024 match Periodo "03/2024". Distinct collapses repeated rows for the same branch
    /// and name into one.
    /// </summary>
    private static List<Filial> _ObterFiliaisInconsistenciasCadastro(
        Input input,
        EnterpriseDBContext dbContext)
    {
        var lista = dbContext.ControleCreditoIcmsAtivoPermanenteInconsistencias
            .Join(
                dbContext.Filiais,
                a => a.CodigoFilial,
                b => b.CodigoFilial,
                (a, b) => new { ControleCreditoIcmsAtivoPermanenteInconsistencia = a, Filial = b })
            .Where(p => input.CodigosFiliais.Contains(p.ControleCreditoIcmsAtivoPermanenteInconsistencia.CodigoFilial))
            .Where(p => p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Periodo ==
                        $"{input.Mes:00}/{input.Ano:0000}")
            .Where(p => p.ControleCreditoIcmsAtivoPermanenteInconsistencia.Resolvida == false)
            .Select(p => new Filial
            {
                CodigoFilial = p.ControleCreditoIcmsAtivoPermanenteInconsistencia.CodigoFilial,
                Nome = p.Filial.Nome.TrimEnd(),
            })
            .Distinct()
            .ToList()
        ;

        return lista;
    }

    /// <summary>
    /// Marks a branch's control record as processed, stamps it with the database time and the user,
    /// and adds a history row whose text depends on Reprocessar.
    /// </summary>
    private static void _DefinirCiapProcessado(
        ControleCreditoIcmsAtivoPermanente ciap,
        Input input,
        EnterpriseDBContext dbContext,
        IObterDataHoraBD obterDataHoraBD)
    {
        ciap.Processado = true;
        ciap.DataHoraProcessamento = obterDataHoraBD.Executar(dbContext);
        ciap.UsuarioOid = input.UsuarioOid;

        dbContext.ControleCreditoIcmsAtivoPermanenteHistorico.Add(
            new ControleCreditoIcmsAtivoPermanenteHistorico()
            {
                Periodo = $"{input.Mes:00}/{input.Ano:0000}",
                CodigoFilial = ciap.CodigoFilial,
                CiapOid = ciap.Oid,
                Historico = input.Reprocessar
                    ? "Realizado o reprocessamento do CIAP pelo Gerenciador CIAP"
                    : "Realizado o processamento do CIAP pela rotina de processamento automático",
                AtualizadoEm = obterDataHoraBD.Executar(dbContext),
                UsuarioOid = input.UsuarioOid,
            });
    }
}
