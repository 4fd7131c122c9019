/*
 * Wraps per-product LoteProdutoNotaEntradaOutput groups in one record.
 */
using System.Collections.Generic;
using Enterprise.Models;

namespace Enterprise.UseCases.LoteProduto.Contratos;

public record LotesProdutoNotaEntradaOutput
{
    public List<LoteProdutoNotaEntradaOutput> LotesProduto { get; set; }
}
