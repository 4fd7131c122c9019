/*
 * Keeps the pool of reusable OIDs in REUTILIZAOID in step with UTILIZACAO_OID and topped up to a
 * minimum size. Executar runs the work only when UTILIZACAO_OID exists as a user table, and turns
 * any exception into an error result. _Executar first takes pool OIDs already flagged as used,
 * marks them used in UTILIZACAO_OID and removes them from the pool. It then tops the pool up with
 * unused OIDs and rebuilds fragmented pool indexes.
 */
using Enterprise.DB;
using Enterprise.Utils;
using System;
using System.Linq;

namespace Enterprise.UseCases.OidUseCases
{
    public class GerenciarReutilizacaoDeOids
    {
        public ResultadoOperacao<bool> Executar(EnterpriseDBContext dbContext, int quantidadeMinimaDeOIDs = 0)
        {
            try
            {
                // SYSOBJECTS type 'U' means a user table; without it nothing is done and the
                // result is success with Resultado false.
                bool existeTabela = ExecutarSQL.VerificarExisteRegistro("SELECT 1 FROM SYSOBJECTS WHERE NAME = 'UTILIZACAO_OID' AND TYPE = 'U'", dbContext);
                bool res = existeTabela && _Executar(dbContext, quantidadeMinimaDeOIDs);
                return new ResultadoOperacao<bool> { Resultado = res, Erro = null, Status = StatusOperacao.SUCESSO };
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        private bool _Executar(EnterpriseDBContext dbContext, int quantidadeMinimaDeOIDs)
        {
            TabelaTemporaria tbOidsUtilizados = new();
            // The update and the delete below both join this snapshot, so they act on the same set
            // of OIDs.
            tbOidsUtilizados.CriarTabelaViaSelect("TmpOidsUtilizados", "SELECT OID FROM REUTILIZAOID WHERE UTILIZADO = 1", dbContext);

            ExecutarSQL.Executar(dbContext, $@"UPDATE UTILIZACAO_OID SET UTILIZADO = 1 
                FROM UTILIZACAO_OID U
                 JOIN {tbOidsUtilizados.Nome} R ON R.OID = U.OID
                WHERE U.UTILIZADO = 0");

            // This runs after the update, so each used OID is recorded in UTILIZACAO_OID before it
            // leaves the pool.
            ExecutarSQL.Executar(dbContext, $@"DELETE R FROM REUTILIZAOID R 
                JOIN {tbOidsUtilizados.Nome} T ON T.OID = R.OID WHERE R.UTILIZADO = 1");

            tbOidsUtilizados.ExcluirTabela();

            // Zero or a negative value selects the default of 4,000,000.
            int QTDE_MIN = quantidadeMinimaDeOIDs > 0 ? quantidadeMinimaDeOIDs : 4_000_000;

            dynamic countOidsDisponiveis = ExecutarSQL.ReadAsDynamic("SELECT COUNT(1) AS CONTADOR FROM REUTILIZAOID WHERE UTILIZADO = 0", dbContext).FirstOrDefault();
            // Example: a minimum of 4,000,000 with 3,900,000 free gives TOP 100000, taking the
            // lowest unused OIDs that are not already in the pool.
            if (countOidsDisponiveis.CONTADOR < QTDE_MIN)
            {
                ExecutarSQL.Executar(dbContext, $@"INSERT INTO REUTILIZAOID(OID, UTILIZADO) 
                    SELECT TOP {QTDE_MIN - countOidsDisponiveis.CONTADOR} U.OID, U.UTILIZADO 
                    FROM UTILIZACAO_OID U
                    WHERE U.UTILIZADO = 0 AND NOT EXISTS(SELECT 1 FROM REUTILIZAOID R WHERE R.OID = U.OID)
                    ORDER BY U.OID");
            }

            // Lists pool indexes at 30% fragmentation or more, measured in SAMPLED mode.
            dynamic indexes = ExecutarSQL.ReadAsDynamic(@"SELECT QUOTENAME(I.NAME) AS NOMEINDICE 
                FROM SYS.DM_DB_INDEX_PHYSICAL_STATS(DB_ID(), OBJECT_ID('REUTILIZAOID'), NULL, NULL, 'SAMPLED') AS IPS
                    JOIN SYS.INDEXES I ON IPS.OBJECT_ID = I.OBJECT_ID AND IPS.INDEX_ID = I.INDEX_ID
                    JOIN SYS.TABLES T ON I.OBJECT_ID = T.OBJECT_ID
                WHERE T.NAME = 'REUTILIZAOID'
                AND IPS.AVG_FRAGMENTATION_IN_PERCENT >= 30
                AND I.TYPE_DESC IN ('CLUSTERED', 'NONCLUSTERED');", dbContext);
            foreach (var index in indexes)
            {
                ExecutarSQL.Executar(dbContext, string.Format("ALTER INDEX {0} ON REUTILIZAOID REBUILD;", index.NOMEINDICE));
            }

            return true;
        }
    }
}
