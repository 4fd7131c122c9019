/*
 * Sends one stored NF-e event. _ContinuarAposValidacoes loads the event and its invoice data,
 * builds the TX2 text through _MontarTx2Evento and its code, description and group maps, sends it
 * to the component, and parses the reply into NfeResultMsg. Only a reply whose infEvento status is
 * in _STATUS_EVENTO_REGISTRADO updates and saves the event. History is recorded either way, and
 * Output carries success or the rejection text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.EventoNFe {
    /// <summary>
    /// Envio do evento de NF-e (eventos da reforma tributária, NT 2025.002) pelo componente NF-e da TecnoSpeed:
    /// monta o TX2 do evento, transmite com EnviarEventosTX2, lê o retorno da SEFAZ (nfeResultMsg) e grava no evento
    /// o protocolo (cStat 135/136) ou devolve o motivo da rejeição; em ambos os casos grava o histórico.
    /// </summary>
    public partial class EnviarEventoNFe {
        /// <summary>
        /// The infEvento status must match exactly after trimming. A batch-level status alone never
        /// counts as registered.
        /// </summary>
        internal static readonly string[] _STATUS_EVENTO_REGISTRADO = { "135", "136" };

        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext,
                                                ITransactionContext transactionContext,
                                                IComponenteNFe componenteNFe,
                                                IGravarHistoricoEventoNFe gravarHistoricoEventoNFe,
                                                IObterDataHoraBD obterDataHoraBD) {
            // First throws if no event has this id, so nothing is sent in that case.
            var evento = dbContext.EventosNotaFiscalEletronica.First(p => p.Id == input.EventoId);
            var dadosNotaFiscal = _ObterDadosNotaFiscal((input.EventoId, dbContext));
            var sequencia = _ObterSequenciaEvento(evento, dbContext);
            // One database time serves three roles: dhEvento in the TX2, AtualizadoEm, and the
            // fallback authorization time.
            var dataHoraEvento = obterDataHoraBD.Executar(dbContext);

            var tx2 = _MontarTx2Evento(evento, dadosNotaFiscal, sequencia, dataHoraEvento, componenteNFe, dbContext);

            var retornoComponente = componenteNFe.EnviarEventosTX2(tx2);

            // This is null when the reply is not XML or does not deserialize. In that case
            // codigoStatus is null, motivo is the raw reply, nothing is registered, and the raw
            // text becomes the rejection reason.
            var retorno = _LerRetornoSefaz<NfeResultMsg>(retornoComponente);
            var infEvento = retorno?.retEnvEvento?.retEvento?.infEvento;

            // Event-level values win over batch-level ones, and motivo finally falls back to the
            // raw component text.
            var codigoStatus = infEvento?.cStat ?? retorno?.retEnvEvento?.cStat;
            var motivo = infEvento?.xMotivo ?? retorno?.retEnvEvento?.xMotivo ?? retornoComponente;

            var registrado = infEvento != null && _STATUS_EVENTO_REGISTRADO.Contains(infEvento.cStat?.Trim());

            // Event fields and SaveChanges are touched only on registration. A rejected event
            // keeps its previous sequence and protocol.
            if (registrado) {
                evento.Sequencia = sequencia;
                // Uses the reply's registration time when it parses, otherwise the database time
                // taken above.
                evento.DataHoraAutorizacao = _ConverterDataHoraSefaz(infEvento.dhRegEvento) ?? dataHoraEvento;
                evento.NumeroProtocoloRetorno = infEvento.nProt;
                evento.CodigoStatusRetorno = infEvento.cStat;
                evento.AtualizadoEm = dataHoraEvento;
                dbContext.SaveChanges();
            }

            // History is written on both paths. The status is always passed, and it is passed as
            // the rejection code only when the event was not registered.
            _GravarHistoricoEventoNFe(input.EventoId, input.UsuarioOid, codigoStatus,
                                        registrado ? null : codigoStatus,
                                        motivo,
                                        dbContext, transactionContext, gravarHistoricoEventoNFe, obterDataHoraBD);

            // The rejection text is "code - motivo", or just motivo when there is no code. On
            // success it is null.
            return new Output {
                Sucesso = registrado,
                MotivoRejeicaoSefaz = registrado ? null : (string.IsNullOrWhiteSpace(codigoStatus) ? motivo : $"{codigoStatus} - {motivo}")
            };
        }

        /// <summary>
        /// TX2 do evento no formato do componente (blocos INCLUIR/SALVAR com os campos pelo nome da tag do leiaute do evento).
        /// </summary>
        private static string _MontarTx2Evento(EventoNotaFiscalEletronica evento, DadosNotaFiscal dadosNotaFiscal, int sequencia,
                                                DateTime dataHoraEvento, IComponenteNFe componenteNFe, EnterpriseDBContext dbContext) {
            // cOrgao is the first two digits of the IBGE code padded to seven digits. For example,
            // 4205407 gives "42", and 123 pads to "0000123" and gives "00".
            var codigoUF = componenteNFe.PropriedadesAdicionais.CodigoIBGE.ToString().PadLeft(7, '0').Substring(0, 2);
            // A blank configured offset falls back to "-03:00", and the text is used as is.
            var fusoHorario = string.IsNullOrWhiteSpace(componenteNFe.PropriedadesAdicionais.FusoHorarioUTC)
                                ? "-03:00"
                                : componenteNFe.PropriedadesAdicionais.FusoHorarioUTC.Trim();

            var tx2 = new StringBuilder();
            tx2.AppendLine("Formato=TX2");
            tx2.AppendLine("INCLUIREVENTO");
            tx2.AppendLine($"cOrgao={codigoUF}");
            tx2.AppendLine($"tpAmb={(int)componenteNFe.Ambiente}");
            tx2.AppendLine($"CNPJ={componenteNFe.CNPJ}");
            tx2.AppendLine($"chNFe={dadosNotaFiscal.ChaveDeAcessoNFe?.Trim()}");
            // The database time is printed to the second with the offset text appended; the time
            // itself is not converted.
            tx2.AppendLine($"dhEvento={dataHoraEvento:yyyy-MM-ddTHH:mm:ss}{fusoHorario}");
            tx2.AppendLine($"tpEvento={_ObterCodigoEvento(evento.EventoOid)}");
            tx2.AppendLine($"nSeqEvento={sequencia}");
            tx2.AppendLine("verEvento=1.00");
            tx2.AppendLine($"descEvento={_ObterDescricaoEvento(evento.EventoOid)}");
            tx2.AppendLine($"cOrgaoAutor={codigoUF}");
            // A null TipoAutor is sent as EmpresaEmitente.
            tx2.AppendLine($"tpAutor={(int)(evento.TipoAutor ?? TipoAutorEvento.EmpresaEmitente)}");

            // This type sends only the date and no item groups. A null DataPrevisaoEntrega prints
            // an empty value.
            if (evento.EventoOid == TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega) {
                tx2.AppendLine($"dPrevEntrega={evento.DataPrevisaoEntrega:yyyy-MM-dd}");
            } else {
                // Every other type needs an item group, or _ObterGrupoItens throws before any
                // detail is read. An event with no details produces no item blocks.
                var (grupo, sufixoQuantidade) = _ObterGrupoItens(evento.EventoOid);

                foreach (var detalhe in _ObterDetalhes(evento.Id, dbContext)) {
                    // Item data is queried only when the detail lacks IBS or CBS. The detail value
                    // wins, then the item data, then 0.
                    var dadosItem = (detalhe.ValorIBS.HasValue && detalhe.ValorCBS.HasValue)
                                    ? null
                                    : _ObterDadosItemNotaFiscal(evento.NumeroOrdem, detalhe.Item, dbContext);

                    tx2.AppendLine($"INCLUIR{grupo.ToUpperInvariant()}");
                    tx2.AppendLine($"nItem={Convert.ToInt32(detalhe.Item)}");
                    tx2.AppendLine($"vIBS={_FormatarValor(detalhe.ValorIBS ?? dadosItem?.ValorIBS ?? 0)}");
                    tx2.AppendLine($"vCBS={_FormatarValor(detalhe.ValorCBS ?? dadosItem?.ValorCBS ?? 0)}");
                    // Tags take the suffix, so Consumo gives qConsumo and uConsumo. The quantity
                    // uses four decimals with a dot: 2.5 gives 2.5000, and null gives 0.0000.
                    tx2.AppendLine($"q{sufixoQuantidade}={(detalhe.Quantidade ?? 0).ToString("0.0000", CultureInfo.InvariantCulture)}");
                    tx2.AppendLine($"u{sufixoQuantidade}={detalhe.Unidade?.Trim()}");

                    // Only the personal-consumption event carries a referenced note key, and only
                    // when the key is filled.
                    if (evento.EventoOid == TipoEventoNotaFiscalEletronica.ItemConsumoPessoal &&
                        !string.IsNullOrWhiteSpace(detalhe.ChaveAcessoNotaReferenciada)) {
                        tx2.AppendLine($"chaveAcesso={detalhe.ChaveAcessoNotaReferenciada.Trim()}");
                        tx2.AppendLine($"nItemReferenciado={detalhe.ItemNotaReferenciada?.Trim()}");
                    }

                    // Each item block opens and closes with the upper-cased group name, for
                    // example INCLUIRGCONSUMO and SALVARGCONSUMO.
                    tx2.AppendLine($"SALVAR{grupo.ToUpperInvariant()}");
                }
            }

            tx2.AppendLine("SALVAREVENTO");

            return tx2.ToString();
        }

        /// <summary>
        /// Both perecimento types share gPerecimento. The delivery-date type has no entry and would
        /// throw, but the branch in _MontarTx2Evento never calls this method for it.
        /// </summary>
        private static (string grupo, string sufixoQuantidade) _ObterGrupoItens(TipoEventoNotaFiscalEletronica eventoOid) {
            return eventoOid switch {
                TipoEventoNotaFiscalEletronica.ItemConsumoPessoal => ("gConsumo", "Consumo"),
                TipoEventoNotaFiscalEletronica.ItemImobilizado => ("gImobilizacao", "Imobilizado"),
                TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoFornecedor => ("gPerecimento", "Perecimento"),
                TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoAdquirente => ("gPerecimento", "Perecimento"),
                TipoEventoNotaFiscalEletronica.FornecimentoNaoRealizadoComPagamentoAntecipado => ("gItemNaoFornecido", "NaoFornecida"),
                _ => throw new ArgumentException($"Evento [{eventoOid}] sem itens.")
            };
        }

        /// <summary>
        /// This map and the description and group maps each throw ArgumentException for an unmapped
        /// type, so a new event type needs an entry in every one that applies.
        /// </summary>
        private static string _ObterCodigoEvento(TipoEventoNotaFiscalEletronica eventoOid) {
            return eventoOid switch {
                TipoEventoNotaFiscalEletronica.ItemConsumoPessoal => "211120",
                TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega => "112150",
                TipoEventoNotaFiscalEletronica.ItemImobilizado => "211130",
                TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoFornecedor => "112130",
                TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoAdquirente => "211124",
                TipoEventoNotaFiscalEletronica.FornecimentoNaoRealizadoComPagamentoAntecipado => "112140",
                _ => throw new ArgumentException($"Evento [{eventoOid}] inválido.")
            };
        }

        private static string _ObterDescricaoEvento(TipoEventoNotaFiscalEletronica eventoOid) {
            return eventoOid switch {
                TipoEventoNotaFiscalEletronica.ItemConsumoPessoal => "Destinacao de item para consumo pessoal",
                TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega => "Atualizacao da Data de Previsao de Entrega",
                TipoEventoNotaFiscalEletronica.ItemImobilizado => "Imobilizacao de Item",
                TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoFornecedor => "Perecimento, perda, roubo ou furto durante o transporte contratado pelo fornecedor",
                TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoAdquirente => "Perecimento, perda, roubo ou furto durante o transporte contratado pelo adquirente",
                TipoEventoNotaFiscalEletronica.FornecimentoNaoRealizadoComPagamentoAntecipado => "Fornecimento nao realizado com pagamento antecipado",
                _ => throw new ArgumentException($"Evento [{eventoOid}] inválido.")
            };
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator on any server culture; 12.5 gives
        /// 12.50.
        /// </summary>
        private static string _FormatarValor(decimal valor) => valor.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Retorno do componente: XML nfeResultMsg da SEFAZ. Outro texto (erro do componente) devolve nulo.
        /// </summary>
        internal static T _LerRetornoSefaz<T>(string retornoComponente) where T : class {
            // Blank text, or text not starting with '<' after leading spaces, returns null without
            // an attempt to deserialize.
            if (string.IsNullOrWhiteSpace(retornoComponente) || !retornoComponente.TrimStart().StartsWith("<"))
                return null;

            try {
                using var leitor = new StringReader(retornoComponente.Trim());
                // A malformed document, or a root that does not match T, makes XmlSerializer throw
                // InvalidOperationException, which is caught below and returned as null. Other
                // exceptions propagate.
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            } catch (InvalidOperationException) {
                return null;
            }
        }

        internal static DateTime? _ConverterDataHoraSefaz(string dataHora) {
            if (string.IsNullOrWhiteSpace(dataHora))
                return null;

            // DateTime keeps the clock time as written and drops the offset, so 10:15:00-03:00
            // keeps 10:15:00 rather than converting it. Unparseable text gives null.
            return DateTimeOffset.TryParse(dataHora, CultureInfo.InvariantCulture, DateTimeStyles.None, out var valor)
                    ? valor.DateTime
                    : null;
        }
    }
}
