/*
 * Tests that the database can be reached and written. It makes sure a TesteConexaoEnterprise table
 * exists, inserts one row tagged with a random eight-character string, and returns that string on
 * success so the row can be found. An exception at any step, including connection or SQL failure,
 * comes back as an exception result.
 */
namespace Enterprise.Fox.UseCases.BancoDeDados;

public class TestarBancoDeDados
{
    public ResultadoOperacaoFox Executar()
    {
        try
        {
            string? hash = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8);
            Enterprise.DB.EnterpriseDBContext? dbContext = new Enterprise.DB.ObterDBContext().Obter();
            _CriarRegistroTesteNoBancoDeDados(dbContext, hash);
            return new ResultadoOperacaoFox
            {
                Status = StatusOperacao.SUCESSO,
                Erro = null,
                Resultado = hash
            };
        }
        catch (Exception ex)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }

    private void _CriarRegistroTesteNoBancoDeDados(Enterprise.DB.EnterpriseDBContext dbContext, string hash)
    {
        // The table is created only when it is absent, so repeated calls just add rows.
        string? sql = $@"
            IF NOT EXISTS (SELECT * FROM sysobjects WHERE name='TesteConexaoEnterprise' AND xtype='U')
            BEGIN
                CREATE TABLE TesteConexaoEnterprise (
                    Id INT IDENTITY(1,1) PRIMARY KEY,
                    Hash NVARCHAR(50) NOT NULL,
                    DataCriacao DATETIME NOT NULL DEFAULT GETDATE()
                );
            END;
            INSERT INTO TesteConexaoEnterprise (Hash) VALUES ('{hash}');            
        ";
        Enterprise.DB.ExecutarSQL.Executar(dbContext, sql);
    }
}
