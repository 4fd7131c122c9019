using Enterprise.DB;
using Enterprise.Models;
using System.Linq;

namespace Enterprise.UseCases.AtivoFixo;

/// <summary>
/// Estorno de um CIAP processado: desfaz o que ProcessarCiap gravou para o CIAP
/// (parcelas em ControleCreditoIcmsAtivoPermanenteItem, lançamentos "CI" em MovimentacaoAtivoFixo,
/// última parcela e baixa do bem) e volta o CIAP para "não processado", com histórico.
/// </summary>
public partial class EstornarCiap
{
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        var ciap = dbContext.ControleCreditoIcmsAtivoPermanente.First(p => p.Oid == input.CiapOid);

        var itensCiap = dbContext.ControleCreditoIcmsAtivoPermanenteItens
            .Where(p => p.CiapOid == ciap.Oid)
            .ToList();

        foreach (var item in itensCiap)
        {
            var itemAtivoFixo = dbContext.CadastroItensAtivoFixo
                .Where(p => p.CodigoFilial == ciap.CodigoFilial)
                .FirstOrDefault(p => p.CodigoPatrimonio.Trim() == item.CodigoPatrimonio.Trim());

            if (itemAtivoFixo is not null)
            {
                // Parcela apropriada: volta a última parcela do bem.
                if (item.NumeroParcela > 0 && itemAtivoFixo.UltimaParcelaCiap > 0)
                    itemAtivoFixo.UltimaParcelaCiap -= 1;

                // Linha de baixa (fim das parcelas ou baixa do bem no mês): desfaz a baixa do CIAP.
                if (!string.IsNullOrWhiteSpace(item.MotivoBaixa))
                    itemAtivoFixo.BaixaCiap = false;
            }

            dbContext.ControleCreditoIcmsAtivoPermanenteItens.Remove(item);
        }

        var movimentacoes = dbContext.MovimentacoesAtivoFixo
            .Where(p => p.CiapOid == ciap.Oid)
            .ToList();

        dbContext.MovimentacoesAtivoFixo.RemoveRange(movimentacoes);

        var estavaProcessado = ciap.Processado;

        ciap.Processado = false;
        ciap.DataHoraProcessamento = null;
        ciap.UsuarioOid = input.UsuarioOid;

        dbContext.ControleCreditoIcmsAtivoPermanenteHistorico.Add(
            new ControleCreditoIcmsAtivoPermanenteHistorico()
            {
                Periodo = ciap.MesAnoCalculo.HasValue ? ciap.MesAnoCalculo.Value.ToString("MM/yyyy") : string.Empty,
                CodigoFilial = ciap.CodigoFilial,
                CiapOid = ciap.Oid,
                Historico = input.Reprocessar
                    ? "Realizado o estorno do CIAP para reprocessamento pelo Gerenciador CIAP"
                    : "Realizado o estorno do CIAP pelo Gerenciador CIAP",
                AtualizadoEm = obterDataHoraBD.Executar(dbContext),
                UsuarioOid = input.UsuarioOid,
            });

        dbContext.SaveChanges();

        return new Output
        {
            Estornado = estavaProcessado || itensCiap.Count > 0 || movimentacoes.Count > 0
        };
    }
}
