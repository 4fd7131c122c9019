/*
 * Deletes tax records of invoice items, chosen either by one record Id or by an order number with
 * an optional item number, inside a transaction. Executar opens the transaction on the given
 * context, runs the validation pipeline, and then either removes the matching rows or builds an
 * error result. Validation and deletion both get their rows through the _ObterRegistro delegate,
 * so they use the same selection. Exceptions roll the transaction back and are returned as an
 * error result rather than thrown.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Tributacao
{

    public class ExcluirDadosItemTributos
    {
        public ResultadoOperacao<bool> Executar(ExcluirDadosItemTributosInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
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

                // Commit runs for both outcomes; the failure branch calls neither Remove nor
                // SaveChanges.
                transactionContext.Commit();

                return resultado;

            }
            catch (Exception ex)
            {
                // Rolling back undoes deletions already saved before the exception; the exception
                // is then turned into a result instead of being rethrown.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }

        }

        /// <summary>
        /// Every rule must hold: Id or NumeroDeOrdem must be positive, and a positive Id rules out
        /// both NumeroDeOrdem and NumeroItem. The selection must also match at least one row. For
        /// example, Id 5 with order 0 passes, but Id 5 with order 10 fails the second rule.
        /// </summary>
        private ResultadoValidacao<ExcluirDadosItemTributosInput> _ExecutarValidacoes(ExcluirDadosItemTributosInput input, EnterpriseDBContext dbContext)
        {

            // executar as validações aqui

            var validacoes = new PipelineValidacoes<ExcluirDadosItemTributosInput>(input)
            .Adicionar(r => (r.Id > 0 || r.NumeroDeOrdem > 0), "Informe o Id do registro ou o Número de Ordem da nota", null)
            .Adicionar(r => (r.Id > 0) ? r.NumeroDeOrdem == 0 : true, "Se informou o Id, não informe o Número de Ordem da nota", null)
            .Adicionar(r => (r.Id > 0) ? r.NumeroItem == 0 : true, "Se informou o Id, não informe o Número do Item da nota", null)
            .Adicionar(r => _ObterRegistro(input, dbContext).Count() > 0, "Nenhum registro foi encontrado para excluir.", null)
            .Executar();

            return validacoes;
        }

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(ExcluirDadosItemTributosInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {

            var registros = _ObterRegistro(input, dbContext);

            foreach (var reg in registros)
            {
                // Remove only marks each row; SaveChanges below sends the deletes.
                dbContext.Remove(reg);
            }
            dbContext.SaveChanges();
            return new ResultadoOperacao<bool>
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }

        /// <summary>
        /// Id takes priority over the other fields. With Id 7, only row 7 matches. With Id 0, order
        /// 12 and item 0, every item row of order 12 matches, and item 3 narrows that to the one
        /// item.
        /// </summary>
        private Func<ExcluirDadosItemTributosInput, EnterpriseDBContext, List<DadosItemTributos>> _ObterRegistro =
        new Memoize<ExcluirDadosItemTributosInput, EnterpriseDBContext, List<DadosItemTributos>>((input, dbContext) =>
        {
            var qry = dbContext.DadosItensTributos.AsQueryable();

            if (input.Id > 0)
            {
                qry = qry.Where(x => x.Id == input.Id);
            }
            else
            {
                qry = qry.Where(x => x.NumeroDeOrdem == input.NumeroDeOrdem);
                if (input.NumeroItem > 0)
                {
                    qry = qry.Where(x => x.NumeroItem == input.NumeroItem);
                }
            }

            var reg = qry.ToList();

            foreach (var regItem in reg)
            {
                dbContext.DisposeEntity(regItem);
            }

            return reg;

        }).@_();

    }

}
