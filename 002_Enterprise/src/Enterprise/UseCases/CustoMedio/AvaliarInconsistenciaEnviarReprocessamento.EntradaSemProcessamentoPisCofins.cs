/*
 * Lists the entry-note items behind cost-online rejections of one order number and situation whose
 * reason is entry without PIS/COFINS processing, using one Entity Framework Core query over the
 * context's rejection and entry-item sets.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        public List<OutputInconsistenciaItem> _AvaliarEntradaSemProcessamentoPisCofins(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, DB.EnterpriseDBContext dbContext)
        {
            var rejeicoes = dbContext.RejeicoesCustoOnline;
            var itensNotasFiscaisEntradas = dbContext.ItensNotasFiscaisEntradas;

            // The composite join key takes NumeroOrdem.Value so both anonymous types have matching
            // property names and types; only notes marked for average cost, with a TPO starting
            // with 1 or 7 and a PIS/COFINS flag of null or 0, pass.
            var result = (from a in rejeicoes
                          join b in itensNotasFiscaisEntradas on new { NumeroOrdem = a.NumeroOrdem.Value, a.Item } equals new { b.NumeroOrdem, b.Item }
                          where a.Tipo == "E" &&
                          a.NumeroOrdem == numeroOrdem &&
                          a.Situacao == situacao &&
                          a.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.EntradaSemProcessamentoPisCofins &&
                          b.Nota.CustoMedio == true &&
                          (b.Nota.TPO.StartsWith("1") || b.Nota.TPO.StartsWith("7")) &&
                          (b.Nota.ComplementoNotaFiscalEntrada.FlagPisCofins == null || b.Nota.ComplementoNotaFiscalEntrada.FlagPisCofins == 0)
                          select new OutputInconsistenciaItem
                          {
                              // Distinct collapses repeats when several rejections join to the
                              // same item.
                              Item = b.Item,
                              CodigoProduto = b.CodigoProduto,
                              Descricao = b.Produto.Complemento.DescricaoLonga
                          }).Distinct().ToList();

            return result;
        }

        public List<OutputInconsistenciaItem> _AvaliarNotaNaoDetectadaProcessadaRotinaCalculo()
        {
            return null;
        }
    }
}
