/*
 * Holds a discount coupon's fields as they arrive on input. Every scalar property is nullable, so
 * a caller can leave any of them unset. Only the branch and product lists are declared without
 * nullability.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.CupomDesconto.Contratos
{
    public record CupomDescontoInput
    {
        public string? Descricao { get; set; }
        public int? TipoDesconto { get; set; }
        public DateTime? ValidadeInicial { get; set; }
        public DateTime ? ValidadeFinal { get; set; }
        public int? MaximoUtilizacao { get; set; }   
        public decimal? ValorMinimoVenda { get; set; }
        public string? ClienteMais { get; set; }
        public decimal? ValorDesconto { get; set; }
        public bool? Acumulativo { get; set; }
        public bool? Inativo { get; set; }
        public bool? AplicavelSobreProdutoEmOferta { get; set; }

        /// <summary>
        /// Record equality compares these lists by reference, so two inputs with identical list
        /// contents in different list instances are not equal.
        /// </summary>
        public List<string> Filiais { get; set; }
        public List<string> Produtos { get; set; }

    }
}
