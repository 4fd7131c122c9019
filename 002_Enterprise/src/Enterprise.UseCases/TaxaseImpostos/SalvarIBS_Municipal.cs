/*
 * Inserts or updates a municipal IBS rate row inside one transaction, after a chain of validations
 * that read the database. Executar opens the transaction and runs _ExecutarValidacoes. Only when
 * every rule passes does it call _ContinuarAposValidacoes, which writes the row, records an
 * operation log and builds the output with the city and user names. Several rules are Func fields
 * wrapped in Memoize; they query national rates, cities and existing rows for the same
 * municipality. Commit follows either branch, and only an exception that reaches Executar triggers
 * a rollback.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using static Enterprise.Utils.Constantes.LogOperacao;
using Enterprise.Utils;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public class SalvarIBS_Municipal
    {
        /// <summary>
        /// These bounds stand in for missing start or end dates, both in the overlap queries and in
        /// the returned output.
        /// </summary>
        private static DateTime _DataMinima = new DateTime(1900, 1, 1);
        private static DateTime _DataMaxima = new DateTime(2100, 1, 1);

        public ResultadoOperacao<SalvarIBS_MunicipalOutput> Executar(SalvarIBS_MunicipalInput input, ObterIBS_Municipal obterIBS_Municipal, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                input = input ?? new SalvarIBS_MunicipalInput();
                // The transaction starts before validation, so the validation reads and the later
                // write use the same context.
                transactionContext.BeginTransaction(dbContext);

                ResultadoOperacao<SalvarIBS_MunicipalOutput> resultado;
                var validador = _ExecutarValidacoes(input, obterIBS_Municipal, dbContext);

                if (validador.DadosValidos)
                    resultado = _ContinuarAposValidacoes(input, dbContext, transactionContext);
                else
                    resultado = new ResultadoOperacao<SalvarIBS_MunicipalOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validador.Mensagem } })
                        }
                    };

                // Commit also runs when validation fails or when _ContinuarAposValidacoes returns
                // an SqlException error; in those cases no save succeeded.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Any other exception, including the one thrown when the log write fails, undoes
                // the save and is turned into an error result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<SalvarIBS_MunicipalOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<SalvarIBS_MunicipalInput> _ExecutarValidacoes(SalvarIBS_MunicipalInput input, ObterIBS_Municipal obterIBS_Municipal, EnterpriseDBContext dbContext)
        {
            // A null, zero or negative Id means insert, so the existence rule below passes without
            // a lookup.
            bool estaAtualizando = input.Id.GetValueOrDefault() > 0;
            
            var validador = new PipelineValidacoes<SalvarIBS_MunicipalInput>(input)
                .Adicionar(r => r != null, "Input é null")
                .Adicionar(r =>
                    {
                        if (!estaAtualizando)
                            return true;

                        // Id is non-null here because estaAtualizando requires a value above zero.
                        return _ObterRegistroIBS_Municipal(input.Id!.Value, obterIBS_Municipal, dbContext) != null;
                    }, "Id informado não existe")
                .Adicionar(r => r.MunicipioOid > 0, "Informe o Município")
                .Adicionar(
                    r => _ValidarMunicipioEhValido(r.MunicipioOid, dbContext).Length == 0,
                    _ValidarMunicipioEhValido(input.MunicipioOid, dbContext)
                )
                .Adicionar(r => r.DataInicioVigencia != DateTime.MinValue, "Informe a data de início da vigência")
                .Adicionar(r => r.DataFimVigencia != DateTime.MinValue, "Informe a data de fim da vigência")
                .Adicionar(r => r.DataInicioVigencia < r.DataFimVigencia, "Data de fim da vigência deve ser maior ou igual a data de início")
                .Adicionar(r => r.PercentualIBS > 0 || r.PercentualVariacaoAliqReferencia != 0, "Informe a alíquota IBS ou a variação da alíquota de referência")
                .Adicionar(r => (r.PercentualVariacaoAliqReferencia != 0 ? r.PercentualIBS == 0 : true), "Se informada a variação da alíquota de referência, a alíquota IBS deve ser zero")

                .Adicionar(
                    r => _ValidarVariacaoNegativaEstaDentroDoLimite(input, dbContext).Length == 0,
                    _ValidarVariacaoNegativaEstaDentroDoLimite(input, dbContext)
                )
                .Adicionar(r => r.AtualizadoPor > 0, "Informe o usuário da alteração")
                .Adicionar(
                    r => _ValidarSeJaExisteRegistroVigente(input, dbContext).Length == 0,
                    _ValidarSeJaExisteRegistroVigente(input, dbContext)
                );

            return validador.Executar();
        }

        /// <summary>
        /// Checks that a negative variation does not push the national municipal reference rate
        /// below zero. It returns an empty string when the rule holds and a message otherwise.
        /// </summary>
        private Func<SalvarIBS_MunicipalInput, EnterpriseDBContext , string> _ValidarVariacaoNegativaEstaDentroDoLimite = new Memoize<SalvarIBS_MunicipalInput, EnterpriseDBContext, string>((input, dbContext) => 
        {
            // A zero or positive variation can never go below zero, so no lookup is needed.
            if (input.PercentualVariacaoAliqReferencia >= 0)
                return "";

            DateTime dataHoje = DateTime.Now.Date;
            // Takes the national row in force today, treating null dates as open-ended. If several
            // rows match, FirstOrDefault without ordering leaves the choice to the database.
            var parametroAliqRef = dbContext.CBSIBS_Nacionais
                .Where(x => (x.DataInicioVigencia ?? _DataMinima) <= dataHoje && (x.DataFimVigencia ?? _DataMaxima) >= dataHoje)
                .Select(x => new { x.PercentualIBSMunicipal })
                .FirstOrDefault();

            // With no national rate in force there is nothing to compare against, so the input is
            // accepted.
            if (parametroAliqRef == null)
                return "";

            // Example: a reference of 2.0 with variation -2.5 gives -0.5 and fails; a variation of
            // -2.0 gives 0 and passes.
            if ((parametroAliqRef.PercentualIBSMunicipal + input.PercentualVariacaoAliqReferencia) < 0)
                return $"A variação negativa informada não pode ser maior que a alíquota de referência nacional vigente.";
            
            return "";
        });

        /// <summary>
        /// Returns an empty string when the city exists, otherwise the error text used by the
        /// pipeline.
        /// </summary>
        private Func<int, EnterpriseDBContext, String> _ValidarMunicipioEhValido = new Memoize<int, EnterpriseDBContext, String>((municipioOid, dbContext) =>
        {
            // Cities whose Oid is 7 or below are reported as not existing, even if the row is
            // present.
            var municipioNome = dbContext.Cidades
                .Where(m => m.Oid == municipioOid && m.Oid > 7)
                .Select(m => m.Nome)
                .FirstOrDefault();

            if (!String.IsNullOrEmpty(municipioNome))
                return "";

            return "Município informado não existe";
        });

        /// <summary>
        /// Counts other rows of the same municipality whose validity period overlaps the new one.
        /// Two ranges overlap when each starts no later than the other ends. Example: an existing
        /// row covering days 10 to 20 conflicts with a new row for days 15 to 30, but not with one
        /// for days 21 to 30.
        /// </summary>
        private Func<SalvarIBS_MunicipalInput, EnterpriseDBContext, String> _ValidarSeJaExisteRegistroVigente = new Memoize<SalvarIBS_MunicipalInput, EnterpriseDBContext, String>((input, dbContext) =>
        {
            int existente = dbContext.IBS_Municipais
                .Where(x => x.MunicipioOid == input.MunicipioOid)
                .Where(x => (x.DataInicioVigencia ?? _DataMinima) <= input.DataFimVigencia && (x.DataFimVigencia ?? _DataMaxima) >= input.DataInicioVigencia)
                .Where(x => x.Id != input.Id)
                .Count();

            if (existente <= 0)
                return "";

            return "Existe registro com vigência conflitante com a vigência informada";
        });

        /// <summary>
        /// Loads an existing record through ObterIBS_Municipal and maps it to the output shape. The
        /// Id-exists rule treats the null returned on failure or on an empty result as a missing
        /// record.
        /// </summary>
        private Func<int, ObterIBS_Municipal, EnterpriseDBContext, SalvarIBS_MunicipalOutput> _ObterRegistroIBS_Municipal = new Memoize<int, ObterIBS_Municipal, EnterpriseDBContext, SalvarIBS_MunicipalOutput>((impostoOID, obterIBS_Municipal, dbContext) =>
        {
            var resultado = obterIBS_Municipal.Executar(new ObterIBS_MunicipalInput()
            {
                Id = impostoOID
            }, dbContext);

            if (resultado != null && resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado != null)
            {
                var item = resultado.Resultado;

                return new SalvarIBS_MunicipalOutput()
                {
                    Id = item.ID,
                    MunicipioOid = item.MunicipioOid,
                    PercentualIBS = item.PercentualIBS,
                    PercentualVariacaoAliqReferencia = item.PercentualVariacaoAliqReferencia,
                    DataInicioVigencia = item.DataInicioVigencia,
                    DataFimVigencia = item.DataFimVigencia,
                    AtualizadoEm = item.AtualizadoEm,
                    AtualizadoPorOid = item.AtualizadoPorOid,
                    AtualizadoPorNome = item.AtualizadoPorNome,
                };
            }

            return null;
        });

        private ResultadoOperacao<SalvarIBS_MunicipalOutput> _ContinuarAposValidacoes(SalvarIBS_MunicipalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            bool alterando = input.Id > 0;

            // On update the row is assumed present, because the existence rule already passed in
            // this transaction.
            var registro = !alterando ? new Models.IBS_Municipal() : dbContext.IBS_Municipais.Where(x => x.Id == input.Id).SingleOrDefault()!;

            registro.MunicipioOid = input.MunicipioOid;
            registro.PercentualIBS = input.PercentualIBS;
            registro.PercentualVariacaoAliqReferencia = input.PercentualVariacaoAliqReferencia;
            registro.DataInicioVigencia = input.DataInicioVigencia;
            registro.DataFimVigencia = input.DataFimVigencia;
            registro.AtualizadoPor = input.AtualizadoPor;
            // The save time comes from the server clock; input.AtualizadoEm is not used.
            registro.AtualizadoEm = DateTime.Now;
            
            try
            {
                // The entity returned here supplies the generated Id for the log text and for the
                // output.
                var itemSalvo = dbContext.SaveOrUpdateEntity(registro);
                // The log goes through the same transaction context, so when its failure throws,
                // the rollback in Executar also undoes the save.
                var gravarLog = new GravarLogOperacao().Executar(_GerarDadosLog(itemSalvo, alterando), dbContext, transactionContext);

                if (gravarLog.Status != StatusOperacao.SUCESSO)
                    throw new Exception($"Erro ao gravar log de operação {gravarLog.Erro!.Mensagem}");

                var retornoResultado = new ResultadoOperacao<SalvarIBS_MunicipalOutput>();

                retornoResultado = new ResultadoOperacao<SalvarIBS_MunicipalOutput>()
                {
                    Resultado = new SalvarIBS_MunicipalOutput()
                    {
                        Id = itemSalvo.Id,
                        MunicipioOid = itemSalvo.MunicipioOid,
                        MunicipioNome = dbContext.Cidades.Where(m => m.Oid == itemSalvo.MunicipioOid).Select(m => m.Nome).FirstOrDefault(),
                        PercentualIBS = itemSalvo.PercentualIBS,
                        PercentualVariacaoAliqReferencia = itemSalvo.PercentualVariacaoAliqReferencia,
                        DataInicioVigencia = itemSalvo.DataInicioVigencia ?? _DataMinima,
                        DataFimVigencia = itemSalvo.DataFimVigencia ?? _DataMaxima,
                        AtualizadoEm = itemSalvo.AtualizadoEm,
                        AtualizadoPorOid = itemSalvo.AtualizadoPor,
                        AtualizadoPorNome = dbContext.Usuarios.Where(u => u.Oid == itemSalvo.AtualizadoPor).Select(u => u.Nome).FirstOrDefault()
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };

                return retornoResultado;
            }
            catch (SqlException e)
            {
                return new ResultadoOperacao<SalvarIBS_MunicipalOutput>()
                {
                    Resultado = null,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                                    new Dictionary<string, string>() { { "Erro salvando registro %mensagem", e.Message } }
                                    )
                    },
                    Status = StatusOperacao.ERRO
                };
            }
        }

        /// <summary>
        /// Builds the audit entry for the save. The operation type, history text and option label
        /// depend on whether the row was inserted or updated.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(Models.IBS_Municipal registro, bool alterando)
        {
            string operacaoTexto = alterando ? "Alterado" : "Incluído";

            var opcao = alterando ? "Alíquotas - CBSIBS - Alteração" : "Alíquotas - CBSIBS - Inclusão";

            var json = JsonConvert.SerializeObject(registro);
            
            return new GravarLogOperacaoInput()
            {
                Tipo = alterando ? Operacao.ATUALIZACAO : Operacao.INCLUSAO,
                Historico = $"Salvar - {operacaoTexto} Registro ALIQUOTA_IBS_MUNICIPAL [{registro.Id}].",
                HistoricoAlteracao = json.Length > 254 ? json.Substring(0, 254) : json,
                Filial = string.Empty,
                Opcao = opcao,
                Arquivo = "IBS_MUNICIP",
                UsuarioOid = registro.AtualizadoPor,
                Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API
            };
        }
    }
}
