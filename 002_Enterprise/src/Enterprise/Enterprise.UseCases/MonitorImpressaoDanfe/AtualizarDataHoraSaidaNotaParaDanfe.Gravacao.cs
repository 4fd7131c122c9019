using System;
using System.Linq;
using Enterprise.DB;

namespace Enterprise.UseCases.MonitorImpressaoDanfe {
    public partial class AtualizarDataHoraSaidaNotaParaDanfe
    {
        // Grava a data e hora de saída no complemento da nota (ComplNFFat.DtSai) quando a data de saída
        // ainda não tem hora, e registra a alteração no histórico do pedido. Sem complemento, ou com a
        // hora já preenchida, nada muda.
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var complemento = dbContext.ComplementoNotaFiscalFaturamento
                .FirstOrDefault(c => c.NumeroDeOrdem == input.NumOrd);

            if (complemento is null || !_HoraDeSaidaEstaZerada(complemento.DataSaida))
            {
                return new Output { Alterou = false };
            }

            DateTime dataHora = _ObterDataHoraDeSaida(complemento.DataSaida, dbContext);
            complemento.DataSaida = dataHora;
            dbContext.SaveChanges();

            _GravarHistoricoDoPedido(input, dataHora, dbContext);

            return new Output { Alterou = true };
        }
    }
}
