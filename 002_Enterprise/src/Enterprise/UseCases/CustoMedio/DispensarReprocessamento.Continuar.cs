/*
 * Marks as dismissed the cost rejections of each given note that match its order number, type and
 * situation, and optionally its motive. Every updated row gets the same database timestamp,
 * history and user. A single SaveChanges runs after all notes are processed.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class DispensarReprocessamento : IDispensarReprocessamento
    {
        /// <summary>
        /// Marca as rejeições das notas informadas (na situação e, se informado, no motivo) como
        /// "dispensado recálculo", com o histórico, o usuário e a data/hora do banco.
        /// </summary>
        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            var dataHoraBD = obterDataHoraBD.Executar(dbContext);
            // Ends true as soon as any rejection of any note is updated. It stays false when
            // nothing matched, but SaveChanges still runs.
            var dispensou = false;

            foreach (var nota in input.NotasFiscais)
            {
                var rejeicoes = dbContext.RejeicoesCustoOnline
                    .Where(p => p.NumeroOrdem == nota.NumeroOrdem)
                    .Where(p => p.Tipo == nota.TipoNotaFiscal)
                    .Where(p => p.Situacao == nota.Situacao);

                // A motive code of zero means no motive filter, so every rejection of the note in
                // that situation is dismissed, whatever its motive.
                if ((int)nota.CodigoMotivo != 0)
                {
                    rejeicoes = rejeicoes.Where(p => p.CodigoMotivo == (int)nota.CodigoMotivo);
                }

                foreach (var rejeicao in rejeicoes.ToList())
                {
                    rejeicao.Situacao = SituacaoRejeicaoCustoOnline.DispensadoRecalculo;
                    rejeicao.Historico = input.Historico;
                    rejeicao.UsuarioOid = input.UsuarioOid;
                    rejeicao.Data = dataHoraBD;
                    dispensou = true;
                }
            }

            dbContext.SaveChanges();
            return new Output { Dispensou = dispensou };
        }
    }
}
