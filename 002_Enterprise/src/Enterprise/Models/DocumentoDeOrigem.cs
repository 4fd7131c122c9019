/*
 * Source document derived from Item, holding series, formula, barcode, dates and amounts in two
 * currencies. It links to people, the payment form, TPO, currencies, situation and document type.
 * Most links come as an int Oid plus a navigation property. The Oid columns are non-nullable ints,
 * so an unset link reads as zero.
 */
using System;

namespace Enterprise.Models
{
    public class DocumentoDeOrigem : Item
    {
        public string Serie { get; set; }
        public string Formula { get; set; }
        public string CodigoBarra { get; set; }
        public string NotaFiscalEletronica { get; set; }
        public int SituacaoOid { get; set; }
        public int RepresentanteOid { get; set; }
        public int FornecedorOid { get; set; }
        public int FormaDePagarOid { get; set; }
        public int TpoOid { get; set; }
        public int Moeda2Oid { get; set; }
        public int Moeda1Oid { get; set; }
        public int DestinatarioOid { get; set; }
        public int EmitenteOid { get; set; }
        public int TipoOid { get; set; }
        public int ClienteOid { get; set; }
        public int EnderecoOid { get; set; }
        public DateTime? Chegada { get; set; }
        public DateTime Emissao { get; set; }
        /// <summary>
        /// Both currency amounts are nullable and separate from Moeda1Oid and Moeda2Oid, so a
        /// document can name a currency without carrying an amount in it.
        /// </summary>
        public decimal? ValorNaMoeda2 { get; set; }
        public decimal? ValorNaMoeda1 { get; set; }
        /// <summary>
        /// Direto is bool?, so null is a third state apart from true and false.
        /// </summary>
        public bool? Direto { get; set; }
        public int StatusEmissao { get; set; }
        public decimal ValorDeducao { get; set; }
        public DateTime? Programacao { get; set; }
        /// <summary>
        /// FonteReceitaId has no matching navigation property.
        /// </summary>
        public int FonteReceitaId { get; set; }
        public Categoria Situacao { get; set; }
        public Pessoa Representante { get; set; }
        public Pessoa Fornecedor { get; set; }
        // Item: a configuração da conta a pagar liga a forma de pagar como Item (HasOne<Item>).
        public Item FormaDePagar { get; set; }
        public TPO Tpo { get; set; }
        public Moeda Moeda1 { get; set; }
        public Moeda Moeda2 { get; set; }
        public Pessoa Destinatario { get; set; }
        public Pessoa Emitente { get; set; }
        public TipoDocumento Tipo { get; set; }
        public Pessoa Cliente { get; set; }

        /// <summary>
        /// Leaves ClasseOid untouched, in contrast with Promocao, whose override assigns a fixed
        /// value.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            // A classe do documento de origem é definida pelas especializações (conta a pagar, a receber...) ou pelo próprio registro.
        }
    }
}
