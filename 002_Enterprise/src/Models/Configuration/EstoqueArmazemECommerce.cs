/*
 * Data class for a product quantity in an e-commerce warehouse, with an optional send date and an
 * ArmazemECommerce navigation.
 */
using System;

namespace Enterprise.Models
{
    public class EstoqueArmazemECommerce
    {
        public int Id { get; set; }
        public int IdArmazem { get; set; }
        public string CodigoProduto { get; set; }
        public decimal Quantidade { get; set; }
        public DateTime? DataEnvio { get; set; }
        public ArmazemECommerce ArmazemECommerce { get; set; }
    }
}
