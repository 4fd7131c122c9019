/*
 * Deletes one ALIQUOTA_CBSIBS_NACIONAL rate record by Id inside a transaction and writes the
 * deletion to the operation log. Executar opens the transaction, runs the validation pipeline, and
 * only when it passes removes the entity, saves, and logs; the resulting status then picks commit
 * or rollback. The same lookup delegate is called once during validation and again during removal,
 * both with the same Id and context.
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
    public class ExcluirCBSIBS_Nacional
    {
        public ResultadoOperacao<bool> Executar(ExcluirCBSIBS_NacionalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Opened before validation so that every path below, including a failed
                // validation, ends in a Commit or Rollback on this transaction.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<ExcluirCBSIBS_NacionalInput> validacao = _ExecutarValidacoes(input, dbContext);

                // A failed validation becomes error E000A, with the pipeline's message put in
                // place of the %mensagem placeholder, and Resultado stays false.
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

                // Any status other than SUCESSO rolls back the transaction holding the removal.
                // This includes a failed log write after SaveChanges.
                if (resultado.Status == StatusOperacao.SUCESSO)
                    transactionContext.Commit();
                else
                    transactionContext.Rollback();

                return resultado;
            }
            catch (Exception excecao)
            {
                // Exceptions from the lookup, SaveChanges or the log write also roll back before
                // being turned into an error result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(excecao);
            }
        }

        /// <summary>
        /// Two checks. The Id must match an existing record, and AtualizadoPor must be positive, so
        /// an input left at the int default of 0 fails with the user message.
        /// </summary>
        private ResultadoValidacao<ExcluirCBSIBS_NacionalInput> _ExecutarValidacoes(ExcluirCBSIBS_NacionalInput input, EnterpriseDBContext dbContext) => new PipelineValidacoes<ExcluirCBSIBS_NacionalInput>(input)
            .Adicionar(r => _ObterRegistroCBSIBS_Nacional(input.Id, dbContext) != null, $"Registro de Id ({input.Id}) não encontrado.")
            .Adicionar(r => r.AtualizadoPor > 0, $"Informe o usuário para exclusão")
            .Executar();

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirCBSIBS_NacionalInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var registroCBSIBS_Nacional = _ObterRegistroCBSIBS_Nacional(input.Id, dbContext);
            dbContext.Remove(registroCBSIBS_Nacional);

            dbContext.SaveChanges();

            // The log entry carries the deleting user's OID and is written through the same
            // context and transaction as the removal.
            ResultadoOperacao<bool> resultadoGravarLogOperacao = new GravarLogOperacao().Executar(_GerarDadosLog(input.Id, input.AtualizadoPor), dbContext, transactionContext);

            // Resultado is true only when the log write succeeded. Its Status and Erro pass
            // through unchanged so that Executar can commit or roll back.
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
            Historico = $"Exclusão - Registro ALIQUOTA_CBSIBS_NACIONAL [{registroId}].",
            HistoricoAlteracao = $"Excluído registro id [{registroId}] da tabela ALIQUOTA_CBSIBS_NACIONAL.",
            Filial = string.Empty,
            Opcao = "Alíquotas - CBSIBS - Exclusão",
            Arquivo = "CBSIBS_NACIO",
            UsuarioOid = oidUsuario,
            Sistema = Constantes.LogOperacao.Sistema.ENTERPRISE_API
        };

        /// <summary>
        /// Returns the first CBSIBS_Nacional whose Id matches, or null when none does, after
        /// handing it to DisposeEntity. The query is wrapped by Memoize and held in an instance
        /// field.
        /// </summary>
        private Func<int, EnterpriseDBContext, CBSIBS_Nacional> _ObterRegistroCBSIBS_Nacional = new Memoize<int, EnterpriseDBContext, CBSIBS_Nacional>((impostoOID, dbContext) =>
        {
            var registroBanco = dbContext.CBSIBS_Nacionais.Where(x => x.Id == impostoOID).FirstOrDefault();

            dbContext.DisposeEntity(registroBanco);

            return registroBanco;

        }).Memoize();
    }
}
