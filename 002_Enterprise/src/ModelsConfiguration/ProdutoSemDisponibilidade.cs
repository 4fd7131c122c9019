/*
 * Data class recording per product and branch whether sale without available quantity is allowed,
 * with who updated it and when.
 */
using System;

namespace Enterprise.Models
{
    public class ProdutoSemDisponibilidade
    {
        public int Id { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoFilial { get; set; }
        public bool VendaSemQuantidadeDisponivel { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int AtualizadoPor { get; set; }
    }
}
