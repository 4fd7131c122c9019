/*
 * Static helpers for person communication records. They check category membership against fixed
 * oid lists, check e-mail format, look up category names and convert a record to
 * ComunicacaoOutput.
 */
using Enterprise.DB;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.Comunicacao.Helpers;

public static class ComunicacaoPessoaHelper
{
    public static readonly int[] CATEGORIAS_VALIDAS = { 1071, 1072, 1073, 1074, 1075, 1076, 32979, 34362, 39619 };

    /// <summary>
    /// Every oid in this list also appears in CATEGORIAS_VALIDAS.
    /// </summary>
    public static readonly int[] CATEGORIAS_EMAIL = { 1073, 32979, 34362 };

    public static bool EhCategoriaValida(int categoriaOid)
    {
        return CATEGORIAS_VALIDAS.Contains(categoriaOid);
    }

    public static bool EhCategoriaEmail(int categoriaOid)
    {
        return CATEGORIAS_EMAIL.Contains(categoriaOid);
    }

    public static bool ValidarFormatoEmail(string valor)
    {
        if (string.IsNullOrWhiteSpace(valor))
            return false;

        return System.Text.RegularExpressions.Regex.IsMatch(valor, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    public static string ObterNomeCategoria(int categoriaOid, EnterpriseDBContext dbContext)
    {
        var categoria = dbContext.Categorias.Where(c => c.Oid == categoriaOid).FirstOrDefault();

        // Falls back to the oid as text when no category row matches, so the result is never null.
        return categoria?.Nome ?? categoriaOid.ToString();
    }

    public static ComunicacaoOutput ConverterEmOutput(Models.Comunicacao comunicacao, int oidPessoa, EnterpriseDBContext dbContext)
    {
        string? categoriaNome = ObterNomeCategoria(comunicacao.CategoriaOid, dbContext);

        // No address oid is returned for the financial-area e-mail category or when the record
        // points at the default address.
        return new ComunicacaoOutput
        {
            Oid = comunicacao.Oid,
            PessoaOid = oidPessoa,
            CategoriaOid = comunicacao.CategoriaOid,
            CategoriaNome = categoriaNome,
            Valor = comunicacao.Valor,
            OidEndereco = comunicacao.CategoriaOid == CategoriasComunicacao.EMAIL_AREA_FINANCEIRA || comunicacao.EnderecoOid == EnderecoDefault.ENDERECO_PADRAO
                ? null
                : comunicacao.EnderecoOid
        };
    }
}
