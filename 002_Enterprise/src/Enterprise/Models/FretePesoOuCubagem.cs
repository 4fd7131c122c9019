/*
 * Freight calculation method linked to a freight type id. Inativo and Usuario are strings, not a
 * bool or a user Oid.
 */
using System;

namespace Enterprise.Models
{
    public class FretePesoOuCubagem
    {
        public int Id { get; set; }
        public int IdTipoFrete { get; set; }
        public string MetodoCalculo { get; set; }
        public string Inativo { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public string Usuario { get; set; }
    }
}
