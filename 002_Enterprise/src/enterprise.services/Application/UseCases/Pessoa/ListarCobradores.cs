/*
 * Lists people who have two specific classification categories at once, optionally filtered by
 * name and sorted by name. Executar stores the database context in a field, then passes a
 * null-input check and the query method to the shared executor.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Collections.Generic;

namespace Enterprise.UseCases.Pessoa;

public class ListarCobradores
{
    protected EnterpriseDBContext _dbContext;

    public ResultadoOperacao<List<ListarCobradoresOutput>> Executar(ListarCobradoresInput input, EnterpriseDBContext dbContext)
    {
        _dbContext = dbContext;
        return Enterprise.Utils.ExecutarParaObterResultadoOperacao.Executar(input,
            _ => _ExecutarValidacoes(input),
                    _ => _ContinuarAposValidacoes(input)
              );
    }

    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarCobradoresInput input) =>
    new PipelineValidacoes<bool>(true)
    .Adicionar(_ => input != null, "Input não foi informado.")
    .Executar();

    public List<ListarCobradoresOutput> _ContinuarAposValidacoes(ListarCobradoresInput input)
    {
        var sql = new SqlTextBuilder();

        sql
            .Adicionar("SELECT DISTINCT P.Oid, P.Nome")
            .Adicionar("FROM PESSOAFISICA_R P (NOLOCK)")
            .Adicionar(" JOIN CLASSIFICACAO C1 (NOLOCK) ON C1.RITEM = P.OID")
            .Adicionar(" JOIN CLASSIFICACAO C2 (NOLOCK) ON C2.RITEM = P.OID")
            .Adicionar("WHERE C1.RCATEGORIA = 1001")
            .Adicionar("AND C2.RCATEGORIA = 33837");

        // SqlHelper builds the condition using the builder's parameter collection, and it is
        // joined with AND before ORDER BY is appended.
        sql.AdicionarAnd(SqlHelper.ToSqlWhere("P.NOME", input.Nome, "LIKE", sql.ParametrosSql));

        sql.Adicionar("ORDER BY P.NOME");
            
        return sql.BuscarDados<ListarCobradoresOutput>(_dbContext);
    }
}
