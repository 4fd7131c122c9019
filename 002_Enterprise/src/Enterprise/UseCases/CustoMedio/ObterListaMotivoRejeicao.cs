/*
 * Reads all rows of the context's MotivosRejeicaoCustoMedio set as Id/Motivo pairs ordered by Id
 * and returns them wrapped in a success result. Any exception raised while querying is handed to
 * ObterResultadoOperacaoParaExcecao rather than propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.CustoMedio
{
    public class ObterListaMotivoRejeicao : IObterListaMotivoRejeicao
    {
        public ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                Output output = _ContinuarAposValidacoes(dbContext);
                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static Output _ContinuarAposValidacoes(EnterpriseDBContext dbContext)
        {
            // Select and OrderBy come before ToList, so only Id and Motivo are read. An empty
            // table gives an empty list, not null.
            var motivos = dbContext.MotivosRejeicaoCustoMedio
                .Select(p => new OutputItem
                {
                    Id = p.Id,
                    Motivo = p.Motivo,
                })
                .OrderBy(p => p.Id)
                .ToList();

            var output = new Output
            {
                Motivos = motivos,
            };
            return output;
        }

        public record Output
        {
            /// <summary>
            /// Holds the items in ascending Id order, as built by the query above.
            /// </summary>
            public List<OutputItem> Motivos { get; set; }
        }

        public record OutputItem
        {
            public int Id { get; set; }
            public string Motivo { get; set; }
        }
    }
}
