using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria;

public partial class DispararMensageria
{
    /// <summary>
    /// Registros de ControleMensageria a disparar: os que estão na fila (EM_FILA, inclusive os que ficaram
    /// na fila por reenvio inteligente) e os marcados para reprocessar (REPROCESSAR), do mais antigo ao
    /// mais novo, com os dados do evento de mensageria (tentativas e janela de silêncio) quando ele existe.
    /// </summary>
    private List<ControleMensageriaPendente> _ObterPendencias(EnterpriseDBContext dbContext)
    {
        // Left join. A control row with no matching event is still returned, with EventoEncontrado
        // false and null event fields, so _ProcessarItem can mark it ERRO_APLICACAO. Rows come
        // ordered by Id, so older pending rows are handled first. Rows are read untracked, and
        // each update re-reads its row under a lock.
        return (from controle in dbContext.ControleMensageria.AsNoTracking()
                join evento in dbContext.EventosMensagerias.AsNoTracking() on controle.IdEvento equals evento.Id into eventos
                from evento in eventos.DefaultIfEmpty()
                where controle.Status == _STATUS_EM_FILA || controle.Status == _STATUS_REPROCESSAR
                orderby controle.Id
                select new ControleMensageriaPendente
                {
                    Id = controle.Id,
                    OidUsuario = controle.OidUsuario,
                    Canal = controle.Canal,
                    PayloadEnvio = controle.PayloadEnvio,
                    PayloadEntradaItem = controle.PayloadEntradaItem,
                    Status = controle.Status,
                    Tentativas = controle.Tentativas,
                    IdEvento = evento != null ? evento.Id : (int?)null,
                    EventoEncontrado = evento != null,
                    MaximoTentativas = evento != null ? evento.MaximoTentativas : (int?)null,
                    HoraSilencioInicio = evento != null ? evento.HoraSilencioInicio : null,
                    HoraSilencioFim = evento != null ? evento.HoraSilencioFim : null
                }).ToList();
    }
}
