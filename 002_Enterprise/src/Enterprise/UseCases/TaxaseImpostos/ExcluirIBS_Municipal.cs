/*
 * Deletes one ALIQUOTA_IBS_MUNICIPAL rate record by Id under a transaction and records the
 * deletion in the operation log. The path goes from begin transaction to validation, then to
 * removal and save, then to the log write. Whichever status results decides commit versus
 * rollback. The municipal record lookup is held as a delegate field and is called from both
 * validation and removal.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes.LogOperacao;
using Enterprise.Validacoes;
using System;
using System.Linq;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public class ExcluirIBS_Municipal
    {
        public ResultadoOperacao<bool> Executar(ExcluirIBS_MunicipalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Begun first, so the validation-failure branch and the catch block both have a
                // transaction to roll back.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<ExcluirIBS_MunicipalInput> validacao = _ExecutarValidacoes(input, dbContext);

                // Invalid input produces error E000A, whose text is built by replacing %mensagem
                // with the validation message. Resultado stays false.
                ResultadoOperacao<bool> resultado = validacao.DadosValidos 
                    ? _ContinuarAposValidacoes(input, dbContext, transactionContext) 
                    : new ResultadoOperacao<bool>
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                        }
                    };

                // Non-SUCESSO results, including a failed log write after the record was saved,
                // roll the transaction back.
                if (resultado.Status == StatusOperacao.SUCESSO)
                    transactionContext.Commit();
                else
                    transactionContext.Rollback();

                return resultado;
            }
            catch (Exception excecao)
            {
                // Rolls back first so nothing saved before the exception is kept, then converts
                // the exception into the returned error.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(excecao);
            }
        }

        /// <summary>
        /// Fails when no record has the given Id, reporting that Id. It also fails when
        /// AtualizadoPor is zero or negative, asking for the deleting user.
        /// </summary>
        private ResultadoValidacao<ExcluirIBS_MunicipalInput> _ExecutarValidacoes(ExcluirIBS_MunicipalInput input, EnterpriseDBContext dbContext) => new PipelineValidacoes<ExcluirIBS_MunicipalInput>(input)
            .Adicionar(r => _ObterRegistroIBS_Municipal(input.Id, dbContext) != null, $"Registro de Id ({input.Id}) não encontrado.")
            .Adicionar(r => r.AtualizadoPor > 0, $"Informe o usuário para exclusão")
            .Executar();

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirIBS_MunicipalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var registroIBS_Municipal = _ObterRegistroIBS_Municipal(input.Id, dbContext);
            dbContext.Remove(registroIBS_Municipal);

            dbContext.SaveChanges();

            // Logs the deletion of ALIQUOTA_IBS_MUNICIPAL under the deleting user's OID, sharing
            // this context and transaction.
            ResultadoOperacao<bool> resultadoGravarLogOperacao = new GravarLogOperacao().Executar(_GerarDadosLog(input.Id, input.AtualizadoPor), dbContext, transactionContext);

            // Success here depends only on the log write. Its Status and Erro are passed straight
            // back, and Resultado is true exactly when that Status is SUCESSO.
            return new ResultadoOperacao<bool>
            {
                Resultado = resultadoGravarLogOperacao.Status == StatusOperacao.SUCESSO,
                Erro = resultadoGravarLogOperacao.Erro,
                Status = resultadoGravarLogOperacao.Status
            };
        }

        private GravarLogOperacaoInput _GerarDadosLog(int registroId, int oidUsuario) => new GravarLogOperacaoInput
        {
            Tipo = Operacao.EXCLUSAO,
            Historico = $"Exclusão - Registro ALIQUOTA_IBS_MUNICIPAL [{registroId}].",
            HistoricoAlteracao = $"Excluído registro id [{registroId}] da tabela ALIQUOTA_IBS_MUNICIPAL.",
            Filial = string.Empty,
            Opcao = "Alíquotas - CBSIBS - Exclusão",
            Arquivo = "IBS_MUNICIPAL",
            UsuarioOid = oidUsuario,
            Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API
        };

        /// <summary>
        /// Fetches the IBS_Municipal with the requested Id, yielding null when none exists, and
        /// calls DisposeEntity on it before returning. The function is wrapped by Memoize.
        /// </summary>
        private Func<int, EnterpriseDBContext, IBS_Municipal> _ObterRegistroIBS_Municipal = new Memoize<int, EnterpriseDBContext, IBS_Municipal>((impostoOID, dbContext) =>
        {
            var registroBanco = dbContext.IBS_Municipais.Where(x => x.Id == impostoOID).FirstOrDefault();

            dbContext.DisposeEntity(registroBanco);

            return registroBanco;

        }).Memoize();
    }
}
