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
        IQueryable<ContaAPagar> query = dbContext.ContasAPagar
            .Include(p => p.DocumentoDeOrigemAPagar)
            .Include(p => p.Tpo)
            .Include(p => p.FormaDePagar)
            .Include(p => p.Destinatario)
            .Include(p => p.Emitente)
            .Include(p => p.Fornecedor)
            .Include(p => p.Representante)
            .Include(p => p.Tipo)
            .Include(p => p.GrupoDeBordero)
            .Include(p => p.TipoDeVencimento)
            .Include(p => p.Portador)
            .Include(p => p.Favorecido)
            .Include(p => p.Situacao)
            .Include(p => p.Moeda1)
            .Include(p => p.Moeda2)
            .AsNoTracking()
            .Where(p => p.Oid > 7);

        if (filtros?.Oid != null && filtros.Oid != 0) {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        if (filtros?.Oids?.Count > 0) {
            var oids = filtros.Oids.ToList();
            query = query.Where(p => oids.Contains(p.Oid));
        }

        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0) {
            query = query.Where(p => filiais.Contains(p.DestinatarioOid));
        }

        query = query.OrderBy(p => p.Oid);
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0) {
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var contas = query.ToList()
            .Select(cp => ConversorContaAPagarOutput.ConverterObjetoContaAPagarEmContaAPagarOutput(cp, dbContext))
            .ToList();

        return new ResultadoOperacao<BuscarContaAPagarOutput> {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarContaAPagarOutput { ContasAPagar = contas }
        };
    }
}
