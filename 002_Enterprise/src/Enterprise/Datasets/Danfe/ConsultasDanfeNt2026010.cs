using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Datasets.Danfe;

public static class ConsultasDanfeNt2026010
{
    private const string TabelaDeDadosDaNota = "DadosNotaNFE";
    private const string TabelaDeItensDoDanfe = "DadosItemNFE";
    private const string TabelaDeTributosDaNota = "DadosNotaTributos";
    /// <summary>
    /// Colunas de tributos (CBS, IBS e Imposto Seletivo) do item, lidas da junção `t`.
    /// </summary>
    public const string ColunasDosTributosDoItem =
        "t.NumOrd AS NumOrdTributos, " +
        "t.cClassTribCBSIBS, " +
        "t.vBCCBSIBS, " +
        "t.pIBSUF, " +
        "t.vIBSUF, " +
        "t.pIBSMun, " +
        "t.vIBSMun, " +
        "t.pCBS, " +
        "t.vCBS, " +
        "t.pAliqEfetUF, " +
        "t.pAliqEfetMun, " +
        "t.pAliqEfetCBS, " +
        "t.vBCIS, " +
        "t.pIS, " +
        "t.vIS";
    /// <summary>
    /// Monta o `OUTER APPLY` que associa a primeira linha de tributos de um item
    /// à consulta de itens do DANFE.
    /// </summary>
    public static string JuncaoDosTributosDoItem(string aliasDoItem) =>
        $"OUTER APPLY (SELECT TOP 1 * FROM DadosItemTributos x WHERE x.NumOrd = {aliasDoItem}.NumOrd AND x.NItem = {aliasDoItem}.nItem ORDER BY x.ID) t";
    /// <summary>
    /// Códigos de ordenação dos itens do DANFE.
    /// </summary>
    private const string OrdenacaoPorLocalizacao = "L";
    /// <summary>
    /// Sorting by location reads the stock alias, so the caller's query must join that table.
    /// </summary>
    private const string OrdenacaoPorDescricao = "D";
    private const string OrdenacaoPorCodigo = "C";
    /// <summary>
    /// Traduz a letra de ordenação para a coluna SQL correspondente.
    /// Sem letra conhecida, ordena pelo número do item.
    /// </summary>
    public static string ColunaDeOrdenacaoDosItens(string ordenacao, string aliasDosDados, string aliasDoEstoque) =>
        ordenacao switch
        {
            OrdenacaoPorLocalizacao => $"{aliasDoEstoque}.Localiz",
            OrdenacaoPorDescricao => $"{aliasDosDados}.xProd",
            OrdenacaoPorCodigo => $"{aliasDosDados}.cProd",
            _ => $"{aliasDosDados}.nItem"
        };

    /// <summary>
    /// Consulta primeiro a saída e, quando não há resultado, a entrada.
    /// </summary>
    public static T? SaidaSenaoEntrada<T>(Func<T?> daSaida, Func<T?> daEntrada) =>
        daSaida() ?? daEntrada();

    /// <summary>
    /// AsNoTracking suits these read-only checks and keeps nothing in the context.
    /// </summary>
    public static bool NotaEhDeSaida(EnterpriseDBContext dbContext, int numeroOrdem) =>
        dbContext.NotasFiscaisSaidas
            .AsNoTracking()
            .Any(n => n.NumeroOrdem == numeroOrdem);

    /// <summary>
    /// A missing exit note must become null, not false. The `??` in SaidaSenaoEntrada stops at
    /// false, so the entry table would never be queried.
    /// </summary>
    public static bool NotaExiste(EnterpriseDBContext dbContext, int numeroOrdem) =>
        SaidaSenaoEntrada(
                () => NotaEhDeSaida(dbContext, numeroOrdem) ? (bool?)true : null,
                () => dbContext.NotasFiscaisEntradas.AsNoTracking().Any(n => n.NumeroOrdem == numeroOrdem))
            .GetValueOrDefault();

