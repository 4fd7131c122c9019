/*
 * Builds a name-ordered list of document-type items, wrapped in a ResultadoOperacao. Executar runs
 * the query and turns any exception into the result from ObterResultadoOperacaoParaExcecao.
 * _Executar first calls VerificarExisteDocumentoAux and uses its Resultado to pick a source. When
 * Resultado is false, it merges TiposDocumentos rows joined to Descendencias under four fixed
 * parent types with Classificacoes items under two categories. Otherwise it reads
 * TiposDocumentosAuxiliar directly, filtered on the same six Oids. Every read uses AsNoTracking,
 * so no entities are attached to the context.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.TipoDocumento.Utils;

namespace Enterprise.UseCases.TipoDocumento
{
  public class ObterTiposDocumentosAVista
  {
    public ResultadoOperacao<ObterTiposDocumentosAVistaOutput> Executar(EnterpriseDBContext dbContext)
    {
      try
      {
        // Status is set to SUCESSO before the query runs; if _Executar throws, this object is
        // discarded and the catch block builds the returned result instead.
        ResultadoOperacao<ObterTiposDocumentosAVistaOutput> output = new();
        output.Status = StatusOperacao.SUCESSO;
        output.Resultado = _Executar(dbContext);

        return output;
      }
      catch (Exception ex)
      {
        return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<ObterTiposDocumentosAVistaOutput>.Obter(ex);
      }
    }

    private static ObterTiposDocumentosAVistaOutput _Executar(EnterpriseDBContext dbContext)
    {
      var verificarExisteDocumentoAux = new Utils.VerificarExisteDocumentoAux();
      var verificarExisteDocumentoAuxiliar = verificarExisteDocumentoAux.Executar(dbContext);

      if (verificarExisteDocumentoAuxiliar.Resultado == false)
      {
        // The join yields one row per matching Descendencias link, so a type linked to two of the
        // listed parents appears twice, each with a different TipoOid. Substring(2, 1) tests the
        // third character of CampoObrigatorio: for "0010" it is "1", so that row is kept.
        var pTipos = (from a in dbContext.TiposDocumentos.AsNoTracking()
                      join b in dbContext.Descendencias on a.Oid equals b.OidCategoriaInferior
                      where !a.Excluido &&
                           (
                             b.OidCategoriaSuperior == Oid.Tipo.CHEQUE_AVISTA_TABELA_COMUM
                             || b.OidCategoriaSuperior == Oid.Tipo.CHEQUE_AVISTA_TABELA_ESPECIFICA_PORTADOR
                             || b.OidCategoriaSuperior == Oid.Tipo.CHEQUE_AVISTA_TABELA_ESPECIFICA_SETOR
                             || b.OidCategoriaSuperior == Oid.Tipo.RECIBO
                           )
                           && a.CampoObrigatorio.Substring(2, 1) == "1"
                      select new { a, b }).Select(p => new
                      {
                        p.a.Oid,
                        p.a.ClasseOid,
                        TipoOid = p.b.OidCategoriaSuperior,
                        p.a.Nome,
                      });

        // Unlike pTipos, classification items are not filtered on CampoObrigatorio. TipoOid takes
        // the category Oid, and .Value unwraps the nullable CategoriaOid so both projections have
        // the same anonymous type.
        var qClassificacoes = from p in dbContext.Classificacoes.AsNoTracking()
                              where !p.Item.Excluido && (p.CategoriaOid == Oid.Categoria.ADMINISTRADORA_CARTOES || p.CategoriaOid == Oid.Classificacao.FINANCEIRA)
                              select new
                              {
                                p.Item.Oid,
                                p.Item.ClasseOid,
                                TipoOid = p.CategoriaOid.Value,
                                p.Item.Nome,
                              };

        // Concat needs both sources to project the same member names, order and types. Sorting by
        // Nome happens after the merge, so items from the two sources are interleaved
        // alphabetically.
        ObterTiposDocumentosAVistaOutput output = new()
        {
          TiposDocumentos = pTipos.Concat(qClassificacoes)
          .OrderBy(p => p.Nome)
          .Select(p => new TipoDeDocumentoItem()
          {
            Oid = p.Oid,
            CategoriaOid = p.ClasseOid,
            TipoOid = p.TipoOid,
            Nome = p.Nome,
          }).ToList(),
        };

        return output;
      }
      else
      {
        // Auxiliary rows carry their own TipoOid, so a single filter covers all six Oids used by
        // the other branch. Desativado rows are excluded here as well.
        ObterTiposDocumentosAVistaOutput output = new()
        {
          TiposDocumentos = dbContext.TiposDocumentosAuxiliar.AsNoTracking()
          .Where(p => !p.Desativado && !p.Excluido &&
                              (
                                p.TipoOid == Oid.Tipo.CHEQUE_AVISTA_TABELA_COMUM ||
                                p.TipoOid == Oid.Tipo.CHEQUE_AVISTA_TABELA_ESPECIFICA_PORTADOR ||
                                p.TipoOid == Oid.Tipo.CHEQUE_AVISTA_TABELA_ESPECIFICA_SETOR ||
                                p.TipoOid == Oid.Tipo.RECIBO ||
                                p.TipoOid == Oid.Categoria.ADMINISTRADORA_CARTOES ||
                                p.TipoOid == Oid.Classificacao.FINANCEIRA
                              )
                              && p.CampoObrigatorio.Substring(2, 1) == "1")
          .OrderBy(p => p.Nome)
          .Select(p => new TipoDeDocumentoItem()
          {
            Oid = p.Oid,
            CategoriaOid = p.CategoriaOid,
            TipoOid = p.TipoOid,
            Nome = p.Nome,
          }).ToList(),
        };

        return output;
      }
    }
  }

  public record ObterTiposDocumentosAVistaOutput
  {
    public List<TipoDeDocumentoItem> TiposDocumentos { get; set; }
  }
}
