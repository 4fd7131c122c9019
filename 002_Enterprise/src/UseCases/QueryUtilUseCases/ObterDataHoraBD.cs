/*
 * Returns the database server's current date and time, obtained from GETDATE() through a DateTime
 * output parameter on the caller's context, rather than the local clock. The value is parsed back
 * from its string form using the current culture.
 */
using System;
using System.Data;
using Enterprise.DB;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases
{
    public class ObterDataHoraBD: IObterDataHoraBD
    {
        public DateTime Executar(EnterpriseDBContext dbContext)
        {
                SqlParameter outputIdParam = new SqlParameter()
                {
                    ParameterName = "@dataHora",
                    DbType = DbType.DateTime,
                    Direction = ParameterDirection.Output,
                };
                dbContext.Database.ExecuteSqlRaw("SET @dataHora = GETDATE()", outputIdParam);
                return DateTime.Parse(outputIdParam.Value.ToString());
        }
    }
}
