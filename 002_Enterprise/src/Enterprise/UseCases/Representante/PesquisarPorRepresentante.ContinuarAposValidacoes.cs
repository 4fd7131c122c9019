/*
 * Lists representatives read without change tracking, narrowed by an optional code prefix and an
 * optional name fragment, sorted by name and projected to four fields. Both filters apply together
 * when both are given. The result is always a success, holding an empty list when nothing matches.
 */
using System.Linq;
using Enterprise.Application.ContextoRepresentante.Inputs;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Representante
{
    public partial class PesquisarPorRepresentante
    {
        /// <summary>
        /// Lista os representantes (REPRESECAD) pelo código (início) e pelo nome (parte), ordenados pelo nome
        /// </summary>
        private ResultadoOperacao<ListarRepresentanteOutput> _ContinuarAposValidacoes(RepresentanteInput filtros, EnterpriseDBContext dbContext)
        {
            // Trimming comes before the emptiness checks, so a filter of only spaces adds no
            // condition, and a Codrep of "  12 " keeps codes starting with "12".
            var codigo = filtros.Codrep?.Trim();
            var nome = filtros.Nome?.Trim();

            var query = dbContext.Representantes.AsNoTracking();

            if (!string.IsNullOrEmpty(codigo)) { query = query.Where(r => r.Codigo.StartsWith(codigo)); }
            if (!string.IsNullOrEmpty(nome)) { query = query.Where(r => r.Nome.Contains(nome)); }

            var representantes = query
                .OrderBy(r => r.Nome)
                .Select(r => new RepresentanteOutput
                {
                    Codrep = r.Codigo,
                    Nome = r.Nome,
                    Cgc = r.Cgc,
                    Oid = r.Oid
                })
                .ToList();

            return ResultadoOperacao<ListarRepresentanteOutput>.Sucesso(new ListarRepresentanteOutput { Representantes = representantes });
        }
    }
}
