/*
 * Builds the list of document types offered for receiving and wraps it in a ResultadoOperacao.
 * Executar runs _Executar inside a try, so query errors come back as a failed result instead of an
 * exception. _Executar uses VerificarExisteDocumentoAux to pick one of two sources. One is the
 * auxiliary TiposDocumentosAuxiliar table joined to Aditivos. The other is TiposDocumentos joined
 * to Descendencias and concatenated with ADMINISTRADORA_CARTOES classifications. Both paths read
 * without tracking and sort by Nome.
 */
#nullable enable
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.TipoDocumento.Utils;

namespace Enterprise.UseCases.TipoDocumento;

public class ObterTiposDocumentosParaRecebimento
{
    /// <summary>
    /// The list is materialised with ToList inside _Executar, so database errors surface within the
    /// try block rather than later during enumeration.
    /// </summary>
    public ResultadoOperacao<ObterTiposDocumentosParaRecebimentoOutput> Executar(
        EnterpriseDBContext dbContext)
    {
        try
        {
            return new ResultadoOperacao<ObterTiposDocumentosParaRecebimentoOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Executar(dbContext)
            };
        }
        catch (Exception excecao)
        {
            // Any exception, from the verification call or either query, is turned into a failed
            // result by ObterResultadoOperacaoParaExcecao.
            return ObterResultadoOperacaoParaExcecao<ObterTiposDocumentosParaRecebimentoOutput>.Obter(excecao);
        }
    }

    private static ObterTiposDocumentosParaRecebimentoOutput _Executar(EnterpriseDBContext dbContext)
    {
        // Only Resultado is read from the check. When it is true, rows must have one of the listed
        // TipoOid values, a CampoObrigatorio whose third character is "1", and a joined aditivo
        // with DadoAdicionalOid 28365 and ValorTexto "S".
        if (new VerificarExisteDocumentoAux().Executar(dbContext).Resultado)
            return new ObterTiposDocumentosParaRecebimentoOutput
            {
                TiposDocumentos = (from a in dbContext.TiposDocumentosAuxiliar.AsNoTracking()
                    join b in dbContext.Aditivos on a.Oid equals b.ItemOid
                    where (a.TipoOid == 11054 || a.TipoOid == 11055
                                              || a.TipoOid == 11056
                                              || a.TipoOid == 16550
                                              || a.TipoOid == Oid.Categoria.ADMINISTRADORA_CARTOES)
                          && a.CampoObrigatorio.Substring(2, 1) == "1"
                          && b.DadoAdicionalOid == 28365
                          && b.ValorTexto == "S"
                    orderby a.Nome
                    select new TipoDeDocumentoItem
                    {
                        // Here TipoOid and CategoriaOid are copied straight from the auxiliary
                        // row.
                        Oid = a.Oid,
                        CategoriaOid = a.CategoriaOid,
                        TipoOid = a.TipoOid,
                        Nome = a.Nome
                    }).ToList()
            };
        
        // The fallback keeps non-deleted types under the four listed parent ids. A type under two
        // of those parents yields two rows, and Concat keeps duplicates.
        return new ObterTiposDocumentosParaRecebimentoOutput
        {
            TiposDocumentos = (from a in dbContext.TiposDocumentos.AsNoTracking()
                join b in dbContext.Descendencias on a.Oid equals b.OidCategoriaInferior
                where !a.Excluido && (b.OidCategoriaSuperior == 11054 || b.OidCategoriaSuperior == 11055
                                                                      || b.OidCategoriaSuperior == 11056
                                                                      || b.OidCategoriaSuperior == 16550)
                                  && a.CampoObrigatorio.Substring(2, 1) == "1"
                                  && a.Aditivos.Any(p => p.DadoAdicionalOid == 28365
                                                         && p.ValorTexto == "S")
                select new
                {
                    // TipoOid is the matched parent from Descendencias, not a column of the type
                    // itself.
                    a.Oid, a.ClasseOid, TipoOid = b.OidCategoriaSuperior, a.Nome
                }).Concat(
                from p in dbContext.Classificacoes.AsNoTracking()
                where !p.Item.Excluido && p.CategoriaOid == Oid.Categoria.ADMINISTRADORA_CARTOES
                select new
                {
                    // Value cannot be null here because the filter requires CategoriaOid to equal
                    // ADMINISTRADORA_CARTOES. ClasseOid becomes the output CategoriaOid.
                    p.Item.Oid, p.Item.ClasseOid, TipoOid = p.CategoriaOid.Value, p.Item.Nome
                }).OrderBy(p => p.Nome)
            .Select(p => new TipoDeDocumentoItem
            {
                Oid = p.Oid,
                CategoriaOid = p.ClasseOid,
                TipoOid = p.TipoOid,
                Nome = p.Nome,
            }).ToList()
        };
    }
}
