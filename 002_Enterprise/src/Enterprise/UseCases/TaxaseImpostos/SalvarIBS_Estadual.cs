/*
 * Validates one state IBS rate record, keyed by UF, inside a transaction, then saves it and writes
 * an operation log entry. Executar opens the transaction and runs _ExecutarValidacoes. Only valid
 * data reaches _ContinuarAposValidacoes, which inserts or updates the entity, logs it through
 * _GerarDadosLog and builds the output. Two validators query the database: one checks a negative
 * variation against the current national rate, and the other looks for overlapping validity
 * windows for the same UF. The update path relies on ObterIBS_Estadual having confirmed the id
 * before the entity is loaded.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes.LogOperacao;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Enterprise.UseCases.TaxaseImpostos;
public class SalvarIBS_Estadual
{
    /// <summary>
    /// A null start date is read as this minimum and a null end date as the maximum below, both in
    /// the queries and in the returned output.
    /// </summary>
    private static DateTime _DataMinima = new DateTime(1900, 1, 1);
    private static DateTime _DataMaxima = new DateTime(2100, 1, 1);

    /// <summary>
    /// Applies only when the variation is negative. It takes the first national record whose window
    /// contains today and rejects the input if that record's state IBS percentage plus the
    /// variation falls below zero. For example, 0.10 + (-0.15) = -0.05 fails, while 0.10 + (-0.10)
    /// = 0 passes. Returns an empty string when the input is valid or when no national record is
    /// current.
    /// </summary>
    Func<SalvarIBS_EstadualInput, EnterpriseDBContext, String> _ValidarVariacaoNegativaEstaDentroDoLimite = new Memoize<SalvarIBS_EstadualInput, EnterpriseDBContext, String>((SalvarIBS_EstadualInput input, EnterpriseDBContext dbContext) =>
    {
        if (input.PercentualVariacaoAliqReferencia < 0)
        {
            DateTime dataHoje = DateTime.Now.Date;

            var Query = from x in dbContext.CBSIBS_Nacionais
                        where (x.DataInicioVigencia ?? _DataMinima) <= dataHoje && (x.DataFimVigencia ?? _DataMaxima) >= dataHoje
                        select new { PercentualIBSEstadual = x.PercentualIBSEstadual };

            var item = Query.FirstOrDefault();

            if (item != null && ((item.PercentualIBSEstadual + input.PercentualVariacaoAliqReferencia) < 0))
            {
                return $"A variação negativa informada não pode ser maior que a alíquota de referência nacional vigente.";
            }
        }
        return "";
    }).Memoize();

    /// <summary>
    /// Counts other records of the same UF whose window overlaps the input's. Two windows overlap
    /// when each starts on or before the other ends, so an existing January–December window and an
    /// input June–May window conflict. Excluding input.Id stops a record being updated from
    /// clashing with itself.
    /// </summary>
    Func<SalvarIBS_EstadualInput, EnterpriseDBContext, String> _ValidarSeJaExisteRegistroVigente = new Memoize<SalvarIBS_EstadualInput, EnterpriseDBContext, String>((SalvarIBS_EstadualInput input, EnterpriseDBContext dbContext) =>
    {
        int? qtdRegistrosConflitantes = dbContext.IBS_Estaduais
            .Where(x => x.UF == input.UF)
            .Where(x => ((x.DataInicioVigencia ?? _DataMinima) <= input.DataFimVigencia) && ((x.DataFimVigencia ?? _DataMaxima) >= input.DataInicioVigencia))
            .Where(x => x.Id != input.Id)
            .Count();

        if ((qtdRegistrosConflitantes ?? 0) > 0)
        {
            return $"Existe registro com vigência conflitante com a vigência informada";
        }
        return "";
    }).Memoize();

    /// <summary>
    /// Maps the lookup result to the output shape. It returns null when the lookup returns nothing,
    /// reports a status other than SUCESSO, or has no result, and the "Id informado não existe"
    /// rule treats that null as a missing id.
    /// </summary>
    Func<int, ObterIBS_Estadual, EnterpriseDBContext, SalvarIBS_EstadualOutput?> _ObterRegistroIBS_Estadual = new Memoize<int, ObterIBS_Estadual, EnterpriseDBContext, SalvarIBS_EstadualOutput?>((int impostoOID, ObterIBS_Estadual obterIBS_Estadual, EnterpriseDBContext dbContext) =>
    {
        var resultado = obterIBS_Estadual.Executar(
                new ObterIBS_EstadualInput
                {
                    Id = impostoOID
                }, dbContext);

        if ((resultado != null) &&
            (resultado.Status == StatusOperacao.SUCESSO) &&
            (resultado.Resultado != null))
        {
            var registroObtido = resultado.Resultado;

            return new SalvarIBS_EstadualOutput
            {
                Id = registroObtido.ID,

                PercentualIBS = registroObtido.PercentualIBS,

                PercentualVariacaoAliqReferencia = registroObtido.PercentualVariacaoAliqReferencia,

                DataInicioVigencia = registroObtido.DataInicioVigencia,

                DataFimVigencia = registroObtido.DataFimVigencia,

                AtualizadoEm = registroObtido.AtualizadoEm,

                AtualizadoPorOid = registroObtido.AtualizadoPorOid,

                AtualizadoPorNome = registroObtido.AtualizadoPorNome
            };
        }

        return null;
    }).Memoize();

    public ResultadoOperacao<SalvarIBS_EstadualOutput> Executar(SalvarIBS_EstadualInput input, ObterIBS_Estadual obterIBS_Estadual, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // A null input becomes an empty one, so the validations report missing fields instead
            // of throwing.
            input = input ?? new SalvarIBS_EstadualInput();

            // Opened before validation; every path below ends in Commit or, on an exception, in
            // Rollback.
            transactionContext.BeginTransaction(dbContext);

            var validacoes = _ExecutarValidacoes(input, obterIBS_Estadual, dbContext);
            // Invalid data never reaches the save; the pipeline message is wrapped into error
            // E000A through the %mensagem parameter.
            var resultado = validacoes.DadosValidos ? _ContinuarAposValidacoes(input, dbContext, transactionContext) :
                new ResultadoOperacao<SalvarIBS_EstadualOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,

                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro()
                            .Executar(
                                codigoErro: "E000A",
                                parametros: new Dictionary<string, string>()
                                {
                                    { "%mensagem", validacoes.Mensagem },
                                }
                            ),
                    }
                };

            // Commit also runs after a validation failure and after an error result from the
            // SqlException handler, because neither of these throws.
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception e)
        {
            // Reached for any other exception, including the one thrown when the log entry cannot
            // be written, so the saved entity is undone as well.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<SalvarIBS_EstadualOutput>.Obter(e);
        }
    } //Executar

    /// <summary>
    /// The percentage rules require either a positive PercentualIBS or a non-zero variation, and a
    /// variation requires PercentualIBS to be zero. So IBS 0.05 with variation 0 passes, IBS 0 with
    /// variation -0.01 passes, and IBS 0.05 with variation 0.01 fails. UF must be exactly two
    /// characters, and both dates must differ from DateTime.MinValue, the unset default.
    /// </summary>
    public ResultadoValidacao<SalvarIBS_EstadualInput> _ExecutarValidacoes(
        SalvarIBS_EstadualInput input,
        ObterIBS_Estadual obterIBS_Estadual,
        EnterpriseDBContext dbContext
    )
    {
        // A missing or non-positive Id means an insert. Only a positive Id triggers the existence
        // check, and the || short-circuit keeps input.Id!.Value from being read on inserts.
        bool estaAtualizando = (input.Id.GetValueOrDefault() > 0);

        // The two database validators are called once when the pipeline is built, because their
        // message argument is evaluated at each Adicionar call, and again inside the predicate.
        var pipelineValidacoes =
            new PipelineValidacoes<SalvarIBS_EstadualInput>(input)
            .Adicionar(
                r => (r != null),
                "Input é null"
            )
            .Adicionar(
                (r) => !estaAtualizando || (_ObterRegistroIBS_Estadual(input.Id!.Value, obterIBS_Estadual, dbContext) != null),
                "Id informado não existe"
            )
            .Adicionar(
                r => (r.UF ?? "").Length == 2,
                "Informe a UF"
            )
            .Adicionar(
                r => (r.DataInicioVigencia != DateTime.MinValue),
                "Informe a data de início da vigência"
            )
            .Adicionar(
                r => (r.DataFimVigencia != DateTime.MinValue),
                "Informe a data de fim da vigência"
            )
            .Adicionar(
                r => r.DataInicioVigencia <= r.DataFimVigencia,
                "Data de fim da vigência deve ser maior ou igual a data de início"
            )
            .Adicionar(
                r => (r.PercentualIBS > 0 || r.PercentualVariacaoAliqReferencia != 0),
                "Informe a alíquota IBS ou a variação da alíquota de referência"
            )
            .Adicionar(
                (r) => (r.PercentualVariacaoAliqReferencia != 0) ? r.PercentualIBS == 0 : true,
                "Se informada a variação da alíquota de referência, a alíquota IBS deve ser zero"
            )
            .Adicionar(
                (r) => _ValidarVariacaoNegativaEstaDentroDoLimite(input, dbContext).Length == 0,
                _ValidarVariacaoNegativaEstaDentroDoLimite(input, dbContext)
            )
            .Adicionar(
                (r) => r.AtualizadoPor > 0,
                "Informe o usuário da alteração"
            )
            .Adicionar(
                (r) => _ValidarSeJaExisteRegistroVigente(input, dbContext).Length == 0,
                _ValidarSeJaExisteRegistroVigente(input, dbContext)
            );

        // Its DadosValidos and Mensagem decide, in Executar, between saving and the E000A error.
        return pipelineValidacoes.Executar();
    }

    private ResultadoOperacao<SalvarIBS_EstadualOutput> _ContinuarAposValidacoes(SalvarIBS_EstadualInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // A null Id compares as false here, which matches the insert case in _ExecutarValidacoes.
        bool alterando = input.Id > 0;

        // For updates the record is loaded by Id; the null-forgiving operator relies on the
        // existence check having already passed.
        IBS_Estadual imposto = !alterando ?
            new IBS_Estadual() :
            dbContext
                .IBS_Estaduais
                .Where(x => x.Id == input.Id)
                .SingleOrDefault()!;

        imposto.UF = input.UF;
        imposto.PercentualIBS = input.PercentualIBS;
        imposto.PercentualVariacaoAliqReferencia = input.PercentualVariacaoAliqReferencia;
        imposto.DataInicioVigencia = input.DataInicioVigencia;
        imposto.DataFimVigencia = input.DataFimVigencia;
        imposto.AtualizadoPor = input.AtualizadoPor;

        // The timestamp is set on every save, replacing the stored value.
        imposto.AtualizadoEm = DateTime.Now;

        try
        {
            // The returned entity's Id is what the log entry and the output report.
            IBS_Estadual itemSalvo = dbContext.SaveOrUpdateEntity(imposto);
            ResultadoOperacao<Boolean> logResult = new GravarLogOperacao().Executar(_GerarDadosLog(itemSalvo, alterando), dbContext, transactionContext);
            // The failure is thrown as a plain Exception, which the SqlException handler below
            // does not catch, so Executar rolls back the save.
            if (logResult.Status != StatusOperacao.SUCESSO)
            {
                throw new Exception("Erro ao gravar log de operação " + logResult.Erro!.Mensagem);
            }

            // Null vigência dates on the entity are replaced with the minimum and maximum. The
            // updater's name is read from Usuarios and is null if no user matches.
            return new ResultadoOperacao<SalvarIBS_EstadualOutput>()
            {
                Resultado = new SalvarIBS_EstadualOutput
                {
                    Id = itemSalvo.Id,
                    UF = itemSalvo.UF,
                    PercentualIBS = itemSalvo.PercentualIBS,
                    PercentualVariacaoAliqReferencia = itemSalvo.PercentualVariacaoAliqReferencia,
                    DataInicioVigencia = itemSalvo.DataInicioVigencia ?? _DataMinima,
                    DataFimVigencia = itemSalvo.DataFimVigencia ?? _DataMaxima,
                    AtualizadoEm = itemSalvo.AtualizadoEm,
                    AtualizadoPorOid = itemSalvo.AtualizadoPor,
                    AtualizadoPorNome = dbContext.Usuarios.Where(u => u.Oid == itemSalvo.AtualizadoPor).Select(u => u.Nome).FirstOrDefault(),
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        catch (SqlException e)
        {
            // A SqlException from the save or from the name lookup becomes an E000A error result
            // instead of propagating.
            return new ResultadoOperacao<SalvarIBS_EstadualOutput>()
            {
                Resultado = null,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro()
                        .Executar(
                            codigoErro: "E000A",
                            parametros: new Dictionary<string, string>()
                            {
                                { "Erro salvando registro %mensagem", e.Message },
                            }
                        ),
                },
                Status = StatusOperacao.ERRO
            };
        }
    }


    /// <summary>
    /// The alterando flag selects ATUALIZACAO or INCLUSAO and the matching Historico and Opcao
    /// texts.
    /// </summary>
    private GravarLogOperacaoInput _GerarDadosLog(IBS_Estadual registro, bool alterando)
    {
        string descricaoOperacao = (alterando ? "Alterado" : "Incluído");

        // The serialized entity is cut to its first 254 characters for HistoricoAlteracao; shorter
        // content is kept whole.
        string conteudo = JsonConvert.SerializeObject(registro);

        return new GravarLogOperacaoInput()
        {
            Tipo = (alterando ? Operacao.ATUALIZACAO : Operacao.INCLUSAO),
            Historico = $"Salvar - {descricaoOperacao} Registro ALIQUOTA_IBS_ESTADUAL [{registro.Id}].",
            HistoricoAlteracao = (conteudo.Length > 254) ? conteudo.Substring(0, 254) : conteudo,
            Filial = string.Empty,
            Opcao = (alterando ? "Alíquotas - CBSIBS - Alteração" : "Alíquotas - CBSIBS - Inclusão"),
            Arquivo = "IBS_ESTADUA",
            UsuarioOid = registro.AtualizadoPor,
            Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API,
        };
    }//_GerarDadosLog
} //SalvarIBS_Estadual
