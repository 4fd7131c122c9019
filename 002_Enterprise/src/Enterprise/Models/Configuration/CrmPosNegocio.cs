/*
 * Specialises Item with Pessoa references, a date, a value and a list of CrmAtividade; its only
 * behaviour is the DefinirClasseOid override.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class CrmPosNegocio : Item
    {
        public IList<CrmAtividade> Atividades { get; set; }
        public Pessoa Cliente { get; set; }
        public int? ClienteOid { get; set; }
        public Pessoa Contato { get; set; }
        public int ContatoOid { get; set; }
        public DateTime DataProvavel { get; set; }
        public Pessoa Indicador { get; set; }
        public int IndicadorOid { get; set; }
        public decimal ValorProvavel { get; set; }
        public Pessoa Vendedor { get; set; }
        public int VendedorOid { get; set; }

        protected override void DefinirClasseOid()
        {
            // Sets ClasseOid to a fixed category constant rather than to a value that varies per
            // instance.
            ClasseOid = Enterprise.Oids.Oid.Categoria.POSSIVEL_NEGOCIO;
        }
    }
}
