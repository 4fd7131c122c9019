/*
 * Mutable output record exposing one LoteProduto's stored fields, where Nullable<> marks values
 * that may be absent, plus its MovimentacaoLoteProduto list.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.LoteProduto.Contratos;

public record LoteProdutoOutput
{
    public Int32 Id {get;set;}
    
    public String CodigoFilial {get;set;}
    
    public Nullable<Int32> NumeroOrdem {get;set;}
    
    public String CodigoProduto {get;set;}

    public String LoteInterno {get;set;}
    
    public String Lote {get;set;}
    
    public Nullable<Decimal> Quantidade {get;set;}
    
    public Nullable<DateTime> DataLote {get;set;}
    
    public Nullable<DateTime> Validade {get;set;}
    
    public String LoteNotaFiscal {get;set;}
    
    public String Situacao {get;set;}
    
    public String Observacao {get;set;}
    
    public Nullable<DateTime> Data {get;set;}
    
    /// <summary>
    /// Non-nullable, so it reads 0 when never assigned.
    /// </summary>
    public Int32 UsuarioOid {get;set;}
    
    public Nullable<Decimal> QuantidadeEtiquetasImpressas {get;set;}
    
    public Nullable<Decimal> QuantidadeEntradaConferida {get;set;}
    
    public String DescricaoBitola {get;set;}
    
    public String DescricaoTonalidade {get;set;}
    
    public Nullable<Boolean> VendeApenasSaldo {get;set;}
    
    public Nullable<Boolean> FilialImportadora {get;set;}
    
    /// <summary>
    /// Unlike VendeApenasSaldo, this cannot be null and defaults to false.
    /// </summary>
    public Boolean VendeSaldoOferta {get;set;}
    
    public Decimal PercentualComissao {get;set;}
    
    /// <summary>
    /// Stays null unless a caller assigns it.
    /// </summary>
    public List<Models.MovimentacaoLoteProduto> MovimentacoesLote { get; set; }
}
