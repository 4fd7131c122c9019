/*
 * Creates or updates one tax classification detail row, holding a code, CBS and IBS reduction
 * percentages and a validity period, inside a transaction. Executar opens the transaction and runs
 * the validation rules. It then either saves through _ContinuarAposValidacoes or builds an E000A
 * error, and commits in both cases. Any exception rolls back and becomes an error result. Saving
 * writes the entity, records an operation log entry through the same transaction context, and
 * returns the saved values plus the updater's name. An Id above zero selects update; otherwise the
 * row is inserted.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Enterprise.UseCases.ClassificacaoTributaria
{
    public class SalvarClassificacaoTributariaDetalhe
    {
        /// <summary>
        /// Bounds put in place of missing dates: a null start becomes _DataMinima and a null end
        /// becomes _DataMaxima. An open-ended period is thus stored as a closed range, and overlap
        /// checks can compare plain dates.
        /// </summary>
        private static DateTime _DataMinima = new(1900, 1, 1);
        private static DateTime _DataMaxima = new(2400, 1, 1);

        public ResultadoOperacao<SalvarClassificacaoTributariaDetalheOutput> Executar(SalvarClassificacaoTributariaDetalheInput input,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            try
            {
                // A null input is replaced by an empty record, so validation runs instead of
                // throwing. That record has Id 0 and no code, so it fails the code rule.
                input ??= new SalvarClassificacaoTributariaDetalheInput();
                // The transaction starts before validation, so the validation queries and the
                // later save and log write all run inside it.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<SalvarClassificacaoTributariaDetalheInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                ResultadoOperacao<SalvarClassificacaoTributariaDetalheOutput> resultado = resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext, transactionContext)
                    : new ResultadoOperacao<SalvarClassificacaoTributariaDetalheOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro()
                                .Executar("E000A", new()
                                {
                                    { "%mensagem", resultadoValidacao.Mensagem }
                                })
                        },
                    };

                // Reached on the validation-failure path and also when _ContinuarAposValidacoes
                // returns a caught SqlException as an error result. Both are committed rather than
                // rolled back.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception e)
            {
                // Any exception lands here, including the one thrown when the operation log fails.
                // Rolling back undoes the saved row along with the log attempt.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<SalvarClassificacaoTributariaDetalheOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<SalvarClassificacaoTributariaDetalheInput> _ExecutarValidacoes(SalvarClassificacaoTributariaDetalheInput input,
            EnterpriseDBContext dbContext)
        {
            // Only updates must point at an existing detail row; for inserts (Id 0 or negative)
            // that rule passes unconditionally.
            bool estaAtualizando = input.Id > 0;

            // Each Adicionar pairs a predicate with the message reported when it is false. The
            // date rule passes when the start is missing; otherwise it requires start <= end, with
            // a missing end read as _DataMaxima. A start later than the end fails it.
            PipelineValidacoes<SalvarClassificacaoTributariaDetalheInput> pipeline = new PipelineValidacoes<SalvarClassificacaoTributariaDetalheInput>(input)
                .Adicionar(r => r != null, "Input é null")
                .Adicionar(r => estaAtualizando ? _ObterRegistroDetalhe(input.Id, dbContext) != null : true, $"Id {input.Id} não encontrado")
                .Adicionar(r => (r.Codigo ?? "").Length > 0, "Informe o código da Classificação Tributária")
                .Adicionar(r => _ObterRegistroClassificacaoTributaria(input.Codigo, dbContext) != null, "Codigo de classificação tributária informado não existe")
                .Adicionar(r => (r.DataInicioVigencia ?? DateTime.MinValue) == DateTime.MinValue ||
                    ((r.DataInicioVigencia ?? DateTime.MinValue) <= (r.DataFimVigencia ?? _DataMaxima)),
                    "Data de fim da vigência deve ser maior ou igual a data de início")
                .Adicionar(r => _ValidarSeJaExisteRegistroVigente(input, dbContext) == "",
                    "Existe registro com vigência conflitante com a vigência informada")
                .Adicionar(r => r.UsuarioOid > 0, "Informe o usuário da alteração");

            return pipeline.Executar();
        }

        private ResultadoOperacao<SalvarClassificacaoTributariaDetalheOutput> _ContinuarAposValidacoes(SalvarClassificacaoTributariaDetalheInput input,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            // Same Id test as the validation, so an update loads the row that validation already
            // found by Id.
            bool alterando = input.Id > 0;
            ClassificacaoTributariaDetalhe registro = !alterando ? new() :
                dbContext.ClassificacaoTributariaDetalhes.Where(x => x.Id == input.Id).SingleOrDefault()!;

            // Copied as-is: 0 for a new record, or the existing key on update.
            registro.Id = input.Id;
            registro.Codigo = input.Codigo;
            registro.PercentualReducaoCBS = input.PercentualReducaoCBS;
            registro.PercentualReducaoIBS = input.PercentualReducaoIBS;
            // Nulls are stored as the fixed bounds, matching how the overlap check reads missing
            // dates.
            registro.DataInicioVigencia = input.DataInicioVigencia ?? _DataMinima;
            registro.DataFimVigencia = input.DataFimVigencia ?? _DataMaxima;
            registro.AtualizadoPor = input.UsuarioOid;
            // Local time, not UTC.
            registro.AtualizadoEm = DateTime.Now;

            try
            {
                // The returned entity, not the local one, feeds both the log and the output, so a
                // newly assigned Id reaches them.
                ClassificacaoTributariaDetalhe itemSalvo = dbContext.SaveOrUpdateEntity(registro);
                // The log entry goes through the same transaction context. A non-success status is
                // turned into an exception so the outer catch in Executar rolls back the saved
                // row.
                ResultadoOperacao<bool> resultadoOperacaoLog = new GravarLogOperacao().Executar(_GerarDadosLog(itemSalvo, alterando),
                    dbContext, transactionContext);
                if (resultadoOperacaoLog.Status != StatusOperacao.SUCESSO)
                    throw new Exception("Erro ao gravar log de operação " + resultadoOperacaoLog.Erro!.Mensagem);

                return new ResultadoOperacao<SalvarClassificacaoTributariaDetalheOutput>()
                {
                    Resultado = new SalvarClassificacaoTributariaDetalheOutput()
                    {
                        Id = itemSalvo.Id,
                        Codigo = itemSalvo.Codigo,
                        PercentualReducaoCBS = itemSalvo.PercentualReducaoCBS,
                        PercentualReducaoIBS = itemSalvo.PercentualReducaoIBS,
                        DataInicioVigencia = itemSalvo.DataInicioVigencia ?? _DataMaxima,
                        DataFimVigencia = itemSalvo.DataFimVigencia ?? _DataMaxima,
                        AtualizadoEm = itemSalvo.AtualizadoEm,
                        AtualizadoPorOid = itemSalvo.AtualizadoPor,
                        AtualizadoPorNome = dbContext.Usuarios.Where(u => u.Oid == itemSalvo.AtualizadoPor).Select(u => u.Nome).FirstOrDefault()
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch (SqlException e)
            {
                return new ResultadoOperacao<SalvarClassificacaoTributariaDetalheOutput>()
                {
                    Resultado = null,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro()
                            .Executar("E000A", new()
                            {
                                { "Erro salvando registro %mensagem", e.Message }
                            })
                    },
                    Status = StatusOperacao.ERRO
                };
            }
        }

        /// <summary>
        /// The log records the operation kind and the saved row serialized to JSON. That JSON is
        /// cut to its first 254 characters, so a 300-character serialization keeps characters 0 to
        /// 253.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(ClassificacaoTributariaDetalhe registro, bool alterando)
        {
            string tipoOperacao = alterando ? "Alterado" : "Incluído";
            string historicoAlteracao = JsonConvert.SerializeObject(registro);

            return new GravarLogOperacaoInput()
            {
                Tipo = alterando ? Operacao.ATUALIZACAO : Operacao.INCLUSAO,
                Historico = $"Salvar - {tipoOperacao} Registro CLASSTRIB_DETALHE [{registro.Id}].",
                HistoricoAlteracao = historicoAlteracao.Length > 254 ? historicoAlteracao[..254] : historicoAlteracao,
                Filial = string.Empty,
                Opcao = alterando ? $"Alíquotas - CBSIBS - Alteração" : $"Alíquotas - CBSIBS - Inclusão",
                Arquivo = "CLASTRI_DET",
                UsuarioOid = registro.AtualizadoPor,
                Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API,
            };
        }

        /// <summary>
        /// Finds other detail rows with the same code whose period overlaps the input's, and
        /// returns the conflict message or "". Both ranges are inclusive, with missing bounds
        /// replaced by the fixed limits. A row ending on the very day the input starts therefore
        /// conflicts. Excluding the input's own Id lets an update keep its current period without
        /// clashing with itself.
        /// </summary>
        Func<SalvarClassificacaoTributariaDetalheInput, EnterpriseDBContext, string> _ValidarSeJaExisteRegistroVigente = new Memoize<SalvarClassificacaoTributariaDetalheInput, EnterpriseDBContext, string>(
            (input, dbContext) =>
        {
            if (input.DataInicioVigencia != DateTime.MinValue && input.DataFimVigencia != DateTime.MinValue &&
                dbContext.ClassificacaoTributariaDetalhes.Where(x => x.Codigo == input.Codigo)
                    .Where(x => (x.DataInicioVigencia ?? _DataMinima) <= (input.DataFimVigencia ?? _DataMaxima) && (x.DataFimVigencia ?? _DataMaxima) >= (input.DataInicioVigencia ?? _DataMinima))
                    .Where(x => x.Id != input.Id).Count() > 0)
            {
                return "Existe registro com vigência conflitante com a vigência informada";
            }

            return "";
        });

        /// <summary>
        /// Codes of five characters or fewer return null without querying, so they fail the "code
        /// does not exist" rule. For example, "12345" returns null, while "123456" is looked up.
        /// </summary>
        Func<string, EnterpriseDBContext, Enterprise.Models.ClassificacaoTributaria?> _ObterRegistroClassificacaoTributaria = new Memoize<string, EnterpriseDBContext, Enterprise.Models.ClassificacaoTributaria?>(
            (codigo, dbContext) =>
        {
            if ((codigo ?? "").Length <= 5)
            {
                return null;
            }

            return dbContext.ClassificacoesTributarias.Where(x => x.Codigo == codigo).SingleOrDefault();
        });

        /// <summary>
        /// Fetches a detail row by Id for the update existence rule; null when none matches.
        /// </summary>
        private Func<int, EnterpriseDBContext, ClassificacaoTributariaDetalhe?> _ObterRegistroDetalhe = new Memoize<int, EnterpriseDBContext, ClassificacaoTributariaDetalhe?>(
            (detalheId, dbContext) =>
                dbContext.ClassificacaoTributariaDetalhes.Where(x => x.Id == detalheId).SingleOrDefault()
        );
    }

    /// <summary>
    /// Id above zero means update; zero means insert. Null dates mean an open start or end.
    /// </summary>
    public record SalvarClassificacaoTributariaDetalheInput
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public decimal PercentualReducaoCBS { get; set; }
        public decimal PercentualReducaoIBS { get; set; }
        public DateTime? DataInicioVigencia { get; set; }
        public DateTime? DataFimVigencia { get; set; }
        public int? UsuarioOid { get; set; }
    }

    /// <summary>
    /// Returned after a successful save, carrying the persisted values plus the updater's Oid and
    /// name.
    /// </summary>
    public record SalvarClassificacaoTributariaDetalheOutput
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public decimal PercentualReducaoCBS { get; set; }
        public decimal PercentualReducaoIBS { get; set; }
        public DateTime DataInicioVigencia { get; set; }
        public DateTime DataFimVigencia { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPorOid { get; set; }
        public string? AtualizadoPorNome { get; set; }
    }
}
