/*
 * Holds one text value of an e-commerce characteristic, whose id may be null.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ValorCaracteristicaECommerce
    {
        public int? CaracteristicaECommerceId { get; set; }
        public int Id { get; set; }
        public string Valor { get; set; }
    }
}
