/*
 * Builds the SQL Server connection string and normalizes the server address. It collapses repeated
 * backslashes, merges or checks host and instance, rejects conflicting or empty parts, and appends
 * the port after a comma unless it is "1433".
 */
using System;
using System.Text.RegularExpressions;
using Enterprise.Utils;

namespace Enterprise.DB;

/// <summary>
/// Método utilizado para gerar a string de conexão baseado nas variáveis de ambiente 
/// </summary>
public static class ObterStringConexao
{
    public static string Obter(string host, string usuario, string senha, string porta, string banco, string instancia = null)
    {
        // The verbatim string keeps line breaks and indentation between the ';'-separated
        // key=value pairs, and each value is inserted as given.
        string stringConexao =
            $@"App=Enterprise;
                        Server={_ObterEnderecoServidor(host, porta, instancia)};
                        Database={banco};
                        User Id={usuario};
                        Password={senha};
                        TrustServerCertificate=true;
                        Persist Security Info=true";
        return stringConexao;
    }

    public static string _ObterEnderecoServidor(string host, string porta, string instancia = null)
    {
        // Runs of backslashes become one and null becomes "". The host loses trailing backslashes,
        // while the instance loses them on both ends, e.g. instance "\\INST\" becomes "INST".
        string hostNormalizado = Regex.Replace(host?.Trim() ?? string.Empty, @"\\+", @"\").TrimEnd('\\');
        string instanciaNormalizada = Regex.Replace(instancia?.Trim() ?? string.Empty, @"\\+", @"\").Trim('\\');

        if (!string.IsNullOrEmpty(instanciaNormalizada))
        {
            // After trimming, a backslash left inside the instance means a composite name such as
            // "A\B", which is rejected.
            if (instanciaNormalizada.Contains("\\"))
            {
                throw new ArgumentException("DB_INSTANCE deve conter somente o nome da instância, sem separadores.", nameof(instancia));
            }

            string sufixoInstancia = @"\" + instanciaNormalizada;
            if (hostNormalizado.EndsWith(sufixoInstancia, StringComparison.OrdinalIgnoreCase))
            {
                // The instance is compared case-insensitively, e.g. host "srv\inst" with instance
                // "INST" is stripped to "srv" before being rebuilt.
                hostNormalizado = hostNormalizado.Substring(0, hostNormalizado.Length - sufixoInstancia.Length);
            }
            else if (hostNormalizado.EndsWith(instanciaNormalizada, StringComparison.OrdinalIgnoreCase) &&
                     hostNormalizado.Length > instanciaNormalizada.Length &&
                     !hostNormalizado.Contains("\\"))
            {
                // Covers a host that ends with the instance name without a separator, e.g.
                // "srvINST" with "INST" becomes "srv".
                hostNormalizado = hostNormalizado.Substring(0, hostNormalizado.Length - instanciaNormalizada.Length);
            }
            else if (hostNormalizado.Contains("\\"))
            {
                // A host that already names a different instance, e.g. "srv\A" with instance "B",
                // is rejected.
                throw new ArgumentException("DB_HOST já contém uma instância diferente de DB_INSTANCE.", nameof(instancia));
            }

            hostNormalizado = hostNormalizado.TrimEnd('\\');

            if (string.IsNullOrWhiteSpace(hostNormalizado))
            {
                // For example, host "\INST" with instance "INST" strips to "" and is rejected.
                throw new ArgumentException("DB_HOST deve conter o endereço do servidor SQL.", nameof(host));
            }

            hostNormalizado = $@"{hostNormalizado}\{instanciaNormalizada}";
        }

        // The port is compared as a string, so any value other than exactly "1433" is appended,
        // e.g. "srv" with "1444" gives "srv,1444".
        if (porta != "1433")
        {
            return $@"{hostNormalizado},{porta}";
        }
        
        return $@"{hostNormalizado}";
    }
}
