/*
 * E-commerce department with a code, a name and an e-commerce platform oid.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DepartamentoECommerce
    {
        public string Codigo { get; set; }
        public int Id { get; set; }
        public string Nome { get; set; }
        public int PlataformaECommerceOid { get; set; }
    }
}
