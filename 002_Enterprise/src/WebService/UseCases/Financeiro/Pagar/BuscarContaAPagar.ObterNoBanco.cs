/*
 * Loads payable accounts, narrowing them by one oid, by a list of oids and by the user's
 * authorized branches, with optional paging. It then fills each entity's TPO and resolves the
 * names of its related items in two batch lookups before converting each account to the output
 * contract. The oid and list filters can both apply, so an oid outside the list yields nothing.
 */
using Enterprise.UseCases.Financeiro.Conversores;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Pagar;

using Enterprise.Models;

public partial class BuscarContaAPagar {
    /// <summary>
    /// Busca as contas a pagar pelo oid (ou lista de oids) e converte para o contrato de saída.
    /// Quando o usuário tem filiais autorizadas, só traz contas das filiais (destinatário) autorizadas.
    /// </summary>
    private ResultadoOperacao<BuscarContaAPagarOutput> _ObterNoBanco(
        BuscarContaAPagarInput filtros,
        int? pagina,
        int? tamanhoPagina,
        Enterprise.Web.UsuarioLogado usuario,
        DB.EnterpriseDBContext dbContext) {
        // Rows with Oid 7 or below are excluded whatever filters follow.
        IQueryable<ContaAPagar> query = dbContext.ContasAPagar
            .AsNoTracking()
            .Where(p => p.Oid > 7);

        // An Oid of 0 counts as not given, just like null.
        if (filtros?.Oid != null && filtros.Oid != 0) {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        if (filtros?.Oids?.Count > 0) {
            var oids = filtros.Oids.ToList();
            query = query.Where(p => oids.Contains(p.Oid));
        }

        // A null user or an empty authorized list adds no branch filter; the branch compared is
        // the account's DestinatarioOid.
        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0) {
            query = query.Where(p => filiais.Contains(p.DestinatarioOid));
        }

        query = query.OrderBy(p => p.Oid);
        // Paging applies only when both values are present and the size is positive. Page numbers
        // below 1 count as 1, so page 3 with size 20 skips 40 rows and takes 20. Ordering by Oid
        // first keeps the pages stable.
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0) {
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var entidades = query.ToList();
        var tpos = NomesDeItens.ObterTpos(entidades.Select(cp => cp.TpoOid), dbContext);
        entidades.ForEach(cp => cp.Tpo = tpos.GetValueOrDefault(cp.TpoOid));

        // The related oids of every loaded account go into one lookup, so names are fetched
        // together and not once per account.
        var nomes = NomesDeItens.Obter(entidades.SelectMany(cp => new[] { cp.DocumentoDeOrigemAPagarOid, cp.FormaDePagarOid, cp.DestinatarioOid, cp.TipoOid,
            cp.GrupoDeBorderoOid, cp.TipoDeVencimentoOid, cp.PortadorOid, cp.FavorecidoOid, cp.SituacaoOid, cp.Moeda1Oid, cp.Moeda2Oid,
            cp.EmitenteOid, cp.FornecedorOid, cp.RepresentanteOid }), dbContext);

        var contas = entidades.Select(cp => {
            var output = ConversorContaAPagarOutput.ConverterObjetoContaAPagarEmContaAPagarOutput(cp, dbContext);
            output.DocumentoDeOrigemAPagar = nomes.Codigo(cp.DocumentoDeOrigemAPagarOid);
            output.FormaDePagar = nomes.Nome(cp.FormaDePagarOid);
            // Filial and Destinatario both get the name resolved from DestinatarioOid.
            output.Filial = output.Destinatario = nomes.Nome(cp.DestinatarioOid);
            output.Tipo = nomes.Nome(cp.TipoOid);
            output.GrupoDeBordero = nomes.Nome(cp.GrupoDeBorderoOid);
            output.TipoDeVencimento = nomes.Nome(cp.TipoDeVencimentoOid);
            output.Portador = nomes.Nome(cp.PortadorOid);
            output.Favorecido = nomes.Nome(cp.FavorecidoOid);
            output.Situacao = nomes.Nome(cp.SituacaoOid);
            output.Moeda1 = nomes.Nome(cp.Moeda1Oid);
            output.Moeda2 = nomes.Nome(cp.Moeda2Oid);
            output.Emitente = nomes.Nome(cp.EmitenteOid);
            output.Fornecedor = nomes.Nome(cp.FornecedorOid);
            output.Representante = nomes.Nome(cp.RepresentanteOid);
            return output;
        }).ToList();

        return new ResultadoOperacao<BuscarContaAPagarOutput> {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarContaAPagarOutput { ContasAPagar = contas }
        };
    }
}
