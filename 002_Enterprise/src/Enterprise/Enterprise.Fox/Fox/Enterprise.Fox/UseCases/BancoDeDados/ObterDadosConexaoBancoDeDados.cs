/*
 * Reports database connection details to the caller. It combines the raw SqlDatabase entry of the
 * Enterprise section, read through RenretraIni, with the host, user and database name from
 * LerDadosBancoDoRenretraIni. These go into a private record under a success status, and any
 * exception, such as a failing read, comes back as an exception result instead.
 */
namespace Enterprise.Fox.UseCases.BancoDeDados;

public class ObterDadosConexaoBancoDeDados
{
    public ResultadoOperacaoFox Executar()
    {
        try
        {
            string? connectionString = Enterprise.Utils.RenretraIni.Ler("Enterprise", "SqlDatabase");
            Enterprise.DB.Utils.DadosBanco? dadosClasse = Enterprise.DB.Utils.LerDadosBancoDoRenretraIni._();
            DadosConexaoBancoDeDadosDll ret = new()
            {
                Host = dadosClasse.Host,
                Usuario = dadosClasse.Usuario,
                Banco = dadosClasse.Banco,
                ODBC = connectionString
            };
            return new ResultadoOperacaoFox
            {
                Status = StatusOperacao.SUCESSO,
                Erro = null,
                Resultado = ret
            };
        }
        catch (Exception ex)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }

    private record DadosConexaoBancoDeDadosDll
    {
        public string? Host { get; set; }
        public string? Usuario { get; set; }
        public string? Banco { get; set; }
        /// <summary>
        /// Carries the connection string exactly as read, not rebuilt from the fields above.
        /// </summary>
        public string? ODBC { get; set; }
    }
}
