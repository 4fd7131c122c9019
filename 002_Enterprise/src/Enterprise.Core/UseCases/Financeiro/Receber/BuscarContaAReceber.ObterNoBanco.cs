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
        IQueryable<ContaAReceber> query = dbContext.ContasAReceber
            .Include(p => p.DocumentoDeOrigemAReceber)
            .Include(p => p.Tpo)
            .Include(p => p.FormaDePagar)
            .Include(p => p.Emitente)
            .Include(p => p.Cliente)
            .Include(p => p.Destinatario)
            .Include(p => p.Representante)
            .Include(p => p.Tipo)
            .Include(p => p.BorderoReceber)
            .Include(p => p.ContaDeCobranca)
            .Include(p => p.TipoDeCobranca)
            .Include(p => p.TipoDeVencimento)
            .Include(p => p.Portador)
            .Include(p => p.Situacao)
            .Include(p => p.Moeda1)
            .Include(p => p.Moeda2)
            .AsNoTracking()
            .Where(p => p.Oid > 7);

        if (filtros?.Oid != null && filtros.Oid != 0)
        {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        if (filtros?.Oids?.Count > 0)
        {
            var oids = filtros.Oids.ToList();
            query = query.Where(p => oids.Contains(p.Oid));
        }

        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0)
        {
            query = query.Where(p => filiais.Contains(p.EmitenteOid));
        }

        query = query.OrderBy(p => p.Oid);
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0)
        {
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var contas = query.ToList()
            .Select(cr => ConversorContaAReceberOutput.ConverterObjetoContaAReceberEmContaAReceberOutput(cr, dbContext))
            .ToList();

        return new ResultadoOperacao<BuscarContaAReceberOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarContaAReceberOutput { ContasAReceber = contas }
        };
    }
}
