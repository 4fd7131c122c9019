/*
 * Validates and runs the cancellation of a stored NFe event for a user, returning a
 * ResultadoOperacao instead of throwing. Executar first runs a validation pipeline that reads the
 * event, checks its authorization and cancellation state, and configures the NFe component for the
 * invoice's branch. Only after that does it begin a transaction, call _ContinuarAposValidacoes and
 * commit. The lookups are fields built with MemoizeOneArgument and take the database context
 * inside their tuple argument, so the validation rules call them repeatedly with the same
 * (EventoId, dbContext) values. Nested XML types describe the event-reception reply, and helpers
 * map event types to codes and write history entries.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.EventoNFe;

public partial class CancelarEventoNFe
{
    /// <summary>
    /// The order of steps matters. Validations read outside any transaction. The transaction begins
    /// only after they pass, and Commit runs only if _ContinuarAposValidacoes returns without
    /// throwing. A validation failure returns its E000A error before BeginTransaction is reached.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext,
        ITransactionContext transactionContext, IComponenteNFe componenteNFe,
        IConfigurarComponenteNFe configurarComponenteNFe, IGravarHistoricoEventoNFe gravarHistoricoEventoNFe, 
        IObterDataHoraBD obterDataHoraBD, IObterFusoHorarioUTC obterFusoHorarioUTC)
    {
        try
        {
            if (!_ExecutarValidacoes(input, dbContext, componenteNFe, configurarComponenteNFe, obterFusoHorarioUTC, 
                out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            transactionContext.BeginTransaction(dbContext);

            var output = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, 
                transactionContext, componenteNFe, gravarHistoricoEventoNFe, obterDataHoraBD));

            transactionContext.Commit();

            return output;
        }
        catch (COMException e)
        {
            // A COMException from the NFe component is rolled back and reported as E000C, with the
            // exception text substituted for the %mensagem placeholder.
            transactionContext.Rollback();
            var mensagem = new ObterMensagemErro().Executar("E000C", 
                new Dictionary<string, string>
                {
                    ["%mensagem"] = e.Message
                });
            return ResultadoOperacao<Output>.Falha(new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = mensagem
            });
        }
        catch (Exception e)
        {
            // Any other exception is rolled back and converted by
            // ObterResultadoOperacaoParaExcecao, so the caller receives a failed ResultadoOperacao
            // rather than the exception.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Returns true with erroSistema null when the pipeline reports valid data. Otherwise it
    /// returns false with an E000A error whose %mensagem is the pipeline's Mensagem.
    /// </summary>
    private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, IComponenteNFe componenteNFe, 
        IConfigurarComponenteNFe configurarComponenteNFe, IObterFusoHorarioUTC obterFusoHorarioUTC, 
        out ErroSistema? erroSistema)
    {
        // The rules run in this order: the input is not null; UsuarioOid equals 1 or is greater
        // than 7 (1 and 8 pass, 5 fails); the event exists; EventoOid is a defined enum member;
        // the event is authorized, meaning DataHoraAutorizacao is set and the return protocol is
        // not blank; the event is not cancelled, meaning there is no DataHoraCancelamento and the
        // cancellation protocol is blank; configuring the component for the invoice's CodigoFilial
        // returns SUCESSO.
        var validacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, 
                p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(p => _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)) is not null, 
                p => $"ID do evento [{p.EventoId}] não localizado.")
            .Adicionar(p => Enum.IsDefined(_ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)).EventoOid), 
                p => "Evento inválido.")
            .Adicionar(p => _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)) is { DataHoraAutorizacao: not null } 
                eventoAutorizado && !string.IsNullOrWhiteSpace(eventoAutorizado.NumeroProtocoloRetorno), 
                "Evento não consta como autorizado.")
            .Adicionar(p => _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)) is { DataHoraCancelamento: null } 
                eventoNaoCancelado && string.IsNullOrWhiteSpace(eventoNaoCancelado.NumeroProtocoloCancelamento), 
                "Evento já consta como cancelado.")
            .Adicionar(p => _ConfigurarComponenteNFe((componenteNFe, _ObterDadosNotaFiscal((p.EventoId, dbContext))
                .CodigoFilial, dbContext, configurarComponenteNFe, obterFusoHorarioUTC)).Status == StatusOperacao.SUCESSO, 
                p => _ConfigurarComponenteNFe((componenteNFe, _ObterDadosNotaFiscal((p.EventoId, dbContext)).CodigoFilial, 
                    dbContext, configurarComponenteNFe, obterFusoHorarioUTC)).Erro.CodigoErro switch
                    {
                        { } str when string.Compare(str, "E000A", true) is 0 
                            => _ConfigurarComponenteNFe((componenteNFe, _ObterDadosNotaFiscal((p.EventoId, dbContext))
                                .CodigoFilial, dbContext, configurarComponenteNFe, obterFusoHorarioUTC)).Erro.Mensagem
                                .Replace("Erro na validação dos dados: ", string.Empty),
                        _ => _ConfigurarComponenteNFe((componenteNFe, _ObterDadosNotaFiscal((p.EventoId, dbContext))
                                .CodigoFilial, dbContext, configurarComponenteNFe, obterFusoHorarioUTC)).Erro.Mensagem
                    })
            .Executar();

        var possuiErroValidacao = !validacao.DadosValidos;

        if (possuiErroValidacao)
        {
            // When configuration failed with its own E000A code, the rule above has already
            // removed the "Erro na validação dos dados: " prefix from its message. The pipeline
            // text is then wrapped here into a new E000A message through ObterMensagemErro.
            var mensagemErro = new ObterMensagemErro().Executar("E000A",
                new Dictionary<string, string>
                {
                    ["%mensagem"] = validacao.Mensagem
                });
            erroSistema = new()
            {
                CodigoErro = "E000A",
                Mensagem = mensagemErro
            };
            return false;
        }

        erroSistema = null;
        return true;
    }
    
    /// <summary>
    /// Loads the event by Id without change tracking. FirstOrDefault yields null when no row
    /// matches, which is what the existence rule tests. Four rules call this with the same tuple.
    /// </summary>
    private readonly Func<(int eventoId, EnterpriseDBContext dbContext), EventoNotaFiscalEletronica> 
        _ObterEventoNotaFiscalEletronica = new MemoizeOneArgument<(int eventoId, EnterpriseDBContext dbContext), 
            EventoNotaFiscalEletronica>(p => p.dbContext.EventosNotaFiscalEletronica.AsNoTracking()
            .FirstOrDefault(evento => evento.Id == p.eventoId)).Memoize();

    /// <summary>
    /// Builds ConfigurarComponenteNFe.Input from the component and the branch code, then runs the
    /// configurator with the context and the time-zone service. The validation rule and its message
    /// selector both call it with identical arguments.
    /// </summary>
    private readonly Func<(IComponenteNFe componenteNFe, string codigoFilial, EnterpriseDBContext dbContext, 
        IConfigurarComponenteNFe configurarComponenteNFe, IObterFusoHorarioUTC obterFusoHorarioUTC), 
            ResultadoOperacao<ConfigurarComponenteNFe.Output>> _ConfigurarComponenteNFe = new MemoizeOneArgument<
                (IComponenteNFe componenteNFe, string codigoFilial, EnterpriseDBContext dbContext, 
                IConfigurarComponenteNFe configurarComponenteNFe, IObterFusoHorarioUTC obterFusoHorarioUTC), 
                    ResultadoOperacao<ConfigurarComponenteNFe.Output>>((p) =>
            {
                var (componenteNFe, codigoFilial, dbContext, configurarComponenteNFe, obterFusoHorarioUTC) = p;

                var input = new ConfigurarComponenteNFe.Input
                {
                    ComponenteNFe = componenteNFe,
                    CodigoFilial = codigoFilial
                };

                return configurarComponenteNFe.Executar(input, dbContext, obterFusoHorarioUTC);
            }).Memoize();

    /// <summary>
    /// Left-joins the event to entry and exit invoices on NumeroOrdem and keeps the rows for the
    /// given event Id. CodigoFilial and ChaveDeAcessoNFe come from the entry invoice when one
    /// matched, otherwise from the exit invoice. For example, an event whose NumeroOrdem matches
    /// only an exit invoice takes that invoice's branch and its ComplementoNotaFiscalSaida key.
    /// FirstOrDefault keeps one row when several invoices match.
    /// </summary>
    private readonly Func<(int eventoId, EnterpriseDBContext dbContext), DadosNotaFiscal> _ObterDadosNotaFiscal = new
        MemoizeOneArgument<(int eventoId, EnterpriseDBContext dbContext), DadosNotaFiscal>(p =>
            p.dbContext.EventosNotaFiscalEletronica.GroupJoin(p.dbContext.NotasFiscaisEntradas,
                a => a.NumeroOrdem, b => b.NumeroOrdem, (a, b) => new 
                {
                    EventoNotaFiscalEletronica = a, 
                    NotaFiscalEntrada = b
                }).SelectMany(x => x.NotaFiscalEntrada.DefaultIfEmpty(), (a, b) => new
                {
                    EventoNotaFiscalEletronica = a.EventoNotaFiscalEletronica,
                    NotaFiscalEntrada = b
                }).GroupJoin(p.dbContext.NotasFiscaisSaidas, a => a.EventoNotaFiscalEletronica.NumeroOrdem,
                b => b.NumeroOrdem, (a, b) => new 
                {
                    EventoNotaFiscalEletronica = a.EventoNotaFiscalEletronica,
                    NotaFiscalEntrada = a.NotaFiscalEntrada,
                    NotaFiscalSaida = b
                }).SelectMany(x => x.NotaFiscalSaida.DefaultIfEmpty(), (a, b) => new
                {
                    EventoNotaFiscalEletronica = a.EventoNotaFiscalEletronica,
                    NotaFiscalEntrada = a.NotaFiscalEntrada,
                    NotaFiscalSaida = b
                }).Where(x => x.EventoNotaFiscalEletronica.Id == p.eventoId).Select(x => new
                DadosNotaFiscal
                {
                    CodigoFilial = x.NotaFiscalEntrada != null ? x.NotaFiscalEntrada.CodigoFilial 
                        : x.NotaFiscalSaida.CodigoFilial,
                    ChaveDeAcessoNFe = x.NotaFiscalEntrada != null
                        ? x.NotaFiscalEntrada.ComplementoNotaFiscalEntrada.ChaveDeAcessoNFe
                            : x.NotaFiscalSaida.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe
                }).FirstOrDefault()).Memoize();

    /// <summary>
    /// EventoId selects the EventosNotaFiscalEletronica row, and UsuarioOid must pass the user rule
    /// in the validation pipeline.
    /// </summary>
    public record Input
    {
        public int EventoId { get; init; }
        public int UsuarioOid { get; init; }
    }

    /// <summary>
    /// Returned inside a successful ResultadoOperacao. Its values come from
    /// _ContinuarAposValidacoes.
    /// </summary>
    public record Output
    {
        public bool Sucesso { get; init; }
        public string? MotivoRejeicaoSefaz { get; init; }
    }

    /// <summary>
    /// XmlSerializer mapping for the event-reception reply. retEnvEvento is declared in a different
    /// namespace from the root, so the incoming XML must use both namespaces or that property
    /// deserializes as null.
    /// </summary>
    [XmlRoot(ElementName = "nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")]
    public class NfeResultMsg
    {
        [XmlElement(ElementName = "retEnvEvento", Namespace = "http://www.portalfiscal.inf.br/nfe")]
        public RetEnvEvento retEnvEvento { get; set; }

        public class RetEnvEvento
        {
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

            [XmlElement("retEvento")] 
            public RetEvento retEvento { get; set; }

            public class RetEvento
            {
                [XmlElement("infEvento")] 
                public InfEvento infEvento { get; set; }

                /// <summary>
                /// Per-event result fields, all kept as strings, including cStat and dhRegEvento,
                /// so any numeric or date interpretation is left to the code that reads them.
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

    /// <summary>
    /// Maps the event type to its six-digit event code; for example, ItemImobilizado gives 211130.
    /// The switch has no default arm, so any other enum value throws SwitchExpressionException.
    /// </summary>
    private static string _ObterCodigoEvento(TipoEventoNotaFiscalEletronica eventoOid)
    {
        var codigoEvento = eventoOid switch
        {
            TipoEventoNotaFiscalEletronica.ItemConsumoPessoal => "211120",
            TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega => "112150",
            TipoEventoNotaFiscalEletronica.ItemImobilizado => "211130",
            TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoFornecedor => "112130",
            TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoAdquirente => "211124",
            TipoEventoNotaFiscalEletronica.FornecimentoNaoRealizadoComPagamentoAntecipado => "112140"
        };
        return codigoEvento;
    }

    /// <summary>
    /// Records a history entry for the event with Operacao fixed to Cancelamento. It passes the
    /// caller's dbContext and transactionContext through, and the call's result goes to RBang.
    /// </summary>
    private static void _GravarHistoricoEventoNFe(int eventoId, int usuarioOid, string codigoStatus,
        string codigoMensagemInconsistencia, string historico, EnterpriseDBContext dbContext,
        ITransactionContext transactionContext, IGravarHistoricoEventoNFe gravarHistoricoEventoNFe, IObterDataHoraBD 
        obterDataHoraBD)
    {
        var inputGravarHistorico = new GravarHistoricoEventoNFe.Input
        {
            EventoId = eventoId,
            UsuarioOid = usuarioOid,
            CodigoStatus = codigoStatus,
            CodigoMensagemInconsistencia = codigoMensagemInconsistencia, 
            Historico = historico,
            Operacao = OperacaoEventoNFe.Cancelamento
        };
        gravarHistoricoEventoNFe.Executar(inputGravarHistorico, dbContext, transactionContext, 
            obterDataHoraBD).RBang();
    }

    /// <summary>
    /// Projection filled by _ObterDadosNotaFiscal. Validation uses CodigoFilial to choose the
    /// branch when configuring the NFe component.
    /// </summary>
    private record DadosNotaFiscal
    {
        public string CodigoFilial { get; set; }
        public string ChaveDeAcessoNFe { get; set; }
    }
}
