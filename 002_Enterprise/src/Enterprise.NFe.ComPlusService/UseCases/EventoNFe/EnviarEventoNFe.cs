/*
 * Sends a stored NF-e event. Executar first runs a validation pipeline over the input, the stored
 * event row and the NF-e component setup for the note's filial, and only then opens a transaction
 * and hands off to _ContinuarAposValidacoes. The event row, the note's filial and access key, and
 * the component configuration are read through per-instance function fields built with
 * MemoizeOneArgument. Their keys are tuples that include the DbContext, so different rules pass
 * identical arguments. Helpers read item details and tax values, compute the next event sequence
 * and write history entries with the Envio operation, and nested XML classes describe the
 * event-reception response at batch and event level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static System.Convert;
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Enterprise.UseCases.Filial;

namespace Enterprise.UseCases.EventoNFe {
    public partial class EnviarEventoNFe: IEnviarEventoNFe {
        #region Execução
        /// <summary>
        /// When validation fails, Executar returns a failure without touching the transaction.
        /// Otherwise all the work runs inside one transaction, which is committed only after
        /// _ContinuarAposValidacoes returns, so anything it writes is rolled back if it throws. COM
        /// errors from the NF-e component become E000C; any other exception is mapped by
        /// ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext,
                                                    ITransactionContext transactionContext,
                                                    IComponenteNFe componenteNFe,
                                                    IConfigurarComponenteNFe configurarComponenteNFe,
                                                    IGravarHistoricoEventoNFe gravarHistoricoEventoNFe,
                                                    IObterDataHoraBD obterDataHoraBD,
                                                    IObterFusoHorarioUTC obterFusoHorarioUTC) {
            // The try also covers validation, so an exception raised by any rule reaches the catch
            // clauses below.
            try {
                // Validation also configures componenteNFe for the note's filial, so the component
                // is set up before any transaction begins; erroSistema holds the E000A error when
                // this returns false.
                if (!_ExecutarValidacoes(input, dbContext, 
                                        componenteNFe, 
                                        configurarComponenteNFe, 
                                        obterFusoHorarioUTC, 
                                        out ErroSistema erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                #region execução
                // The transaction is opened only after every rule has passed, so a rejected input
                // never begins one.
                transactionContext.BeginTransaction(dbContext);
                // Whatever _ContinuarAposValidacoes returns is wrapped as a success; a failure
                // inside it can only surface as an exception caught below.
                var resultado = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, transactionContext,
                                                                        componenteNFe,
                                                                        gravarHistoricoEventoNFe,
                                                                        obterDataHoraBD));
                // Commit follows building the result, so an exception while building it skips the
                // commit and goes to a rollback.
                transactionContext.Commit();

                return resultado;
                #endregion
            } catch(COMException exception) {
                // This clause must stay ahead of the general Exception clause; otherwise that
                // clause would take COM errors and the E000C code would be lost.
                transactionContext.Rollback();
                // The message comes from the E000C template, with %mensagem replaced by the COM
                // exception text.
                return ResultadoOperacao<Output>.Falha(new ErroSistema { CodigoErro = "E000C",
                                                                        Mensagem = new ObterMensagemErro().Executar("E000C",
                                                                                                                    new Dictionary<string, string>{
                                                                                                                        { "%mensagem", exception.Message }
                                                                                                                    })
                                                                        });
            } catch(Exception exception) {
                transactionContext.Rollback();
                // Every other exception is rolled back and turned into a failure result by
                // ObterResultadoOperacaoParaExcecao.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(exception);
            }
        }

        /// <summary>
        /// Builds the rules in order, runs them and turns the pipeline outcome into an E000A error.
        /// The rules call the function fields with the same tuples, so the event row and the
        /// component configuration are requested with identical arguments by several rules.
        /// </summary>
        private bool _ExecutarValidacoes(Input input,
                                        EnterpriseDBContext dbContext,
                                        IComponenteNFe componenteNFe,
                                        IConfigurarComponenteNFe configurarComponenteNFe,
                                        IObterFusoHorarioUTC obterFusoHorarioUTC,
                                        out ErroSistema erroSistema) {
            // User ids 1 and 8 upward pass; 0, negative values and 2 through 7 fail with the id in
            // the message. The event must exist, its EventoOid must be a defined enum value, and
            // it must not yet count as sent.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, 
                            "Dados de entrada inválidos.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1,                             
                            p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Adicionar(p => _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)) != null,
                            p => $"ID do evento [{p.EventoId}] não localizado.")
                .Adicionar(p => Enum.IsDefined(_ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)).EventoOid),
                            p => $"Evento inválido.")
                .Adicionar(p => {
                            // An event counts as already sent if it has an authorization date/time
                            // or a non-blank return protocol number; either one alone fails the
                            // rule.
                            var eventoNotaFiscal = _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext));
                            return eventoNotaFiscal != null && (!eventoNotaFiscal.DataHoraAutorizacao.HasValue && 
                                                                    string.IsNullOrWhiteSpace(eventoNotaFiscal.NumeroProtocoloRetorno));
                            }, 
                            "Evento já consta como enviado.")
                .Adicionar(p => {
                                // The filial comes from the note joined to the event. The rule
                                // passes only when ConfigurarComponenteNFe reports
                                // StatusOperacao.SUCESSO.
                                var dadosNotaFiscal = _ObterDadosNotaFiscal((p.EventoId, dbContext));
                                return _ConfigurarComponenteNFe((componenteNFe, 
                                                                dadosNotaFiscal.CodigoFilial, 
                                                                dbContext, 
                                                                configurarComponenteNFe, 
                                                                obterFusoHorarioUTC)).Status == StatusOperacao.SUCESSO;
                                }, 
                            p => {
                                // The message lambda repeats the predicate's calls with the same
                                // tuples, so it can read the failure's Erro.
                                var dadosNotaFiscal = _ObterDadosNotaFiscal((p.EventoId, dbContext));
                                var resultado = _ConfigurarComponenteNFe((componenteNFe, 
                                                                dadosNotaFiscal.CodigoFilial, 
                                                                dbContext, 
                                                                configurarComponenteNFe, 
                                                                obterFusoHorarioUTC));
                                // When configuration failed with code E000A (compared ignoring
                                // case), the leading text "Erro na validação dos dados: " is
                                // stripped before the message is wrapped again in E000A below.
                                // Other codes keep their message as is.
                                if(string.Compare(resultado.Erro.CodigoErro, "E000A", ignoreCase: true) == 0)
                                    return resultado.Erro.Mensagem.Replace("Erro na validação dos dados: ", string.Empty);
                                else return resultado.Erro.Mensagem;
                                })
                .Executar();
            // A failed pipeline yields E000A, whose template receives the pipeline message under
            // %mensagem.
            if(!resultadoValidacao.DadosValidos) {
                erroSistema = new ErroSistema { CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A",
                                                                            new Dictionary<string, string>{
                                                                                { "%mensagem", resultadoValidacao.Mensagem }
                                                                            })
                            };
                return false;
            }
            // The out parameter must be assigned on every path, so success sets it to null.
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Computes the next sequence number for an event of the same type on the same note: the
        /// highest Sequencia among rows with equal EventoOid and NumeroOrdem, plus one. With
        /// sequences 1 and 2 stored it returns 3; with no rows, FirstOrDefault yields 0 and the
        /// result is 1.
        /// </summary>
        private static int _ObterSequenciaEvento(EventoNotaFiscalEletronica evento, EnterpriseDBContext dbContext) => dbContext.EventosNotaFiscalEletronica.Where(p => p.EventoOid == evento.EventoOid)
                                                                                                                            .Where(p => p.NumeroOrdem == evento.NumeroOrdem)
                                                                                                                            .OrderByDescending(p => p.Sequencia)
                                                                                                                            .Select(p => p.Sequencia)
                                                                                                                            .FirstOrDefault()
                                                                                                                            + 1;

        /// <summary>
        /// Records a history entry for one event with operation Envio, using the caller's
        /// DbContext, transaction context and obterDataHoraBD. The result of
        /// GravarHistoricoEventoNFe.Executar is passed straight to RBang.
        /// </summary>
        private static void _GravarHistoricoEventoNFe(
            int eventoId, int usuarioOid, string codigoStatus, string codigoMensagemInconsistencia, string historico,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IGravarHistoricoEventoNFe gravarHistoricoEventoNFe,
            IObterDataHoraBD obterDataHoraBD) {
            var gravarHistoricoEventoNFeInput = new GravarHistoricoEventoNFe.Input {
                EventoId = eventoId,
                UsuarioOid = usuarioOid,
                CodigoStatus = codigoStatus,
                CodigoMensagemInconsistencia = codigoMensagemInconsistencia,
                Historico = historico,
                Operacao = OperacaoEventoNFe.Envio
            };
            gravarHistoricoEventoNFe.Executar(gravarHistoricoEventoNFeInput, dbContext, transactionContext, obterDataHoraBD).RBang();
        }

        /// <summary>
        /// Lists every detail row of the event as Detalhes and keeps nullable values as stored; an
        /// event without details yields an empty list.
        /// </summary>
        private static List<Detalhes> _ObterDetalhes(int eventoId, EnterpriseDBContext dbContext) {
            return dbContext.DetalhesEventoNotaFiscalEletronica.Where(p => p.IdEventoNotaFiscalEletronica == eventoId)
                                            .Select(p => new Detalhes{
                                                Item = p.Item,
                                                ValorIBS = p.ValorIBS,
                                                ValorCBS = p.ValorCBS,
                                                Quantidade = p.Quantidade,
                                                Unidade = p.Unidade,
                                                ChaveAcessoNotaReferenciada = p.ChaveAcessoNotaReferenciada,
                                                ItemNotaReferenciada = p.ItemNotaReferenciada
                                            })
                                            .ToList();
        }

        /// <summary>
        /// Looks up the IBS and CBS values of one item on the note with order number numeroOrdem.
        /// The text item number goes through Convert.ToInt32, which turns a null string into 0.
        /// Missing tax values read as 0, and a missing item row makes the result null.
        /// </summary>
        private static DadosItemNotaFiscal _ObterDadosItemNotaFiscal(int numeroOrdem, string item, EnterpriseDBContext dbContext) {
            return dbContext.DadosItensTributos.Where(p => p.NumeroDeOrdem == numeroOrdem)
                                            .Where(p => p.NumeroItem == ToInt32(item))
                                            .Select(p => new DadosItemNotaFiscal{
                                                ValorIBS = p.ValorIBS ?? 0,
                                                ValorCBS = p.ValorCBS ?? 0
                                            })
                                            .FirstOrDefault();
        }

        /// <summary>
        /// Reads one event row by Id without change tracking, so the returned entity is detached
        /// from dbContext; the result is null when no row has that Id. The (id, context) tuple is
        /// the single argument given to the MemoizeOneArgument wrapper.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), EventoNotaFiscalEletronica> _ObterEventoNotaFiscalEletronica = new MemoizeOneArgument<(int, EnterpriseDBContext), EventoNotaFiscalEletronica>(p => {
                                                                                                                                                                        var (eventoId, dbContext) = p;
                                                                                                                                                                        return dbContext.EventosNotaFiscalEletronica.AsNoTracking().FirstOrDefault(p => p.Id == eventoId);
                                                                                                                                                                    }).Memoize();

        /// <summary>
        /// Runs ConfigurarComponenteNFe for one filial on the given component and returns its
        /// result unchanged. The whole tuple, including the component, context and services, is the
        /// wrapper's single argument.
        /// </summary>
        private readonly Func<(IComponenteNFe, string, EnterpriseDBContext, IConfigurarComponenteNFe, IObterFusoHorarioUTC), ResultadoOperacao<ConfigurarComponenteNFe.Output>> _ConfigurarComponenteNFe = new MemoizeOneArgument<(IComponenteNFe, string, EnterpriseDBContext, IConfigurarComponenteNFe, IObterFusoHorarioUTC), ResultadoOperacao<ConfigurarComponenteNFe.Output>>(p => {
                                                                                                                                                                                (IComponenteNFe componenteNFe, string codigoFilial, EnterpriseDBContext dbContext, 
                                                                                                                                                                                IConfigurarComponenteNFe configurarComponenteNFe, 
                                                                                                                                                                                IObterFusoHorarioUTC obterFusoHorarioUTC) = p;
                                                                                                                                                                                var input = new ConfigurarComponenteNFe.Input{
                                                                                                                                                                                    ComponenteNFe = componenteNFe,
                                                                                                                                                                                    CodigoFilial = codigoFilial
                                                                                                                                                                                };
                                                                                                                                                                                return configurarComponenteNFe.Executar(input, dbContext, obterFusoHorarioUTC);
                                                                                                                                                                    }).Memoize();

        /// <summary>
        /// Finds the filial code and NF-e access key of the note behind an event. When an incoming
        /// note matches, its values are used; otherwise the outgoing note's are used. For example,
        /// an event whose NumeroOrdem matches only an outgoing note takes that note's CodigoFilial
        /// and its complement's ChaveDeAcessoNFe. The result is null when no event has that Id.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), DadosNotaFiscal> _ObterDadosNotaFiscal = new MemoizeOneArgument<(int, EnterpriseDBContext), DadosNotaFiscal>(p => {
                                                                                                                                    var (eventoId, dbContext) = p;
                                                                                                                                    // Each GroupJoin followed by SelectMany with
                                                                                                                                    // DefaultIfEmpty is the LINQ form of a left join, so
                                                                                                                                    // the event row is kept even when no note of that
                                                                                                                                    // kind matches.
                                                                                                                                    var dadosEvento = dbContext.EventosNotaFiscalEletronica
                                                                                                                                                                .GroupJoin(dbContext.NotasFiscaisEntradas, a => a.NumeroOrdem, b => b.NumeroOrdem,
                                                                                                                                                                    (a, b) => new { EventoNotaFiscalEletronica = a, NotaFiscalEntrada = b })
                                                                                                                                                                .SelectMany(p => p.NotaFiscalEntrada.DefaultIfEmpty(),
                                                                                                                                                                    (a, b) => new { a.EventoNotaFiscalEletronica, NotaFiscalEntrada = b})
                                                                                                                                                                .GroupJoin(dbContext.NotasFiscaisSaidas, a => a.EventoNotaFiscalEletronica.NumeroOrdem, b => b.NumeroOrdem,
                                                                                                                                                                    (a, b) => new { a.EventoNotaFiscalEletronica, a.NotaFiscalEntrada, NotaFiscalSaida = b })
                                                                                                                                                                .SelectMany(p => p.NotaFiscalSaida.DefaultIfEmpty(),
                                                                                                                                                                    (a, b) => new { a.EventoNotaFiscalEletronica, a.NotaFiscalEntrada, NotaFiscalSaida = b })
                                                                                                                                                                .Where(p => p.EventoNotaFiscalEletronica.Id == eventoId)
                                                                                                                                                                .Select(p => new DadosNotaFiscal {
                                                                                                                                                                    CodigoFilial = p.NotaFiscalEntrada != null ? p.NotaFiscalEntrada.CodigoFilial : p.NotaFiscalSaida.CodigoFilial,
                                                                                                                                                                    ChaveDeAcessoNFe = p.NotaFiscalEntrada != null ? p.NotaFiscalEntrada.ComplementoNotaFiscalEntrada.ChaveDeAcessoNFe : p.NotaFiscalSaida.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe
                                                                                                                                                                })
                                                                                                                                                                .FirstOrDefault();
                                                                                                                                    return dadosEvento;
                                                                                                                                }).Memoize();
        #endregion

        #region Tipos aninhados
        #region Input
        public record Input {
            /// <summary>
            /// Id of the stored event row to send; every lookup in this class keys on it.
            /// </summary>
            public int EventoId { get; set; }
            /// <summary>
            /// Must be 1 or greater than 7 to pass validation.
            /// </summary>
            public int UsuarioOid{ get; set; }
        }
        #endregion

        #region Output
        public record Output {
            public bool Sucesso { get; set; }
            public string MotivoRejeicaoSefaz { get; set; }
        }
        #endregion

        #region DadosNotaFiscal
        /// <summary>
        /// Filial and access key of the note behind an event, as built by _ObterDadosNotaFiscal;
        /// CodigoFilial selects the component configuration during validation.
        /// </summary>
        private record DadosNotaFiscal {
            public string CodigoFilial{ get; set; }
            public string ChaveDeAcessoNFe{ get; set; }
        }
        #endregion

        #region DadosItemNotaFiscal
        /// <summary>
        /// When filled by _ObterDadosItemNotaFiscal, null database values have already become 0, so
        /// these fields are plain decimals.
        /// </summary>
        private record DadosItemNotaFiscal {
            public decimal ValorIBS { get; set; }
            public decimal ValorCBS { get; set; }
        }
        #endregion

        #region Detalhes
        /// <summary>
        /// One detail row of an event. Unlike DadosItemNotaFiscal, its values stay nullable, so a
        /// missing value can be told apart from zero.
        /// </summary>
        private record Detalhes {
            public string Item { get; set; }
            public decimal? ValorIBS { get; set; }
            public decimal? ValorCBS { get; set; }
            public decimal? Quantidade { get; set; }
            public string Unidade { get; set; }
            public string ChaveAcessoNotaReferenciada { get; set; }
            public string ItemNotaReferenciada { get; set; }
        }

        /// <summary>
        /// Shape of the event-reception response read with XmlSerializer. The root element and
        /// retEnvEvento name different namespaces, and both must match the incoming XML for
        /// deserialization to find the data.
        /// </summary>
        [XmlRoot(ElementName = "nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")]
        public class NfeResultMsg
        {
            [XmlElement(ElementName = "retEnvEvento", Namespace = "http://www.portalfiscal.inf.br/nfe")]
            public RetEnvEvento retEnvEvento { get; set; }
            
            /// <summary>
            /// Batch-level answer: cStat and xMotivo here describe the submitted batch, while
            /// retEvento carries the status of the event itself.
            /// </summary>
            public class RetEnvEvento
            {
                /// <summary>
                /// Every value in these classes is kept as a string, so codes, numbers and
                /// date/times are not parsed when the XML is read.
                /// </summary>
                [XmlElement("idLote")]
                public string idLote { get; set; }
                
                [XmlElement("tpAmb")]
                public string tpAmb { get; set; }
                
                [XmlElement("verAplic")]
                public string verAplic { get; set; }
                
                [XmlElement("cOrgao")]
                public string cOrgao { get; set; }
                
                [XmlElement("cStat")]
                public string cStat { get; set; }
                
                [XmlElement("xMotivo")]
                public string xMotivo { get; set; }
                
                /// <summary>
                /// Mapped as a single object rather than a list, so only one retEvento element is
                /// represented.
                /// </summary>
                [XmlElement("retEvento")]
                public RetEvento retEvento { get; set; }
                
                public class RetEvento
                {
                    [XmlElement("infEvento")]
                    public InfEvento infEvento { get; set; }
                    
                    /// <summary>
                    /// Event-level result: cStat and xMotivo give the outcome for this event, chNFe
                    /// the note's access key, nProt the protocol number and dhRegEvento the
                    /// registration time.
                    /// </summary>
                    public class InfEvento
                    {
                        [XmlElement("tpAmb")]
                        public string tpAmb { get; set; }
                        
                        [XmlElement("verAplic")]
                        public string verAplic { get; set; }
                        
                        [XmlElement("cOrgao")]
                        public string cOrgao { get; set; }
                        
                        [XmlElement("cStat")]
                        public string cStat { get; set; }
                        
                        [XmlElement("xMotivo")]
                        public string xMotivo { get; set; }
                        
                        [XmlElement("chNFe")]
                        public string chNFe { get; set; }
                        
                        [XmlElement("tpEvento")]
                        public string tpEvento { get; set; }
                        
                        [XmlElement("nSeqEvento")]
                        public string nSeqEvento { get; set; }
                        
                        [XmlElement("dhRegEvento")]
                        public string dhRegEvento { get; set; }

                        [XmlElement("nProt")]
                        public string nProt { get; set; }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
