/*
 * Groups Models.LoteProduto entities under one CodigoProduto string.
 */
using System;
using System.Collections.Generic;
using Enterprise.Models;

namespace Enterprise.UseCases.LoteProduto.Contratos;

public record LoteProdutoNotaEntradaOutput
{
    public String CodigoProduto {get;set;}
    /// <summary>
    /// Qualified as Models.LoteProduto because, inside this namespace, a bare LoteProduto would
    /// resolve to the namespace Enterprise.UseCases.LoteProduto.
    /// </summary>
    public List<Models.LoteProduto> Lotes { get; set; }
}
