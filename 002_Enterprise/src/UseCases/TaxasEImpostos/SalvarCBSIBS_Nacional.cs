/*
 * Creates or updates one national CBS and IBS rate row with a validity window, inside a
 * transaction it opens itself. Executar begins the transaction and runs the validation pipeline.
 * Only on valid input does it call _ContinuarAposValidacoes, which writes the row, records an
 * operation log entry and builds the output. Validation confirms an updated Id exists through
 * ObterCBSIBS_Nacional and rejects windows overlapping any other row. Validation failures and SQL
 * errors come back as ERRO results with code E000A, while any other exception rolls back and is
 * converted to a result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes.LogOperacao;
using Enterprise.Validacoes;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public class SalvarCBSIBS_Nacional 
    {
        public ResultadoOperacao<SalvarCBSIBS_NacionalOutput> Executar(SalvarCBSIBS_NacionalInput input, ObterCBSIBS_Nacional obterCBSIBS_Nacional, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null input becomes an empty one, so validation reports the missing dates and
                // values instead of failing on a null reference.
                input = input ?? new();
                // The transaction is opened before validation, so the existence and overlap
                // queries run inside it.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<SalvarCBSIBS_NacionalInput> validar = _ExecutarValidacoes(input, obterCBSIBS_Nacional, dbContext);
                ResultadoOperacao<SalvarCBSIBS_NacionalOutput> resultado = validar.DadosValidos ? _ContinuarAposValidacoes(input, dbContext, transactionContext)
                                      : new ResultadoOperacao<SalvarCBSIBS_NacionalOutput>
                                        {
                                            Resultado = null,
                                            Status = StatusOperacao.ERRO,
                                            Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validar.Mensagem } }) }
                                        };
                // Commit runs on both the valid and the invalid path, and also after a SQL error
                // that _ContinuarAposValidacoes turned into an ERRO result.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Reached by any exception other than a handled SQL error, including the one
                // thrown when the log write fails, so the saved row is undone as well.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<SalvarCBSIBS_NacionalOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<SalvarCBSIBS_NacionalInput> _ExecutarValidacoes(SalvarCBSIBS_NacionalInput input, ObterCBSIBS_Nacional obterCBSIBS_Nacional, EnterpriseDBContext dbContext)
        {
            // A null or non-positive Id means insert. Because the existence rule short-circuits on
            // this flag, the (int) cast only runs when Id is positive.
            bool estaAtualizando = (input.Id ?? 0) > 0;
            // Each rule pairs a predicate on the input with the message reported when that
            // predicate fails.
            PipelineValidacoes<SalvarCBSIBS_NacionalInput> pipeline = new PipelineValidacoes<SalvarCBSIBS_NacionalInput>(input)
            .Adicionar(r => r != null, "Input é null")
            .Adicionar(r => !estaAtualizando || _ObterRegistroCBSIBS_Nacional((int)input.Id, obterCBSIBS_Nacional, dbContext) != null, "Id informado não existe")
            .Adicionar(r => r.DataInicioVigencia != DateTime.MinValue, "Informe a data de início da vigência")
            .Adicionar(r => r.DataFimVigencia != DateTime.MinValue, "Informe a data de fim da vigência")
            .Adicionar(r => r.DataInicioVigencia < r.DataFimVigencia, "Data de fim da vigência deve ser maior ou igual a data de início")
            .Adicionar(r => r.PercentualCBS > 0, "Informe um valor maior que zero para a alíquota CBS")
            .Adicionar(r => r.PercentualIBSEstadual > 0, "Informe um valor maior que zero para a alíquota IBS Estadual")
            .Adicionar(r => r.PercentualIBSMunicipal >= 0, "Informe um valor maior ou igual a zero para a alíquota IBS Municipal")
            .Adicionar(r => r.AtualizadoPorOid > 0, "Informe o usuário da alteração")
            .Adicionar(r => _ValidarSeJaExisteRegistroVigente(input, dbContext).Length == 0, _ValidarSeJaExisteRegistroVigente(input, dbContext))
            ;

            return pipeline.Executar();
        }

        /// <summary>
        /// Bounds used for stored rows with no start or end date: a null start counts as the
        /// earliest date and a null end as open-ended in the overlap query.
        /// </summary>
        private static readonly DateTime _DataMinima = new DateTime(1900, 1, 1);
        private static readonly DateTime _DataMaxima = new DateTime(2400, 1, 1);
        /// <summary>
        /// Returns an empty string when there is no conflict and the conflict message otherwise.
        /// The pipeline calls it twice with the same arguments, once as the test (empty means pass)
        /// and once as the message, so both calls must agree. It is wrapped by Memoize and turned
        /// into a Func by ._().
        /// </summary>
        private readonly Func<SalvarCBSIBS_NacionalInput, EnterpriseDBContext, string> _ValidarSeJaExisteRegistroVigente = new Memoize<SalvarCBSIBS_NacionalInput, EnterpriseDBContext, string>((input, dbContext) =>
        {
            // Se a data de vigência não foi informada, a data de vigência não pode ser vazia, neste caso as outras validações já informarão o erro
            if (input.DataInicioVigencia == DateTime.MinValue || input.DataFimVigencia == DateTime.MinValue)
                return "";
            // Two windows overlap when each starts no later than the other ends. An existing row
            // from day 10 to day 20 and an input from day 15 to day 30 give 10 <= 30 and 20 >= 15,
            // a conflict, and windows that only share one day also conflict. The row being updated
            // is excluded by Id; on insert the Id is null, so no row is excluded.
            return dbContext.CBSIBS_Nacionais.Where(x => (x.DataInicioVigencia ?? _DataMinima)
                                                        <= input.DataFimVigencia && (x.DataFimVigencia ?? _DataMaxima)
                                                        >= input.DataInicioVigencia)
                                            .Where(x => x.Id != input.Id).Count() <= 0 ? "" : "Existe registro com vigência conflitante com a vigência informada";
        })._();

        /// <summary>
        /// Maps the read use case's result to the save output and returns null when the read fails,
        /// is not SUCCESSO or has no data; validation only tests this for null.
        /// </summary>
        private readonly Func<int, ObterCBSIBS_Nacional, EnterpriseDBContext, SalvarCBSIBS_NacionalOutput> _ObterRegistroCBSIBS_Nacional = new Memoize<int, ObterCBSIBS_Nacional, EnterpriseDBContext, SalvarCBSIBS_NacionalOutput>((impostoOID, obterCBSIBS_Nacional, dbContext) =>
        {
            ResultadoOperacao<ObterCBSIBS_NacionalOutput> resultado = obterCBSIBS_Nacional.Executar(new ObterCBSIBS_NacionalInput { Id = impostoOID }, dbContext);
            if (resultado == null || resultado.Status != StatusOperacao.SUCESSO || resultado.Resultado == null)
                return null;
            ObterCBSIBS_NacionalOutput? output = resultado.Resultado;
            return new SalvarCBSIBS_NacionalOutput
            {
                Id = output.ID,
                PercentualCBS = output.PercentualCBS,
                PercentualIBSEstadual = output.PercentualIBSEstadual,
                PercentualIBSMunicipal = output.PercentualIBSMunicipal,

                DataInicioVigencia = output.DataInicioVigencia,
                DataFimVigencia = output.DataFimVigencia,
                AtualizadoEm = output.AtualizadoEm,
                AtualizadoPorOid = output.AtualizadoPorOid,
                AtualizadoPorNome = output.AtualizadoPorNome
            };
        })._();

        private ResultadoOperacao<SalvarCBSIBS_NacionalOutput> _ContinuarAposValidacoes(SalvarCBSIBS_NacionalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // A null Id compares as false here, so it is treated as an insert.
            bool alterando = input.Id > 0 ? true : false;
            // On update the row is loaded from the context; validation has already confirmed
            // through the read use case that this Id exists.
            CBSIBS_Nacional registro = !alterando ? new CBSIBS_Nacional() : dbContext.CBSIBS_Nacionais.SingleOrDefault(x => x.Id == input.Id);
            registro.PercentualCBS                = input.PercentualCBS;
            registro.PercentualIBSEstadual        = input.PercentualIBSEstadual;
            registro.PercentualIBSMunicipal       = input.PercentualIBSMunicipal;
            registro.DataInicioVigencia           = input.DataInicioVigencia;
            registro.DataFimVigencia              = input.DataFimVigencia;
            registro.AtualizadoPor                = input.AtualizadoPorOid;
            // The change time is taken from the local server clock, never from the input.
            registro.AtualizadoEm                 = DateTime.Now;
            
            try
            {
                // The returned entity supplies the Id and values used in both the log entry and
                // the output, so on insert the log carries the newly saved Id.
                CBSIBS_Nacional itemSalvo = dbContext.SaveOrUpdateEntity(registro);

                ResultadoOperacao<bool> resultadoLog = new GravarLogOperacao().Executar(_GerarDadosLog(itemSalvo, alterando), dbContext, transactionContext);
                // A failed log write becomes a plain exception, which the SqlException handler
                // below does not catch. Executar therefore rolls back the saved row too.
                if (resultadoLog.Status != StatusOperacao.SUCESSO)
                    throw new Exception("Erro ao gravar log de operação " + resultadoLog.Erro.Mensagem);
                
                ResultadoOperacao<SalvarCBSIBS_NacionalOutput> resultadoOperacao = new ResultadoOperacao<SalvarCBSIBS_NacionalOutput>
                {
                    Resultado = new SalvarCBSIBS_NacionalOutput
                    {
                        Id = itemSalvo.Id,
                        PercentualCBS = itemSalvo.PercentualCBS,
                        PercentualIBSEstadual = itemSalvo.PercentualIBSEstadual,
                        PercentualIBSMunicipal = itemSalvo.PercentualIBSMunicipal,
                        DataInicioVigencia = itemSalvo.DataInicioVigencia ?? _DataMaxima,
                        DataFimVigencia = itemSalvo.DataFimVigencia ?? _DataMaxima,
                        AtualizadoEm = itemSalvo.AtualizadoEm,
                        AtualizadoPorOid = itemSalvo.AtualizadoPor,
                        AtualizadoPorNome = dbContext.Usuarios.Where(u => u.Oid == itemSalvo.AtualizadoPor).Select(u => u.Nome).FirstOrDefault()
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
                return resultadoOperacao;
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                // A SQL error is returned as an ERRO result instead of propagating, so the caller
                // still commits the transaction.
                ResultadoOperacao<SalvarCBSIBS_NacionalOutput> resultadoErro = new()
                {
                    Resultado = null,
                    Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A",
                        new() { { "Erro salvando registro %mensagem", ex.Message } }) },
                    Status = StatusOperacao.ERRO
                };
                return resultadoErro;
            }
        }

        /// <summary>
        /// Builds the audit entry. The operation type, history text and option text follow insert
        /// versus update, and the saved row is serialized to JSON as the change history.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(CBSIBS_Nacional registro, bool alterando)
        {
            string Alterado = alterando ? "Alterado" : "Incluído";
            // HistoricoAlteracao keeps at most 254 characters, so a 300-character JSON is cut to
            // its first 254.
            string dadosJSON = JsonConvert.SerializeObject(registro);
            GravarLogOperacaoInput logInput = new()
            {
                Tipo = alterando ? Operacao.ATUALIZACAO : Operacao.INCLUSAO,
                Historico = $"Salvar - {Alterado} Registro ALIQUOTA_CBSIBS_NACIONAL [{registro.Id}].",
                HistoricoAlteracao = dadosJSON.Length > 254 ? dadosJSON.Substring(0, 254) : dadosJSON,
                Filial = "",
                Opcao = alterando ? "Alíquotas - CBSIBS - Alteração" : "Alíquotas - CBSIBS - Inclusão",
                Arquivo = "CBS_NACIONA",
                UsuarioOid = registro.AtualizadoPor,
                Sistema = Enterprise.Utils.Constantes.LogOperacao.Sistema.ENTERPRISE_API
            };
            return logInput;
        }
    }
}
