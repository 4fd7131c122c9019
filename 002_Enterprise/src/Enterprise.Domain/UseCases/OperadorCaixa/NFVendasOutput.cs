/*
 * Record holding one sales note's date, number, series, amounts, emission type, access key and
 * customer document as plain settable properties.
 */
using System;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record NFVendasOutput{
        public DateTime DataEmissaoNF { get; set; }     
        public string NumeroNota { get; set; }          
        public string SerieNota { get; set; }           
        public decimal SubTotalDaNota { get; set; }     
        public decimal DescontoDaNota { get; set; }     
        public decimal ValorAcrescimo { get; set; }     
        public decimal ValorTotalLiquido { get; set; }  
        public string TipoEmissaoDaNota { get; set; }   
        public string ChaveDeAcessoDaNota { get; set; } 
        public string CpfCnpjDoClienteDaNota { get; set; }
    }
}
