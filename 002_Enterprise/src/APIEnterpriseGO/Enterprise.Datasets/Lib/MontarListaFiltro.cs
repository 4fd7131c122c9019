/*
 * Turns an IN or NOT IN filter into a comma-separated list of names read from the database. Each
 * public method fixes a table, the column to show and the column the filter values are matched
 * against, then hands them to ObterNomesTabela. That method returns an empty string for an
 * unfilled filter, builds the WHERE clause from the filter, runs the query through
 * ExecutarSQL.DictAsObject and joins the NOME values in the order the query returns them.
 * NomesDisponibilidadesProduto repeats those steps with a fixed extra condition, and NomesFiliais
 * picks its match column from the filter's value type.
 */
using Enterprise.DB;
using Enterprise.Oids;
using System.Collections.Generic;

namespace Enterprise.Datasets.Lib
{
    public static class MontarListaFiltro
    {
        private static string ObterNomesTabela<T>(
            EnterpriseDBContext dbContext,
            FiltroInNotIn<T> filtroInNotIn,
            string tabela,
            string colunaExibir,
            string colunaFiltrar)
        {
            // Returning early means no query runs for an unfilled filter, and callers get ""
            // rather than null.
            if (!filtroInNotIn.FiltroPreenchido())
            {
                return "";
            }

            string resultado = string.Empty;

            // Any Operador other than exactly "IN" takes the inverse clause, so a lower-case "in"
            // selects the inverse.
            string whereClause = filtroInNotIn.Operador == "IN"
                ? filtroInNotIn.ToSqlWhere(colunaFiltrar)
                : filtroInNotIn.ToSqlWhereInverso(colunaFiltrar);

            // The display expression is aliased NOME so that the loop below and the ORDER BY can
            // read it whatever expression was passed, e.g. FILIAL + ' - ' + LTRIM(RTRIM(NOME)).
            string sql = $"SELECT {colunaExibir} NOME FROM {tabela} WHERE {whereClause} ORDER BY NOME";

            var results = ExecutarSQL.DictAsObject(sql, dbContext);

            // Names are appended in query order, with ", " placed before every name after the
            // first: rows "Ana" and "Bia" give "Ana, Bia".
            foreach (Dictionary<string, object> row in results)
            {
                resultado += !string.IsNullOrEmpty(resultado)
                    ? ", " + row["NOME"]?.ToString()
                    : row["NOME"]?.ToString();
            }

            return resultado;
        }

        public static string NomesClientes<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "CLIENTE_R", "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesFornecedores<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "FORNECEDOR_R", "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesPessoas<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "PESSOA_R", "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesTpOs<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "TPO_R", "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesTpOsPorHierarquiaNumero<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            // Matches filter values against HIERARQUIANUMERO instead of OID, so the filter must
            // carry those numbers, while the same trimmed names are shown.
            return ObterNomesTabela(dbContext, filtroInNotIn, "TPO_R", "LTRIM(RTRIM(NOME))", "HIERARQUIANUMERO");
        }

        public static string NomesDisponibilidadesProduto<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            if (!filtroInNotIn.FiltroPreenchido())
            {
                return "";
            }

            string resultado = string.Empty;

            string whereClause = filtroInNotIn.Operador == "IN"
                ? filtroInNotIn.ToSqlWhere("OID")
                : filtroInNotIn.ToSqlWhereInverso("OID");

            // Besides the filter, only rows whose RSUPER equals
            // Oid.Categoria.DISPONIBILIDADE_DE_COMPRA are listed, and NOME is not trimmed here.
            string sql = $"SELECT NOME FROM CATEGORIA_R WHERE {whereClause} AND RSUPER = {Oid.Categoria.DISPONIBILIDADE_DE_COMPRA} ORDER BY NOME";

            var results = ExecutarSQL.DictAsObject(sql, dbContext);

            foreach (Dictionary<string, object> row in results)
            {
                resultado += !string.IsNullOrEmpty(resultado)
                    ? ", " + row["NOME"]?.ToString()
                    : row["NOME"]?.ToString();
            }

            return resultado;
        }

        public static string NomesFiliais<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn, bool concatenarCodigo = false)
        {
            // A string[] filter is matched on the FILIAL column; a filter of any other value type
            // is matched on OID.
            string colunaFiltrar = typeof(T) == typeof(string[]) ? "FILIAL" : "OID";

            if (concatenarCodigo)
            {
                // With concatenarCodigo, FILIAL is prefixed untrimmed, so a FILIAL of "01" with
                // NOME "  Centro " shows as "01 - Centro".
                return ObterNomesTabela(dbContext, filtroInNotIn, "FILIALCAD", "FILIAL + ' - ' + LTRIM(RTRIM(NOME))", colunaFiltrar);
            }

            return ObterNomesTabela(dbContext, filtroInNotIn, "FILIALCAD", "LTRIM(RTRIM(NOME))", colunaFiltrar);
        }

        public static string CodigosInternosProdutos<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            // Values are matched on CODPRO, but the trimmed CODINTERNO is what gets listed.
            return ObterNomesTabela(dbContext, filtroInNotIn, "PRODUTOCAD", "LTRIM(RTRIM(CODINTERNO))", "CODPRO");
        }

        public static string NomesVendedores<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "VENDEDOCAD", "LTRIM(RTRIM(NOME))", "CODVEND");
        }

        public static string NomesCompradores<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "COMPRADCAD", "LTRIM(RTRIM(NOME))", "CODCOMP");
        }

        public static string NomesClassesProdutos<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            // Product classes, and sales areas below, list the DESCR column rather than NOME.
            return ObterNomesTabela(dbContext, filtroInNotIn, "CLASSIFCAD", "LTRIM(RTRIM(DESCR))", "CLASPROD");
        }

        public static string NomesCidades<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "CIDADE_R", "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesAreasDeVendas<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "AreaVenCad", "LTRIM(RTRIM(DESCR))", "AREAVEND");
        }

        public static string NomesTabelaItem<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "ITEM_R", "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesDepositos<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "DEPFECHCAD", "LTRIM(RTRIM(NOME))", "DEPOSITO");
        }

        public static string NomesTransportadoras<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            return ObterNomesTabela(dbContext, filtroInNotIn, "TABTRANFAT", "LTRIM(RTRIM(NOME))", "CODTRAN");
        }

        public static string NomesOfertas<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            // Reads table ITEM, whereas NomesTabelaItem reads ITEM_R; both match on OID.
            return ObterNomesTabela(dbContext, filtroInNotIn, "ITEM",  "LTRIM(RTRIM(NOME))", "OID");
        }

        public static string NomesFontesReceita<T>(EnterpriseDBContext dbContext, FiltroInNotIn<T> filtroInNotIn)
        {
            // Matched on ID rather than OID.
            return ObterNomesTabela(dbContext, filtroInNotIn, "FONTERECEITA", "LTRIM(RTRIM(NOME))", "ID");
        }
    }
}
