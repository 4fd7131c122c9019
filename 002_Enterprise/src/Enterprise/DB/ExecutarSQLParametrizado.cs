/*
 * Builds SQL text and parameter lists. ParametroSQL pairs a name with a value, and the list
 * extension Add returns the list so calls can be chained. The list can then be rendered as a log
 * block or as DECLARE lines, with SqlHelper supplying the value formatting and the SQL Server
 * type. The string and StringBuilder helpers append lines and AND conditions, skipping empty
 * input.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Enterprise.Logging;

namespace Enterprise.DB;

/// <summary>
/// Parâmetro tipado para execução de SQL.
/// Nomes devem seguir o padrão SQL com '@'.
/// </summary>
public class ParametroSQL
{
    public string Nome { get; set; } = default!;
    public object? Valor { get; set; }

    public static ParametroSQL Criar(string nomeParametro, object? valorParametro)
    {
        return new ParametroSQL
        {
            Nome = nomeParametro,
            Valor = valorParametro
        };
    }
}

public static class ExecutarSQLExtensions
{
    public static List<ParametroSQL> Add(this List<ParametroSQL> lista, string nomeParametro, object? valorParametro)
    {
        lista.Add(new ParametroSQL
        {
            Nome = nomeParametro,
            Valor = valorParametro
        });
        return lista;
    }

    public static string MontarParametrosLog(this List<ParametroSQL>? parametrosSql)
    {
        string texto = "";

        if (parametrosSql != null)
        {
            foreach (var param in parametrosSql)
            {
                // The newline is added only once texto is non-empty, so two parameters give "-> @a
                // = <value>" and "-> @b = <value>" on separate lines with no leading break.
                texto += (texto == "" ? "" : Environment.NewLine) + "-> " + param.Nome + " = " + SqlHelper.FormatarValorSql(param.Valor);
            }

            // A null or empty list returns "" with no header, so callers can append the result
            // unconditionally.
            if (texto != "")
            {
                texto = Environment.NewLine + "PARAMETROS: " + Environment.NewLine + texto;
            }
        }

        return texto;
    }

    public static string MontarDeclaracaoParametros(this List<ParametroSQL>? parametrosSql)
    {
        string texto = "";

        if (parametrosSql != null)
        {
            foreach (var param in parametrosSql)
            {
                // Each parameter becomes one "DECLARE @name <type> = <value>" line, and a null or
                // empty list yields "".
                texto += (texto == "" ? "" : Environment.NewLine) + $"DECLARE {param.Nome} {SqlHelper.ObterTipoValorSqlServer(param.Valor)} = " + SqlHelper.FormatarValorSql(param.Valor);
            }
        }

        return texto;
    }

    public static string Adicionar(this string value, string texto)
    {
        // An empty texto leaves value unchanged, and the newline is used only when value already
        // has text, so "".Adicionar("A") gives "A" and "A".Adicionar("B") gives "A", newline, "B".
        if (!string.IsNullOrEmpty(texto))
        {
            value += (!string.IsNullOrEmpty(value) ? Environment.NewLine : "") + texto;
        }

        return value;
    }

    public static string InserirNoInicioMantendoIdentacao(this string value, string palavraParaIncluir)
    {
        // When there is no token to prefix, or nothing to insert, the word is simply concatenated
        // in front.
        if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(palavraParaIncluir))
        {
            return palavraParaIncluir + value;
        }
        // Without the Multiline option, ^ matches only at the start of the string, so only the
        // first token is prefixed and its indentation is kept, e.g. "   x = 1" with "AND " gives "
        // AND x = 1".
        string pattern = @"^(\s*)(\S+)";
        string replacement = "$1" + palavraParaIncluir + "$2";
        string result = System.Text.RegularExpressions.Regex.Replace(value, pattern, replacement);

        return result;
    }

    public static string AdicionarAnd(this string value, string texto, bool mesmaLinha = false)
    {
        if (!string.IsNullOrWhiteSpace(texto))
        {
            // On the same line, a space is added only if value doesn't already end with one, e.g.
            // "a = 1".AdicionarAnd("b = 2", true) gives "a = 1 AND b = 2".
            value += (mesmaLinha ? (value?[value.Length - 1] == ' ' ? "" : " ") : Environment.NewLine) + "AND " + texto;
        }

        return value;
    }

    public static string Concatenar(this string value, string texto)
    {
        value += texto;

        return value;
    }
    
    public static System.Text.StringBuilder AddSql(this System.Text.StringBuilder strBuilder, string textoSql, bool mesmaLinha = false)
    {
        // Null or empty text is skipped, but whitespace-only text is still appended, unlike
        // AddAndSql.
        if (!string.IsNullOrEmpty(textoSql))
        {
            if (mesmaLinha)
            {
                strBuilder.Append(textoSql);
            }
            else
            {
                strBuilder.AppendLine(textoSql);
            }
        }

        return strBuilder;
    }

    public static System.Text.StringBuilder AddAndSql(this System.Text.StringBuilder strBuilder, string textoSql, bool mesmaLinha = false)
    {
        if (!string.IsNullOrWhiteSpace(textoSql))
        {
            if (mesmaLinha)
            {
                // Reads the builder's last character so that exactly one space separates it from
                // "AND".
                strBuilder.Append((strBuilder.ToString(strBuilder.Length - 1, 1) != " " ? " " : "") + "AND " + textoSql);
            }
            else
            {
                strBuilder.AppendLine("AND " + textoSql);
            }
        }

        return strBuilder;
    }
}
