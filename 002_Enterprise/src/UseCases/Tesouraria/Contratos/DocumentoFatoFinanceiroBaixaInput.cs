/*
 * Input records for a settlement document, holding its cash account, type, number, date and
 * amount, with optional references, a list of charges and one discount. Each charge and the
 * discount carries its own escritural-collection oid, and ContasBaixaInput pairs one account oid
 * with an amount.
 */
using System.Collections.Generic;
using System;

namespace Enterprise.UseCases.Tesouraria.Contratos
{
    public record DocumentoFatoFinanceiroBaixaInput
    {
        public int ContaCaixaOid { get; set; }

        public int TipoDocumentoOid { get; set; }

        public string Numero { get; set; }

        public DateTime Data { get; set; }

        public decimal Valor { get; set; }

        public int? MoedaOid { get; set; }

        public int? TpoOid { get; set; }

        /// <summary>
        /// With no initializer, Encargos and Desconto stay null unless the caller sets them.
        /// </summary>
        public List<EncargoInput> Encargos { get; set; }

        public DescontoInput Desconto { get; set; }

        /// <summary>
        /// The nullable oids are null when no reference is given.
        /// </summary>
        public int? ContaReceberOid { get; set; }
    }

    public record DescontoInput
    {
        public decimal Valor { get; set; }

        public int OidDescontoCobrancaEscritural { get; set; }
    }

    public record EncargoInput
    {
        public decimal Valor { get; set; }

        public int OidEncargoCobrancaEscritural { get; set; }
    }

    public record ContasBaixaInput
    {
        public int ContaOid { get; set; }

        public decimal Valor { get; set; }
    }
}