    public static NotaDoDanfe? ObterNota(EnterpriseDBContext dbContext, int numeroOrdem)
    {
        // Only three columns are projected, and each is trimmed so padding from fixed-width
        // columns does not reach the DANFE.
        return SaidaSenaoEntrada(
            () => dbContext.NotasFiscaisSaidas
                .AsNoTracking()
                .Where(n => n.NumeroOrdem == numeroOrdem)
                .Select(n => new { n.NumeroNota, n.CodigoFilial, n.TPO })
                .FirstOrDefault() is { } notaDeSaida
                    ? new NotaDoDanfe(notaDeSaida.NumeroNota?.Trim(), notaDeSaida.CodigoFilial?.Trim(), notaDeSaida.TPO?.Trim())
                    : null,
            () => dbContext.NotasFiscaisEntradas
                .AsNoTracking()
                .Where(n => n.NumeroOrdem == numeroOrdem)
                .Select(n => new { n.NumeroNota, n.CodigoFilial, n.TPO })
                .FirstOrDefault() is { } notaDeEntrada
                    ? new NotaDoDanfe(notaDeEntrada.NumeroNota?.Trim(), notaDeEntrada.CodigoFilial?.Trim(), notaDeEntrada.TPO?.Trim())
                    : null);
    }

    /// <summary>
    /// Obtém o pedido da nota para o histórico. Na saída, só vale pedido maior que zero;
    /// quando não houver pedido, devolve 0.
    /// </summary>
    public static int ObterNumeroDoPedidoParaHistorico(EnterpriseDBContext dbContext, int numeroOrdem)
    {
        return SaidaSenaoEntrada(
            () =>
            {
                var numeroPedido = dbContext.NotasFiscaisSaidas
                    .AsNoTracking()
                    .Where(n => n.NumeroOrdem == numeroOrdem)
                    .Select(n => n.NumeroPedido)
                    .FirstOrDefault();
                // FirstOrDefault yields 0 both when no exit note exists and when its order number
                // is zero. Values of zero or less become null, so either case falls through to the
                // entry table, NFEntraCad.
                return numeroPedido > 0 ? (int?)numeroPedido : null;
            },
            () => dbContext.Database.SqlQuery<int?>($"SELECT TOP 1 NumPed AS Value FROM NFEntraCad WHERE NumOrd = {numeroOrdem}")
                .AsEnumerable()
                .FirstOrDefault()
        ).GetValueOrDefault();
    }

    /// <summary>
    /// These names are placed straight into the SQL text, because table names cannot be SQL
    /// parameters. Only these fixed literals are ever returned.
    /// </summary>
    public static string TabelaDaNota(bool notaDeSaida) => notaDeSaida ? "NFSaidaCad" : "NFEntraCad";
    public static string TabelaDoComplementoDaNota(bool notaDeSaida) => notaDeSaida ? "ComplementoNFSaida" : "ComplementoNFEntra";
    public static string TabelaDosItensDaNota(bool notaDeSaida) => notaDeSaida ? "ItNFSaiCad" : "ItNFEntCad";

    /// <summary>
    /// Conta registros da view de cabeçalho do DANFE.
    /// </summary>
    public static int ContarDadosDaNota(EnterpriseDBContext dbContext, int numeroOrdem)
        => Contar(TabelaDeDadosDaNota, dbContext, numeroOrdem);

    /// <summary>
    /// Conta itens disponíveis para o DANFE.
    /// </summary>
    public static int ContarItensDoDanfe(EnterpriseDBContext dbContext, int numeroOrdem)
        => Contar(TabelaDeItensDoDanfe, dbContext, numeroOrdem);

    /// <summary>
    /// Obtém o pedido informado na nota.
    /// </summary>
    public static decimal ObterNumeroDoPedido(EnterpriseDBContext dbContext, int numeroOrdem)
    {
        // NumPed values that are null or DBNull come back as 0, so the first lookup never returns
        // null once the note is found among exit notes. Without this existence check, the entry
        // lookup would never run.
        return SaidaSenaoEntrada(
            () => NotaEhDeSaida(dbContext, numeroOrdem)
                ? ObterNumeroDoPedidoNaTabela(TabelaDaNota(true), dbContext, numeroOrdem)
                : null,
            () => ObterNumeroDoPedidoNaTabela(TabelaDaNota(false), dbContext, numeroOrdem)).GetValueOrDefault();
    }

