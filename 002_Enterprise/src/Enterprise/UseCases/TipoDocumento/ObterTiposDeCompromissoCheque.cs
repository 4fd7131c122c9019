/*
 * Returns cheque-related commitment categories, read by one raw SQL query through
 * ExecutarSQL.ReadAsObject, as a list wrapped in a success result. Any exception is turned into an
 * error result instead.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace Enterprise.UseCases.TipoDocumento;
public class ObterTiposDeCompromissoCheque
{
    public ResultadoOperacao<List<ObterTiposDeCompromissoChequeOutput>> Executar(	EnterpriseDBContext dbContext)
    {

        try
        {
            return new ResultadoOperacao<List<ObterTiposDeCompromissoChequeOutput>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Executar(dbContext)
            };
        }
        catch (System.Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<List<ObterTiposDeCompromissoChequeOutput>>.Obter(excecao);
        }
    }

    private static List<ObterTiposDeCompromissoChequeOutput> _Executar(EnterpriseDBContext dbContext)
    {
        // Selects two fixed category oids plus the descendants of another category that have an
        // OID above 100000 and a name containing CHEQUE. RSUPER is aliased to SuperOid, and ORDER
        // BY sorts the whole union by name.
        var sql = @"SELECT Oid, Nome, RSUPER SuperOid
                FROM CATEGORIA_R
                WHERE OID IN (16199, 30566) 
                UNION ALL
                SELECT Oid, Nome, RSUPER SuperOid
                FROM CATEGORIA_R
                WHERE OID IN ( SELECT RSUB FROM DESCENDENCIA WHERE RSUPER = 10307 ) 
                AND OID > 100000 
                AND NOME LIKE '%CHEQUE%' 
                ORDER BY Nome";

        var tipoDocsDescendentes = ExecutarSQL.ReadAsObject<ObterTiposDeCompromissoChequeOutput>(sql, dbContext);
        return tipoDocsDescendentes;
    }
}
