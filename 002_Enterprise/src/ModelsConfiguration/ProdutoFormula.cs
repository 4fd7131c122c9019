/*
 * Data class for one component line of a product formula: component code, CodigoCor, unit,
 * quantity and update time.
 */
using System;

namespace Enterprise.Models
{
    public class ProdutoFormula
    {
        public int Id { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoProdutoComponente { get; set; }
        public string CodigoCor { get; set; }
        public string Unidade { get; set; }
        public decimal Quantidade { get; set; }
        public DateTime? AtualizadoEm { get; set; }
    }
}
