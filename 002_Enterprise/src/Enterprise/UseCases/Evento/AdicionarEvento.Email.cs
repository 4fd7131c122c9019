/*
 * Accepts a request to send an email, checks it, hands it to a messaging service and then records
 * a history entry on the order, purchase order or boleto it refers to. Executar opens a
 * transaction, splits each recipient list on ';' and ',', and runs the validation pipeline. Only
 * when every rule passes does it register the message through the injected
 * IRegistrarEnvioEmailMicroKafka and write the history record chosen by TipoEmail. The identifier
 * lookups and history writes share one dbContext and transaction, committed when no exception
 * escapes and rolled back otherwise. Failures come back as ResultadoOperacao values rather than
 * thrown exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Logging;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.HistoricoBoletoEmail;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.HistoricoPedidoCompra;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.Evento
{
    public class AdicionarEventoEmail
    {
        Log log = new Log("EventoEmail"); 
        /// <summary>
        /// Reads the TAXA_ENVIO_EMAILS_POR_MINUTO parameter for a company, keyed by the
        /// (OidEmpresa, dbContext) pair and wrapped in MemoizeOneArgument. The validation pipeline
        /// calls it three times with the same pair: once for the status, once for the error message
        /// and once for the value.
        /// </summary>
        Func<(int OidEmpresa, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroTaxaEmail = new MemoizeOneArgument<(int OidEmpresa, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>
            (input => { 
                var parametroInput = 
                new ObterParametroInput
                { NomeInterno = Parametros.NucleoComercial.Empresa.TAXA_ENVIO_EMAILS_POR_MINUTO, OidItem = input.OidEmpresa }; 
                return new ObterParametros().Executar(parametroInput, input.dbContext, true);
            }
            )
            .Memoize();

        public ResultadoOperacao<AdiconarEventoSucessoOutput> Executar(EventoEmailInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka)
        {
            try
            {
                // The transaction starts before any lookup so that the identifier checks and the
                // history insert run inside it.
                transactionContext.BeginTransaction(dbContext);

                dados.Destinatarios = _TratarEmailsComSeparador(dados.Destinatarios);
                dados.DestinatariosEmCopia = _TratarEmailsComSeparador(dados.DestinatariosEmCopia);
                dados.DestinatariosEmCopiaOculta = _TratarEmailsComSeparador(dados.DestinatariosEmCopiaOculta);
                
                var validacoes = _ExecutarValidacoes(dados, dbContext);
                
                // A failed validation is wrapped as error E000A, with the pipeline's message
                // substituted for the %mensagem placeholder. Nothing is sent or recorded in that
                // case.
                var output = validacoes.DadosValidos ?
                    _ContinuarAposValidacao(dados, dbContext, transactionContext, registrarEnvioEmailMicroKafka) :
                    new ResultadoOperacao<AdiconarEventoSucessoOutput> 
                    {
                        Resultado = null, Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema 
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                {"%mensagem", validacoes.Mensagem}
                            })
                        } 
                    };
                
                // Commit runs whenever no exception escapes, including when output carries an
                // error status.
                transactionContext.Commit();
               
                return output;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the lookups or from blocking on the messaging
                // task, undoes the transaction. ObterResultadoOperacaoParaExcecao then turns it
                // into a result instead of letting it propagate.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<AdiconarEventoSucessoOutput>.Obter(ex);
            }
        }
        
        public List<string> _TratarEmailsComSeparador(List<string> listaEmails)
        {
            List<string> novaListaEmails = new();
            listaEmails?.ForEach(email => {
                var emailsSeparados = email.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(emailsSeparados != null)
                    emailsSeparados.ToList()?.ForEach(emailsSeparado => {
                        novaListaEmails.Add(emailsSeparado?.Trim());
                    });
            });
            return novaListaEmails;
        }

        /// <summary>
        /// Builds one rule per fixed requirement, then one rule per recipient, attachment and
        /// inline image, and returns the pipeline's combined result. The TipoEmail rules are
        /// skipped when it is blank, so an email with no type needs no identifier. The MicroKafka
        /// host and port are required only when the execution environment is not Ambiente.DLL.
        /// </summary>
        public ResultadoValidacao<EventoEmailInput> _ExecutarValidacoes(EventoEmailInput dados, EnterpriseDBContext dbContext)
        {
            // Message returned when the identifier does not match an existing record for the given
            // type.
            const string mensagemImportante ="O 'IdentificadorTipoEmail' inválido.\r\n                Se o tipoEmail = ORCAMENTO, deve ser o número do pedido de saída (Pediclicad.NumPed) válido;\r\n                Se o tipoEmail = PEDIDOCOMPRA, deve ser o número do pedido de compra (Pediforcad.NumPed) válido;\r\n                Se o tipoEmail = BOLETO, deve ser o identificador do boleto (CONTROLEBOLETOEMAIL.ID) válido.";
            var pipeline = new PipelineValidacoes<EventoEmailInput>(dados)
                .Adicionar(_ => dados.OidUsuario > 0, _ => $"Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(_ => dados.OidEmpresa > 7, _ => $"Não foi possível obter o OidEmpresa através do Token.")
                .Adicionar(_ => _BuscarParametroTaxaEmail((dados.OidEmpresa, dbContext)).Status == StatusOperacao.SUCESSO, 
                    _ => _BuscarParametroTaxaEmail((dados.OidEmpresa, dbContext)).Erro?.Mensagem ?? "")
                .Adicionar(_ => !String.IsNullOrWhiteSpace(_BuscarParametroTaxaEmail((dados.OidEmpresa, dbContext)).Resultado.Valor), 
                    _ => "Valor não definido para o parâmetro 'Taxa de envio de emails por minuto' (TAXA_ENVIO_EMAILS_POR_MINUTO).")
                .Adicionar(_ => ObterAmbienteDeExecucao._() == Ambiente.DLL ||
                    !String.IsNullOrWhiteSpace(Env._(Env.Variaveis.MICROKAFKA_HOST)) && !String.IsNullOrWhiteSpace(Env._(Env.Variaveis.MICROKAFKA_PORT)),
                    _ => $"Variáveis de Ambiente '{Env.Variaveis.MICROKAFKA_HOST}' ou '{Env.Variaveis.MICROKAFKA_PORT}', não definidas.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Remetente), _ => "O 'Remetente' não pode ser vazio.")
                .Adicionar(_ => Validadores.ValidarEmail(dados.Remetente), _ => $"Remetente [{dados.Remetente}] inválido.")
                .Adicionar(_ => dados.Destinatarios != null && dados.Destinatarios.Count > 0, _ => "A lista de destinatários não pode ser vazia.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Assunto), _ => "O 'Assunto' não pode ser vazio.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.CorpoMensagem), _ => "O 'CorpoMensagem' não pode ser vazio.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.ServidorSMTP), _ => "O 'ServidorSMTP' não pode ser vazio.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Usuario), _ => "O 'UsuarioSMTP' não pode ser vazio.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Senha), _ => "A 'Senha' não pode ser vazia.")
                .Adicionar(_ => string.IsNullOrWhiteSpace(dados.TipoEmail) || dados.IdentificadorTipoEmail > 0, _ => $"O 'IdentificadorTipoEmail' deve ter valor diferente de 0.")
                .Adicionar(_ => string.IsNullOrWhiteSpace(dados.TipoEmail) || Enum.IsDefined(typeof(TipoEmail), dados.TipoEmail), _ => $"'TipoEmail' [{dados.TipoEmail}] inválido. Valores aceitos: [{TipoEmail.ORCAMENTO} ou {TipoEmail.PEDIDO_COMPRA} ou {TipoEmail.BOLETO}].")
                .Adicionar(_ => string.IsNullOrWhiteSpace(dados.TipoEmail) || _ValidarIdentificadorTipoEmail(dados, dbContext), _ => mensagemImportante);
            
            // Per-item rules are added after the fixed ones. Each closure captures its own
            // element, so the message names the address that failed.
            dados.Destinatarios?.ForEach(destinatario => { 
                              pipeline.Adicionar(_ => Validadores.ValidarEmail(destinatario), _ => $"Destinatario [{destinatario}] inválido.");
                          });
            dados.DestinatariosEmCopia?.ForEach(destinatarioEmCopia => { 
                              pipeline.Adicionar(_ => Validadores.ValidarEmail(destinatarioEmCopia), _ => $"DestinatarioEmCopia [{destinatarioEmCopia}] inválido.");
                          });
            dados.DestinatariosEmCopiaOculta?.ForEach(destinatarioEmCopiaOculta => { 
                              pipeline.Adicionar(_ => Validadores.ValidarEmail(destinatarioEmCopiaOculta), _ => $"DestinatarioEmCopiaOculta [{destinatarioEmCopiaOculta}] inválido.");
                          });
            // Each attachment gets two rules, one for a non-blank file name and one for Base64
            // content; a null entry fails the name rule.
            dados.Anexos?.ForEach(anexo => { 
                              pipeline.Adicionar(_ => anexo != null && !string.IsNullOrWhiteSpace(anexo.NomeArquivo), _ => $"Não é permitido informar anexos sem o nome do arquivo.");
                          });
            dados.Anexos?.ForEach(anexo => { 
                              pipeline.Adicionar(_ => anexo != null && Validadores.IsBase64String(anexo.Anexo), _ => $"Anexo [{anexo.NomeArquivo}] não está em um formato válido (Base64).");
                          });
            // Inline images get three separate rules: file name, ContentId and Base64 image data.
            dados.ImagensInline?.ForEach(imagem => { 
                              pipeline.Adicionar(_ => imagem != null && !string.IsNullOrWhiteSpace(imagem.NomeArquivo), _ => $"Não é permitido informar imagens inline sem o nome do arquivo.");
                          });
            dados.ImagensInline?.ForEach(imagem => { 
                              pipeline.Adicionar(_ => imagem != null && !string.IsNullOrWhiteSpace(imagem.ContentId), _ => $"Não é permitido informar imagens inline sem o ContentId.");
                          });
            dados.ImagensInline?.ForEach(imagem => { 
                              pipeline.Adicionar(_ => imagem != null && Validadores.IsBase64String(imagem.Imagem), _ => $"Imagem inline [{imagem.NomeArquivo}] não está em um formato válido (Base64).");
                          });
             
            return pipeline.Executar();

        }

        /// <summary>
        /// Picks the lookup by comparing TipoEmail with enum member names, and treats any value
        /// other than ORCAMENTO, PEDIDO_COMPRA or MENSAGERIA as a boleto id. The pipeline reaches
        /// it only when TipoEmail is not blank, because the || short-circuits first.
        /// </summary>
        public Boolean _ValidarIdentificadorTipoEmail(EventoEmailInput dados, EnterpriseDBContext dbContext)
        {
            return dados.TipoEmail == TipoEmail.ORCAMENTO.ToString() ? _ValidarOrcamento(dados.IdentificadorTipoEmail, dbContext) :
                   dados.TipoEmail == TipoEmail.PEDIDO_COMPRA.ToString() ? _ValidarPedidoCompra(dados.IdentificadorTipoEmail, dbContext) :
                   dados.TipoEmail == TipoEmail.MENSAGERIA.ToString() ? _ValidarMensageria(dados.IdentificadorTipoEmail, dbContext) :
                   _ValidarBoleto(dados.IdentificadorTipoEmail, dbContext);
        }

        public Boolean _ValidarMensageria(Int32 idControleMensageria, EnterpriseDBContext dbContext)
        {
            // True when a ControleMensageria row has this Id. SingleOrDefault throws if more than
            // one row matches, and that exception ends in Executar's rollback.
            var controleMensageria = dbContext.ControleMensageria
                .Where(x => x.Id == idControleMensageria)
                .SingleOrDefault();
            return controleMensageria != null;
        }

        public Boolean _ValidarBoleto(Int32 idControleBoletoEmail, EnterpriseDBContext dbContext)
        {
            // Same existence check, here against ControleBoletosEmail by Id.
            var controleBoleto = dbContext.ControleBoletosEmail
                .Where(x => x.Id == idControleBoletoEmail)
                .SingleOrDefault();
            return controleBoleto != null;
        }

        public Boolean _ValidarPedidoCompra(Int32 numeroPedidoCompra, EnterpriseDBContext dbContext) 
        {
            // Purchase orders are matched by NumeroPedido, so SingleOrDefault throws if two rows
            // share the number.
            var pedidoCompra = dbContext.PedidosFornecedores
                .Where(x => x.NumeroPedido == numeroPedidoCompra)
                .SingleOrDefault();
            return pedidoCompra != null;
        }

        public Boolean _ValidarOrcamento(Int32 NumeroPedido, EnterpriseDBContext dbContext) 
        {
            // Pedidos rows are matched by NumeroPedido in the same way.
            var orcamento = dbContext.Pedidos
                .Where(x => x.NumeroPedido == NumeroPedido)
                .SingleOrDefault();
            return orcamento != null;
        }
        
        public ResultadoOperacao<AdiconarEventoSucessoOutput> _ContinuarAposValidacao(EventoEmailInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka)
        {   
            // Registrar returns a task. Reading Result blocks until it completes, and a faulted
            // task surfaces as an exception that Executar catches.
            var registrarEnvioEmailMicroKafkaTask = registrarEnvioEmailMicroKafka.Registrar(dados);
            // On a reported failure, the error code is copied and its message prefixed. History is
            // written only after a successful registration.
            if (registrarEnvioEmailMicroKafkaTask.Result.Resultado == false)
            {
                return new ResultadoOperacao<AdiconarEventoSucessoOutput>
                { 
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema { CodigoErro = registrarEnvioEmailMicroKafkaTask.Result.Erro.CodigoErro, Mensagem = $"Erro ao registrar email no Micro Kafka: {registrarEnvioEmailMicroKafkaTask.Result.Erro.Mensagem}" }, 
                    Resultado = new AdiconarEventoSucessoOutput { Sucesso = false } 
                };
            }
            else
            {
                return _IncluirHistoricos(dados, dbContext, transactionContext);
            }
        }

        public ResultadoOperacao<AdiconarEventoSucessoOutput> _IncluirHistoricos(EventoEmailInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {   
            
            // An identifier of 0 means there is nothing to record, so success is returned
            // directly. Validation allows 0 only when TipoEmail is blank.
            if (dados.IdentificadorTipoEmail == 0)
                return new ResultadoOperacao<AdiconarEventoSucessoOutput> 
                        { Status = StatusOperacao.SUCESSO, Resultado = new AdiconarEventoSucessoOutput { Sucesso = true} };
            // MENSAGERIA needs no history and returns success. The other types delegate to a
            // history writer and relay its status.
            return dados.TipoEmail == TipoEmail.ORCAMENTO.ToString() ? _IncluirHistoricoOrcamento(dados.IdentificadorTipoEmail, dados.OidUsuario, dbContext) :
                    dados.TipoEmail == TipoEmail.PEDIDO_COMPRA.ToString() ? _IncluirHistoricoPedidoCompra(dados.IdentificadorTipoEmail, dados.OidUsuario, dbContext, transactionContext) :
                    dados.TipoEmail == TipoEmail.MENSAGERIA.ToString() ? new ResultadoOperacao<AdiconarEventoSucessoOutput> 
                        { Status = StatusOperacao.SUCESSO, Resultado = new AdiconarEventoSucessoOutput { Sucesso = true} } :
                    _IncluirHistoricoBoleto(dados.IdentificadorTipoEmail, dados.OidUsuario, dbContext, transactionContext);
        }

        /// <summary>
        /// Writes the order history and maps its result. Status is copied, Sucesso is true only for
        /// SUCESSO, and an error keeps its code with the message prefixed. The history text
        /// includes the value from ObterVersao.
        /// </summary>
        public ResultadoOperacao<AdiconarEventoSucessoOutput> _IncluirHistoricoOrcamento(Int32 numeroPedido, Int32 oidUsuario, EnterpriseDBContext dbContext)
        {
            // This writer receives the context inside its input and is not given
            // transactionContext.
            var input = new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = $"Pedido enviado para serviço de mensageria (ag envio do email) | POST Evento/Email - versão {ObterVersao._()}",
                OidUsuario = oidUsuario,
                DbContext = dbContext
            }; 

            var result = new GerarHistoricoPedido().Executar(input);
            return new ResultadoOperacao<AdiconarEventoSucessoOutput> 
                            { Status = result.Status, 
                                Resultado = new AdiconarEventoSucessoOutput { Sucesso =  result.Status == StatusOperacao.SUCESSO}, 
                                    Erro = result.Erro == null ? (ErroSistema) null : 
                                        new ErroSistema { CodigoErro = result.Erro.CodigoErro, Mensagem = $"Erro ao gravar histórico pedido: {result.Erro.Mensagem}"} };
        }

        /// <summary>
        /// Same mapping as the order history, but this writer takes the context and transaction as
        /// arguments.
        /// </summary>
        public ResultadoOperacao<AdiconarEventoSucessoOutput> _IncluirHistoricoPedidoCompra(int numeroPedidoCompra, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var input = new GerarHistoricoPedidoCompraInput
            {
                NumeroPedido = numeroPedidoCompra,
                Historico = $"Pedido enviado para serviço de mensageria (ag envio do email) | POST Evento/Email - versão {ObterVersao._()}",
                OidUsuario = oidUsuario
            }; 
            var result = new GerarHistoricoPedidoCompra().Executar(input, dbContext, transactionContext);
            return new ResultadoOperacao<AdiconarEventoSucessoOutput> 
                            { Status = result.Status, 
                                Resultado = new AdiconarEventoSucessoOutput { Sucesso =  result.Status == StatusOperacao.SUCESSO},
                                        Erro = result.Erro == null ? (ErroSistema) null : 
                                            new ErroSistema { CodigoErro = result.Erro.CodigoErro, Mensagem = $"Erro ao gravar histórico pedido de compra: {result.Erro.Mensagem}"} };
        }

        /// <summary>
        /// Boleto history is keyed by the ControleBoletosEmail id that was checked during
        /// validation. Its result is mapped like the other writers' results, with its own message
        /// prefix.
        /// </summary>
        public ResultadoOperacao<AdiconarEventoSucessoOutput> _IncluirHistoricoBoleto(int idControleBoletoEmail, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var input = new GerarHistoricoBoletoEmailInput 
            { 
                IdControleBoletoEmail = idControleBoletoEmail, 
                OidUsuario = oidUsuario, 
                Historico = $"Boleto enviado para serviço de mensageria (ag envio do email) | POST Evento/Email - versão {ObterVersao._()}",
                AtualizarControleBoletoEmail = false
            };
            var result = new GerarHistoricoBoletoEmail().Executar(input, dbContext, transactionContext);
            return new ResultadoOperacao<AdiconarEventoSucessoOutput> 
                            { Status = result.Status, 
                                Resultado = new AdiconarEventoSucessoOutput { Sucesso =  result.Status == StatusOperacao.SUCESSO},
                                    Erro = result.Erro == null ? (ErroSistema) null : 
                                        new ErroSistema { CodigoErro = result.Erro.CodigoErro, Mensagem = $"Erro ao gravar histórico boleto email: {result.Erro.Mensagem}"} };
        }
    }
}
