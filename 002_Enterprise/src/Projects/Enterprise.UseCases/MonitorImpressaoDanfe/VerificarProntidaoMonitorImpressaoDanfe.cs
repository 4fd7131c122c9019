/*
 * Checks, by reading the SQL Server catalog, whether the FilaImpressaoDanfe table and its STATUS
 * column exist. Executar tests the table before the column, so a missing table is reported as the
 * table and not as its column. Either gap yields an E0023 failure that still carries an Output
 * with Pronta false and the missing item. Exceptions become a failed result instead of
 * propagating.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// Verificações idempotentes de prontidão (AC2 e AC12). Faz apenas leituras.
/// </summary>
public class VerificarProntidaoMonitorImpressaoDanfe
{
    private const string Tabela = "FilaImpressaoDanfe";

    private const string Coluna = "STATUS";

    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            if (!_ExisteTabela(dbContext))
            {
                return _BaseNaoPreparada("Tabela FilaImpressaoDanfe não encontrada.");
            }

            if (!_ExisteColuna(dbContext))
            {
                return _BaseNaoPreparada("Coluna STATUS da tabela FilaImpressaoDanfe não encontrada.");
            }

            return ResultadoOperacao<Output>.Sucesso(new Output { Pronta = true });
        }
        catch (System.Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static ResultadoOperacao<Output> _BaseNaoPreparada(string faltando)
    {
        // The %faltando placeholder in the E0023 message is replaced with the text describing what
        // is missing.
        var resultado = ErrosMonitorImpressaoDanfe.Falha<Output>(
            "E0023",
            ErrosMonitorImpressaoDanfe.Mensagem("E0023",
                ("%faltando", faltando)));

        // The Output is attached to the failure so callers can read which piece is missing, not
        // just the error text.
        resultado.Resultado = new Output { Pronta = false, Faltando = faltando };

        return resultado;
    }

    private static bool _ExisteTabela(EnterpriseDBContext dbContext)
    {
        // The table is matched by name only, so a table with that name in any schema counts.
        return ExecutarSQL.VerificarExisteRegistro(
            "SELECT 1 FROM sys.tables WHERE name = @tabela",
            dbContext,
            new List<ParametroSQL>
            {
                ParametroSQL.Criar("@tabela", Tabela)
            });
    }

    private static bool _ExisteColuna(EnterpriseDBContext dbContext)
    {
        // Joining on object_id ties the column to this table, so a STATUS column in another table
        // does not count.
        return ExecutarSQL.VerificarExisteRegistro(
            "SELECT 1 FROM sys.tables t INNER JOIN sys.columns c ON c.object_id = t.object_id "
            + "WHERE t.name = @tabela AND c.name = @coluna",
            dbContext,
            new List<ParametroSQL>
            {
                ParametroSQL.Criar("@tabela", Tabela),
                ParametroSQL.Criar("@coluna", Coluna)
            });
    }

    public record Input;

    public record Output
    {
        public bool Pronta { get; set; }

        public string Faltando { get; set; } = string.Empty;
    }
}
