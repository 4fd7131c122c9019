/*
 * Loads origin documents that at least one payable account points to, optionally by oid, and
 * restricted to the user's authorized branches when there are any, with optional paging. It then
 * fetches the TPO rows and item names for all loaded documents in batch. Each output field is
 * built by hand, trimming trailing spaces from the text columns.
 */
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Conversores;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Pagar;

using Enterprise.Models;

public partial class BuscarDocumentoDeOrigemPagar {
    /// <summary>
    /// Busca o documento de origem a pagar (a nota/fatura de onde saem as contas a pagar) pelo oid.
    /// Quando o usuário tem filiais autorizadas, só traz documentos das filiais (destinatário) autorizadas.
    /// </summary>
    private ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> _ObterNoBanco(
        BuscarDocumentoDeOrigemPagarInput filtros,
        int? pagina,
        int? tamanhoPagina,
        Enterprise.Web.UsuarioLogado usuario,
        DB.EnterpriseDBContext dbContext) {
        // The Any subquery keeps only documents referenced by some payable account's
        // DocumentoDeOrigemAPagarOid; rows with Oid 7 or below are excluded.
        IQueryable<DocumentoDeOrigem> query = dbContext.DocumentosDeOrigem
            .AsNoTracking()
            .Where(p => p.Oid > 7 && dbContext.ContasAPagar.Any(c => c.DocumentoDeOrigemAPagarOid == p.Oid));

        // Zero is treated as no oid filter.
        if (filtros?.Oid != null && filtros.Oid != 0) {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        // Without a user or authorized branches, no branch filter is added.
        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0) {
            query = query.Where(p => filiais.Contains(p.DestinatarioOid));
        }

        query = query.OrderBy(p => p.Oid);
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0) {
            // Page numbers below 1 count as 1, so page 0 and page 1 with size 10 both return the
            // first 10 rows. Without a positive size, all matching rows come back.
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var entidades = query.ToList();
        var tpos = NomesDeItens.ObterTpos(entidades.Select(d => d.TpoOid), dbContext);
        var nomes = NomesDeItens.Obter(entidades.SelectMany(d => new[] { d.FormaDePagarOid, d.DestinatarioOid, d.EmitenteOid, d.FornecedorOid,
            d.RepresentanteOid, d.ClienteOid, d.TipoOid, d.SituacaoOid, d.Moeda1Oid, d.Moeda2Oid }), dbContext);
        // Tpo has to be set before the projection below, which reads its name, mask, hierarchy
        // number and code.
        entidades.ForEach(d => d.Tpo = tpos.GetValueOrDefault(d.TpoOid));

        // Valor falls back to 0 when the first-currency value is null, while ValorNaMoeda2 keeps
        // its null. FilialOid and DestinatarioOid carry the same oid, and Filial and Destinatario
        // carry the same name.
        var documentos = entidades.Select(d => new DocumentoDeOrigemPagarOutput {
            Oid = d.Oid,
            Numero = d.Codigo?.TrimEnd(),
            Serie = d.Serie?.TrimEnd(),
            Descricao = d.Nome?.TrimEnd(),
            Valor = d.ValorNaMoeda1.GetValueOrDefault(),
            ValorNaMoeda2 = d.ValorNaMoeda2,
            Emissao = d.Emissao,
            Programacao = d.Programacao,
            Chegada = d.Chegada,
            TpoOid = d.TpoOid,
            TpoNome = d.Tpo?.Nome?.TrimEnd(),
            TpoHierarquiaMascara = d.Tpo?.HierarquiaMascara?.TrimEnd(),
            TpoHierarquiaNumero = d.Tpo?.HierarquiaNumero?.TrimEnd(),
            TpoCodigoReduzido = d.Tpo?.Codigo?.TrimEnd(),
            FilialOid = d.DestinatarioOid,
            Filial = nomes.Nome(d.DestinatarioOid),
            TipoOid = d.TipoOid,
            Tipo = nomes.Nome(d.TipoOid),
            Formula = d.Formula?.TrimEnd(),
            CodigoBarra = d.CodigoBarra?.TrimEnd(),
            NotaFiscalEletronica = d.NotaFiscalEletronica?.TrimEnd(),
            SituacaoOid = d.SituacaoOid,
            Situacao = nomes.Nome(d.SituacaoOid),
            Moeda1Oid = d.Moeda1Oid,
            Moeda1 = nomes.Nome(d.Moeda1Oid),
            Moeda2Oid = d.Moeda2Oid,
            Moeda2 = nomes.Nome(d.Moeda2Oid),
            EnderecoOid = d.EnderecoOid,
            DestinatarioOid = d.DestinatarioOid,
            Destinatario = nomes.Nome(d.DestinatarioOid),
            EmitenteOid = d.EmitenteOid,
            Emitente = nomes.Nome(d.EmitenteOid),
            FornecedorOid = d.FornecedorOid,
            Fornecedor = nomes.Nome(d.FornecedorOid),
            RepresentanteOid = d.RepresentanteOid,
            Representante = nomes.Nome(d.RepresentanteOid),
            FormaDePagarOid = d.FormaDePagarOid,
            FormaDePagar = nomes.Nome(d.FormaDePagarOid)
        }).ToList();

        // Status is SUCCESS whenever this point is reached, even when no document matches and the
        // list is empty.
        return new ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarDocumentoDeOrigemPagarOutput { DocumentoDeOrigemPagar = documentos }
        };
    }
}
