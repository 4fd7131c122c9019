/*
 * Fixed-asset account configuration entity: an oid plus the oids of the accounting, realization,
 * monetary correction, revaluation reserve, special and counterpart accounts, with a type, a
 * realization type and a special type; properties only.
 */
using System;

namespace Enterprise.Models
{
    public class ContaAtivoFixo
    {
        public int Oid { get; set; }
        public int ContaContabilOid { get; set; }
        public int ContaRealizacaoOid { get; set; }
        public int ContaCorrecaoMonetariaOid { get; set; }
        public int ContaReservaReavaliacaoOid { get; set; }
        public int ContaEspecialOid { get; set; }
        public int ContaContrapartidaBaixaOid { get; set; }
        public int ContaContrapartidaCmOid { get; set; }
        public int ContaContrapartidaRealizacaoOid { get; set; }
        public TipoContaAtivoFixo? Tipo { get; set; }
        public TipoRealizacaoContaAtivoFixo? TipoRealizacao { get; set; }
        public string TipoEspecial { get; set; }
    }
}
