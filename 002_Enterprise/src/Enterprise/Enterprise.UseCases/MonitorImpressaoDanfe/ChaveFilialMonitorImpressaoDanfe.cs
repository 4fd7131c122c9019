using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;

namespace Enterprise.UseCases.MonitorImpressaoDanfe {
    /// <summary>
    /// "Chave única" de filial para a reserva de monitoramento de DANFE.
    ///
    /// Cada filial reservada tem uma chave única com Descricao no formato ##MONITORIMPDANFE##NNNN
    /// (NNNN = código da filial, sem espaços nas pontas). Liberar exclui a chave.
    /// </summary>
    public static partial class ChaveFilialMonitorImpressaoDanfe {
        public const string Prefixo = "##MONITORIMPDANFE##";
        private const int ErroSqlViolacaoDeChavePrimaria = 2627;
        private const int ErroSqlViolacaoDeIndiceUnico = 2601;

        public static List<string> NormalizarFiliais(IEnumerable<string>? filiais) {
            // Blank entries are dropped and the rest are trimmed before Distinct, so " 0001" and
            // "0001" become one filial. Distinct is case-sensitive.
            return (filiais ?? new List<string>())
                .Where(f => !string.IsNullOrWhiteSpace(f))
                .Select(f => f.Trim())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Example: " 0001 " becomes "##MONITORIMPDANFE##0001". This must match the Descricao
        /// written when the key was reserved.
        /// </summary>
        public static string ObterDescricao(string filial) => Prefixo + (filial ?? string.Empty).Trim();

        /// <summary>
        /// Remove a chave única da filial informada.
        /// </summary>
        public static void Liberar(string filial, EnterpriseDBContext dbContext) {
            string descricao = ObterDescricao(filial);
            // ExecuteDelete runs at once against the database, outside the change tracker.
            // Matching no rows is a no-op.
            dbContext.ChavesUnicas
                .Where(c => c.Descricao == descricao)
                .ExecuteDelete();
        }
    }
}
