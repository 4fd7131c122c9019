using System;

namespace Enterprise.UseCases.LoteProduto.Contratos;

/// <summary>
/// Categoria (bitola ou tonalidade) encontrada pela descrição informada no lote.
/// </summary>
public record DadosBitolaOuTonalidade
{
    public Int32 Oid {get;set;}

    public String Descricao {get;set;}
}
