/*
 * Registers an intercompany settlement schedule after checking that both sides of the settlement
 * would be accepted. The input's three text fields are validated, then the base step runs.
 * PayloadRequisicao is deserialized into the titles to settle. A receivable settlement is built
 * for the atacado side and a payable settlement for the varejo side, and each is validated against
 * its own segment context. Only after both pass is the schedule saved with a queued status and
 * published as an event, whose result decides the final status. An exception rolls back
 * transactionContext; error statuses returned along the way do not call Rollback.
 */
using Enterprise.Models;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Pagar;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.Validacoes;
using Enterprise.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Enterprise.UseCases.InterCompany
{
    public class CadastrarAgendamentoInterCompany : BaseCasoUsoIntercompany<AgendamentoIntercompanyOutput>
    {
        /// <summary>
        /// Steps run in a fixed order: field validation, base step, receivable check, payable
        /// check, save, publish. Each failure returns at once, so later steps never run.
        /// </summary>
        public ResultadoOperacao<AgendamentoIntercompanyOutput> Executar(CadastrarAgendamentoInterCompanyInput dados, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext)
        {
            try
            {
                ResultadoValidacao<CadastrarAgendamentoInterCompanyInput> resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

                // Validation failures are reported under code E000A, with the pipeline's message
                // put in the %mensagem placeholder.
                if (!resultadoValidacao.DadosValidos)
                {
                    return new ResultadoOperacao<AgendamentoIntercompanyOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>(){
                                {"%mensagem", resultadoValidacao.Mensagem}
                            })
                        }
                    };
                }

                ResultadoOperacao<AgendamentoIntercompanyOutput> resultado = _ExecutarBase(usuarioLogado, dbContext);

                if (resultado.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacao<AgendamentoIntercompanyOutput>()
                    {
                        Erro = resultado.Erro,
                        Resultado = null,
                        Status = StatusOperacao.ERRO
                    };
                }

                // PayloadRequisicao has already been checked as non-empty, so deserialization
                // always gets text to parse.
                var tituloAReceberOPagar = JsonSerializer.Deserialize<TitulosBaixarContasAPagarEReceberIntercompanyInput>(dados.PayloadRequisicao);

                // Receivable side: it uses the atacado user and each ContaAReceber item as one
                // account with its own value. This input is only passed to ValidarBaixaReceber
                // below.
                var dadosBaixaDestino = new BaixaInput()
                {
                    Tipo = ClassesMasterEn.ContaAReceber,
                    DataPagamento = tituloAReceberOPagar.DataPagamento,
                    DocumentosFatoFinanceiro = new List<DocumentoFatoFinanceiroBaixaInput>(),
                    Usuario = _usuarioLogadoAtacado,
                    Contas = tituloAReceberOPagar.ContaAReceber.Select(x => new ContasBaixaInput { ContaOid = x.ContaOid, Valor = x.Valor }).ToList()
                };
                // One financial document covers all receivable accounts, and its value is their
                // sum; for example, accounts of 100 and 50 give a document of 150.
                dadosBaixaDestino.DocumentosFatoFinanceiro.Add(new DocumentoFatoFinanceiroBaixaInput()
                {
                    ContaCaixaOid = tituloAReceberOPagar.ContaCaixaReceberOid,
                    TipoDocumentoOid = tituloAReceberOPagar.TipoDeDocumentoReceberOid,
                    Numero = null,
                    Data = tituloAReceberOPagar.DataPagamento,
                    Valor = tituloAReceberOPagar.ContaAReceber.Sum(c => c.Valor),
                    MoedaOid = new int?(0),
                    TpoOid = new int?(0)
                });
                // The receivable settlement is checked against the atacado context.
                var resultadoLancamentoDestino = new ValidarBaixaReceber().Executar(dadosBaixaDestino, _dbContextAtacado);

                if (resultadoLancamentoDestino.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacao<AgendamentoIntercompanyOutput>()
                    {
                        Erro = resultadoLancamentoDestino.Erro,
                        Resultado = null,
                        Status = StatusOperacao.ERRO
                    };
                }

                // Payable side: it mirrors the receivable input but uses the varejo user, the
                // ContaAPagar items and the payable cash account and document type.
                var dadosBaixaOrigem = new BaixaInput()
                {
                    Tipo = ClassesMasterEn.ContaAPagar,
                    DataPagamento = tituloAReceberOPagar.DataPagamento,
                    DocumentosFatoFinanceiro = new List<DocumentoFatoFinanceiroBaixaInput>(),
                    Usuario = _usuarioLogadoVarejo,
                    Contas = tituloAReceberOPagar.ContaAPagar.ToList().Select(x => new ContasBaixaInput { ContaOid = x.ContaOid, Valor = x.Valor }).ToList()
                };
                // As on the receivable side, one document carries the summed value of all payable
                // accounts.
                dadosBaixaOrigem.DocumentosFatoFinanceiro.Add(new DocumentoFatoFinanceiroBaixaInput()
                {
                    ContaCaixaOid = tituloAReceberOPagar.ContaCaixaPagarOid,
                    TipoDocumentoOid = tituloAReceberOPagar.TipoDeDocumentoPagarOid,
                    Numero = null,
                    Data = tituloAReceberOPagar.DataPagamento,
                    Valor = tituloAReceberOPagar.ContaAPagar.Sum(c => c.Valor),
                    MoedaOid = new int?(0),
                    TpoOid = new int?(0)
                });
                // The payable check runs against the varejo context and only after the receivable
                // check has passed.
                var resultadoLancamentoOrigem = new ValidarBaixaPagar().Executar(dadosBaixaOrigem, _dbContextVarejo);

                if (resultadoLancamentoOrigem.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacao<AgendamentoIntercompanyOutput>()
                    {
                        Erro = resultadoLancamentoOrigem.Erro,
                        Resultado = null,
                        Status = StatusOperacao.ERRO
                    };
                }

                // The schedule is saved before publishing, so the event built next is filled from
                // the saved entity, its Uid included.
                var agendamentoInterCompany = _GravarAgendamentoInterCompany(dados, usuarioLogado, dbContext);

                // A publish failure returns an error, but the schedule saved just before was
                // already committed by SaveChanges.
                var resultadoMensageriaKafka = _AdicionarAgendamentoKafka(agendamentoInterCompany, usuarioLogado);

                if (resultadoMensageriaKafka.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacao<AgendamentoIntercompanyOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = resultadoMensageriaKafka.Erro
                    };
                }

                // The output copies the saved entity. Its Status is the schedule status (queued),
                // separate from the operation status SUCESSO.
                return new ResultadoOperacao<AgendamentoIntercompanyOutput>()
                {
                    Resultado = new AgendamentoIntercompanyOutput()
                    {
                        Uid = agendamentoInterCompany.Uid,
                        OidUsuario = agendamentoInterCompany.UsuarioOid,
                        CriadoEM = agendamentoInterCompany.CriadoEm,
                        ProcessadoEM = agendamentoInterCompany.ProcessadoEm,
                        Requisicao = agendamentoInterCompany.Requisicao,
                        PayloadRequisicao = agendamentoInterCompany.PayloadRequisicao,
                        RetornoRequisicao = agendamentoInterCompany.RetornoRequisicao,
                        Status = agendamentoInterCompany.Status
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch (Exception ex)
            {
                // Only the exception path rolls back the caller's transaction context before
                // converting the exception into an error result.
                transactionContext.Rollback();
                return Utils.ObterResultadoOperacaoParaExcecao<AgendamentoIntercompanyOutput>.Obter(ex, ex.Message);
            }
        }

        /// <summary>
        /// Every rule rejects a null or empty string. The message for a failed rule is what
        /// Executar puts into E000A.
        /// </summary>
        public ResultadoValidacao<CadastrarAgendamentoInterCompanyInput> _ExecutarValidacoes(CadastrarAgendamentoInterCompanyInput dados, DB.EnterpriseDBContext dbContext)
        {
            ResultadoValidacao<CadastrarAgendamentoInterCompanyInput> resultadoValidacao = new PipelineValidacoes<CadastrarAgendamentoInterCompanyInput>(dados)
                .Adicionar(dados => !string.IsNullOrEmpty(dados.Requisicao), dados => "Requisicao não pode ser nulo ou vazio.")
                .Adicionar(dados => !string.IsNullOrEmpty(dados.PayloadRequisicao), dados => string.Format("PayloadRequisicao é obrigatório."))
                .Adicionar(dados => !string.IsNullOrEmpty(dados.JsonDetalheTitulo), dados => string.Format("JsonDetalheTitulo é obrigatório."))
                .Executar();
            return resultadoValidacao;
        }

        /// <summary>
        /// The schedule is stamped with the database's current date and time, not the application
        /// server's clock.
        /// </summary>
        public Models.AgendamentoIntercompany _GravarAgendamentoInterCompany(CadastrarAgendamentoInterCompanyInput dados, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            var dataAtual = new ObterDataHoraBD().Executar(dbContext);
            var agendamentoIntercompany = new Models.AgendamentoIntercompany()
            {
                UsuarioOid = usuarioLogado.OidUsuario.GetValueOrDefault(),
                Requisicao = dados.Requisicao,
                JsonDetalheTitulo = dados.JsonDetalheTitulo,
                PayloadRequisicao = dados.PayloadRequisicao,
                CriadoEm = dataAtual,
                Status = AgendamentoIntercompanyStatus.NaFilaDeProcessamento
            };

            dbContext.AgendamentosIntercompany.Add(agendamentoIntercompany);
            // SaveChanges writes the schedule right away, apart from the later publish step.
            dbContext.SaveChanges();

            return agendamentoIntercompany;
        }

        public ResultadoOperacao<bool> _AdicionarAgendamentoKafka(Models.AgendamentoIntercompany agendamento, UsuarioLogado usuarioLogado)
        {
            // The event carries the caller's token with the schedule's Uid, Requisicao and
            // PayloadRequisicao; JsonDetalheTitulo is not sent.
            Task<ResultadoOperacao<bool>> task = new RegistrarCadastroAgendamentoIntercompany().Registrar(new EventoCadastroAgendamentoIntercompanyInput
            {
                Token = usuarioLogado.Token,
                Uid = agendamento.Uid,
                Requisicao = agendamento.Requisicao,
                PayloadRequisicao = agendamento.PayloadRequisicao,
            });

            // Reading Result blocks this thread until the registration task completes.
            return task.Result;
        }
    }
}
