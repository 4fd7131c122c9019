using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Conversores
{
    using Enterprise.Models;

    /// <summary>
    /// Nome e código de itens (pessoas, situações, moedas, formas de pagar, portadores...) lidos só da tabela ITEM,
    /// para preencher as descrições das contas e documentos sem incluir cada navegação (a inclusão de uma navegação
    /// do tipo Item junta todas as tabelas derivadas de Item na mesma consulta).
    /// </summary>
    public static class NomesDeItens
    {
        public static Dictionary<int, (string Nome, string Codigo)> Obter(IEnumerable<int> oids, EnterpriseDBContext dbContext)
        {
            var lista = oids.Where(o => o > 7).Distinct().ToList();
            if (lista.Count == 0)
            {
                return new Dictionary<int, (string Nome, string Codigo)>();
            }

            return dbContext.Set<Item>()
                .AsNoTracking()
                .Where(i => lista.Contains(i.Oid))
                .Select(i => new { i.Oid, i.Nome, i.Codigo })
                .ToList()
                .ToDictionary(i => i.Oid, i => (i.Nome?.TrimEnd(), i.Codigo?.TrimEnd()));
        }

        public static string Nome(this Dictionary<int, (string Nome, string Codigo)> nomes, int oid) => nomes.TryGetValue(oid, out var n) ? n.Nome : null;

        public static string Codigo(this Dictionary<int, (string Nome, string Codigo)> nomes, int oid) => nomes.TryGetValue(oid, out var n) ? n.Codigo : null;

        /// <summary>TPOs dos documentos (hierarquia e código reduzido), carregados à parte.</summary>
        public static Dictionary<int, TPO> ObterTpos(IEnumerable<int> oids, EnterpriseDBContext dbContext)
        {
            var lista = oids.Where(o => o > 7).Distinct().ToList();
            return lista.Count == 0
                ? new Dictionary<int, TPO>()
                : dbContext.TPOs.AsNoTracking().Where(t => lista.Contains(t.Oid)).ToList().ToDictionary(t => t.Oid);
        }
    }
}
