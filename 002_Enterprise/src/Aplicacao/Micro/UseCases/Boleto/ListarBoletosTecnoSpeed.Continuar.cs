/*
 * Queries TecnoSpeed boleto liquidation controls without change tracking, joined to their boleto
 * follow-up so each row also carries the receivable. Filters are added to the query only when
 * given, and nothing is read from the database until ToList at the end.
 */
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Boleto
{
    public partial class ListarBoletosTecnoSpeed
    {
        /// <summary>
        /// Lista os controles de liquidação de boletos TecnoSpeed do período (data do controle), com o status,
        /// a conta a receber (código, vencimento) do acompanhamento do boleto e o cliente.
        /// </summary>
        public ResultadoOperacao<ListarBoletosTecnoSpeedOutPut> _ContinuarAposValidacoes(ListarBoletosTecnoSpeedInput filtros, EnterpriseDBContext dbContext)
        {
            var dataInicial = filtros.DataInicial.Date;
            // The end moves to the next midnight and is compared with <, so a range ending on day
            // D keeps rows up to just before midnight of D+1, including times late on D.
            var dataFinal = filtros.DataFinal.Date.AddDays(1);

            // Left join via DefaultIfEmpty, so controls without a follow-up are not dropped by the
            // join itself.
            var query = from controle in dbContext.ControlesLiquidacoesBoletosTecnoSpeed.AsNoTracking()
                        join acompanhamento in dbContext.AcompanhamentoBoletos.AsNoTracking()
                            on controle.OidAcompanhamentoBoleto equals (int?)acompanhamento.Oid into acompanhamentos
                        from acompanhamento in acompanhamentos.DefaultIfEmpty()
                        where controle.Data >= dataInicial && controle.Data < dataFinal
                        select new { controle, conta = acompanhamento.ContaReceber };

            // Both sides are trimmed, so padded stored values still match.
            if (!string.IsNullOrWhiteSpace(filtros.Status))
            {
                var status = filtros.Status.Trim();
                query = query.Where(p => p.controle.Status.Trim() == status);
            }

            // Zero or negative client ids are treated as no filter.
            if (filtros.ClienteOid.HasValue && filtros.ClienteOid > 0)
            {
                query = query.Where(p => p.conta.ClienteOid == filtros.ClienteOid);
            }

            if (!string.IsNullOrWhiteSpace(filtros.CodigoContaAreceber))
            {
                var codigo = filtros.CodigoContaAreceber.Trim();
                query = query.Where(p => p.conta.Codigo.Trim() == codigo);
            }

            // Ordered by date then Id for a stable order; a null Data or DataStatus becomes
            // DateTime.MinValue and a null follow-up oid becomes 0.
            var boletos = query
                .OrderBy(p => p.controle.Data).ThenBy(p => p.controle.Id)
                .Select(p => new BoletosTecnoSpeedOutPut
                {
                    Id = p.controle.Id,
                    OidAcompanhamentoBoleto = p.controle.OidAcompanhamentoBoleto ?? 0,
                    IdIntegracao = p.controle.IdIntegracao,
                    Data = p.controle.Data ?? DateTime.MinValue,
                    Status = p.controle.Status,
                    DataStatus = p.controle.DataStatus ?? DateTime.MinValue,
                    ValorBoleto = p.controle.ValorBoleto,
                    JSON = p.controle.JSON,
                    Observacao = p.controle.Observacao,
                    CodigoBanco = p.controle.CodigoBanco,
                    CodigoContaAreceber = p.conta.Codigo,
                    Vencimento = p.conta.Vencimento,
                    Cliente = p.controle.Cliente
                })
                .ToList();

            return new ResultadoOperacao<ListarBoletosTecnoSpeedOutPut>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new ListarBoletosTecnoSpeedOutPut { Boletos = boletos }
            };
        }
    }
}
