/*
 * Gets a new OID by running the stored procedure dbo.atualoid on a fresh context inside its own
 * transaction. It returns the int output parameter @novooid, read after the commit and parsed from
 * its string form.
 */
using System;
using System.Data;
using Enterprise.DB;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases
{
    public class GerarOidAtualOidProcedure
    {
        public int Executar(EnterpriseDBContext ctx)
        {
            using (EnterpriseDBContext dbContext = ctx.ObterNovo())
            {
                using (var transaction = dbContext.Database.BeginTransaction())
                {
                    SqlParameter outputIdParam = new SqlParameter()
                    {
                        ParameterName = "@novooid",
                        DbType = System.Data.DbType.Int32,
                        Direction = ParameterDirection.Output,
                    };
                    // The output parameter's Value is filled once ExecuteSqlRaw returns, so it can
                    // be read after Commit.
                    dbContext.Database.ExecuteSqlRaw("EXEC dbo.atualoid @novooid = @novooid OUTPUT", outputIdParam);
                    transaction.Commit();
                    return Int32.Parse(outputIdParam.Value.ToString());
                }
            }
        }
    }
}
