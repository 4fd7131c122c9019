/*
 * DANFE print queue row per order number. IniciarImpressaoItemFilaDanfe reads a null Status as
 * pending and reserves the row by setting Status to reserved.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class FilaImpressaoDanfe
    {
        public string Filial { get; set; }
        public string Formato { get; set; }
        public string ImpressoraDestino { get; set; }
        public int NumeroOrdem { get; set; }
        public string Origem { get; set; }
        public int? Status { get; set; }
    }
}
