/*
 * CIAP control entity per branch and calculation month, with total and taxed outbound values,
 * processed flag and timestamp, creation flag and user. EstornarCiap clears Processado and
 * DataHoraProcessamento when it reverses a CIAP.
 */
using System;

namespace Enterprise.Models
{
    public class ControleCreditoIcmsAtivoPermanente
    {
        public int Oid { get; set; }
        public string CodigoFilial { get; set; }
        public DateTime? MesAnoCalculo { get; set; }
        public decimal ValorTotalSaidas { get; set; }
        public decimal ValorTotalSaidasTributadas { get; set; }
        public bool Processado { get; set; }
        public DateTime? DataHoraProcessamento { get; set; }
        public CreditoIcmsAtivoPermanenteFlagCriacao? FlagCriacao { get; set; }
        public int UsuarioOid { get; set; }
    }
}
