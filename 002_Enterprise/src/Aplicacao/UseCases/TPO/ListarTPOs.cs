/*
 * Lists TPO records by building a SQL query from optional filters and running it through
 * SqlTextBuilder, then wrapping the rows in a ResultadoOperacao. Executar routes any exception
 * into a failed result instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.TPO;

public class ListarTPOs
{
    public ResultadoOperacao<ListarTPOsOutput> Executar(ListarTPOInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            return _ObterNoBanco(filtros, dbContext);
        }   
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<ListarTPOsOutput>.Obter(excecao);
        }
    }
    
    private ResultadoOperacao<ListarTPOsOutput> _ObterNoBanco(ListarTPOInput filtros, EnterpriseDBContext dbContext)
    {
        var sqlTextBuilder = new SqlTextBuilder();
            
        // The fixed WHERE clause drops every row with OID 7 or below. The filter conditions are
        // chained after it: Hierarquia and Nome are compared with LIKE, Codigo with equality, and
        // Oid through a dedicated OID condition.
        sqlTextBuilder
            .Adicionar("SELECT HierarquiaNumero, Nome, Codigo, Oid ")
            .Adicionar("FROM TPO_R TPO ")
            .Adicionar("WHERE TPO.OID > 7")
            .AdicionarAndCondicao("TPO.HierarquiaNumero", filtros.Hierarquia, "LIKE")
            .AdicionarAndCondicao("TPO.Nome", filtros.Nome, "LIKE")
            .AdicionarAndCondicao("TPO.Codigo", filtros.Codigo, "=")
            .AdicionarAndCondicaoOID("TPO.OID", filtros.Oid);
        
        var lista = sqlTextBuilder.BuscarDados<ListarTPOOutput>(dbContext, false, false);

        // The rows from BuscarDados go into the output unchanged, in whatever order the query
        // returns them.
        var output = new ListarTPOsOutput() { TPOs = lista };
        
        return new ResultadoOperacao<ListarTPOsOutput>()
        {
            Resultado = output,
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}
    
public record ListarTPOsOutput
{
    public List<ListarTPOOutput> TPOs { get; set; }
}
