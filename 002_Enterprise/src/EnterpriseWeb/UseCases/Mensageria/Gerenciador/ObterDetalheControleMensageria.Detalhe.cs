/*
 * Builds the read-only detail of one messaging control record: the control row, its event name,
 * fields parsed from the sent payload and the status history. Every query uses AsNoTracking, since
 * nothing is saved. Status texts and the cancel and reprocess flags come from
 * MensageriaControleUtils, so the screen rules live there. The method returns a result only with
 * SUCCESS; a missing record throws instead.
 */
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Mensageria.Gerenciador
{
    public partial class ObterDetalheControleMensageria
    {
        /// <summary>
        /// Monta o detalhe da mensagem (dados do controle, evento, destinatário/assunto/mensagem do payload)
        /// com o histórico de mudanças de status, do mais antigo ao mais novo.
        /// </summary>
        public ResultadoOperacao<DetalheControleMensageriaOutput?> _ContinuarAposValidacao(int id, EnterpriseDBContext dbContext)
        {
            // Single throws when no row, or more than one, has this id, so an earlier validation
            // must confirm the record exists.
            var controle = dbContext.ControleMensageria.AsNoTracking().Single(item => item.Id == id);
            // A missing event or a blank name shows as "--" in the output.
            string nomeEvento = dbContext.EventosMensagerias.AsNoTracking()
                .Where(evento => evento.Id == controle.IdEvento)
                .Select(evento => evento.Nome)
                .FirstOrDefault();

            // The raw Canal is passed so parsing can depend on the channel; it is trimmed and
            // upper-cased only for the output field.
            var payload = MensageriaControleUtils.ExtrairDetalhesPayload(controle.Canal, controle.PayloadEnvio);

            // The first ToList ends the database query, so the mapping that calls C# helpers runs
            // in memory. ThenBy on Id gives a fixed order when timestamps are equal. A null
            // CriadoEm becomes DateTime.MinValue, and null texts become empty strings.
            List<HistoricoControleMensageriaOutput> historico = dbContext.ControleMensageriaHistorico.AsNoTracking()
                .Where(item => item.IdControleMensageria == id)
                .OrderBy(item => item.CriadoEm)
                .ThenBy(item => item.Id)
                .ToList()
                .Select(item => new HistoricoControleMensageriaOutput
                {
                    CriadoEm = item.CriadoEm ?? DateTime.MinValue,
                    Status = MensageriaControleUtils.MapearStatusParaInterface(item.Status),
                    StatusDetalhado = MensageriaControleUtils.NormalizarStatusBanco(item.Status),
                    Observacao = item.Observacao ?? string.Empty,
                    RetornoRequisicao = item.RetornoRequisicao ?? string.Empty
                })
                .ToList();

            // Registro repeats the Id. The ?? fallbacks put empty strings instead of null into the
            // observation, payload and request-return fields.
            return new ResultadoOperacao<DetalheControleMensageriaOutput?>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new DetalheControleMensageriaOutput
                {
                    Id = controle.Id,
                    Registro = controle.Id,
                    Status = MensageriaControleUtils.MapearStatusParaInterface(controle.Status),
                    StatusDetalhado = MensageriaControleUtils.NormalizarStatusBanco(controle.Status),
                    Tentativas = controle.Tentativas,
                    Evento = string.IsNullOrWhiteSpace(nomeEvento) ? "--" : nomeEvento,
                    IdEvento = controle.IdEvento,
                    Canal = (controle.Canal ?? string.Empty).Trim().ToUpperInvariant(),
                    CriadoEm = controle.CriadoEm,
                    EnviadoEm = controle.EnviadoEm,
                    EntregueEm = controle.EntregueEm,
                    Observacao = controle.Observacao ?? string.Empty,
                    PayloadEnvio = controle.PayloadEnvio ?? string.Empty,
                    RetornoRequisicao = controle.RetornoRequisicao ?? string.Empty,
                    Destinatario = payload.Destinatario,
                    Assunto = payload.Assunto,
                    Mensagem = payload.Mensagem,
                    PodeCancelar = MensageriaControleUtils.PodeCancelar(controle.Status),
                    PodeReprocessar = MensageriaControleUtils.PodeReprocessar(controle.Status, controle.Canal),
                    Historico = historico
                }
            };
        }
    }
}
