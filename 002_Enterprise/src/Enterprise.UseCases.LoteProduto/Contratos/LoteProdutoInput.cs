/*
 * Mutable input record holding a Lote string, a QuantidadePrimeiraUnidade decimal and two
 * description strings.
 */
using System;

namespace Enterprise.UseCases.LoteProduto.Contratos;

public record LoteProdutoInput
{
    public String Lote {get;set;}
    
    public Decimal QuantidadePrimeiraUnidade {get;set;}
    
    public String DescricaoBitola {get;set;}
    
    public String DescricaoTonalidade {get;set;}
}
