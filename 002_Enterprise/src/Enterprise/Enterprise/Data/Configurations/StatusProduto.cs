/*
 * Describes a product status by CodigoStatus, with Descricao, Tipo and a commission percentage; no
 * logic.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class StatusProduto
    {
        public string CodigoStatus { get; set; }
        public string Descricao { get; set; }
        public decimal PercentualDeComissão { get; set; }
        public string Tipo { get; set; }
    }
}
