/*
 * Validates a WhatsApp message request and queues one message per phone number through a Micro
 * Kafka registrar, all inside a database transaction. Executar opens the transaction and runs
 * _ExecutarValidacoes. Only when validation passes does it call _ContinuarAposValidacao, which
 * expands the input into one record for the main phone plus one per copy phone and registers them
 * in order, stopping at the first failure. For the ORCAMENTO message type, the identifier is
 * treated as an order number: validation requires that order to exist, and after queuing, an
 * order-history entry is written through the same context. Any exception rolls the transaction
 * back and is turned into an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Mensageria;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Mensageria.Whatsapp;

namespace Enterprise.UseCases.Evento
{
    public class AdicionarEventoWhatsapp
    {
        public ResultadoOperacao<AdiconarEventoSucessoOutput> Executar
        (
            EventoWhatsappInput dados,
            int OidUsuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IRegistrarEnvioWhatsappMicroKafka registrarEnvioWhatsappMicroKafka
        )
        {
            try
            {
                // The transaction is opened before validation, so the order lookup and the history
                // entry written later both run under the transaction that the Commit below ends.
                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(dados, OidUsuario, dbContext);

                // A failed validation is not thrown. It becomes an E000A error whose message
                // template gets the validation text in place of %mensagem.
                ResultadoOperacao<AdiconarEventoSucessoOutput> resultado = validacao.DadosValidos
                    ? _ContinuarAposValidacao(dados, OidUsuario, dbContext, transactionContext, registrarEnvioWhatsappMicroKafka)
                    : new ResultadoOperacao<AdiconarEventoSucessoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", validacao.Mensagem }
                            })
                        }
                    };

                // Commit runs whenever no exception escaped, including when the result carries
                // ERRO from validation, from the registrar or from the history step, so only
                // exceptions lead to a rollback.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // The exception does not propagate: after rolling back, it is converted into an
                // error result of the same output type.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<AdiconarEventoSucessoOutput>.Obter(ex);
            }
        }

        Log log = new("EventoWhatsapp");

        public ResultadoValidacao<EventoWhatsappInput> _ExecutarValidacoes
        (
            EventoWhatsappInput dados,
            int OidUsuario,
            EnterpriseDBContext dbContext
        )
        {
            // Each rule pairs a predicate with the message used when it fails, and rules are added
            // in this order, starting with the Micro Kafka environment variables. An empty
            // TipoMensagem skips the three type-related rules. When present, it must match an enum
            // name exactly, because Enum.IsDefined with a string is case-sensitive: "ORCAMENTO"
            // passes and "orcamento" fails. IdentificadorTipoMensagem must then be positive and
            // must pass the database lookup.
            var pipeline =
                new PipelineValidacoes<EventoWhatsappInput>(dados)
                .Adicionar
                (
                    (_) =>                    
                        !string.IsNullOrWhiteSpace(Env._("MICROKAFKA_HOST")) && !string.IsNullOrWhiteSpace(Env._("MICROKAFKA_PORT"))
                    , _ =>
                        $"Variáveis de Ambiente 'MICROKAFKA_HOST' ou 'MICROKAFKA_PORT', não definidas."
                )
                .Adicionar
                (
                    (_) =>                    
                        OidUsuario > 0
                    , _ => 
                        $"Não foi possível obter o OidUsuario através do Token."
                )
                .Adicionar
                (
                    (_) =>                    
                        !string.IsNullOrWhiteSpace(dados.Telefone)
                    , _ => 
                        $"O 'Telefone' não pode ser vazio."
                )
                .Adicionar
                (
                    (_) =>                    
                        dados.Telefone.Length >= 3
                   , $"Telefone [{dados.Telefone}] inválido."
                )
                .Adicionar
                (
                    (_) =>                    
                        !string.IsNullOrWhiteSpace(dados.Mensagem)
                    , _ => 
                        $"A 'Mensagem' não pode ser vazia."
                )
                .Adicionar
                (
                    (_) =>                    
                        string.IsNullOrWhiteSpace(dados.TipoMensagem) || Enum.IsDefined(typeof(TipoMensagem), dados.TipoMensagem)
                    , _ => 
                        $"'TipoMensagem' [{dados.TipoMensagem}] inválido. Valores aceitos: [ORCAMENTO]."
                )
                .Adicionar
                (
                    (_) =>                    
                        string.IsNullOrWhiteSpace(dados.TipoMensagem) || dados.IdentificadorTipoMensagem > 0
                    , _ =>
                        $"O 'IdentificadorTipoMensagem' deve ser informado e ter valor diferente de 0."
                )
                .Adicionar
                (
                    (_) => string.IsNullOrWhiteSpace(dados.TipoMensagem) || _ValidarIdentificadorTipoMensagem(dados, dbContext)
                    , _ErroIdentificadorTipoMensagemInvalido(dados)
                );                    

            // Attachment rules are added per item, so a request with three attachments contributes
            // three name rules here and three Base64 rules below. A null entry fails both.
            dados.Anexos?.ForEach
            (
                anexo => pipeline
            .           Adicionar
                        (
                            (_) => anexo != null && !string.IsNullOrWhiteSpace(anexo.NomeArquivo)
                            , _ => 
                                $"Não é permitido informar anexos sem o nome do arquivo."
                        )                    
            );

            dados.Anexos?.ForEach
            (
                anexo => pipeline
            .           Adicionar
                        (
                            (_) => anexo != null && Validadores.IsBase64String(anexo.Anexo)
                            , _ => 
                                $"Anexo [{anexo.NomeArquivo}] não está em um formato válido (Base64)."
                        )               
            );

            // Each copy phone gets its own length rule, with the same three-character minimum as
            // the main phone.
            dados.ListaTelefoneCopia?.ForEach
            (
                celular => pipeline
            .           Adicionar
                        (
                            (_) => celular.Length >= 3
                        , $"Telefone [{celular}] inválido."
                        )
            );

            return 
                pipeline
                .Executar();            
        }

        /// <summary>
        /// Only ORCAMENTO is backed by a lookup. Any other type value yields false, so a name that
        /// passes Enum.IsDefined but is not ORCAMENTO fails this rule.
        /// </summary>
        public bool _ValidarIdentificadorTipoMensagem(EventoWhatsappInput dados, EnterpriseDBContext dbContext)
        {
            return 
                dados.TipoMensagem == TipoMensagem.ORCAMENTO.ToString()            
                && _ValidarOrcamento(dados.IdentificadorTipoMensagem, dbContext)
            ;
        }

        /// <summary>
        /// The failure text is built when the rule is added, before the pipeline runs. The
        /// order-not-found suffix is appended only for ORCAMENTO.
        /// </summary>
        public string _ErroIdentificadorTipoMensagemInvalido(EventoWhatsappInput dados)
        {            
            string resultado = $"'IdentificadorMensagem' inválido";

            if(dados.TipoMensagem == TipoMensagem.ORCAMENTO.ToString())
            {
                resultado +=  " - Orçamento não encontrado.";
            }

            return resultado;
        }

        /// <summary>
        /// Treats the identifier as a NumeroPedido and reports whether an order has it. None gives
        /// false, while more than one makes SingleOrDefault throw, which Executar turns into a
        /// rollback and an error result.
        /// </summary>
        public bool _ValidarOrcamento(int NumeroPedido, EnterpriseDBContext dbContext)
        {
            return dbContext.Pedidos.Where(x => x.NumeroPedido == NumeroPedido).SingleOrDefault() != null;
        }

        /// <summary>
        /// Fans the request out into one registration per recipient, main phone first, each
        /// carrying the same message, attachments and type fields. Example: Telefone 11999 with
        /// copies [11888, 11777] gives three records in that order, while a null or empty copy list
        /// gives just one.
        /// </summary>
        public List<RegistrarEventoWhatsappInput> ConverterEntradaParaDadosDoRegistro(EventoWhatsappInput dados)
        {
            var registrosWhatsapp =
                new List<RegistrarEventoWhatsappInput>
                {
                    new RegistrarEventoWhatsappInput
                    {
                        Celular = dados.Telefone,
                        Mensagem = dados.Mensagem,
                        Anexos = dados.Anexos,
                        TipoMensagem = dados.TipoMensagem,
                        IdentificadorTipoMensagem = dados.IdentificadorTipoMensagem
                    }
                }
            ;

            if(dados.ListaTelefoneCopia != null && dados.ListaTelefoneCopia.Any() == true)
            {
                foreach (string c in dados.ListaTelefoneCopia)                 
                {
                    registrosWhatsapp.Add
                    (   
                        new RegistrarEventoWhatsappInput
                        {
                            Celular = c,
                            Mensagem = dados.Mensagem,
                            Anexos = dados.Anexos,
                            TipoMensagem = dados.TipoMensagem,
                            IdentificadorTipoMensagem = dados.IdentificadorTipoMensagem
                        }
                    );
                }
            }
            return registrosWhatsapp;
        }

        public ResultadoOperacao<AdiconarEventoSucessoOutput> _ContinuarAposValidacao
        (
            EventoWhatsappInput dados,
            int OidUsuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IRegistrarEnvioWhatsappMicroKafka registrarEnvioWhatsappMicroKafka            
        )
        {
            var registro_temp = 
                ConverterEntradaParaDadosDoRegistro(dados);

            var resultadoRegistros = new List<ResultadoOperacao<bool>>();
                       
            // Records are sent one at a time, and each asynchronous Registrar call is waited on
            // through Result. On the first false result the method returns, leaving earlier
            // recipients already queued and skipping the remaining ones and the history step.
            foreach (var registro in registro_temp)
            {
                var resultado = registrarEnvioWhatsappMicroKafka.Registrar(registro).Result;
                resultadoRegistros.Add(resultado);

                if(resultado.Resultado == false)
                {
                    // The error keeps the registrar's code and prefixes its message. Resultado is
                    // still set, with Sucesso false.
                    return 
                        new ResultadoOperacao<AdiconarEventoSucessoOutput>
                        {
                            Status = StatusOperacao.ERRO,
                            Erro =  new ErroSistema
                                    {
                                        CodigoErro = resultado.Erro.CodigoErro,
                                        Mensagem = $"Erro ao registrar whatsapp no Micro Kafka: {resultado.Erro.Mensagem}"
                                    },
                            Resultado = new AdiconarEventoSucessoOutput
                                    {
                                        Sucesso = false
                                    }
                        }
                    ;
                }
            }        

            // Reached only when every recipient was queued. ORCAMENTO requests also write to the
            // order's history, and that step's outcome becomes the final result.
            return 
                dados.TipoMensagem == TipoMensagem.ORCAMENTO.ToString()
                ? _IncluirHistoricoOrcamento(dados.IdentificadorTipoMensagem, OidUsuario, dbContext)
                : new ResultadoOperacao<AdiconarEventoSucessoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new AdiconarEventoSucessoOutput
                    {
                        Sucesso = true,
                        Mensagem = "Mensagem adicionada para fila de envio do MuWhatsappBot!!"
                    }
                };
        }        

        /// <summary>
        /// Writes a history line for the order through the caller's context, so it is persisted
        /// only when Executar commits. The text includes the VERSAO_ENTERPRISE environment value.
        /// </summary>
        public ResultadoOperacao<AdiconarEventoSucessoOutput> _IncluirHistoricoOrcamento(int numeroPedido, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var resultadoHistorico =                      
                new GerarHistoricoPedido().Executar
                (
                    new GerarHistoricoPedidoInput
                    {
                        NumeroPedido = numeroPedido,
                        Historico = $"Pedido enviado para serviço de mensageria via BOT - versão {Env._("VERSAO_ENTERPRISE")}",
                        OidUsuario = oidUsuario, 
                        DbContext = dbContext
                    }                
                );
                
            // Status is copied from the history step, and Sucesso is true only when that status is
            // SUCESSO. The queued-message text is set either way, since the messages were already
            // registered. Erro is filled, with a prefix, only when the history step returned one.
            var resultado = 
                new ResultadoOperacao<AdiconarEventoSucessoOutput>
                {
                    Status = resultadoHistorico.Status,
                    Resultado = 
                        new AdiconarEventoSucessoOutput
                        {
                            Sucesso = resultadoHistorico.Status == StatusOperacao.SUCESSO,
                            Mensagem = "Mensagem adicionada para fila de envio do MuWhatsappBot!!"
                        },
                    Erro = 
                        resultadoHistorico.Erro != null ? 
                        new ErroSistema
                        {
                            CodigoErro = resultadoHistorico.Erro.CodigoErro,
                            Mensagem = $"Erro ao gravar histórico pedido: {resultadoHistorico.Erro.Mensagem}"
                        }
                    :
                        null
                }    
            ;

            return resultado;                 
        }
    }
}
