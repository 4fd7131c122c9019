/*
 * Request body for registering batches on an inbound invoice, nested as invoice, product items,
 * then each product's batches.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.LoteProduto.Contratos;

/// <summary>
/// Dados do POST NotasFiscaisEntrada/{numeroOrdem}/lote: lotes de cada produto da nota de entrada.
/// </summary>
public record CadastrarLotesProdutoNotaEntradaInput
{
    public List<ItemCadastrarLotesProdutoNotaEntradaInput> ListaItens {get;set;}
}

public record ItemCadastrarLotesProdutoNotaEntradaInput
{
    public String CodigoProduto {get;set;}

    public List<LoteCadastrarLotesProdutoNotaEntradaInput> ListaLotes {get;set;}
}

/// <summary>
/// Adds to the LoteProdutoInput fields the note, the sale-only-from-balance flag, the optional
/// manufacture date and the blocked flag.
/// </summary>
public record LoteCadastrarLotesProdutoNotaEntradaInput : LoteProdutoInput
{
    public String Observacao {get;set;}

    public Boolean VendeApenasSaldo {get;set;}

    public Nullable<DateTime> DataFabricacao {get;set;}

    public Boolean LoteBloqueado {get;set;}
}
