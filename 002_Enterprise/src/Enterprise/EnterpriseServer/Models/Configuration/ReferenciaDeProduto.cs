/*
 * Property bag with no logic; every field is a string except the integer ID, so unset text fields
 * stay null.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ReferenciaDeProduto
    {
        public string CodigoDeBarraEAN { get; set; }
        public string CodigoEAN { get; set; }
        public string CodigoProduto { get; set; }
        public int ID { get; set; }
        public string Referencia { get; set; }
    }
}
