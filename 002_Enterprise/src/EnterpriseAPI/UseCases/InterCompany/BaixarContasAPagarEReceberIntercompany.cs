/*
 * Settles intercompany titles on both sides in one call: the payables in ContaAPagar are written
 * off in the varejo database and the receivables in ContaAReceber in the atacado database. After
 * _ExecutarBase opens both contexts, each side gets a BaixaInput with a single document holding
 * that side's total, and the input is prepared. Only when both preparations succeed are the two
 * acts recorded, each under its own TransactionContext. The receivable side is committed, then the
 * payable side, and the output carries both acts' oids and names. Exceptions roll back both
 * transactions and come back as an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Pagar;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.Utils;
using Enterprise.Web;
using System;
using System.Linq;

namespace Enterprise.UseCases.InterCompany
{
    public class BaixarContasAPagarEReceberIntercompany : BaseCasoUsoIntercompany<BaixarContasAPagarEReceberIntercompanyOutput>
    {
        /// <summary>
        /// Input of the current call, kept on the instance.
        /// </summary>
        protected TitulosBaixarContasAPagarEReceberIntercompanyInput _Dados;
        public ResultadoOperacao<BaixarContasAPagarEReceberIntercompanyOutput> Executar(TitulosBaixarContasAPagarEReceberIntercompanyInput dados, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            // _ExecutarBase repeats these two assignments and derives the atacado and varejo
            // contexts from them.
            _dbContextIntercompany = dbContext;
            _usuarioLogadoAtacado = usuario;
            _Dados = dados;
            try
            {
                var resultadoOperacao = new ResultadoOperacao<BaixarContasAPagarEReceberIntercompanyOutput>
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                // Must run first, because it fills _dbContextVarejo, _dbContextAtacado and
                // _usuarioLogadoVarejo, which are used below.
                var resultadoBase = _ExecutarBase(usuario, dbContext);

                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultadoOperacao.Erro = resultadoBase.Erro;
                    return resultadoOperacao;
                };

                // estamos fazendo uma baixa da conta a pagar no varejo
                BaixaInput _inputTitulaPagar = new BaixaInput()
                {
                    Intercompany = true,
                    Tipo = ClassesMasterEn.ContaAPagar,
                    DataPagamento = dados.DataPagamento,
                    DocumentosFatoFinanceiro = new System.Collections.Generic.List<DocumentoFatoFinanceiroBaixaInput>(),
                    Usuario = this._usuarioLogadoVarejo,
                    Contas = _Dados.ContaAPagar.Select(x => new ContasBaixaInput
                    {
                        ContaOid = x.ContaOid,
                        Valor = x.Valor,
                    }).ToList()
                };

                // A single document pays all payables at once, using the caller's cash account and
                // document type. For example, payables of 300 and 200 give a document of 500.
                // MoedaOid and TpoOid are passed as 0.
                _inputTitulaPagar.DocumentosFatoFinanceiro.Add(new DocumentoFatoFinanceiroBaixaInput
                {

                    ContaCaixaOid = dados.ContaCaixaPagarOid,
                    TipoDocumentoOid = dados.TipoDeDocumentoPagarOid,
                    Numero = null,
                    Data = dados.DataPagamento,
                    Valor = _Dados.ContaAPagar.Sum(c => c.Valor),
                    MoedaOid = 0,
                    TpoOid = 0
                });

                // Prepared against the varejo context. On error the method returns before the
                // receivable side is built and before any recording step runs.
                ResultadoOperacao<PrepararBaixaOutput> resultadoPrepararDebitar = new PrepararBaixaPagar().Executar(_inputTitulaPagar, _dbContextVarejo);

                if (resultadoPrepararDebitar.Status == StatusOperacao.ERRO)
                {
                    resultadoOperacao.Erro = resultadoPrepararDebitar.Erro;
                    return resultadoOperacao;
                }

                //estamos fazendo uma baixa da conta a receber no atacado
                BaixaInput _inputTitulaReceber = new BaixaInput()
                {
                    Intercompany = true,
                    Tipo = ClassesMasterEn.ContaAReceber,
                    DataPagamento = dados.DataPagamento,
                    DocumentosFatoFinanceiro = new System.Collections.Generic.List<DocumentoFatoFinanceiroBaixaInput>(),
                    Usuario = this._usuarioLogadoAtacado,
                    Contas = _Dados.ContaAReceber.Select(x => new ContasBaixaInput
                    {
                        ContaOid = x.ContaOid,
                        Valor = x.Valor,
                    }).ToList()
                };

                // Mirrors the payable document, using the receivable cash account, the receivable
                // document type and the total of ContaAReceber.
                _inputTitulaReceber.DocumentosFatoFinanceiro.Add(new DocumentoFatoFinanceiroBaixaInput
                {
                    ContaCaixaOid = dados.ContaCaixaReceberOid,
                    TipoDocumentoOid = dados.TipoDeDocumentoReceberOid,
                    Numero = null,
                    Data = dados.DataPagamento,
                    Valor = _Dados.ContaAReceber.Sum(c => c.Valor),
                    MoedaOid = 0,
                    TpoOid = 0
                });

                // Prepared against the atacado context. Both preparations must succeed before
                // anything is recorded.
                ResultadoOperacao<PrepararBaixaOutput> resultadoPrepararReceber = new PrepararBaixaReceber().Executar(_inputTitulaReceber, _dbContextAtacado);

                if (resultadoPrepararReceber.Status == StatusOperacao.ERRO)
                {
                    resultadoOperacao.Erro = resultadoPrepararReceber.Erro;
                    return resultadoOperacao;
                }

                // Each side gets its own transaction because the payable and receivable sides are
                // written through different contexts.
                var transactonDebitar = new TransactionContext();
                var transactonReceber = new TransactionContext();
                try
                {
                    // estamos fazendo o lançamento dos ato financeiros a pagar do varejo e a receber do atacado
                    resultadoPrepararDebitar.Resultado.AtoFinanceiro.Observacao = "Gerado por BaixarContasAPagarEReceberIntercompany - ApiEnterprise";
                    // Both acts carry the same Observacao, which names this use case as their
                    // origin.
                    resultadoPrepararReceber.Resultado.AtoFinanceiro.Observacao = "Gerado por BaixarContasAPagarEReceberIntercompany - ApiEnterprise";

                    // The payable side is recorded first, in the varejo database.
                    ResultadoOperacao<BaixaContaAPagarOutput> resultadoDebito = new GravarBaixaPagar().Executar(resultadoPrepararDebitar.Resultado!.AtoFinanceiro, this._dbContextVarejo, transactonDebitar);
                    if (resultadoDebito.Status == StatusOperacao.ERRO)
                    {
                        resultadoOperacao.Erro = resultadoDebito.Erro;
                        return resultadoOperacao;
                    }

                    // Recorded only after the payable side returned without error.
                    ResultadoOperacao<BaixaContaAReceberOutput> resultadoReceber = new GravarBaixaReceber().Executar(resultadoPrepararReceber.Resultado!.AtoFinanceiro, this._dbContextAtacado, transactonReceber);
                    if (resultadoReceber.Status == StatusOperacao.ERRO)
                    {
                        resultadoOperacao.Erro = resultadoReceber.Erro;
                        return resultadoOperacao;
                    }

                    // Commits happen only after both recordings succeed, with the receivable side
                    // first.
                    transactonReceber.Commit();
                    transactonDebitar.Commit();

                    resultadoOperacao.Status = StatusOperacao.SUCESSO;
                    // The output pairs the oid and name of each recorded act so the caller can
                    // refer to both.
                    resultadoOperacao.Resultado = new BaixarContasAPagarEReceberIntercompanyOutput
                    {
                        AtoFinanceiroPagarOid = resultadoDebito.Resultado.AtoFinanceiroOid,
                        AtoFinanceiroPagarNome = resultadoDebito.Resultado.AtoFinanceiroNome,
                        AtoFinanceiroReceberOid = resultadoReceber.Resultado.AtoFinanceiroOid,
                        AtoFinanceiroReceberNome = resultadoReceber.Resultado.AtoFinanceiroNome
                    };

                    return resultadoOperacao;
                }
                catch
                {
                    // Both transactions are rolled back before the exception is rethrown to the
                    // outer catch.
                    transactonDebitar.Rollback();
                    transactonReceber.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Converts any exception, including setup failures from _ExecutarBase, into an
                // error result.
                return ObterResultadoOperacaoParaExcecao<BaixarContasAPagarEReceberIntercompanyOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
