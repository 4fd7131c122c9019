/*
 * Lists payment-term document types, sorted by name and wrapped in a ResultadoOperacao. A
 * preliminary check picks the data source. When the check returns false, the types come from
 * TiposDocumentos joined to Descendencias, plus card-administrator items from Classificacoes.
 * Otherwise both sets come from TiposDocumentosAuxiliar. Each branch concatenates two read-only
 * queries, sorts them and projects them to TipoDeDocumentoItem.
 */
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.UseCases.TipoDocumento.Utils;

namespace Enterprise.UseCases.TipoDocumento;

public class ObterTiposDocumentosAPrazo
{
    /// <summary>
    /// Returns SUCESSO with the list, or passes any exception to ObterResultadoOperacaoParaExcecao.
    /// _Executar materializes with ToList inside the try, so database errors are caught here too.
    /// </summary>
    public ResultadoOperacao<ObterTiposDocumentosAPrazoOutput> Executar(EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoOperacao<ObterTiposDocumentosAPrazoOutput> resultado = new ResultadoOperacao<ObterTiposDocumentosAPrazoOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Executar(dbContext)
            };
            return resultado;
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<ObterTiposDocumentosAPrazoOutput>.Obter(ex);
        }
    }

    private static ObterTiposDocumentosAPrazoOutput _Executar(EnterpriseDBContext dbContext)
    {
        // The else branch runs for any result other than false.
        var existeDocumentoAux = new VerificarExisteDocumentoAux().Executar(dbContext).Resultado;
        if (existeDocumentoAux == false)
        {
            // Document types that descend from A_PAGAR_POR_OBRIGACAO, with one row per matching
            // Descendencia link.
            var query1 = dbContext.
                        TiposDocumentos.
                        AsNoTracking().
                        Join(dbContext.Descendencias,
                            a => a.Oid,
                            b => b.OidCategoriaInferior,
                            (TipoDocumento, Descendencia) => new
                            {
                                TipoDocumento,
                                Descendencia
                            }).
                        Where(p => p.TipoDocumento.Excluido == false).
                        Where(p => p.Descendencia.OidCategoriaSuperior == Oid.Categoria.A_PAGAR_POR_OBRIGACAO).
                        Where(p => p.TipoDocumento.CampoObrigatorio.Substring(2, 1) == "1").
                        Select(p => new
                        {
                            Oid = p.TipoDocumento.Oid,
                            ClasseOid = p.TipoDocumento.ClasseOid,
                            TipoOid = p.Descendencia.OidCategoriaSuperior,
                            Nome = p.TipoDocumento.Nome
                        });
            // Card-administrator items with a DIAS_LIMITE_PA_RP_C additional value above zero. Any
            // keeps a single row per item even when several such values exist.
            var query2 = dbContext.
                        Classificacoes.
                        AsNoTracking().
                        Where(p => p.Item.Excluido == false).
                        Where(p => p.CategoriaOid ==  Enterprise.Oids.Oid.Categoria.ADMINISTRADORA_CARTOES).
                        Where(p => p.Item.Aditivos.Any(q => q.DadoAdicionalOid == Oid.DadoAdicional.DIAS_LIMITE_PA_RP_C && q.ValorNumerico > 0)).
                        Select(p => new
                        {
                            Oid = p.Item.Oid,
                            ClasseOid = p.Item.ClasseOid,
                            TipoOid = p.CategoriaOid!.Value,
                            Nome = p.Item.Nome
                        });
            var resultado = new ObterTiposDocumentosAPrazoOutput();
            // Concat keeps duplicates, and the combined, sorted query runs only at ToList.
            // ClasseOid is carried into the output as CategoriaOid.
            resultado.TiposDocumentos = query1.Concat(query2).OrderBy(p => p.Nome).
                        Select(p => new TipoDeDocumentoItem()
                        {
                            Oid = p.Oid,
                            CategoriaOid = p.ClasseOid,
                            TipoOid = p.TipoOid,
                            Nome = p.Nome
                        }).ToList();
            return resultado;
        }
        else {
            // Applies the same category and third-character filters as the first branch, but to
            // the auxiliary table, whose rows already hold TipoOid.
            var query1 = dbContext.
                        TiposDocumentosAuxiliar.
                        AsNoTracking().
                        Where(p => p.TipoOid == Oid.Categoria.A_PAGAR_POR_OBRIGACAO).
                        Where(p => p.CampoObrigatorio.Substring(2, 1) == "1");
            // Unlike the Any in the other branch, this join yields one row per qualifying Aditivo,
            // so a type with two such values appears twice after Concat.
            var query2 = dbContext.
                        TiposDocumentosAuxiliar.
                        AsNoTracking().
                        Join(dbContext.Aditivos,
                            a => a.Oid,
                            b => b.ItemOid,
                            (TipoDeDocumentoAuxiliar, Aditivo) => new
                            {
                                TipoDeDocumentoAuxiliar,
                                Aditivo
                            }).
                        Where(p => p.TipoDeDocumentoAuxiliar.TipoOid == Oid.Categoria.ADMINISTRADORA_CARTOES).
                        Where(p => p.TipoDeDocumentoAuxiliar.CampoObrigatorio.Substring(2, 1) == "1").
                        Where(p => p.Aditivo.DadoAdicionalOid == Oid.DadoAdicional.DIAS_LIMITE_PA_RP_C && p.Aditivo.ValorNumerico > 0).
                        Select(p => p.TipoDeDocumentoAuxiliar);

            var resultado = new ObterTiposDocumentosAPrazoOutput();
            // Both queries return the same entity type, so they concatenate directly before
            // sorting and projection.
            resultado.TiposDocumentos = query1.Concat(query2).OrderBy(p => p.Nome).
                        Select(p => new TipoDeDocumentoItem()
                        {
                            Oid = p.Oid,
                            CategoriaOid = p.CategoriaOid,
                            TipoOid = p.TipoOid,
                            Nome = p.Nome
                        }).ToList();
            return resultado;

        }
    }
}
