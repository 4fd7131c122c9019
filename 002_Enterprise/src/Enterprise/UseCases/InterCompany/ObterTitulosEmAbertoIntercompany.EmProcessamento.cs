using Enterprise.Models;
using Enterprise.UseCases.InterCompany.Contratos;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Enterprise.UseCases.InterCompany
{
    public partial class ObterTitulosEmAbertoIntercompany
    {
        // Documentos de origem (a receber e a pagar) dos títulos que já têm um agendamento de liquidação
        // na fila de processamento: ficam fora da lista de títulos em aberto até o agendamento ser processado.
        // O detalhe do título agendado é o JsonDetalheTitulo do agendamento (um título ou uma lista de títulos).
        protected (IList<int> idsDocumentosAReceber, IList<int> idsDocumentosAPagar) _ObterListaDocumentosEmProcessamento()
        {
            var idsReceber = new List<int>();
            var idsPagar = new List<int>();

            var detalhes = _dbContextIntercompany.AgendamentosIntercompany
                .AsNoTracking()
                .Where(a => a.Status == AgendamentoIntercompanyStatus.NaFilaDeProcessamento)
                .Select(a => a.JsonDetalheTitulo)
                .ToList();

            foreach (var titulo in detalhes.SelectMany(_LerTitulos))
            {
                if (titulo.DocumentoDeOrigemAReceberOid > 0) idsReceber.Add(titulo.DocumentoDeOrigemAReceberOid);
                if (titulo.DocumentoDeOrigemAPagarOid > 0) idsPagar.Add(titulo.DocumentoDeOrigemAPagarOid);
            }

            return (idsReceber.Distinct().ToList(), idsPagar.Distinct().ToList());
        }

        private static IEnumerable<TituloEmAbertoIntercompanyOutput> _LerTitulos(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return Enumerable.Empty<TituloEmAbertoIntercompanyOutput>();

            var opcoes = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            try
            {
                return json.TrimStart().StartsWith("[")
                    ? JsonSerializer.Deserialize<List<TituloEmAbertoIntercompanyOutput>>(json, opcoes) ?? new List<TituloEmAbertoIntercompanyOutput>()
                    : new[] { JsonSerializer.Deserialize<TituloEmAbertoIntercompanyOutput>(json, opcoes) }.Where(t => t != null);
            }
            catch (JsonException)
            {
                return Enumerable.Empty<TituloEmAbertoIntercompanyOutput>();
            }
        }
    }
}
