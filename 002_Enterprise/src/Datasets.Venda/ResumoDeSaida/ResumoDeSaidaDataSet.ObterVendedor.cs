/*
 * Reads the vendor register, limited to the codes in Vendedores when that filter is set, and maps
 * each row to an ObjetoVendedor.
 */
using Enterprise.DB;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet
{
    private List<ObjetoVendedor> ObterVendedor()
    {
        var querySql = "SELECT CODVEND, NOME, CODGER, AREAVEND, TIPOCOMI, PERCCOMIND FROM VENDEDOCAD";

        if (FiltroDefinido(Vendedores))
        {
            // The WHERE keyword is added here, so ToSqlWhere supplies only the condition on
            // CODVEND.
            querySql += $" WHERE {Vendedores.ToSqlWhere("CODVEND")} ";
        }

        var dadosVendedoCad = ExecutarSQL.DictAsObject(querySql, dbContext)
            .Select(row => new ObjetoVendedor
            {
                CodVend = GetStringValue(row, "CODVEND"),
                Nome = GetStringValue(row, "NOME"),
                CodGer = GetStringValue(row, "CODGER"),
                AreaVend = GetIntValue(row, "AREAVEND"),
                TipoComi = GetStringValue(row, "TIPOCOMI"),
                Perccomid = GetStringValue(row, "PERCCOMIND")
            }).ToList();

        return dadosVendedoCad;
    }
}
