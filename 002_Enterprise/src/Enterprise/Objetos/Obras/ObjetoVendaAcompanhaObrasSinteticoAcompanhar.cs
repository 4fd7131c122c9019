/*
 * A mutable record that keeps only the order-level header, totals, group and IdObra fields of
 * ObjetoVendaAcompanhaObraCompleto and has no item fields.
 */
using System;

namespace Enterprise.Datasets.Obras
{
    public record ObjetoFinalVendaAcompanhaObraSintetico
    {
        public string? Filial { get; set; }
        public DateTime? Data { get; set; }
        public int NumeroPedido { get; set; }
        public string? Vendedor { get; set; }
        public string? Cliente { get; set; }
        public string? Obra { get; set; }
        public decimal TotalBruto { get; set; }
        public decimal TotalDespesas { get; set; }
        public decimal TotalDesconto { get; set; }
        public decimal TotalPedido { get; set; }
        public string? Grupo1 { get; set; }
        public string? Grupo1Descricao { get; set; }
        public int IdObra { get; set; }
          
        /// <summary>
        /// These ids are internal, so only code in the same assembly can read or set them.
        /// </summary>
        internal int OidFilial{ get; set; }
        internal int OidVendedor{ get; set; }
        
    }
}
