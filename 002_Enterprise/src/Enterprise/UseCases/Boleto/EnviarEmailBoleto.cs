/*
 * Sends a boleto-related email through an injected client, with up to three attempts two seconds
 * apart. Each attempt forwards the Input fields to the client and blocks on its task. When an
 * attempt errors and the type is BOLETO, the history table is checked for a record, written since
 * the first attempt, saying the boleto went to the messaging service. If one is found, sending
 * stops and a success result reports the attempt as recorded. Exceptions become error results.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Email;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Boleto
{
     public class EnviarEmailBoleto
     {
        private Log log = new Log("EnviarEmailBoleto");
        
        /// <summary>
        /// Email request data. For TipoEmail BOLETO, IdentificadorTipoEmail is matched against
        /// IdControleBoletoEmail in the history check.
        /// </summary>
        public record Input
        {
            public int IdentificadorTipoEmail { get; set; }
            public string Remetente { get; set; }
            public List<string> Destinatarios { get; set; }
            public List<string> DestinatariosEmCopia { get; set; }
            public List<string> DestinatariosEmCopiaOculta { get; set; }
            public string CorpoMensagem { get; set; }
            public string ServidorSMTP { get; set; }
            public int PortaSMTP { get; set; }
            public string Usuario { get; set; }
            public string Senha { get; set; }
            public bool SSL { get; set; }
            public bool Autenticar { get; set; }
            public string TipoEmail { get; set; }
            public string Assunto { get; set; }
            public int OidFilial { get; set; }
            public List<string> Anexos { get; set; }
        }
        /// <summary>
        /// Success results from Executar set exactly one of the two flags: either sent, or not sent
        /// but a send attempt was found in history.
        /// </summary>
        public record Output
        {
            public bool EnviadoComSucesso { get; set; }
            public bool NaoEnviadoComSucessoMasRegistroDeTentativaDeEnvioFoiGravado { get; set; }
        }
        
        public ResultadoOperacao<Output> Executar(Input input, IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise fazerRequisicaoDeEnvioDeEmailParaApiEnterprise, EnterpriseDBContext dbContext)
        {
            try
            {
                bool tentarNovamente = true;
                int tentativasMaximas = 3;
                int tentativaAtual = 1;
                int intervaloEntreTentativasEmMilisegundos = 2000;
                // Captured once before the loop, so the history check in every attempt accepts
                // records from the first attempt onward.
                var horaEnvio = DateTime.Now;

                while (tentarNovamente)
                {
                    log.Info($"TipoEmail: {input.TipoEmail},  IdentificadorTipoEmail: {input.IdentificadorTipoEmail}. Tentativa {tentativaAtual} de {tentativasMaximas}");
                    var resultadoEnvioEmail = _Enviar(input, fazerRequisicaoDeEnvioDeEmailParaApiEnterprise, dbContext);

                    if (resultadoEnvioEmail.Status == StatusOperacao.ERRO)
                    {
                        log.Info("Erro ao enviar email de boleto: " + resultadoEnvioEmail.Erro.Mensagem);

                        // The history check applies only to BOLETO; other types just log and go on
                        // to the retry decision.
                        if (input.TipoEmail == "BOLETO")
                        {
                            if (_HistoricoDeTentativaDeEnvioParaControleEnvioBoletoFoiGravado(input.IdentificadorTipoEmail, dbContext, horaEnvio))
                            {
                                log.Info($"Histórico de tentativa de envio já foi gravado. Não será feita nova tentativa de envio novamente.");
                                return ResultadoOperacao<Output>.Sucesso(new Output
                                { 
                                    EnviadoComSucesso = false,
                                    NaoEnviadoComSucessoMasRegistroDeTentativaDeEnvioFoiGravado = true
                                });
                            }
                        }
                        else
                        {
                            log.Debug("TipoEmail <> BOLETO. Necessario incluir tratamento de verificacao");
                        }

                        // Trace with a limit of three: attempt 1 fails, 1 < 3 holds, so the
                        // attempt becomes 2 and the thread sleeps 2000 ms. After attempt 3 fails,
                        // 3 < 3 is false and the loop ends in the E0007 failure. Each BOLETO
                        // failure also waits 5 s in the history check, so three failures take at
                        // least 19 s plus send time.
                        tentarNovamente = tentativaAtual < tentativasMaximas;
                        if (tentarNovamente)
                        {
                            tentativaAtual++;
                            log.Info($"Historico de tentativa de envio não foi gravado. Tentando novamente em {intervaloEntreTentativasEmMilisegundos} ms...");
                            Thread.Sleep(intervaloEntreTentativasEmMilisegundos);
                        }
                    }
                    else
                    {
                        return ResultadoOperacao<Output>.Sucesso(new Output 
                        { 
                            EnviadoComSucesso = true,
                            NaoEnviadoComSucessoMasRegistroDeTentativaDeEnvioFoiGravado = false
                        });
                    }
                }

                // Reached only after every attempt errored without a history record being found.
                return ResultadoOperacao<Output>.Falha(new ErroSistema
                {
                    CodigoErro = "E0007",
                    Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E0007", 
                        new Dictionary<string, string>{
                            {
                                "%mensagem",
                                $"Não foi possível enviar email de boleto após {tentativasMaximas} tentativas."
                            }
                        }
                    )
                });
                
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }


        public ResultadoOperacao<IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Output> _Enviar(Input input, IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise fazerRequisicaoDeEnvioDeEmailParaApiEnterprise, EnterpriseDBContext dbContext)
        {
            // Every Input field is copied into the client's input, and a new ObterParametros is
            // passed along with the context.
            var resultadoEnvioEmailTask = fazerRequisicaoDeEnvioDeEmailParaApiEnterprise._(new IFazerRequisicaoDeEnvioDeEmailParaApiEnterprise.Input
            {
                TipoEmail = input.TipoEmail,
                IdentificadorTipoEmail = input.IdentificadorTipoEmail,
                Remetente = input.Remetente,
                Destinatarios = input.Destinatarios,
                DestinatariosEmCopia = input.DestinatariosEmCopia,
                DestinatariosEmCopiaOculta = input.DestinatariosEmCopiaOculta,
                CorpoMensagem = input.CorpoMensagem,
                ServidorSMTP = input.ServidorSMTP,
                PortaSMTP = input.PortaSMTP,
                Usuario = input.Usuario,
                Senha = input.Senha,
                SSL = input.SSL,
                Assunto = input.Assunto,
                Autenticar = input.Autenticar,
                OidFilial = input.OidFilial,
                Anexos = input.Anexos
            }, new ObterParametros(), dbContext);
            // Blocks the caller until the request completes. A faulted task throws
            // AggregateException here, which the catch in Executar turns into an error result.
            resultadoEnvioEmailTask.Wait();
            return resultadoEnvioEmailTask.Result;
        }

        public bool _HistoricoDeTentativaDeEnvioParaControleEnvioBoletoFoiGravado(int idControleBoletoEmail, EnterpriseDBContext dbContext, DateTime dataHoraInicio)
        {
            // Every call pauses 5 s on the calling thread before querying.
            Thread.Sleep(5000);
            // A match needs the same control id, the messaging-service text in Historico, and a
            // DataAtualizacao at or after the start time. The ordering plus LastOrDefault only
            // tests whether any such row exists.
            return dbContext.HistoricosBoletosEmails
                            .Where(historico => historico.IdControleBoletoEmail == idControleBoletoEmail)
                            .Where(historico => historico.Historico.Contains("Boleto enviado para serviço de mensageria"))
                            .Where(historico => historico.DataAtualizacao >= dataHoraInicio)
                            .OrderBy(historico => historico.DataAtualizacao)
                            .LastOrDefault() != null;
        }
     }
}
