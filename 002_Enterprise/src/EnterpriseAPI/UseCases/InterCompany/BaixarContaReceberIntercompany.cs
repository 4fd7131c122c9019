/*
 * Settles accounts receivable, either across the intercompany setup or in the caller's own
 * database, depending on dados.Intercompany. For intercompany calls, _ExecutarBase first loads and
 * validates the configuration and opens the atacado and varejo contexts. Preparation, recording
 * and delivery release then run against the atacado context under a local transaction. Otherwise
 * everything runs on the passed dbContext, under the caller's transaction when one is given, and
 * extra Pagamento rows are added for each document's charges and discount. Failures come back as a
 * ResultadoOperacao with Status ERRO rather than as exceptions.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.UseCases.ControleLiberacao;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.Utils;
using Enterprise.Web;
using System;
using System.Linq;

namespace Enterprise.UseCases.InterCompany
{
    public class BaixarContaReceberIntercompany : BaseCasoUsoIntercompany<BaixaContaAReceberOutput>
    {
        /// <summary>
        /// Input of the current call, kept on the instance; each call to Executar overwrites it.
        /// </summary>
        protected BaixaInput _Dados;

        /// <summary>
        /// Este código não deve ser alterado sem o conhecimento dos impactos envolvidos.
        /// Outro código que precisa dessas informações é o ConfirmarFinanceiro.vue
        /// </summary>
        public ResultadoOperacao<BaixaContaAReceberOutput> Executar(BaixaInput dados, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext = null)
        {
            try
            {
                _Dados = dados;
                // Tipo is forced to ContaAReceber whatever the caller sent.
                _Dados.Tipo = ClassesMasterEn.ContaAReceber;

                // Starts as ERRO, and only the full success path at the end switches it to
                // SUCESSO, so every early return reports an error.
                var resultadoOperacao = new ResultadoOperacao<BaixaContaAReceberOutput>
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                if (_Dados.Intercompany)
                {
                    // Loads and validates the intercompany configuration and sets
                    // _dbContextAtacado, _usuarioLogadoAtacado and _configuracaoInterCompany,
                    // which the rest of the intercompany path relies on.
                    var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);

                    if (resultadoBase.Status == StatusOperacao.ERRO)
                    {
                        resultadoOperacao.Erro = resultadoBase.Erro;
                        return resultadoOperacao;
                    };
                }
                // _ExecutarBase stores the passed usuarioLogado as _usuarioLogadoAtacado, so both
                // branches assign the caller's user object.
                _Dados.Usuario = _Dados.Intercompany ? _usuarioLogadoAtacado : usuarioLogado;

                if (!_Dados.Intercompany)
                {
                    // Only the non-intercompany path loads the authorised branches here, and it
                    // writes them onto the caller's usuarioLogado object.
                    _Dados.Usuario.FiliaisAutorizadas = new ListarFiliaisAutorizadasPorUsuario().Executar(usuarioLogado.OidUsuario.Value, dbContext).RBang().Filiais;
                }

                if (_Dados.DocumentosFatoFinanceiro == null || _Dados.DocumentosFatoFinanceiro.Count == 0)//caso venha sem DocumentosFatoFinanceiro, cria um por padrão para fazer a baixa e os lançamentos
                {
                    // The default document takes its cash account and document type from
                    // _configuracaoInterCompany, and its value from the sum of Contas. For
                    // example, accounts of 120 and 80 give one document of 200 dated
                    // DataPagamento.
                    _Dados.DocumentosFatoFinanceiro = new System.Collections.Generic.List<DocumentoFatoFinanceiroBaixaInput>
                    {
                        new DocumentoFatoFinanceiroBaixaInput
                        {
                            ContaCaixaOid = _configuracaoInterCompany.LocalPortadorContaRecOid!.Value,
                            TipoDocumentoOid = _configuracaoInterCompany.DocumentoContaRecOid!.Value,
                            Data = _Dados.DataPagamento,
                            Valor = _Dados.Contas.Sum(x => x.Valor),
                        }
                    };
                }

                // Builds the AtoFinanceiro from the input, against the atacado context for
                // intercompany calls and the caller's context otherwise.
                var resultadoPreparar = new PrepararBaixaReceber().Executar(_Dados, _Dados.Intercompany ? _dbContextAtacado : dbContext);

                if (resultadoPreparar.Status == StatusOperacao.ERRO)
                {
                    resultadoOperacao.Erro = resultadoPreparar.Erro;
                    return resultadoOperacao;
                }

                // A local transaction is always created. Intercompany writes always use it, while
                // non-intercompany calls use it only when the caller passed none.
                var transaction = new TransactionContext();
                transactionContext ??= transaction; // chamada sem a transação do chamador: a baixa usa a própria

                try
                {
                    // The Observacao text records which path created the financial act.
                    resultadoPreparar.Resultado.AtoFinanceiro.Observacao = _Dados.Intercompany ? "Gerado por BaixarContaReceberIntercompany - ApiEnterprise" : "ApiEnterprise";

                    // Writes the prepared act. Its result supplies the AtoFinanceiroOid that the
                    // loop below uses to find each principal payment.
                    ResultadoOperacao<BaixaContaAReceberOutput> baixaReceberGravada = new GravarBaixaReceber().Executar(resultadoPreparar.Resultado!.AtoFinanceiro, _Dados.Intercompany ? _dbContextAtacado : dbContext, !_Dados.Intercompany ? transactionContext : transaction);
                    if (baixaReceberGravada.Status == StatusOperacao.ERRO)
                    {
                        resultadoOperacao.Erro = baixaReceberGravada.Erro;
                        return resultadoOperacao;
                    }

                    // Charges and discounts are written only on the non-intercompany path, and
                    // only on the caller's dbContext.
                    if (!dados.Intercompany)
                    {
                        dados.DocumentosFatoFinanceiro.ToList().ForEach(documento =>
                        {
                            // Each document must carry ContaReceberOid, or .Value throws and the
                            // outer catch returns an error. The lookup also throws when no
                            // matching action or principal payment exists.
                            Enterprise.Models.Pagamento pagamentoPrincipal = _obterPagamentoPrincipal(documento.ContaReceberOid!.Value, baixaReceberGravada.Resultado.AtoFinanceiroOid, dbContext);

                            if (documento.Encargos != null)
                            {
                                documento.Encargos.ForEach(encargo =>
                                {
                                    // Each charge becomes a Pagamento that copies the action,
                                    // source document and currency from the principal payment, so
                                    // it belongs to the same settlement. Its type comes from the
                                    // charge's OidEncargoCobrancaEscritural.
                                    Enterprise.Models.Pagamento pagamentoEncargos = new Enterprise.Models.Pagamento
                                    {
                                        Oid = new GerarOid().Executar<Models.Pagamento>(dbContext),
                                        SituacaoOid = 2396,
                                        AcaoFinanceiraOid = pagamentoPrincipal.AcaoFinanceiraOid,
                                        TipoOid = encargo.OidEncargoCobrancaEscritural,
                                        Valor = encargo.Valor,
                                        DocumentoDeOrigemOid = pagamentoPrincipal.DocumentoDeOrigemOid,
                                        MoedaOid = pagamentoPrincipal.MoedaOid
                                    };
                                    dbContext.Pagamentos.Add(pagamentoEncargos);
                                });
                            }

                            if (documento.Desconto != null)
                            {
                                // The discount is recorded the same way as a charge, typed by
                                // OidDescontoCobrancaEscritural.
                                Enterprise.Models.Pagamento pagamentoDesconto = new Enterprise.Models.Pagamento
                                {
                                    Oid = new GerarOid().Executar<Models.Pagamento>(dbContext),
                                    SituacaoOid = 2396,
                                    AcaoFinanceiraOid = pagamentoPrincipal.AcaoFinanceiraOid,
                                    TipoOid = documento.Desconto.OidDescontoCobrancaEscritural,
                                    Valor = documento.Desconto.Valor,
                                    DocumentoDeOrigemOid = pagamentoPrincipal.DocumentoDeOrigemOid,
                                    MoedaOid = pagamentoPrincipal.MoedaOid
                                };
                                dbContext.Pagamentos.Add(pagamentoDesconto);
                            }

                            // Saves once per document, after that document's charge and discount
                            // rows have been added.
                            dbContext.SaveChanges();
                        });//fim do foreach
                    }//fim do if não intercompany

                    // Releases deliveries of orders linked to the settled accounts. It runs after
                    // recording and before the commit, on the same context as the settlement.
                    var liberarEntrega = new LiberarEntregaPedidosAposBaixaCr();
                    var inputLiberarEntrega = new LiberarEntregaPedidosAposBaixaCr.Input
                    {
                        OidsContasAReceber = _Dados.Contas?.Select(c => c.ContaOid).ToList(),
                        Origem = _Dados.Origem,
                        Usuario = _Dados.Usuario
                    };
                    liberarEntrega.Executar(inputLiberarEntrega, _Dados.Intercompany ? _dbContextAtacado : dbContext);

                    // The commit targets the transaction that GravarBaixaReceber used: the local
                    // one for intercompany calls and transactionContext otherwise.
                    if (dados.Intercompany)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transactionContext.Commit();
                    }

                    resultadoOperacao.Status = StatusOperacao.SUCESSO;
                    resultadoOperacao.Resultado = baixaReceberGravada.Resultado;

                    return resultadoOperacao;
                }
                catch
                {
                    // Rolls back the local transaction and rethrows, so the outer catch turns the
                    // exception into an error result.
                    transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including those rethrown above, is returned as an error result
                // instead of propagating.
                return ObterResultadoOperacaoParaExcecao<BaixaContaAReceberOutput>.Obter(ex, ex.Message);
            }
        }

        /// <summary>
        /// Finds the action of the given financial act on the given account, then that action's
        /// payment whose TipoOid is 2976 or 2977. Each lookup takes the first match and throws with
        /// a message when nothing is found.
        /// </summary>
        private Enterprise.Models.Pagamento _obterPagamentoPrincipal(int contaReceberOid, int atoFinanceiroOid, EnterpriseDBContext dbContext)
        {
            Enterprise.Models.AcaoFinanceira acaoFinanceira = dbContext.AcoesFinanceiras.FirstOrDefault(x => x.AtoFinanceiroOid == atoFinanceiroOid && x.ContaOid == contaReceberOid) ?? throw new Exception("Ação financeira não encontrada");
            Enterprise.Models.Pagamento pagamentoPrincipal = dbContext.Pagamentos.FirstOrDefault(x => x.AcaoFinanceiraOid == acaoFinanceira.Oid && (x.TipoOid == 2976 || x.TipoOid == 2977)) ?? throw new Exception("Pagamento não encontrado");
            return pagamentoPrincipal;
        }
    }
}
