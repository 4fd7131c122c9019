/*
 * Settles inter-company accounts payable through the treasury payment flow. Executar forces the
 * type to ContaAPagar and runs the base setup, which supplies the retail user, the inter-company
 * configuration and the retail database context. If no payment documents were given, it builds a
 * default one. It then prepares the settlement with PrepararBaixaPagar and records it with
 * GravarBaixaPagar inside a new transaction that is committed on success. Error results are
 * returned as they come; exceptions roll back the transaction and become error results.
 */
using Enterprise.UseCases.Tesouraria;
using Enterprise.UseCases.Tesouraria.Contratos;

namespace Enterprise.UseCases.InterCompany;

public class BaixarContaPagarIntercompany : BaseCasoUsoIntercompany<BaixaContaAPagarOutput>
{
    /// <summary>
    /// Holds the input of the current Executar call; Tipo, Usuario and any default documents are
    /// written onto it.
    /// </summary>
    protected BaixaInput _Dados;

    public ResultadoOperacao<BaixaContaAPagarOutput> Executar(BaixaInput dados, Web.UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
    {
        try
        {
            _Dados = dados;
            _Dados.Tipo = ClassesMasterEn.ContaAPagar;

            var erro = new ResultadoOperacao<BaixaContaAPagarOutput>()
            {
                Erro = null,
                Resultado = null,
                Status = StatusOperacao.ERRO
            };

            // Must run before _usuarioLogadoVarejo, _configuracaoInterCompany and _dbContextVarejo
            // are read below.
            var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);

            if (resultadoBase.Status == StatusOperacao.ERRO)
            {
                erro.Erro = resultadoBase.Erro;
                return erro;
            }

            _Dados.Usuario = _usuarioLogadoVarejo;

            // Builds one default document covering all accounts. For example, accounts of 100 and
            // 50 give a single document of 150 dated DataPagamento, using the configured cash
            // account and document type.
            if (_Dados.DocumentosFatoFinanceiro == null || _Dados.DocumentosFatoFinanceiro.Count == 0)
            {
                _Dados.DocumentosFatoFinanceiro = new List<DocumentoFatoFinanceiroBaixaInput>()
                {
                    new ()
                    {
                        // Value throws if the configuration lacks these ids; the outer catch turns
                        // that into an error result.
                        ContaCaixaOid = _configuracaoInterCompany.LocalPortadorContaPagOid.Value,
                        TipoDocumentoOid = _configuracaoInterCompany.DocumentoContaPagOid.Value,
                        Data = _Dados.DataPagamento,
                        Valor = _Dados.Contas.Sum(x => x.Valor)
                    }
                };
            }

            var prepararBaixaPagar = new Tesouraria.Pagar.PrepararBaixaPagar().Executar(_Dados, _dbContextVarejo);

            if (prepararBaixaPagar.Status == StatusOperacao.ERRO)
            {
                erro.Erro = prepararBaixaPagar.Erro;
                return erro;
            }

            // The transaction is created only after preparation succeeds, so preparation runs
            // outside it.
            var transactionContext = new DB.TransactionContext.TransactionContext();

            try
            {
                prepararBaixaPagar.Resultado.AtoFinanceiro.Observacao = "Gerado por BaixarContaPagarIntercompany - ApiEnterprise";
                var gravarBaixaPagar = new Tesouraria.Pagar.GravarBaixaPagar().Executar(prepararBaixaPagar.Resultado.AtoFinanceiro, _dbContextVarejo, transactionContext);

                // A write error is returned without committing.
                if (gravarBaixaPagar.Status == StatusOperacao.ERRO)
                {
                    erro.Erro = gravarBaixaPagar.Erro;
                    return erro;
                }

                transactionContext.Commit();

                return new ResultadoOperacao<BaixaContaAPagarOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = gravarBaixaPagar.Resultado,
                };
            }
            catch
            {
                // Rolls back, then rethrows so the outer catch converts the exception into an
                // error result.
                transactionContext.Rollback();
                throw;
            }
        }
        catch (Exception e)
        {
            return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<BaixaContaAPagarOutput>.Obter(e, e.Message);
        }
    }
}
