/*
 * Deletes the tax record of an invoice note, found by its order number, within a transaction.
 * Executar begins the transaction and checks that the order number is positive and that a record
 * exists. It then removes the record and saves. Invalid input yields an E000A error result, and
 * the transaction is still committed. Exceptions cause a rollback and are returned as an error
 * result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Tributacao
{

    public class ExcluirDadosNotaTributos
    {
        public ResultadoOperacao<bool> Executar(ExcluirDadosNotaTributosInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {

                transactionContext.BeginTransaction(dbContext);

                var validacoes = _ExecutarValidacoes(input, dbContext);

                var resultado = validacoes.DadosValidos ? _ContinuarAposValidacoes(input, dbContext, transactionContext)

                                : new ResultadoOperacao<bool>
                                {

                                    Resultado = false,
                                    Status = StatusOperacao.ERRO,
                                    Erro = new ErroSistema
                                    {
                                        CodigoErro = "E000A",
                                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                                        {
                                            {"%mensagem", validacoes.Mensagem}
                                        })
                                    }

                                };

                transactionContext.Commit();

                return resultado;

            }
            catch (Exception ex)
            {
                // Rolls back the transaction, including any delete already saved, before turning
                // the exception into a result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }

        }

        /// <summary>
        /// Both rules must hold. NumeroDeOrdem 0 fails the first rule. An order number with no
        /// stored record fails the second, because the lookup yields null.
        /// </summary>
        private ResultadoValidacao<ExcluirDadosNotaTributosInput> _ExecutarValidacoes(ExcluirDadosNotaTributosInput input, EnterpriseDBContext dbContext)
        {

            // executar as validações aqui

            var validacoes = new PipelineValidacoes<ExcluirDadosNotaTributosInput>(input)
            .Adicionar(r => r.NumeroDeOrdem > 0, "Informe o Número de Ordem da nota", null)
            .Adicionar(r => _ObterRegistro(input.NumeroDeOrdem, dbContext) != null, "Nenhum registro foi encontrado para excluir.", null)
            .Executar();

            return validacoes;
        }

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirDadosNotaTributosInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {

            // Only one record is removed: FirstOrDefault returns a single row even when several
            // rows share the order number.
            dbContext.Remove(_ObterRegistro(input.NumeroDeOrdem, dbContext));
            
            dbContext.SaveChanges();
            
            return new ResultadoOperacao<bool>
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }

        /// <summary>
        /// Validation and deletion share this lookup, which is wrapped by Memoize with the order
        /// number and context as its arguments. It yields null when no row has that order number.
        /// </summary>
        private Func<int, EnterpriseDBContext, DadosNotaTributos> _ObterRegistro =
        new Memoize<int, EnterpriseDBContext, DadosNotaTributos>((numOrd, dbContext) =>
        {
            var reg = dbContext.DadosNotasTributos.Where(x => x.NumeroDeOrdem == numOrd).FirstOrDefault();
            dbContext.DisposeEntity(reg);
            return reg;
        }).@_();

    }

}
