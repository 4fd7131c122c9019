using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.MonitorImpressaoDanfe {
    public static partial class ChaveFilialMonitorImpressaoDanfe {
        /// <summary>
        /// Grava a chave única da filial. Retorna false quando a chave já existe
        /// (outro monitor em Modo Único já monitora a filial).
        /// </summary>
        public static bool Reservar(string filial, EnterpriseDBContext dbContext) {
            string descricao = ObterDescricao(filial);
            if (dbContext.ChavesUnicas.Any(c => c.Descricao == descricao)) {
                return false;
            }

            // O Oid segue o mesmo critério de GerarChaveUnica (maior Oid + 1); a chave é a Descricao.
            var chave = new ChaveUnica {
                Oid = dbContext.ChavesUnicas.Select(c => c.Oid).OrderByDescending(c => c).FirstOrDefault() + 1,
                Descricao = descricao
            };

            try {
                dbContext.ChavesUnicas.Add(chave);
                dbContext.SaveChanges();
                return true;
            }
            catch (DbUpdateException ex) when (ex.InnerException is SqlException sql
                && (sql.Number == ErroSqlViolacaoDeChavePrimaria || sql.Number == ErroSqlViolacaoDeIndiceUnico)) {
                // Outro monitor gravou a mesma chave entre a consulta e a gravação.
                dbContext.Entry(chave).State = EntityState.Detached;
                return false;
            }
        }
    }
}
