/*
 * Recomputes which CIAP registration problems one automatically created fixed-asset record has
 * now, and reconciles them with the unresolved problems already stored for the given month and
 * year. Executar validates the input before any transaction starts. It then opens a transaction in
 * which _ContinuarAposValidacoes loads the asset through a left-joined query and builds its
 * current problems with _ObterInconsistenciasAtuais, which consults the injected
 * account-definition services through cached lookup delegates. Stored rows are compared with the
 * current problems by CodigoInconsistencia: rows no longer found are marked resolved, matching
 * rows are touched, and unmatched current problems are inserted. The three groups are reloaded
 * through IBuscarInconsistenciasCiap for the result, and an exception rolls back and becomes a
 * failed ResultadoOperacao.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.AtivoFixo
{
    /// <summary>
    /// Holds no instance state: every helper is static, and the lookup delegates are static
    /// readonly fields shared by all instances and calls.
    /// </summary>
    public class VerificarInconsistenciasCadastroAutomaticoPatrimonio : IVerificarInconsistenciasCadastroAutomaticoPatrimonio
    {
        /// <summary>
        /// ControlePatrimonio selects the asset, and UsuarioOid is stamped on every row touched.
        /// Mes and Ano form the Periodo key as a two-digit month, a slash and a four-digit year, so
        /// Mes 3 begins with "03/".
        /// </summary>
        public record Input
        {
            public int ControlePatrimonio { get; set; }
            public int UsuarioOid { get; set; }
            public int Mes { get; set; }
            public int Ano { get; set; }
        }

        /// <summary>
        /// Processou is true on every successful path. The three lists stay null when neither
        /// stored nor current problems exist. Otherwise each list holds the reloaded view of its
        /// group, or an empty list when that group is empty.
        /// </summary>
        public record Output
        {
            public bool Processou { get; set; }
            public List<BuscarInconsistenciasCiap.OutputItem> Resolvidas { get; set; }
            public List<BuscarInconsistenciasCiap.OutputItem> Persistentes { get; set; }
            public List<BuscarInconsistenciasCiap.OutputItem> Novas { get; set; }
        }

        /// <summary>
        /// A flattened projection of one asset row plus optional invoice-derived data. It is used
        /// only to decide which fields count as missing and to fill the key columns of newly
        /// inserted problem rows.
        /// </summary>
        private record CadastroItemAtivoFixo
        {
            public string CodigoPatrimonio { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public string IdentificacaoItem { get; set; }
            public int? TipoBemOid { get; set; }
            public int? PropriedadeOid { get; set; }
            public int? LocalFisicoOid { get; set; }
            public string NumeroNotaFiscal { get; set; }
            public string NomeFornecedor { get; set; }
            public decimal? QuantidadeAdquirida { get; set; }
            public decimal? ValorAquisicao { get; set; }
            public int NumeroParcelasCiap { get; set; }
            public decimal ValorIcms { get; set; }
            public int? PlanoContaContabilOid { get; set; }
            public int? ContaPlanoContaContabilOid { get; set; }
            public int? PlanoContaGerencialOid { get; set; }
            public int? ContaPlanoContaGerencialOid { get; set; }
            public int? ContaCreditoCiapOid { get; set; }
            public int? ContaDebitoCiapOid { get; set; }
            public CreditoIcmsAtivoPermanenteFlagCriacao? FlagCriacao { get; set; }
            public string CodigoFilial { get; set; }
            public int NumeroOrdem { get; set; }
            public int Sequencial { get; set; }
            /// <summary>
            /// Nullable in the projection even though the query filters on an int value; it is
            /// copied into the ControlePatrimonio column of new problem rows.
            /// </summary>
            public int? ControlePatrimonio { get; set; }
            /// <summary>
            /// Null unless the asset's invoice, that invoice's branch and its TPO were all found by
            /// the join. When it is null, the account checks skip the configuration lookups and
            /// report the plain "not filled" problem.
            /// </summary>
            public NotaFiscalEntrada NotaFiscalEntrada { get; set; }
        }

        /// <summary>
        /// Carries the ids of the matched TPO and branch, which are fed to the account-definition
        /// services, and the TPO mask shown in configuration-error messages.
        /// </summary>
        private record NotaFiscalEntrada
        {
            public int TpoOid { get; set; }
            public int FilialOid { get; set; }
            public string HierarquiaMascara { get; set; }
        }

        /// <summary>
        /// Validation runs before BeginTransaction, so a rejected input returns its error without
        /// touching the transaction context. Every later read, the row updates, the inserts and the
        /// reload of the output lists happen inside the transaction. Commit runs only after the
        /// Output is fully built.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext,
            IObterDataHoraBD obterDataHoraBD, IDefinirPlanoContaContabil definirPlanoContaContabil, IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial, IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap, IDefinirContaDebitoCiap definirContaDebitoCiap, IBuscarInconsistenciasCiap buscarInconsistenciasCiap)
        {
            try
            {
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                // Must come before _ContinuarAposValidacoes, because the changes made by its
                // SaveChanges and the reload queries belong to this transaction.
                transactionContext.BeginTransaction(dbContext);
                ResultadoOperacao<Output> resultadoOperacao = ResultadoOperacao<Output>.Sucesso(
                    _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD, definirPlanoContaContabil, definirContaPlanoContaContabil,
                        definirPlanoContaGerencial, definirContaPlanoContaGerencial, definirContaCreditoCiap, definirContaDebitoCiap, buscarInconsistenciasCiap));
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception excecao)
            {
                // Any exception thrown inside the try ends here, including one from Commit. The
                // exception is converted into a failed result by ObterResultadoOperacaoParaExcecao
                // instead of being rethrown.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        /// <summary>
        /// Returns false and sets erroSistema when any rule fails; on success it returns true with
        /// erroSistema set to null.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
        {
            // The lookup rules follow the ControlePatrimonio > 0 rule. The flag rule reads
            // FlagCriacao from the same lookup, made with the same (ControlePatrimonio, dbContext)
            // tuple that _ContinuarAposValidacoes uses later. UsuarioOid must be exactly 1 or
            // above 7, so 1 and 8 pass while 0 and 5 fail. Ano must be positive and print with
            // four digits, so 999 and 12345 fail. Mes must lie from 1 to 12.
            ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p is not null, "Dados de entrada inválidos.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Adicionar(p => p.ControlePatrimonio > 0, p => "Campo \"ControlePatrimonio\" é obrigatório.")
                .Adicionar(p => _ObterDadosCadastroItemAtivoFixo((p.ControlePatrimonio, dbContext)) is not null, p => $"Patrimônio não encontrado para o controle [{p.ControlePatrimonio}].")
                .Adicionar(p => _ObterDadosCadastroItemAtivoFixo((p.ControlePatrimonio, dbContext)).FlagCriacao == CreditoIcmsAtivoPermanenteFlagCriacao.Automatico, "Patrimônio não foi cadastrado automaticamente.")
                .Adicionar(p => p.Ano > 0, "Informe o ano.")
                .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
                .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
                .Executar();
            // A failed rule becomes error code E000A, whose text ObterMensagemErro builds by
            // substituting the pipeline's message for the "%mensagem" placeholder.
            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    })
                };
                return false;
            }

            // The out parameter must be assigned on every path; null tells Executar that
            // validation passed.
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Runs inside the transaction Executar opened. It compares the problems found now with the
        /// open rows stored for the period, writes the changes with a single SaveChanges, and
        /// returns the three groups.
        /// </summary>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD,
            IDefinirPlanoContaContabil definirPlanoContaContabil, IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial, IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap, IDefinirContaDebitoCiap definirContaDebitoCiap, IBuscarInconsistenciasCiap buscarInconsistenciasCiap)
        {
            // Uses the same lookup tuple as validation, which has already rejected a missing
            // record or one that was not created automatically.
            CadastroItemAtivoFixo cadastroItemAtivoFixo = _ObterDadosCadastroItemAtivoFixo((input.ControlePatrimonio, dbContext));
            // The current problems are built in memory only; none of them is attached to dbContext
            // until it is classified as new below.
            List<ControleCreditoIcmsAtivoPermanenteInconsistencia> inconsistenciasAtuais = _ObterInconsistenciasAtuais(cadastroItemAtivoFixo, dbContext,
                definirPlanoContaContabil, definirContaPlanoContaContabil, definirPlanoContaGerencial, definirContaPlanoContaGerencial, definirContaCreditoCiap, definirContaDebitoCiap);
            // Selects stored rows for this period and asset that are still open; a null Resolvida
            // counts as open, just like false. Periodo uses the same format that is written for
            // new rows below, so the two sides match.
            List<ControleCreditoIcmsAtivoPermanenteInconsistencia> inconsistenciasAnteriores = dbContext.ControleCreditoIcmsAtivoPermanenteInconsistencias
                .Where(p => p.Periodo == $"{input.Mes:00}/{input.Ano:0000}")
                .Where(p => p.ControlePatrimonio == cadastroItemAtivoFixo.ControlePatrimonio)
                .Where(p => p.Resolvida == null || p.Resolvida == false).ToList();
            // With nothing stored and nothing found, no row changes, SaveChanges is skipped and
            // the Output lists stay null.
            if (inconsistenciasAnteriores.Count > 0 || inconsistenciasAtuais.Count > 0)
            {
                // A single database timestamp is taken for all rows touched in this run.
                DateTime horaAtualBD = obterDataHoraBD.Executar(dbContext);
                // Matching uses CodigoInconsistencia only, so a problem moving between its "not
                // filled" and "configuration error" codes counts as one resolved and one new. For
                // example, with stored {A, B} and current {B, C}, A is resolved, B persists and C
                // is new. These queries are deferred and run again when the Output is built, over
                // the same unchanged lists, so they yield the same items.
                IEnumerable<ControleCreditoIcmsAtivoPermanenteInconsistencia> inconsistenciasAnterioresResolvidas = inconsistenciasAnteriores.Where(p => !inconsistenciasAtuais.Any(q => q.CodigoInconsistencia == p.CodigoInconsistencia));
                foreach (ControleCreditoIcmsAtivoPermanenteInconsistencia item in inconsistenciasAnterioresResolvidas)
                {
                    item.Resolvida = true;
                    item.AtualizadoEm = horaAtualBD;
                    item.UsuarioOid = input.UsuarioOid;
                }
                // Persistent rows keep their stored code and text; only the timestamp and user
                // change, and the freshly built message is not copied over.
                IEnumerable<ControleCreditoIcmsAtivoPermanenteInconsistencia> inconsistenciasAtuaisPersistentes = inconsistenciasAnteriores.Where(p => inconsistenciasAtuais.Any(q => q.CodigoInconsistencia == p.CodigoInconsistencia));
                foreach (ControleCreditoIcmsAtivoPermanenteInconsistencia item in inconsistenciasAtuaisPersistentes)
                {
                    item.AtualizadoEm = horaAtualBD;
                    item.UsuarioOid = input.UsuarioOid;
                }
                // New rows get their key columns here because _CriarInconsistencia filled only the
                // code and the text.
                IEnumerable<ControleCreditoIcmsAtivoPermanenteInconsistencia> inconsistenciasAtuaisNovas = inconsistenciasAtuais.Where(p => !inconsistenciasAnteriores.Any(q => q.CodigoInconsistencia == p.CodigoInconsistencia));
                foreach (ControleCreditoIcmsAtivoPermanenteInconsistencia item in inconsistenciasAtuaisNovas)
                {
                    item.Periodo = $"{input.Mes:00}/{input.Ano:0000}";
                    item.CodigoFilial = cadastroItemAtivoFixo.CodigoFilial;
                    item.NumeroOrdem = cadastroItemAtivoFixo.NumeroOrdem;
                    // Sequencial is padded to five digits, so 42 becomes "00042".
                    item.Item = $"{cadastroItemAtivoFixo.Sequencial:00000}";
                    item.ControlePatrimonio = cadastroItemAtivoFixo.ControlePatrimonio;
                    item.AtualizadoEm = horaAtualBD;
                    item.UsuarioOid = input.UsuarioOid;
                    dbContext.ControleCreditoIcmsAtivoPermanenteInconsistencias.Add(item);
                }
                // One SaveChanges writes the updates and the inserts together. The Id of each new
                // row is read only afterwards, when the Output lists are built.
                dbContext.SaveChanges();

                // Each non-empty group is reloaded by id through IBuscarInconsistenciasCiap with
                // the same dbContext, inside the open transaction. An empty group gets an empty
                // list without a call. When the service reference is null, the null-conditional
                // chain yields null for a non-empty group.
                return new Output
                {
                    Processou = true,
                    Resolvidas = inconsistenciasAnterioresResolvidas.Any() ? buscarInconsistenciasCiap?.Executar(new BuscarInconsistenciasCiap.Input { Ids = inconsistenciasAnterioresResolvidas.Select(p => p.Id).ToList() }, dbContext).RBang().Inconsistencias : new List<BuscarInconsistenciasCiap.OutputItem>(),
                    Persistentes = inconsistenciasAtuaisPersistentes.Any() ? buscarInconsistenciasCiap?.Executar(new BuscarInconsistenciasCiap.Input { Ids = inconsistenciasAtuaisPersistentes.Select(p => p.Id).ToList() }, dbContext).RBang().Inconsistencias : new List<BuscarInconsistenciasCiap.OutputItem>(),
                    Novas = inconsistenciasAtuaisNovas.Any() ? buscarInconsistenciasCiap?.Executar(new BuscarInconsistenciasCiap.Input { Ids = inconsistenciasAtuaisNovas.Select(p => p.Id).ToList() }, dbContext).RBang().Inconsistencias : new List<BuscarInconsistenciasCiap.OutputItem>()
                };
            }

            // Reached only when there was neither a stored open row nor a current problem to
            // compare.
            return new Output
            {
                Processou = true
            };
        }

        /// <summary>
        /// Loads one asset by ControlePatrimonio through three left joins: invoices by NumeroOrdem,
        /// then branches by the invoice's CodigoFilial, then TPOs whose HierarquiaNumero equals the
        /// invoice's TPO. The inputs, including the dbContext, are packed into one tuple because
        /// MemoizeOneArgument takes a single argument. Returns null when no asset matches, and
        /// FirstOrDefault keeps only the first row when several joined rows exist.
        /// </summary>
        private static readonly Func<(int ControlePatrimonio, EnterpriseDBContext DbContext), CadastroItemAtivoFixo> _ObterDadosCadastroItemAtivoFixo = new MemoizeOneArgument<(int, EnterpriseDBContext), CadastroItemAtivoFixo>(p =>
        {
            (int controlePatrimonio, EnterpriseDBContext dbContext) = p;
            // Each GroupJoin followed by SelectMany with DefaultIfEmpty keeps the asset row when
            // the right side has no match. The nested NotaFiscalEntrada is built only when
            // invoice, branch and TPO were all found.
            return dbContext.CadastroItensAtivoFixo.GroupJoin(dbContext.NotasFiscaisEntradas, a => a.NumeroOrdem, b => b.NumeroOrdem, (a, b) => new { CadastroItemAtivoFixo = a, NotaFiscalEntrada = b })
                .SelectMany(p => p.NotaFiscalEntrada.DefaultIfEmpty(), (a, b) => new { a.CadastroItemAtivoFixo, NotaFiscalEntrada = b })
                .GroupJoin(dbContext.Filiais, a => a.NotaFiscalEntrada.CodigoFilial, b => b.CodigoFilial, (a, b) => new { a.CadastroItemAtivoFixo, a.NotaFiscalEntrada, Filial = b })
                .SelectMany(p => p.Filial.DefaultIfEmpty(), (a, b) => new { a.CadastroItemAtivoFixo, a.NotaFiscalEntrada, Filial = b })
                .GroupJoin(dbContext.TPOs, a => a.NotaFiscalEntrada.TPO, b => b.HierarquiaNumero, (a, b) => new { a.CadastroItemAtivoFixo, a.NotaFiscalEntrada, a.Filial, Tpo = b })
                .SelectMany(p => p.Tpo.DefaultIfEmpty(), (a, b) => new { a.CadastroItemAtivoFixo, a.NotaFiscalEntrada, a.Filial, Tpo = b })
                .Where(p => p.CadastroItemAtivoFixo.ControlePatrimonio == controlePatrimonio)
                .Select(p => new CadastroItemAtivoFixo
                {
                    CodigoPatrimonio = p.CadastroItemAtivoFixo.CodigoPatrimonio,
                    CodigoProduto = p.CadastroItemAtivoFixo.CodigoProduto,
                    Descricao = p.CadastroItemAtivoFixo.Descricao,
                    IdentificacaoItem = p.CadastroItemAtivoFixo.IdentificacaoItem,
                    TipoBemOid = p.CadastroItemAtivoFixo.TipoBemOid,
                    PropriedadeOid = p.CadastroItemAtivoFixo.PropriedadeOid,
                    LocalFisicoOid = p.CadastroItemAtivoFixo.LocalFisicoOid,
                    NumeroNotaFiscal = p.CadastroItemAtivoFixo.NumeroNotaFiscal,
                    NomeFornecedor = p.CadastroItemAtivoFixo.NomeFornecedor,
                    QuantidadeAdquirida = p.CadastroItemAtivoFixo.QuantidadeAdquirida,
                    ValorAquisicao = p.CadastroItemAtivoFixo.ValorAquisicao,
                    NumeroParcelasCiap = p.CadastroItemAtivoFixo.NumeroParcelasCiap,
                    ValorIcms = p.CadastroItemAtivoFixo.ValorIcms,
                    PlanoContaContabilOid = p.CadastroItemAtivoFixo.PlanoContaContabilOid,
                    ContaPlanoContaContabilOid = p.CadastroItemAtivoFixo.ContaPlanoContaContabilOid,
                    PlanoContaGerencialOid = p.CadastroItemAtivoFixo.PlanoContaGerencialOid,
                    ContaPlanoContaGerencialOid = p.CadastroItemAtivoFixo.ContaPlanoContaGerencialOid,
                    ContaCreditoCiapOid = p.CadastroItemAtivoFixo.ContaCreditoCiapOid,
                    ContaDebitoCiapOid = p.CadastroItemAtivoFixo.ContaDebitoCiapOid,
                    FlagCriacao = p.CadastroItemAtivoFixo.FlagCriacao,
                    CodigoFilial = p.CadastroItemAtivoFixo.CodigoFilial,
                    NumeroOrdem = p.CadastroItemAtivoFixo.NumeroOrdem,
                    Sequencial = p.CadastroItemAtivoFixo.Sequencial,
                    ControlePatrimonio = p.CadastroItemAtivoFixo.ControlePatrimonio,
                    NotaFiscalEntrada = p.NotaFiscalEntrada == null || p.Tpo == null || p.Filial == null ? null : new NotaFiscalEntrada
                    {
                        TpoOid = p.Tpo.Oid,
                        FilialOid = p.Filial.Oid,
                        HierarquiaMascara = p.Tpo.HierarquiaMascara
                    }
                }).FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Resolves the accounting plan for a TPO and branch pair through
        /// IDefinirPlanoContaContabil, with the service instance as part of the tuple key. The
        /// accounting-account, CIAP credit and CIAP debit checks all call it with the same TpoOid
        /// and FilialOid.
        /// </summary>
        private static readonly Func<(int TpoOid, int FilialOid, EnterpriseDBContext DbContext, IDefinirPlanoContaContabil DefinirPlanoContaContabil), DefinirPlanoContaContabil.Output> _DefinirPlanoContaContabil = new MemoizeOneArgument<(int, int, EnterpriseDBContext, IDefinirPlanoContaContabil), DefinirPlanoContaContabil.Output>(p =>
        {
            (int tpoOid, int filialOid, EnterpriseDBContext dbContext, IDefinirPlanoContaContabil definirPlanoContaContabil) = p;
            DefinirPlanoContaContabil.Input input = new()
            {
                TpoOid = tpoOid,
                FilialOid = filialOid
            };
            DefinirPlanoContaContabil.Output output = definirPlanoContaContabil.Executar(input, dbContext).RBang();
            return output;
        }).Memoize();

        /// <summary>
        /// Resolves the accounting account within a given plan. It returns null without calling the
        /// service when no plan output is passed, and the plan output object itself is part of the
        /// key.
        /// </summary>
        private static readonly Func<(int TpoOid, int FilialOid, DefinirPlanoContaContabil.Output DefinirPlanoContaContabilOutput, EnterpriseDBContext DbContext, IDefinirContaPlanoContaContabil DefinirContaPlanoContaContabil), DefinirContaPlanoContaContabil.Output> _DefinirContaPlanoContaContabil = new MemoizeOneArgument<(int, int, DefinirPlanoContaContabil.Output, EnterpriseDBContext, IDefinirContaPlanoContaContabil), DefinirContaPlanoContaContabil.Output>(p =>
        {
            (int tpoOid, int filialOid, DefinirPlanoContaContabil.Output definirPlanoContaContabilOutput, EnterpriseDBContext dbContext, IDefinirContaPlanoContaContabil definirContaPlanoContaContabil) = p;
            // The caller already skips this delegate when the plan is null, so this guard only
            // matters for other callers.
            if (definirPlanoContaContabilOutput is not null)
            {
                DefinirContaPlanoContaContabil.Input input1 = new()
                {
                    TpoOid = tpoOid,
                    FilialOid = filialOid,
                    PlanoContaContabilOid = definirPlanoContaContabilOutput.Oid
                };
                DefinirContaPlanoContaContabil.Output output1 = definirContaPlanoContaContabil.Executar(input1, dbContext).RBang();
                return output1;
            }
            return null;
        }).Memoize();

        /// <summary>
        /// The managerial plan depends only on the branch.
        /// </summary>
        private static readonly Func<(int FilialOid, EnterpriseDBContext DbContext, IDefinirPlanoContaGerencial DefinirPlanoContaGerencial), DefinirPlanoContaGerencial.Output> _DefinirPlanoContaGerencial = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirPlanoContaGerencial), DefinirPlanoContaGerencial.Output>(p =>
        {
            (int filialOid, EnterpriseDBContext dbContext, IDefinirPlanoContaGerencial definirPlanoContaGerencial) = p;
            DefinirPlanoContaGerencial.Input input = new()
            {
                FilialOid = filialOid
            };
            DefinirPlanoContaGerencial.Output output = definirPlanoContaGerencial.Executar(input, dbContext).RBang();
            return output;
        }).Memoize();

        /// <summary>
        /// The managerial account depends only on the TPO, not on the plan; the caller compares its
        /// PlanoContasOid with the plan's Oid to detect a mismatch.
        /// </summary>
        private static readonly Func<(int TpoOid, EnterpriseDBContext DbContext, IDefinirContaPlanoContaGerencial DefinirContaPlanoContaGerencial), DefinirContaPlanoContaGerencial.Output> _DefinirContaPlanoContaGerencial = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirContaPlanoContaGerencial), DefinirContaPlanoContaGerencial.Output>(p =>
        {
            (int tpoOid, EnterpriseDBContext dbContext, IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial) = p;
            DefinirContaPlanoContaGerencial.Input input = new()
            {
                TpoOid = tpoOid
            };
            DefinirContaPlanoContaGerencial.Output output = definirContaPlanoContaGerencial.Executar(input, dbContext).RBang();
            return output;
        }).Memoize();

        /// <summary>
        /// The CIAP credit account comes from the TPO alone; the caller checks whether it belongs
        /// to the accounting plan of the same TPO and branch.
        /// </summary>
        private static readonly Func<(int TpoOid, EnterpriseDBContext DbContext, IDefinirContaCreditoCiap DefinirContaCreditoCiap), DefinirContaCreditoCiap.Output> _DefinirContaCreditoCiap = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirContaCreditoCiap), DefinirContaCreditoCiap.Output>(p =>
        {
            (int tpoOid, EnterpriseDBContext dbContext, IDefinirContaCreditoCiap definirContaCreditoCiap) = p;
            DefinirContaCreditoCiap.Input input = new()
            {
                TpoOid = tpoOid
            };
            DefinirContaCreditoCiap.Output output = definirContaCreditoCiap.Executar(input, dbContext).RBang();
            return output;
        }).Memoize();

        /// <summary>
        /// The CIAP debit account comes from the TPO alone and is checked against the accounting
        /// plan in the same way as the credit account.
        /// </summary>
        private static readonly Func<(int TpoOid, EnterpriseDBContext DbContext, IDefinirContaDebitoCiap DefinirContaDebitoCiap), DefinirContaDebitoCiap.Output> _DefinirContaDebitoCiap = new MemoizeOneArgument<(int, EnterpriseDBContext, IDefinirContaDebitoCiap), DefinirContaDebitoCiap.Output>(p =>
        {
            (int tpoOid, EnterpriseDBContext dbContext, IDefinirContaDebitoCiap definirContaDebitoCiap) = p;
            DefinirContaDebitoCiap.Input input = new()
            {
                TpoOid = tpoOid
            };
            DefinirContaDebitoCiap.Output output = definirContaDebitoCiap.Executar(input, dbContext).RBang();
            return output;
        }).Memoize();

        /// <summary>
        /// Each check adds at most one problem. For the four account fields, the message reports
        /// either a configuration conflict or plain absence, never both. Oid fields count as
        /// unfilled when they have no value or a value of 7 or less, so 7 is unfilled and 8 is
        /// filled. Nullable amounts count as unfilled when they are null or zero.
        /// </summary>
        private static List<ControleCreditoIcmsAtivoPermanenteInconsistencia> _ObterInconsistenciasAtuais(CadastroItemAtivoFixo cadastroItemAtivoFixo, EnterpriseDBContext dbContext,
            IDefinirPlanoContaContabil definirPlanoContaContabil, IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial, IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap, IDefinirContaDebitoCiap definirContaDebitoCiap)
        {
            // The list is returned to the caller, which alone decides which of these objects are
            // inserted.
            List<ControleCreditoIcmsAtivoPermanenteInconsistencia> inconsistencias = new();

            /********************
             * Campos obrigatórios.
             ********************/

            if (string.IsNullOrWhiteSpace(cadastroItemAtivoFixo.CodigoPatrimonio))
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.CodigoNaoPreenchido, "Campo \"Código\" não preenchido."));
            if (string.IsNullOrWhiteSpace(cadastroItemAtivoFixo.CodigoProduto))
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.CodigoTextoPadraoNaoPreenchido, "Campo \"Código Texto Padrão\" não preenchido."));
            if (string.IsNullOrWhiteSpace(cadastroItemAtivoFixo.Descricao))
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.DescricaoNaoPreenchido, "Campo \"Descrição\" não preenchido."));
            if (string.IsNullOrWhiteSpace(cadastroItemAtivoFixo.IdentificacaoItem))
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.IdentificacaoItemNaoPreenchido, "Campo \"Identificação do Item\" não preenchido."));
            // Reports only a missing or low id; it does not check whether the referenced record
            // exists.
            if (!cadastroItemAtivoFixo.TipoBemOid.HasValue || cadastroItemAtivoFixo.TipoBemOid.Value <= 7)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.TipoBemNaoPreenchido, "Campo \"Tipo de Bem\" não preenchido."));
            if (!cadastroItemAtivoFixo.PropriedadeOid.HasValue || cadastroItemAtivoFixo.PropriedadeOid.Value <= 7)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.PropriedadeNaoPreenchido, "Campo \"Propriedade\" não preenchido."));
            if (!cadastroItemAtivoFixo.LocalFisicoOid.HasValue || cadastroItemAtivoFixo.LocalFisicoOid.Value <= 7)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.LocalFisicoNaoPreenchido, "Campo \"Local Físico\" não preenchido."));
            if (string.IsNullOrWhiteSpace(cadastroItemAtivoFixo.NumeroNotaFiscal))
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.NumeroNotaFiscalNaoPreenchido, "Campo \"Número da Nota Fiscal\" não preenchido."));
            if (string.IsNullOrWhiteSpace(cadastroItemAtivoFixo.NomeFornecedor))
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.FornecedorNaoPreenchido, "Campo \"Fornecedor\" não preenchido."));
            // Only zero counts as empty here; a negative quantity or acquisition value passes.
            if (!cadastroItemAtivoFixo.QuantidadeAdquirida.HasValue || cadastroItemAtivoFixo.QuantidadeAdquirida.Value == 0)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.QuantidadeNaoPreenchido, "Campo \"Quantidade\" não preenchido."));
            if (!cadastroItemAtivoFixo.ValorAquisicao.HasValue || cadastroItemAtivoFixo.ValorAquisicao.Value == 0)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ValorAquisicaoNaoPreenchido, "Campo \"Valor de Aquisição\" não preenchido."));
            // NumeroParcelasCiap and ValorIcms are not nullable, so only zero counts as unfilled
            // and a negative value passes.
            if (cadastroItemAtivoFixo.NumeroParcelasCiap == 0)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.NumeroMesesAproveitamentoCreditoIcmsNaoPreenchido, "Campo \"Nº meses para aproveitamento de crédito de ICMS\" não preenchido."));
            if (cadastroItemAtivoFixo.ValorIcms == 0)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.IcmsOperacoesPropriasNaoPreenchido, "Campo \"ICMS Operações Próprias\" não preenchido."));
            if (!cadastroItemAtivoFixo.PlanoContaContabilOid.HasValue || cadastroItemAtivoFixo.PlanoContaContabilOid.Value <= 7)
                inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.PlanoContabilNaoPreenchido, "Campo \"Plano Contábil\" não preenchido."));
            // The account-definition services are consulted only to choose the message; the
            // problem is reported either way.
            if (!cadastroItemAtivoFixo.ContaPlanoContaContabilOid.HasValue || cadastroItemAtivoFixo.ContaPlanoContaContabilOid.Value <= 7)
            {
                NotaFiscalEntrada notaFiscalEntrada = cadastroItemAtivoFixo.NotaFiscalEntrada;
                DefinirContaPlanoContaContabil.Output definirContaPlanoContaContabilOutput = null;
                if (notaFiscalEntrada is not null)
                {
                    DefinirPlanoContaContabil.Output definirPlanoContaContabilOutput = _DefinirPlanoContaContabil((notaFiscalEntrada.TpoOid, notaFiscalEntrada.FilialOid, dbContext, definirPlanoContaContabil));
                    if (definirPlanoContaContabilOutput is not null)
                        definirContaPlanoContaContabilOutput = _DefinirContaPlanoContaContabil((notaFiscalEntrada.TpoOid, notaFiscalEntrada.FilialOid, definirPlanoContaContabilOutput, dbContext, definirContaPlanoContaContabil));
                }
                // Reports a configuration error only when the configured account's
                // TipoContaAtivoFixo is neither Imobilizacao nor Outros. A configured account of
                // either type, or no configured account at all, gives the plain "not filled"
                // problem.
                if (definirContaPlanoContaContabilOutput is not null && definirContaPlanoContaContabilOutput.TipoContaAtivoFixo is not TipoContaAtivoFixo.Imobilizacao and not TipoContaAtivoFixo.Outros)
                    inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaContabilErroConfiguracao,
                        $"Campo \"Conta Contábil\" não preenchido. A Conta Contábil \"{definirContaPlanoContaContabilOutput.Nome}\" informada na configuração \"{definirContaPlanoContaContabilOutput.FonteValor}\" do TPO {notaFiscalEntrada.HierarquiaMascara} não é do Ativo Fixo."));
                else
                    inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaContabilNaoPreenchido, "Campo \"Conta Contábil\" não preenchido."));
            }
            // Checked only when the managerial plan id is above 7. A null plan reads as 0 through
            // GetValueOrDefault and skips the whole check.
            if (cadastroItemAtivoFixo.PlanoContaGerencialOid.GetValueOrDefault() > 7 &&
                (!cadastroItemAtivoFixo.ContaPlanoContaGerencialOid.HasValue || cadastroItemAtivoFixo.ContaPlanoContaGerencialOid.Value <= 7))
            {
                bool erroConfiguracao = false;
                NotaFiscalEntrada notaFiscalEntrada = cadastroItemAtivoFixo.NotaFiscalEntrada;
                if (notaFiscalEntrada is not null)
                {
                    DefinirPlanoContaGerencial.Output definirPlanoContaGerencialOutput = _DefinirPlanoContaGerencial((notaFiscalEntrada.FilialOid, dbContext, definirPlanoContaGerencial));
                    if (definirPlanoContaGerencialOutput is not null)
                    {
                        DefinirContaPlanoContaGerencial.Output definirContaPlanoContaGerencialOutput = _DefinirContaPlanoContaGerencial((notaFiscalEntrada.TpoOid, dbContext, definirContaPlanoContaGerencial));
                        // Reports a conflict when the TPO's managerial account has a
                        // PlanoContasOid different from the branch plan's Oid. A missing account
                        // or plan output leaves erroConfiguracao false and falls through to the
                        // plain problem.
                        if (definirContaPlanoContaGerencialOutput is not null && definirContaPlanoContaGerencialOutput.PlanoContasOid != definirPlanoContaGerencialOutput.Oid)
                        {
                            inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaGerencialErroConfiguracao,
                                $"Campo \"Conta Gerencial\" não preenchido. A Conta Gerencial \"{definirContaPlanoContaGerencialOutput.Nome}\" informada na configuração \"Ativo Fixo - Conta Gerencial\" do TPO {notaFiscalEntrada.HierarquiaMascara} não pertence ao Plano Gerencial \"{definirPlanoContaGerencialOutput.Nome}\"."));
                            erroConfiguracao = true;
                        }
                    }
                }
                // Adds exactly one of the two codes for this field.
                if (!erroConfiguracao)
                    inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaGerencialNaoPreenchido, "Campo \"Conta Gerencial\" não preenchido."));
            }
            // Compares the CIAP credit account with the accounting plan of the same TPO and
            // branch, using the same plan lookup as the accounting-account check.
            if (!cadastroItemAtivoFixo.ContaCreditoCiapOid.HasValue || cadastroItemAtivoFixo.ContaCreditoCiapOid.Value <= 7)
            {
                bool erroConfiguracao = false;
                NotaFiscalEntrada notaFiscalEntrada = cadastroItemAtivoFixo.NotaFiscalEntrada;
                if (notaFiscalEntrada is not null)
                {
                    DefinirPlanoContaContabil.Output definirPlanoContaContabilOutput = _DefinirPlanoContaContabil((notaFiscalEntrada.TpoOid, notaFiscalEntrada.FilialOid, dbContext, definirPlanoContaContabil));
                    if (definirPlanoContaContabilOutput is not null)
                    {
                        DefinirContaCreditoCiap.Output definirContaCreditoCiapOutput = _DefinirContaCreditoCiap((notaFiscalEntrada.TpoOid, dbContext, definirContaCreditoCiap));
                        // Reports a conflict only when both outputs exist and the account's plan
                        // differs; any other outcome yields the plain "not filled" problem.
                        if (definirContaCreditoCiapOutput is not null && definirContaCreditoCiapOutput.PlanoContasOid != definirPlanoContaContabilOutput.Oid)
                        {
                            inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaContabilCiapCreditoErroConfiguracao,
                                $"Campo \"Conta Contábil CIAP (Crédito)\" não preenchido. A Conta Contábil \"{definirContaCreditoCiapOutput.Nome}\" informada na configuração \"Ativo Fixo - Conta Contábil CIAP (Crédito)\" do TPO {notaFiscalEntrada.HierarquiaMascara} não pertence ao Plano Contábil \"{definirPlanoContaContabilOutput.Nome}\"."));
                            erroConfiguracao = true;
                        }
                    }
                }
                if (!erroConfiguracao)
                    inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaContabilCiapCreditoNaoPreenchido, "Campo \"Conta Contábil CIAP (Crédito)\" não preenchido."));
            }
            // Handled the same way as the credit account, but through the debit-account service
            // and with the debit codes.
            if (!cadastroItemAtivoFixo.ContaDebitoCiapOid.HasValue || cadastroItemAtivoFixo.ContaDebitoCiapOid.Value <= 7)
            {
                bool erroConfiguracao = false;
                NotaFiscalEntrada notaFiscalEntrada = cadastroItemAtivoFixo.NotaFiscalEntrada;
                if (notaFiscalEntrada is not null)
                {
                    DefinirPlanoContaContabil.Output definirPlanoContaContabilOutput = _DefinirPlanoContaContabil((notaFiscalEntrada.TpoOid, notaFiscalEntrada.FilialOid, dbContext, definirPlanoContaContabil));
                    if (definirPlanoContaContabilOutput is not null)
                    {
                        DefinirContaDebitoCiap.Output definirContaDebitoCiapOutput = _DefinirContaDebitoCiap((notaFiscalEntrada.TpoOid, dbContext, definirContaDebitoCiap));
                        // Reports a conflict only when both outputs exist and the debit account's
                        // PlanoContasOid differs from the plan's Oid.
                        if (definirContaDebitoCiapOutput is not null && definirContaDebitoCiapOutput.PlanoContasOid != definirPlanoContaContabilOutput.Oid)
                        {
                            inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaContabilCiapDebitoErroConfiguracao,
                                $"Campo \"Conta Contábil CIAP (Débito)\" não preenchido. A Conta Contábil \"{definirContaDebitoCiapOutput.Nome}\" informada na configuração \"Ativo Fixo - Conta Contábil CIAP (Débito)\" do TPO {notaFiscalEntrada.HierarquiaMascara} não pertence ao Plano Contábil \"{definirPlanoContaContabilOutput.Nome}\"."));
                            erroConfiguracao = true;
                        }
                    }
                }
                // Adds exactly one of the two debit codes.
                if (!erroConfiguracao)
                    inconsistencias.Add(_CriarInconsistencia(CodigoInconsistenciaCiap.ContaContabilCiapDebitoNaoPreenchido, "Campo \"Conta Contábil CIAP (Débito)\" não preenchido."));
            }

            // The order follows the checks; reconciliation matches problems by code, so the order
            // does not change the result.
            return inconsistencias;
        }

        /// <summary>
        /// Sets only the code and the text. Period, branch, order, item, asset, timestamp and user
        /// are filled by the caller, and only for rows inserted as new.
        /// </summary>
        private static ControleCreditoIcmsAtivoPermanenteInconsistencia _CriarInconsistencia(CodigoInconsistenciaCiap codigoInconsistenciaCiap, string inconsistencia)
        {
            return new()
            {
                CodigoInconsistencia = codigoInconsistenciaCiap,
                Inconsistencia = inconsistencia
            };
        }
    }
}
