using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public partial class IniciarImpressaoItemFilaDanfe
    {
        // Reserva a linha da fila: passa de pendente para reservado numa única instrução, só se ela
        // ainda estiver pendente. Se outro monitor já a reservou, nenhuma linha muda e Reservado = false.
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            int alteradas = dbContext.FilaImpressaoDanfe
                .Where(f => f.NumeroOrdem == input.NumOrd && (f.Status ?? SituacaoItemFila.Pendente) == SituacaoItemFila.Pendente)
                .ExecuteUpdate(s => s.SetProperty(f => f.Status, (int?)SituacaoItemFila.Reservado));

            return new Output { Reservado = alteradas > 0 };
        }
    }
}
