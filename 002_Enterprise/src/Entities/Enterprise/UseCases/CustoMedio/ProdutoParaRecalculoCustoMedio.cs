/*
 * Record that pairs a product code with a date, a previous date and a MesAnterior flag; it holds
 * no logic.
 */
using Enterprise.DB;
using System;

namespace Enterprise.UseCases.CustoMedio
{
    public record ProdutoParaRecalculoCustoMedio
    {
        public string CodigoProduto { get; set; }
        public DateTime Data { get; set; }
        public DateTime DataAnterior { get; set; }
        public bool MesAnterior { get; set; }
    }
}
