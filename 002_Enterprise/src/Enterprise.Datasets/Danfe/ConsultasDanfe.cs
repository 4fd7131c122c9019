/*
 * Looks up fiscal-note data by order number (NumOrd) for DANFE generation. Most lookups try the
 * outgoing-note (saída) tables first and fall back to the incoming-note (entrada) tables when the
 * outgoing lookup yields null, through SaidaSenaoEntrada. Table names are chosen from a
 * saída/entrada flag or constants and spliced into raw SQL. The order number always travels as the
 * @numOrd parameter built by ParametrosDaNota.
 */
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Enterprise.Datasets.Danfe;

public static class ConsultasDanfe
{
    private const string TabelaDeDadosDaNota = "DadosNotaNFE";
    private const string TabelaDeItensDoDanfe = "DadosItemNFE";

    private const string OrdenacaoPorLocalizacao = "L";
    private const string OrdenacaoPorDescricao = "D";
    private const string OrdenacaoPorCodigo = "C";

    /// <summary>
    /// "L" sorts by the stock alias's Localiz, "D" by xProd and "C" by cProd. Any other value,
    /// including null, falls back to nItem.
    /// </summary>
    public static string ColunaDeOrdenacaoDosItens(string ordenacao, string aliasDosDados, string aliasDoEstoque) => ordenacao switch
    {
        OrdenacaoPorLocalizacao => $"{aliasDoEstoque}.Localiz",
        OrdenacaoPorDescricao => $"{aliasDosDados}.xProd",
        OrdenacaoPorCodigo => $"{aliasDosDados}.cProd",
        _ => $"{aliasDosDados}.nItem"
    };

    /// <summary>
    /// The entry delegate runs only when the exit delegate returns null, so exit lookups must
    /// signal "not found" with null rather than false or 0.
    /// </summary>
    public static T SaidaSenaoEntrada<T>(Func<T> daSaida, Func<T> daEntrada) => daSaida.Invoke() ?? daEntrada.Invoke();

    public static bool NotaEhDeSaida(EnterpriseDBContext dbContext, int numeroOrdem) => dbContext.NotasFiscaisSaidas.AsNoTracking().Any(n => n.NumeroOrdem == numeroOrdem);

    /// <summary>
    /// An outgoing match becomes true and no match becomes null, so a false outgoing result falls
    /// through to the incoming check.
    /// </summary>
    public static bool NotaExiste(EnterpriseDBContext dbContext, int numeroOrdem) => SaidaSenaoEntrada(() => NotaEhDeSaida(dbContext, numeroOrdem) ? (bool?) true : null,
        () => dbContext.NotasFiscaisEntradas.AsNoTracking().Any(n => n.NumeroOrdem == numeroOrdem)).GetValueOrDefault();

    public static NotaDoDanfe? ObterNota(EnterpriseDBContext dbContext, int numeroOrdem) => SaidaSenaoEntrada(() =>
    {
        var consulta = dbContext.NotasFiscaisSaidas.AsNoTracking().Where(n => n.NumeroOrdem == numeroOrdem)
            .Select(n => new { n.NumeroNota, n.CodigoFilial, n.TPO }).FirstOrDefault();

        return consulta is null ? null : new NotaDoDanfe(consulta.NumeroNota?.Trim(), consulta.CodigoFilial?.Trim(), consulta.TPO?.Trim());
    },
        () =>
        {
            var consulta = dbContext.NotasFiscaisEntradas.AsNoTracking().Where(n => n.NumeroOrdem == numeroOrdem)
                .Select(n => new { n.NumeroNota, n.CodigoFilial, n.TPO }).FirstOrDefault();

            return consulta is null ? null : new NotaDoDanfe(consulta.NumeroNota?.Trim(), consulta.CodigoFilial?.Trim(), consulta.TPO?.Trim());
        });

    public record NotaDoDanfe(string NumeroNota, string CodigoFilial, string Tpo);

    /// <summary>
    /// A missing outgoing row or a pedido number not above zero counts as absent, so NFEntraCad is
    /// tried. The interpolated SqlQuery sends numeroOrdem as a parameter. If neither table yields a
    /// value, the result is 0.
    /// </summary>
    public static int ObterNumeroDoPedidoParaHistorico(EnterpriseDBContext dbContext, int numeroOrdem) => SaidaSenaoEntrada(() =>
    {
        var numeroPedido = dbContext.NotasFiscaisSaidas.AsNoTracking().Where(n => n.NumeroOrdem == numeroOrdem).Select(n => n.NumeroPedido).FirstOrDefault();

        return numeroPedido > 0 ? (int?) numeroPedido : null;
    },
        () => dbContext.Database.SqlQuery<int?>($"SELECT TOP 1 NumPed AS Value FROM NFEntraCad WHERE NumOrd = {numeroOrdem}").AsEnumerable().FirstOrDefault()).GetValueOrDefault();

    public static string TabelaDaNota(bool notaDeSaida) => notaDeSaida ? "NFSaidaCad" : "NFEntraCad";
    public static string TabelaDoComplementoDaNota(bool notaDeSaida) => notaDeSaida ? "ComplementoNFSaida" : "ComplementoNFEntra";
    public static string TabelaDosItensDaNota(bool notaDeSaida) => notaDeSaida ? "ItNFSaiCad" : "ItNFEntCad";

    public static int ContarDadosDaNota(EnterpriseDBContext dbContext, int numeroOrdem) => Contar(TabelaDeDadosDaNota, dbContext, numeroOrdem);
    public static int ContarItensDoDanfe(EnterpriseDBContext dbContext, int numeroOrdem) => Contar(TabelaDeItensDoDanfe, dbContext, numeroOrdem);

    public static decimal ObterNumeroDoPedido(EnterpriseDBContext dbContext, int numeroOrdem)
    {
        // Checking existence first makes a missing outgoing note return null, so the incoming
        // table is queried. An existing outgoing note with a NULL NumPed returns 0, which stops
        // the fallback.
        return SaidaSenaoEntrada(() => NotaEhDeSaida(dbContext, numeroOrdem)
            ? ObterNumeroDoPedidoDaTabela(TabelaDaNota(true))
            : null,
            () => ObterNumeroDoPedidoDaTabela(TabelaDaNota(false))).GetValueOrDefault();

        decimal? ObterNumeroDoPedidoDaTabela(string tabela)
        {
            var numeroDoPedidoOuNada = ExecutarSQL.RetornarEscalar($"SELECT NumPed FROM {tabela} WHERE NumOrd = @numOrd", dbContext, ParametrosDaNota(numeroOrdem));
            // Both no row (null) and a NULL column (DBNull) become 0.
            return (numeroDoPedidoOuNada is null || numeroDoPedidoOuNada is DBNull) ? 0 : Convert.ToDecimal(numeroDoPedidoOuNada);
        }
    }

    public static List<ParametroSQL> ParametrosDaNota(int numeroOrdem) => new()
    {
        ParametroSQL.Criar("@numOrd", numeroOrdem)
    };

    /// <summary>
    /// The table name is interpolated into the SQL text, so callers pass only the two constant
    /// table names.
    /// </summary>
    private static int Contar(string tabela, EnterpriseDBContext dbContext, int numeroOrdem) =>
        Convert.ToInt32(ExecutarSQL.RetornarEscalar($"SELECT COUNT(*) FROM {tabela} WHERE NumOrd = @numOrd", dbContext, ParametrosDaNota(numeroOrdem)));
}
