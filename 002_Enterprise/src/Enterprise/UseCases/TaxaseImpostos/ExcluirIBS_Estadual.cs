/*
 * Deletes one ALIQUOTA_IBS_ESTADUAL rate record by Id within a transaction and logs the deletion.
 * Validation runs first through a pipeline. Only a valid input reaches removal, SaveChanges and
 * the log write. The final status then commits or rolls back the work. The record lookup is a
 * delegate field shared by validation and removal.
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
    public class ExcluirIBS_Estadual
    {
        public ResultadoOperacao<bool> Executar(ExcluirIBS_EstadualInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Started before any check so that the rejection path and the exception path can
                // both call Rollback on it.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<ExcluirIBS_EstadualInput> validacao = _ExecutarValidacoes(input, dbContext);

                // When validation fails, its message is inserted into the E000A error text via the
                // %mensagem key and Resultado is false. Nothing is removed.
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

                // A commit happens only for SUCESSO. A log-write failure therefore also undoes the
                // removal already saved in this transaction.
                if (resultado.Status == StatusOperacao.SUCESSO)
                    transactionContext.Commit();
                else
                    transactionContext.Rollback();

                return resultado;
            }
            catch (Exception excecao)
            {
                // Rolls back whatever was saved before the exception, then maps the exception to
                // an error result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(excecao);
            }
        }

        /// <summary>
        /// Rejects an Id with no matching record, with a message naming that Id. It also rejects a
        /// non-positive AtualizadoPor, such as an unset value of 0.
        /// </summary>
        private ResultadoValidacao<ExcluirIBS_EstadualInput> _ExecutarValidacoes(ExcluirIBS_EstadualInput input, EnterpriseDBContext dbContext) => new PipelineValidacoes<ExcluirIBS_EstadualInput>(input)
            .Adicionar(r => _ObterRegistroIBS_Estadual(input.Id, dbContext) != null, $"Registro de Id ({input.Id}) não encontrado.")
            .Adicionar(r => r.AtualizadoPor > 0, $"Informe o usuário para exclusão")
            .Executar();

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirIBS_EstadualInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var registroIBS_Estadual = _ObterRegistroIBS_Estadual(input.Id, dbContext);
            dbContext.Remove(registroIBS_Estadual);

            dbContext.SaveChanges();

            // Writes the log entry for ALIQUOTA_IBS_ESTADUAL through the same context and
            // transaction, attributing it to AtualizadoPor.
            ResultadoOperacao<bool> resultadoGravarLogOperacao = new GravarLogOperacao().Executar(_GerarDadosLog(input.Id, input.AtualizadoPor), dbContext, transactionContext);

            // The outcome mirrors the log write. Resultado is true only for SUCESSO, and its Erro
            // and Status are copied for Executar's commit decision.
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
            Historico = $"Exclusão - Registro ALIQUOTA_IBS_ESTADUAL [{registroId}].",
            HistoricoAlteracao = $"Excluído registro id [{registroId}] da tabela ALIQUOTA_IBS_ESTADUAL.",
            Filial = string.Empty,
            Opcao = "Alíquotas - CBSIBS - Exclusão",
            Arquivo = "IBS_ESTADUAL",
            UsuarioOid = oidUsuario,
            Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API
        };

        /// <summary>
        /// Looks up the IBS_Estadual row with the given Id, or null if absent, and passes it to
        /// DisposeEntity before returning it. The delegate is built through Memoize.
        /// </summary>
        private Func<int, EnterpriseDBContext, IBS_Estadual> _ObterRegistroIBS_Estadual = new Memoize<int, EnterpriseDBContext, IBS_Estadual>((impostoOID, dbContext) =>
        {
            var registroBanco = dbContext.IBS_Estaduais.Where(x => x.Id == impostoOID).FirstOrDefault();

            dbContext.DisposeEntity(registroBanco);

            return registroBanco;

        }).Memoize();
    }
}
