/*
 * Loads the receivable accounts with one filtered and paged query. It then resolves the referenced
 * oids to names with two batch lookups, rather than one lookup per row. Each entity is converted
 * to the output contract and its name fields are filled from those lookups.
 */
using Enterprise.UseCases.Financeiro.Conversores;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Receber;

using Enterprise.Models;

public partial class BuscarContaAReceber
{
    /// <summary>
    /// Busca as contas a receber pelo oid (ou lista de oids) e converte para o contrato de saída.
    /// Quando o usuário tem filiais autorizadas, só traz contas das filiais (emitente) autorizadas.
    /// </summary>
    private ResultadoOperacao<BuscarContaAReceberOutput> _ObterNoBanco(BuscarContaAReceberInput filtros, int? pagina, int? tamanhoPagina, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        // Rows with Oid up to 7 are always excluded.
        IQueryable<ContaAReceber> query = dbContext.ContasAReceber
            .AsNoTracking()
            .Where(p => p.Oid > 7);

        // A null or zero Oid means no single-oid filter.
        if (filtros?.Oid != null && filtros.Oid != 0)
        {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        // If both Oid and Oids are given, both filters apply, so only their intersection is
        // returned.
        if (filtros?.Oids?.Count > 0)
        {
            var oids = filtros.Oids.ToList();
            query = query.Where(p => oids.Contains(p.Oid));
        }

        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        // An empty authorized list applies no branch restriction.
        if (filiais.Length > 0)
        {
            query = query.Where(p => filiais.Contains(p.EmitenteOid));
        }

        // Ordering by Oid before Skip and Take keeps pages stable between calls.
        query = query.OrderBy(p => p.Oid);
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0)
        {
            // Pages start at 1, and values of 0 or below count as 1. Page 3 with size 20 skips 40
            // rows and takes 20. Without both values, all rows are returned.
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var entidades = query.ToList();
        var tpos = NomesDeItens.ObterTpos(entidades.Select(cr => cr.TpoOid), dbContext);
        // A Tpo missing from the lookup leaves the property as the dictionary default.
        entidades.ForEach(cr => cr.Tpo = tpos.GetValueOrDefault(cr.TpoOid));

        var nomes = NomesDeItens.Obter(entidades.SelectMany(cr => new[] { cr.DocumentoDeOrigemAReceberOid, cr.FormaDePagarOid, cr.EmitenteOid, cr.ClienteOid,
            cr.DestinatarioOid, cr.RepresentanteOid, cr.TipoOid, cr.BorderoReceberOid, cr.ContaDeCobrancaOid, cr.TipoDeCobrancaOid,
            cr.TipoDeVencimentoOid, cr.PortadorOid, cr.SituacaoOid, cr.Moeda1Oid, cr.Moeda2Oid }), dbContext);

        // The converter fills the output first. The name fields set afterwards override whatever
        // it put there.
        var contas = entidades.Select(cr =>
        {
            var output = ConversorContaAReceberOutput.ConverterObjetoContaAReceberEmContaAReceberOutput(cr, dbContext);
            // The origin document uses the item code rather than its name.
            output.DocumentoDeOrigemAReceber = nomes.Codigo(cr.DocumentoDeOrigemAReceberOid);
            output.FormaDePagar = nomes.Nome(cr.FormaDePagarOid);
            // Filial and Emitente both come from EmitenteOid.
            output.Filial = output.Emitente = nomes.Nome(cr.EmitenteOid);
            output.Cliente = nomes.Nome(cr.ClienteOid);
            output.Destinatario = nomes.Nome(cr.DestinatarioOid);
            output.Tipo = nomes.Nome(cr.TipoOid);
            output.BorderoReceber = nomes.Nome(cr.BorderoReceberOid);
            output.ContaDeCobranca = nomes.Nome(cr.ContaDeCobrancaOid);
            output.TipoDeCobranca = nomes.Nome(cr.TipoDeCobrancaOid);
            output.Situacao = nomes.Nome(cr.SituacaoOid);
            output.Moeda1 = nomes.Nome(cr.Moeda1Oid);
            output.Moeda2 = nomes.Nome(cr.Moeda2Oid);
            return output;
        }).ToList();

        return new ResultadoOperacao<BuscarContaAReceberOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarContaAReceberOutput { ContasAReceber = contas }
        };
    }
}
