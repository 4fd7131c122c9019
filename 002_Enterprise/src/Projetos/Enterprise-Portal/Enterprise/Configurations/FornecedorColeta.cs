/*
 * BaseTabela subclass for a supplier's entry in a collection detail, with keys for detail,
 * supplier, payment form and category. It also holds optional dates and quantity, initial and
 * final values, two tax amounts, and an alternative input with its price.
 */
using System;

namespace Enterprise.Models
{
    public class FornecedorColeta : BaseTabela
    {
        public int DetalheColetaOid { get; set; }
        public int FornecedorOid { get; set; }
        public int FormaDePagarOid { get; set; }
        public int CategoriaOid { get; set; }
        public DateTime? Data { get; set; }
        public DateTime? DataEntrega { get; set; }
        public decimal? Quantidade { get; set; }
        public decimal ValorInicial { get; set; }
        public decimal ValorFinal { get; set; }
        public int Oid { get; set; }
        public decimal ValorSubstituicaoTributaria { get; set; }
        public decimal ValorTributacaoAntecipada { get; set; }
        public string InsumoAlternativo { get; set; }
        public decimal PrecoInsumoAlternativo { get; set; }
    }
}
