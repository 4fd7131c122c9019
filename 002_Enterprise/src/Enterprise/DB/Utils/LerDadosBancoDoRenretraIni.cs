using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Utils;

namespace Enterprise.DB.Utils;

/// <summary>
/// Dados de acesso ao banco SQL Server.
/// </summary>
public class DadosBanco
{
    public string Host { get; set; }
    public string Usuario { get; set; }
    public string Senha { get; set; }
    public string Banco { get; set; }
}

/// <summary>
/// Lê os dados do banco da string ODBC em [Enterprise] SqlDatabase do Renretra.ini (modo DLL).
/// A senha (PWD) vem criptografada e é aberta por <see cref="CriptografiaRenretraIni"/>.
/// </summary>
public class LerDadosBancoDoRenretraIni
{
    public static DadosBanco _()
    {
        var stringOdbc = RenretraIni.Ler("Enterprise", "SqlDatabase");

        if (string.IsNullOrWhiteSpace(stringOdbc))
        {
            throw new Exception("Não foi possível ler [Enterprise] SqlDatabase do Renretra.ini.");
        }

        return _ConverterStringOdbc(stringOdbc);
    }

    public static DadosBanco _ConverterStringOdbc(string stringOdbc)
    {
        var partes = stringOdbc
            .Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2))
            .Where(p => p.Length == 2)
            .GroupBy(p => p[0].Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First()[1].Trim(), StringComparer.OrdinalIgnoreCase);

        string valor(params string[] chaves) =>
            chaves.Select(c => partes.TryGetValue(c, out var v) ? v : null).FirstOrDefault(v => v != null);

        var senha = valor("PWD", "Password");

        return new DadosBanco
        {
            Host = valor("SERVER", "Data Source"),
            Usuario = valor("UID", "User ID"),
            Senha = string.IsNullOrEmpty(senha) ? senha : CriptografiaRenretraIni.Descriptografar(senha),
            Banco = valor("DATABASE", "Initial Catalog")
        };
    }
}