    /// <summary>
    /// Lê os totais de CBS, IBS e Imposto Seletivo da nota.
    /// Devolve nulo quando a nota não possui tributos registrados.
    /// </summary>
    public static TributosDaNota? ObterTributosDaNota(EnterpriseDBContext dbContext, int numeroOrdem)
    {
        // The table name comes from a constant. The order number goes in as @numOrd, not into the
        // text.
        var resultadoAtual = ExecutarSQL.DictAsObject(
            $"SELECT TOP 1 vCBS, vIBSUF, vIBSMun, vIS, vIBSMono, vCBSMono, vNFTot FROM {TabelaDeTributosDaNota} WHERE NumOrd = @numOrd",
            dbContext,
            ParametrosDaNota(numeroOrdem));

        // With no row the method returns null, so "no taxes recorded" stays separate from a row
        // whose amounts are all zero.
        if (resultadoAtual.Count == 0)
            return null;

        var linha = resultadoAtual[0];
        // Missing amounts count as 0 so totals can be added. vNFTot stays nullable, so a missing
        // total is not shown as zero.
        return new TributosDaNota(
            FormatadoresDanfe.DecimalOuNulo(linha["vCBS"]) ?? 0,
            FormatadoresDanfe.DecimalOuNulo(linha["vIBSUF"]) ?? 0,
            FormatadoresDanfe.DecimalOuNulo(linha["vIBSMun"]) ?? 0,
            FormatadoresDanfe.DecimalOuNulo(linha["vIS"]) ?? 0,
            FormatadoresDanfe.DecimalOuNulo(linha["vIBSMono"]) ?? 0,
            FormatadoresDanfe.DecimalOuNulo(linha["vCBSMono"]) ?? 0,
            FormatadoresDanfe.DecimalOuNulo(linha["vNFTot"]));
    }

    /// <summary>
    /// A new list is built on every call, so no query shares a parameter list with another.
    /// </summary>
    public static List<ParametroSQL> ParametrosDaNota(int numeroOrdem) => new()
    {
        ParametroSQL.Criar("@numOrd", numeroOrdem)
    };

    public record NotaDoDanfe(string? NumeroNota, string? CodigoFilial, string? Tpo);

    public record TributosDaNota(
        decimal Cbs,
        decimal IbsUf,
        decimal IbsMunicipio,
        decimal ImpostoSeletivo,
        decimal IbsMonofasico,
        decimal CbsMonofasica,
        decimal? ValorTotalDaNota);

#pragma warning disable CA1416

    /// <summary>
    /// Obtém o pedido vinculado à nota pelo campo NumPed da tabela informada; sem valor, devolve 0.
    /// </summary>
    private static decimal? ObterNumeroDoPedidoNaTabela(string tabela, EnterpriseDBContext dbContext, int numeroOrdem)
    {
        var valor = ExecutarSQL.RetornarEscalar($"SELECT NumPed FROM {tabela} WHERE NumOrd = @numOrd", dbContext, ParametrosDaNota(numeroOrdem));
        // Null and DBNull both map to 0, so callers cannot tell an empty NumPed from a missing
        // note.
        return valor is null || valor is DBNull ? 0 : Convert.ToDecimal(valor);
    }

    /// <summary>
    /// COUNT(*) always returns one row, so the scalar passed to ToInt32 is a number even when
    /// nothing matches.
    /// </summary>
    private static int Contar(string tabela, EnterpriseDBContext dbContext, int numeroOrdem) =>
        Convert.ToInt32(ExecutarSQL.RetornarEscalar($"SELECT COUNT(*) FROM {tabela} WHERE NumOrd = @numOrd", dbContext, ParametrosDaNota(numeroOrdem)));
#pragma warning restore CA1416
}
