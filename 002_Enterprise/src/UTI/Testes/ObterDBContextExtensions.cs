/*
 * Returns a database context for tests. When the flag is set, it builds a SQL Server
 * EnterpriseDBContext from connection settings in an INI file; otherwise it uses the usual
 * ObterDBContext.Obter.
 */
using Enterprise.DB;
using Enterprise.Datasets;
using Enterprise.Services;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using System;

namespace Enterprise.DB.Utils
{
    public static class ObterDBContextExtensions
    {
        /// <summary>
        /// INI file and section used for the test connection. The Servidor, Usuario, Senha and
        /// BancoDados keys are read from that section.
        /// </summary>
        private const string nomeArquivoIni = @"C:\Trabalho\FrenteLojaSql\Comum\TestUnit\TesteUnit.ini";
        private const string secaoConexao = "Conexao";

        public static EnterpriseDBContext Obter(this ObterDBContext obterDBContext, bool testeUnitarioFox)
        {
            EnterpriseDBContext db;

            if (testeUnitarioFox)
            {
                var strConexao = ObterStringConexao.Obter(
                    LerArquivoIni.@_(secaoConexao, "Servidor", nomeArquivoIni),
                    LerArquivoIni.@_(secaoConexao, "Usuario", nomeArquivoIni),
                    LerArquivoIni.@_(secaoConexao, "Senha", nomeArquivoIni),
                    "1433",
                    LerArquivoIni.@_(secaoConexao, "BancoDados", nomeArquivoIni));

                var optionsBuilder = new DbContextOptionsBuilder<EnterpriseDBContext>();
                // Sensitive data logging lets EF Core include parameter values in logs and
                // exception messages.
                var options = optionsBuilder.UseSqlServer(strConexao).EnableDetailedErrors(true).EnableSensitiveDataLogging(true).Options;

                db = new EnterpriseDBContext(options).SetarStringConexao(strConexao);
                // A one-hour command timeout applies to every command this context runs.
                db.Database.SetCommandTimeout(TimeSpan.FromHours(1));
            }
            else
            {
                db = obterDBContext.Obter();
            }
            return db;
        }
    }
}
