/*
 * Loads receivable source documents by filtering DocumentosDeOrigem to rows referenced by at least
 * one ContasAReceber, then narrowing by oid and branch, and ordering and paging by oid. Tpo
 * records and the names for all related oids are fetched in bulk after the documents are read, so
 * mapping mostly runs in memory. Each document's address is the exception: it is a separate lookup
 * per document. The only return wraps the list as SUCESSO, and the list is empty when nothing
 * matches.
 */
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Conversores;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Receber;

using Enterprise.Models;

public partial class BuscarDocumentoDeOrigemReceber
{
    /// <summary>
    /// Busca o documento de origem a receber (a nota/fatura de onde saem as contas a receber) pelo oid.
    /// Quando o usuário tem filiais autorizadas, só traz documentos das filiais (emitente) autorizadas.
    /// </summary>
    private ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput> _ObterNoBanco(BuscarDocumentoDeOrigemReceberInput filtros, int? pagina, int? tamanhoPagina, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        // The entities are read without tracking because they are only mapped here. Oids up to 7
        // are excluded, and a document with no receivable row never appears.
        IQueryable<DocumentoDeOrigem> query = dbContext.DocumentosDeOrigem
            .AsNoTracking()
            .Where(p => p.Oid > 7 && dbContext.ContasAReceber.Any(c => c.DocumentoDeOrigemAReceberOid == p.Oid));

        // A null filter, a null Oid or an Oid of 0 all mean no oid filter.
        if (filtros?.Oid != null && filtros.Oid != 0)
        {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        // With no user or no authorized branches the array is empty, the branch filter is skipped,
        // and every emitting branch is returned.
        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0)
        {
            query = query.Where(p => filiais.Contains(p.EmitenteOid));
        }

        query = query.OrderBy(p => p.Oid);
        // Paging applies only when both values are given and the size is positive. Pages are
        // 1-based, and 0 or a negative page counts as 1. For example, pagina 3 with tamanhoPagina
        // 20 skips 40 and takes 20. The OrderBy above keeps the pages stable.
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0)
        {
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var entidades = query.ToList();
        // The Tpo lookup is keyed by TpoOid. An oid missing from it leaves Tpo null, and the Tpo
        // text fields in the output then come out null.
        var tpos = NomesDeItens.ObterTpos(entidades.Select(d => d.TpoOid), dbContext);
        var nomes = NomesDeItens.Obter(entidades.SelectMany(d => new[] { d.FormaDePagarOid, d.DestinatarioOid, d.EmitenteOid, d.FornecedorOid,
            d.RepresentanteOid, d.ClienteOid, d.TipoOid, d.SituacaoOid, d.Moeda1Oid, d.Moeda2Oid }), dbContext);
        entidades.ForEach(d => d.Tpo = tpos.GetValueOrDefault(d.TpoOid));

        // Filial and Emitente both come from EmitenteOid, Saida takes Chegada, and Valor is 0 when
        // ValorNaMoeda1 is null. Text fields are trimmed only at the end.
        var documentos = entidades.Select(d => new DocumentoDeOrigemReceberOutput
        {
            Oid = d.Oid,
            Numero = d.Codigo?.TrimEnd(),
            Serie = d.Serie?.TrimEnd(),
            Descricao = d.Nome?.TrimEnd(),
            Valor = d.ValorNaMoeda1.GetValueOrDefault(),
            ValorNaMoeda2 = d.ValorNaMoeda2,
            Emissao = d.Emissao,
            Programacao = d.Programacao,
            Saida = d.Chegada,
            TpoOid = d.TpoOid,
            TpoNome = d.Tpo?.Nome?.TrimEnd(),
            TpoHierarquiaMascara = d.Tpo?.HierarquiaMascara?.TrimEnd(),
            TpoHierarquiaNumero = d.Tpo?.HierarquiaNumero?.TrimEnd(),
            TpoCodigoReduzido = d.Tpo?.Codigo?.TrimEnd(),
            FilialOid = d.EmitenteOid,
            Filial = nomes.Nome(d.EmitenteOid),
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
            Endereco = ConversorContaAReceberOutput._ObterEndereco(d.EnderecoOid, dbContext),
            EmitenteOid = d.EmitenteOid,
            Emitente = nomes.Nome(d.EmitenteOid),
            ClienteOid = d.ClienteOid,
            Cliente = nomes.Nome(d.ClienteOid),
            DestinatarioOid = d.DestinatarioOid,
            Destinatario = nomes.Nome(d.DestinatarioOid),
            FormaDePagarOid = d.FormaDePagarOid,
            FormaDePagar = nomes.Nome(d.FormaDePagarOid)
        }).ToList();

        return new ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarDocumentoDeOrigemReceberOutput { DocumentoDeOrigemReceber = documentos }
        };
    }
}
