/*
 * Validates a payload for a payable account and, if it passes, inserts one ContaAPagar row inside
 * a transaction. Executar opens the transaction and runs _ExecutarValidacoes, which chains field
 * rules and then database lookups. Only when the result is valid and dryRun is false does it call
 * _ContinuarAposValidacoes, which builds and saves the entity. The supplier, filial, TPO and
 * general-parameter lookups are delegate fields, so both phases use the same ones. A dry run still
 * runs every validation query, then clears the change tracker and rolls back; an exception rolls
 * back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.ETL
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    /// <summary>
    /// Holds no data per request, only the four lookup delegates, so one instance can serve several
    /// calls. Each call passes its own DbContext and transaction context.
    /// </summary>
    public class CadastrarContaAPagarETL
    {
        /// <summary>
        /// Finds the supplier by Oid, but only if the person has a classification whose Oid is 7 or
        /// whose category is Oids.Oid.Classificacao.FORNECEDOR. A person with neither gives null,
        /// which the validation reports as an unregistered supplier.
        /// </summary>
        private readonly Func<(int FornecedorOid, EnterpriseDBContext DbContext), Pessoa?> _ObterFornecedor =
            new MemoizeOneArgument<(int FornecedorOid, EnterpriseDBContext DbContext), Pessoa?>(
                input => input.DbContext.Pessoas
                    .Where(p => p.Oid == input.FornecedorOid)
                    .Where(p => p.Classificacoes != null && p.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oids.Oid.Classificacao.FORNECEDOR))
                    .SingleOrDefault()
            ).Memoize();

        /// <summary>
        /// SingleOrDefault throws if two filiais share the code. Executar catches that exception
        /// and rolls back.
        /// </summary>
        private readonly Func<(string CodigoFilial, EnterpriseDBContext DbContext), Filial?> _ObterFilial =
            new MemoizeOneArgument<(string CodigoFilial, EnterpriseDBContext DbContext), Filial?>(
                input => input.DbContext.Filiais.SingleOrDefault(x => x.CodigoFilial == input.CodigoFilial)
            ).Memoize();

        /// <summary>
        /// Takes the already-trimmed mask as its key. It is used by the validation checks and again
        /// by the insert.
        /// </summary>
        private readonly Func<(string TpoHierarquiaMascara, EnterpriseDBContext DbContext), TPO?> _ObterTpo =
            new MemoizeOneArgument<(string TpoHierarquiaMascara, EnterpriseDBContext DbContext), TPO?>(
                input => input.DbContext.TPOs.SingleOrDefault(x => x.HierarquiaMascara == input.TpoHierarquiaMascara)
            ).Memoize();

        /// <summary>
        /// Reads a general parameter by internal name with OidItem fixed at 1. The result is
        /// returned as-is, so callers must check its status before using Resultado.
        /// </summary>
        private readonly Func<(string NomeInterno, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametroGeral =
            new MemoizeOneArgument<(string NomeInterno, EnterpriseDBContext DbContext), ResultadoOperacao<ObterParametroOutput>>(
                input => new ObterParametros().Executar(
                    new ObterParametroInput
                    {
                        NomeInterno = input.NomeInterno,
                        OidItem = 1
                    },
                    input.DbContext,
                    false
                )
            ).Memoize();

        /// <summary>
        /// Both NumeroDocumento (after trimming) and Historico (raw, untrimmed) are limited to this
        /// length. A 255-character number fails; 254 passes.
        /// </summary>
        private const int TamanhoMaximoTextoItem = 254;

        /// <summary>
        /// Returns a ResultadoOperacao in every path, never an exception. dryRun checks the payload
        /// against the database without keeping any change.
        /// </summary>
        public ResultadoOperacao<CadastrarContaAPagarETLOutput> Executar(
            CadastrarContaAPagarETLInput dados,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            bool dryRun = false)
        {
            try
            {
                // The transaction has to be open before validation, so the reads and the later
                // SaveChanges share it.
                transactionContext.BeginTransaction(dbContext);

                // A null payload gets a ready-made invalid result instead of running the rules,
                // since every rule reads fields of dados.
                var resultadoValidacao = dados is not null
                    ? _ExecutarValidacoes(dados, dbContext)
                    : new DadosInvalidosValidacao<CadastrarContaAPagarETLInput>().ObterResutadoInvalidoInputDados();

                // UsuarioOid can be dereferenced here because the first validation rule requires
                // it. A valid dry run returns SUCESSO with a null Resultado.
                var resultadoOperacao = resultadoValidacao.DadosValidos
                    ? !dryRun
                        ? _ContinuarAposValidacoes(dados!.UsuarioOid!.Value, dados, dbContext)
                        : new ResultadoOperacao<CadastrarContaAPagarETLOutput>
                        {
                            Resultado = null,
                            Status = StatusOperacao.SUCESSO,
                            Erro = null
                        }
                    : new ResultadoOperacao<CadastrarContaAPagarETLOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                                "E000A",
                                new Dictionary<string, string>
                                {
                                    { "%mensagem", resultadoValidacao.Mensagem! }
                                }
                            )
                        }
                    };

                // Commit runs whenever no exception occurred, whether validation passed or failed.
                // A dry run always rolls back.
                if (dryRun)
                {
                    // Clearing the tracker drops any entities the validation queries loaded. After
                    // the rollback, nothing tracked from the discarded transaction stays in a
                    // context the caller may reuse.
                    dbContext.ChangeTracker.Clear();
                    transactionContext.Rollback();
                }
                else
                {
                    transactionContext.Commit();
                }

                return resultadoOperacao;
            }
            catch (Exception exception)
            {
                // Also clears tracked entities on a failed dry run. A normal run keeps them, and
                // the rollback below runs in both cases.
                if (dryRun)
                {
                    dbContext.ChangeTracker.Clear();
                }

                transactionContext.Rollback();
                // Turns the exception into an error result, so callers only ever look at Status
                // and Erro.
                return ObterResultadoOperacaoParaExcecao<CadastrarContaAPagarETLOutput>.Obter(exception) ;

            }
        }


        /// <summary>
        /// The order of the rules matters. Later rules use ! on values checked by earlier ones,
        /// such as the dates, FornecedorOid, the filial and the TPO. Moving a rule ahead of the
        /// check it relies on can make it dereference null.
        /// </summary>
        public ResultadoValidacao<CadastrarContaAPagarETLInput> _ExecutarValidacoes(CadastrarContaAPagarETLInput dados, EnterpriseDBContext dbContext)
        {
            // Trimmed copies are used for the checks and lookups, so " 123 " and "123" are treated
            // the same. The messages built from dados still show the raw values.
            string? codigoFilial = dados.CodigoFilial?.Trim();
            string? numeroDocumento = dados.NumeroDocumento?.Trim();
            string? tpoHierarquiaMascara = dados.TpoHierarquiaMascara?.Trim();

            // These closures live for one validation call. The database time is read once and
            // reused by both date checks; the filial is fetched once for the existence and
            // duplicate checks.
            Func<DateTime> obterDataHoraBd =
                new MemoizeNoArguments<DateTime>(() => new ObterDataHoraBD().Executar(dbContext)).Memoize();

            Func<Filial?> obterFilial = new MemoizeNoArguments<Filial?>(() => _ObterFilial((codigoFilial!, dbContext))).Memoize();
            Func<TPO?> obterTpo = new MemoizeNoArguments<TPO?>(() => _ObterTpo((tpoHierarquiaMascara!, dbContext))).Memoize();
            // The parameter result is read twice: once to check its status and message, and again
            // to parse its value.
            Func<ResultadoOperacao<ObterParametroOutput>> obterParametroMoeda1 = new MemoizeNoArguments<ResultadoOperacao<ObterParametroOutput>>(() =>
                _ObterParametroGeral((NucleoComum.Geral.MOEDA1, dbContext))).Memoize();

            // The simple field rules come first; the rules that query the database come after
            // them. A date with any time of day fails the format rule: 10:30 fails, midnight
            // passes. A null ValorDocumento fails both the required rule and "> 0", because a
            // lifted comparison with null is false. Historico that is null or blank passes.
            return new PipelineValidacoes<CadastrarContaAPagarETLInput>(dados)
                .Adicionar(
                    _ => dados.UsuarioOid.HasValue,
                    "É obrigatório informar Oid do usuário no payload (UsuarioOid).")
                .Adicionar(
                    _ => dados.FornecedorOid is not null && dados.FornecedorOid > 7,
                    "FornecedorOid é obrigatório.")
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(codigoFilial),
                    "Código da filial é obrigatório.")
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(numeroDocumento),
                    "Número do documento é obrigatório.")
                .Adicionar(
                    _ => numeroDocumento is null || numeroDocumento.Length <= TamanhoMaximoTextoItem,
                    $"Número do documento deve possuir no máximo {TamanhoMaximoTextoItem} caracteres.")
                .Adicionar(
                    _ => dados.DataEmissao.HasValue,
                    "DataEmissao é obrigatória.")
                .Adicionar(
                    _ => !dados.DataEmissao.HasValue || dados.DataEmissao.Value.TimeOfDay == TimeSpan.Zero,
                    "DataEmissao deve estar no formato YYYY-MM-DD.")
                .Adicionar(
                    _ => dados.DataChegada.HasValue,
                    "DataChegada é obrigatória.")
                .Adicionar(
                    _ => !dados.DataChegada.HasValue || dados.DataChegada.Value.TimeOfDay == TimeSpan.Zero,
                    "DataChegada deve estar no formato YYYY-MM-DD.")
                .Adicionar(
                    _ => dados.DataVencimento.HasValue,
                    "DataVencimento é obrigatória.")
                .Adicionar(
                    _ => !dados.DataVencimento.HasValue || dados.DataVencimento.Value.TimeOfDay == TimeSpan.Zero,
                    "DataVencimento deve estar no formato YYYY-MM-DD.")
                .Adicionar(
                    _ => dados.ValorDocumento is not null,
                    "ValorDocumento é obrigatório.")
                .Adicionar(
                    _ => dados.ValorDocumento > 0,
                    "ValorDocumento deve ser maior que 0.")
                .Adicionar(
                    _ => dados.ValorDocumento is null || _ValidarQuantidadeCasasDecimais(dados.ValorDocumento.Value, 2),
                    "ValorDocumento deve possuir no máximo 2 casas decimais.")
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(tpoHierarquiaMascara),
                    "TpoHierarquiaMascara é obrigatório.")
                .Adicionar(
                    _ => dados.TipoDocumentoOid is not null && dados.TipoDocumentoOid > 7,
                    "TipoDocumentoOid é obrigatório.")
                .Adicionar(
                    _ => dados.LocalPortadorOid is not null && dados.LocalPortadorOid > 7,
                    "LocalPortadorOid é obrigatório.")
                .Adicionar(
                    _ => string.IsNullOrWhiteSpace(dados.Historico) || dados.Historico.Length <= TamanhoMaximoTextoItem,
                    $"Histórico deve possuir no máximo {TamanhoMaximoTextoItem} caracteres.")
                .Adicionar(
                    _ => dados.DataEmissao!.Value.Date <= obterDataHoraBd().Date,
                    "DataEmissao deve ser menor ou igual a data atual do Banco de Dados.")
                .Adicionar(
                    _ => dados.DataChegada!.Value.Date >= dados.DataEmissao!.Value.Date,
                    "DataChegada deve ser maior ou igual a DataEmissao.")
                .Adicionar(
                    _ => dados.DataChegada!.Value.Date <= obterDataHoraBd().Date,
                    "DataChegada deve ser menor ou igual a data atual do Banco de Dados.")
                .Adicionar(
                    _ => dados.DataVencimento!.Value.Date >= dados.DataEmissao!.Value.Date,
                    "DataVencimento deve ser maior ou igual a DataEmissao.")
                .Adicionar(
                    _ => _ObterFornecedor((dados.FornecedorOid!.Value, dbContext)) is not null,
                    _ => $"Fornecedor [{dados.FornecedorOid}] não cadastrado.")
                .Adicionar(
                    _ => obterFilial() is not null,
                    _ => $"Filial [{dados.CodigoFilial}] não cadastrada.")
                .Adicionar(
                    _ => !_NumeroDocumentoJaCadastrado(numeroDocumento!, obterFilial()!.Oid, dados.FornecedorOid!.Value, dbContext),
                    _ => $"Número do Documento [{dados.NumeroDocumento}] já cadastrado para a filial e fornecedor informados.")
                .Adicionar(
                    _ => obterTpo() is not null,
                    _ => $"Tpo [{tpoHierarquiaMascara}] não cadastrado.")
                .Adicionar(
                    _ => tpoHierarquiaMascara!.StartsWith("1"),
                    _ => $"Tpo [{tpoHierarquiaMascara}] deve pertencer ao grupo Compras (iniciado com 1).")
                .Adicionar(
                    _ => obterTpo()!.AceitaLancamento,
                    _ => $"Tpo [{tpoHierarquiaMascara}] não aceita lançamento.")
                .Adicionar(
                    _ => _ValidarTipoDocumentoCompromisso(dados.TipoDocumentoOid!.Value, dbContext),
                    _ => $"Tipo de Documento [{dados.TipoDocumentoOid}] não cadastrado ou não é do tipo compromisso.")
                .Adicionar(
                    _ => _ValidarLocalPortador(dados.LocalPortadorOid!.Value, dbContext),
                    _ => $"Local portador [{dados.LocalPortadorOid}] não cadastrado. Dever ser informando um banco ou um caixa.")
                .Adicionar(
                    _ => ValidarResultadoOperacao.Executar(obterParametroMoeda1()),
                    _ => obterParametroMoeda1().Erro!.Mensagem)
                .Adicionar(
                    _ => _ObterOidParametro(obterParametroMoeda1().Resultado?.Valor) > 7,
                    "Parâmetro geral [Moeda 1] não configurado.")
                .Executar();
        }

        /// <summary>
        /// Expects a payload that already passed _ExecutarValidacoes, which is why it uses ! on the
        /// filial, the TPO and every required field. SaveChanges runs inside the caller's
        /// transaction; Executar commits or rolls it back.
        /// </summary>
        public ResultadoOperacao<CadastrarContaAPagarETLOutput> _ContinuarAposValidacoes(int oidUsuario, CadastrarContaAPagarETLInput dados, EnterpriseDBContext dbContext)
        {
            // The same trimming as in validation, so the lookups use the keys that were checked
            // and Codigo is stored without surrounding spaces.
            string codigoFilial = dados.CodigoFilial!.Trim();
            string numeroDocumento = dados.NumeroDocumento!.Trim();
            string tpoHierarquiaMascara = dados.TpoHierarquiaMascara!.Trim();

            // Read again instead of reusing the validation value. CriadoEm and AtualizadoEm get
            // this new timestamp.
            DateTime dataHoraBd = new ObterDataHoraBD().Executar(dbContext);

            // The same delegates that validation used, called with the same trimmed keys and
            // context.
            Filial? filial = _ObterFilial((codigoFilial, dbContext));
            TPO? tpo = _ObterTpo((tpoHierarquiaMascara, dbContext));

            // Moeda1 is used as parsed, because validation required it to be greater than 7.
            // Moeda2 is not validated, so an unparseable or low value falls back to 7 below. For
            // example, an empty Moeda2 parameter parses to 7 and is stored as 7.
            int moeda1Oid = _ObterOidParametro(_ObterParametroGeral((NucleoComum.Geral.MOEDA1, dbContext)).Resultado?.Valor);
            int moeda2Oid = _ObterOidParametro(_ObterParametroGeral((NucleoComum.Geral.MOEDA2, dbContext)).Resultado?.Valor);

            // The Oid comes from GerarOid for the Item type. The payload fields map as follows:
            // DestinatarioOid is the filial, EmitenteOid and FornecedorOid are the supplier,
            // PortadorOid is the local portador, TipoOid is the document type, and the amount goes
            // to ValorNaMoeda1. The dates are truncated to Date.
            ContaAPagar contaAPagar = new ContaAPagar
            {
                Oid = new GerarOid().Executar<Item>(dbContext),
                EscopoOid = 7,
                CriadoPorOid = oidUsuario,
                AtualizadoPorOid = oidUsuario,
                Codigo = numeroDocumento,
                CriadoEm = dataHoraBd,
                AtualizadoEm = dataHoraBd,
                Observacao = dados.Historico ?? string.Empty,
                Nome = string.Empty,
                Excluido = false,
                ClienteOid = 7,
                SituacaoOid = 2347,
                RepresentanteOid = 7,
                FornecedorOid = dados.FornecedorOid!.Value,
                FormaDePagarOid = 7,
                TipoOid = dados.TipoDocumentoOid!.Value,
                Moeda2Oid = moeda2Oid > 7 ? moeda2Oid : 7,
                Moeda1Oid = moeda1Oid,
                EnderecoOid = 7,
                DestinatarioOid = filial!.Oid,
                EmitenteOid = dados.FornecedorOid!.Value,
                Serie = string.Empty,
                Formula = string.Empty,
                ValorNaMoeda2 = 0,
                ValorNaMoeda1 = dados.ValorDocumento!.Value,
                Emissao = dados.DataEmissao!.Value.Date,
                Chegada = dados.DataChegada!.Value.Date,
                TpoOid = tpo!.Oid,
                Direto = false,
                StatusEmissao = 0,
                CodigoBarra = string.Empty,
                NotaFiscalEletronica = string.Empty,
                ValorDeducao = 0,
                FonteReceitaId = 0,
                GrupoDeBorderoOid = 7,
                DocumentoDeOrigemAPagarOid = 7,
                TipoDeVencimentoOid = 7,
                PortadorOid = dados.LocalPortadorOid!.Value,
                SituacaoProtesto = SituacaoProtesto.NaoProtestado,
                SituacaoPrevisao = SituacaoPrevisao.Confirmado,
                CreditoAcumulado = 0,
                Vencimento = dados.DataVencimento!.Value.Date,
                Autorizado = false,
                FavorecidoOid = 7,
                CodigoInterno = string.Empty,
                ValorBase = 0,
                CotacaoDaMoeda2 = 0
            };
            contaAPagar.PreservarCamposDeAuditoriaPreenchidos();

            // Only tracks the insert; no SQL runs until SaveChanges.
            dbContext.Add(contaAPagar);

            // Sends the INSERT inside the open transaction. If it fails, the exception reaches
            // Executar, which rolls back.
            dbContext.SaveChanges();

            // The output echoes the normalized payload, not the saved entity, so the generated Oid
            // is not returned.
            return new ResultadoOperacao<CadastrarContaAPagarETLOutput>
            {
                Resultado = new CadastrarContaAPagarETLOutput
                {
                    ContaAPagar = _GerarOutput(dados)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private CadastrarContaAPagarETLInput _GerarOutput(CadastrarContaAPagarETLInput dados)
        {
            // A record copy with the strings trimmed and the dates truncated, matching what was
            // stored. Historico is only turned from null into empty and is not trimmed.
            return dados with
            {
                CodigoFilial = dados.CodigoFilial?.Trim(),
                NumeroDocumento = dados.NumeroDocumento?.Trim(),
                DataEmissao = dados.DataEmissao?.Date,
                DataChegada = dados.DataChegada?.Date,
                DataVencimento = dados.DataVencimento?.Date,
                TpoHierarquiaMascara = dados.TpoHierarquiaMascara?.Trim(),
                Historico = dados.Historico ?? string.Empty
            };
        }

        private bool _NumeroDocumentoJaCadastrado(string numeroDocumento, int filialOid, int fornecedorOid, EnterpriseDBContext dbContext)
        {
            // Counts only rows with ClasseOid 143 that are not excluded, matched by exact Codigo,
            // filial and supplier. A deleted document with the same number does not block a new
            // one. AsNoTracking keeps these reads out of the change tracker.
            return dbContext.ContasAPagar
                .AsNoTracking()
                .Any(x =>
                    x.Codigo == numeroDocumento &&
                    x.DestinatarioOid == filialOid &&
                    x.FornecedorOid == fornecedorOid &&
                    x.ClasseOid == 143 &&
                    !x.Excluido);
        }

        private bool _ValidarTipoDocumentoCompromisso(int tipoDocumentoOid, EnterpriseDBContext dbContext)
        {
            // Joins each document type to the Descendencias rows where it is the lower category.
            // It is true only if the given type is not excluded and one of those rows has superior
            // category 10307.
            return dbContext.TiposDocumentos
                .AsNoTracking()
                .Join(
                    dbContext.Descendencias.AsNoTracking(),
                    tipoDocumento => tipoDocumento.Oid,
                    descendencia => descendencia.OidCategoriaInferior,
                    (tipoDocumento, descendencia) => new { TipoDocumento = tipoDocumento, Descendencia = descendencia }
                )
                .Any(x =>
                    x.TipoDocumento.Oid == tipoDocumentoOid &&
                    !x.TipoDocumento.Excluido &&
                    x.Descendencia.OidCategoriaSuperior == 10307
                );
        }

        private bool _ValidarLocalPortador(int localPortadorOid, EnterpriseDBContext dbContext)
        {
            // Checks the bank records first; a type of 1 counts as a bank. At most two queries
            // run, and the cash-box query only if no bank matched.
            bool localPortadorBanco = dbContext.PessoasBancarias
                .AsNoTracking()
                .Any(x =>
                    x.Oid == localPortadorOid &&
                    x.Oid > 7 &&
                    x.Tipo == 1d);

            if (localPortadorBanco)
            {

                return true;
            }

            // Accepts only cash boxes of type Caixa. Any other local portador Oid fails the rule.
            bool localPortadorCaixa = dbContext.CaixaBancaria
                .AsNoTracking()
                .Any(x =>
                    x.Oid == localPortadorOid &&
                    x.Oid > 7 &&
                    x.Tipo == TipoDeCaixaBancaria.Caixa);
            return localPortadorCaixa;
        }

        /// <summary>
        /// Parses a parameter value into an Oid. Null, empty or non-numeric text gives 7: "25"
        /// returns 25, "abc" returns 7. Callers compare with "&gt; 7", so 7 counts as not
        /// configured.
        /// </summary>
        private int _ObterOidParametro(string? valor)
        {
            if (!int.TryParse(valor, out int oidParametro))
            {
                return 7;
            }

            return oidParametro;
        }


        private bool _ValidarQuantidadeCasasDecimais(decimal valor, int quantidadeCasasDecimais)
        {
            // A value has at most the allowed number of places only if rounding leaves it
            // unchanged. 12.30 rounds to itself and passes; 12.3456 becomes 12.35 and fails.
            var valorArredondado = Math.Round(valor, quantidadeCasasDecimais);
            return valorArredondado == valor;
        }
    }
}
