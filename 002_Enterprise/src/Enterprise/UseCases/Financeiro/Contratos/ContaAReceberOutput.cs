/*
 * Holds one receivable's read-side data as a record that extends DocumentoDeOrigemReceberOutput.
 * Related entities appear as an integer Oid paired with a display string, alongside nullable
 * dates, codes, amounts and flags. ToString, PrintMembers, GetHashCode, Equals and the copy
 * constructor each call the base version first and then handle this type's members in declaration
 * order. A property added here must be added to all four, or it will be missing from the text
 * output, from equality and hashing, or from copies made with a `with` expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Enterprise.UseCases.Financeiro.Contratos
{
    /// <summary>
    /// Value-equality record, so two instances with the same base data and the same member values
    /// compare equal even when they are different objects; every settable property here takes part
    /// in that comparison.
    /// </summary>
    public record ContaAReceberOutput : DocumentoDeOrigemReceberOutput
    {
        /// <summary>
        /// Oid do BorderoReceber
        /// </summary>
        public int BorderoReceberOid { get; set; }

        /// <summary>
        /// Bordero Receber - Codigo e Nome da Agencia + Codigo e Nome do Portador
        /// </summary>
        public string BorderoReceber { get; set; }
        /// <summary>
        /// Oid do ContaDeCobranca
        /// </summary>
        public int ContaDeCobrancaOid { get; set; }

        /// <summary>
        /// Conta de Cobranca - Codigo e Nome da Agencia + Numero
        /// </summary>
        public string ContaDeCobranca { get; set; }
        /// <summary>
        /// Oid do TipoDeCobranca
        /// </summary>
        public int TipoDeCobrancaOid { get; set; }

        /// <summary>
        /// Tipo de Cobranca - Codigo + Nome
        /// </summary>
        public string TipoDeCobranca { get; set; }

        /// <summary>
        /// Oid do Portador
        /// </summary>
        public int PortadorOid { get; set; }

        /// <summary>
        /// Portador - Codigo e Nome
        /// </summary>
        public string Portador { get; set; }
        /// <summary>
        /// Oid do DocumentoDeOrigemAReceber
        /// </summary>
        public int DocumentoDeOrigemAReceberOid { get; set; }

        /// <summary>
        /// Documento de Origem a Receber - Numero 
        /// </summary>
        public string DocumentoDeOrigemAReceber { get; set; }
        /// <summary>
        /// Oid do TipoDeVencimento
        /// </summary>
        public int TipoDeVencimentoOid { get; set; }

        /// <summary>
        /// Tipo de Vencimento - Codigo + Nome
        /// </summary>
        public string TipoDeVencimento { get; set; }
        /// <summary>
        /// The nullable properties from here down default to null rather than a value, so an unset
        /// date, code, amount or flag prints as empty text, hashes as 0 and equals only another
        /// null.
        /// </summary>
        public DateTime? Vencimento { get; set; }
        /// <summary>
        /// Numeric code kept next to the SituacaoProtesto text below; the two are stored, compared
        /// and printed independently, and nothing here keeps them consistent.
        /// </summary>
        public int? SituacaoProtestoCodigo { get; set; }

        /// <summary>
        /// Labels: Funil;Status
        /// </summary>
        public string SituacaoProtesto { get; set; }
        /// <summary>
        /// Numeric code kept next to the SituacaoPrevisao text below; like the protest pair,
        /// neither value is derived from the other in this type.
        /// </summary>
        public int? SituacaoPrevisaoCodigo { get; set; }

        /// <summary>
        /// Labels: Tesouraria;Situacao
        /// </summary>
        public string SituacaoPrevisao { get; set; }
        public DateTime? Pagamento { get; set; }
        public DateTime? LimiteCartorio { get; set; }
        public decimal? CreditoAcumulado { get; set; }
        public DateTime? CotacaoData { get; set; }
        public decimal? CotacaoDaMoeda2 { get; set; }
        public string CodigoInterno { get; set; }
        public bool? Autorizado { get; set; }
        public string NumeroCotacaoPedido { get; set; }
        public DateTime? UltimaBaixaParcial { get; set; }
        /// <summary>
        /// Nullable id paired with the FonteReceita text, unlike the non-nullable Oid properties
        /// above, which read 0 when unset.
        /// </summary>
        public int? FonteReceitaId { get; set; }

        /// <summary>
        /// FonteReceitaItem - Sistema Codigo + Sistema Nome + Fonte Codigo + Fonte Nome 
        /// </summary>
        public string FonteReceita { get; set; }

        /// <summary>
        /// Builds "ContaAReceberOutput { members }" with the type name written as a literal, so
        /// renaming the record does not change this text. Because PrintMembers here always returns
        /// true, the space before the closing brace is always added, giving e.g.
        /// "ContaAReceberOutput { ..., FonteReceita = X }".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ContaAReceberOutput");
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Appends "Name = value" pairs for this type after whatever the base wrote, separated by
        /// ", ". The base return value decides only whether that separator is needed, which avoids
        /// a leading comma when the base prints nothing. Strings are passed as object, so a null
        /// string appends nothing. Nullable values use ToString(), which yields an empty string
        /// when there is no value, so a null prints as "Name = " with nothing after it. This method
        /// returns true unconditionally because it always writes members.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("BorderoReceberOid = ");
            builder.Append(BorderoReceberOid.ToString());
            builder.Append(", BorderoReceber = ");
            builder.Append((object)BorderoReceber);
            builder.Append(", ContaDeCobrancaOid = ");
            builder.Append(ContaDeCobrancaOid.ToString());
            builder.Append(", ContaDeCobranca = ");
            builder.Append((object)ContaDeCobranca);
            builder.Append(", TipoDeCobrancaOid = ");
            builder.Append(TipoDeCobrancaOid.ToString());
            builder.Append(", TipoDeCobranca = ");
            builder.Append((object)TipoDeCobranca);
            builder.Append(", PortadorOid = ");
            builder.Append(PortadorOid.ToString());
            builder.Append(", Portador = ");
            builder.Append((object)Portador);
            builder.Append(", DocumentoDeOrigemAReceberOid = ");
            builder.Append(DocumentoDeOrigemAReceberOid.ToString());
            builder.Append(", DocumentoDeOrigemAReceber = ");
            builder.Append((object)DocumentoDeOrigemAReceber);
            builder.Append(", TipoDeVencimentoOid = ");
            builder.Append(TipoDeVencimentoOid.ToString());
            builder.Append(", TipoDeVencimento = ");
            builder.Append((object)TipoDeVencimento);
            builder.Append(", Vencimento = ");
            builder.Append(Vencimento.ToString());
            builder.Append(", SituacaoProtestoCodigo = ");
            builder.Append(SituacaoProtestoCodigo.ToString());
            builder.Append(", SituacaoProtesto = ");
            builder.Append((object)this.SituacaoProtesto);
            builder.Append(", SituacaoPrevisaoCodigo = ");
            builder.Append(SituacaoPrevisaoCodigo.ToString());
            builder.Append(", SituacaoPrevisao = ");
            builder.Append((object)this.SituacaoPrevisao);
            builder.Append(", Pagamento = ");
            builder.Append(Pagamento.ToString());
            builder.Append(", LimiteCartorio = ");
            builder.Append(LimiteCartorio.ToString());
            builder.Append(", CreditoAcumulado = ");
            builder.Append(CreditoAcumulado.ToString());
            builder.Append(", CotacaoData = ");
            builder.Append(CotacaoData.ToString());
            builder.Append(", CotacaoDaMoeda2 = ");
            builder.Append(CotacaoDaMoeda2.ToString());
            builder.Append(", CodigoInterno = ");
            builder.Append((object)CodigoInterno);
            builder.Append(", Autorizado = ");
            builder.Append(Autorizado.ToString());
            builder.Append(", NumeroCotacaoPedido = ");
            builder.Append((object)NumeroCotacaoPedido);
            builder.Append(", UltimaBaixaParcial = ");
            builder.Append(UltimaBaixaParcial.ToString());
            builder.Append(", FonteReceitaId = ");
            builder.Append(FonteReceitaId.ToString());
            builder.Append(", FonteReceita = ");
            builder.Append((object)this.FonteReceita);
            return true;
        }

        /// <summary>
        /// Folds the base hash and each member's hash into one value. At each step the running
        /// value is multiplied by -1521134295 and the next member's hash is added. For example, a
        /// running value of 1 and a member hash of 2 give 1 * -1521134295 + 2 = -1521134293. In the
        /// default unchecked context the products wrap on overflow instead of throwing. Null
        /// strings and empty nullables contribute 0. The member list must match Equals exactly, so
        /// that equal instances keep equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((((((((((((((((((((((base.GetHashCode() * -1521134295 + EqualityComparer<int>.Default.GetHashCode(BorderoReceberOid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BorderoReceber)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(ContaDeCobrancaOid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ContaDeCobranca)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(TipoDeCobrancaOid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TipoDeCobranca)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(PortadorOid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Portador)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(DocumentoDeOrigemAReceberOid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DocumentoDeOrigemAReceber)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(TipoDeVencimentoOid)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TipoDeVencimento)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(Vencimento)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(SituacaoProtestoCodigo)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SituacaoProtesto)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(SituacaoPrevisaoCodigo)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SituacaoPrevisao)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(Pagamento)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(LimiteCartorio)) * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(CreditoAcumulado)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(CotacaoData)) * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(CotacaoDaMoeda2)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CodigoInterno)) * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(Autorizado)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(NumeroCotacaoPedido)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(UltimaBaixaParcial)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FonteReceitaId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FonteReceita);
        }

        /// <summary>
        /// Returns true at once for the same reference. Otherwise it requires the base comparison
        /// to succeed, then compares each member with its type's default comparer in the same order
        /// as GetHashCode. Strings compare ordinally and case-sensitively, and two nulls are equal.
        /// The &amp;&amp; chain stops at the first member that differs.
        /// </summary>
        public virtual bool Equals(ContaAReceberOutput? other)
        {
            return (object)this == other || base.Equals((DocumentoDeOrigemReceberOutput?)other) && EqualityComparer<int>.Default.Equals(BorderoReceberOid, other.BorderoReceberOid) && EqualityComparer<string>.Default.Equals(BorderoReceber, other.BorderoReceber) && EqualityComparer<int>.Default.Equals(ContaDeCobrancaOid, other.ContaDeCobrancaOid) && EqualityComparer<string>.Default.Equals(ContaDeCobranca, other.ContaDeCobranca) && EqualityComparer<int>.Default.Equals(TipoDeCobrancaOid, other.TipoDeCobrancaOid) && EqualityComparer<string>.Default.Equals(TipoDeCobranca, other.TipoDeCobranca) && EqualityComparer<int>.Default.Equals(PortadorOid, other.PortadorOid) && EqualityComparer<string>.Default.Equals(Portador, other.Portador) && EqualityComparer<int>.Default.Equals(DocumentoDeOrigemAReceberOid, other.DocumentoDeOrigemAReceberOid) && EqualityComparer<string>.Default.Equals(DocumentoDeOrigemAReceber, other.DocumentoDeOrigemAReceber) && EqualityComparer<int>.Default.Equals(TipoDeVencimentoOid, other.TipoDeVencimentoOid) && EqualityComparer<string>.Default.Equals(TipoDeVencimento, other.TipoDeVencimento) && EqualityComparer<DateTime?>.Default.Equals(Vencimento, other.Vencimento) && EqualityComparer<int?>.Default.Equals(SituacaoProtestoCodigo, other.SituacaoProtestoCodigo) && EqualityComparer<string>.Default.Equals(SituacaoProtesto, other.SituacaoProtesto) && EqualityComparer<int?>.Default.Equals(SituacaoPrevisaoCodigo, other.SituacaoPrevisaoCodigo) && EqualityComparer<string>.Default.Equals(SituacaoPrevisao, other.SituacaoPrevisao) && EqualityComparer<DateTime?>.Default.Equals(Pagamento, other.Pagamento) && EqualityComparer<DateTime?>.Default.Equals(LimiteCartorio, other.LimiteCartorio) && EqualityComparer<decimal?>.Default.Equals(CreditoAcumulado, other.CreditoAcumulado) && EqualityComparer<DateTime?>.Default.Equals(CotacaoData, other.CotacaoData) && EqualityComparer<decimal?>.Default.Equals(CotacaoDaMoeda2, other.CotacaoDaMoeda2) && EqualityComparer<string>.Default.Equals(CodigoInterno, other.CodigoInterno) && EqualityComparer<bool?>.Default.Equals(Autorizado, other.Autorizado) && EqualityComparer<string>.Default.Equals(NumeroCotacaoPedido, other.NumeroCotacaoPedido) && EqualityComparer<DateTime?>.Default.Equals(UltimaBaixaParcial, other.UltimaBaixaParcial) && EqualityComparer<int?>.Default.Equals(FonteReceitaId, other.FonteReceitaId) && EqualityComparer<string>.Default.Equals(FonteReceita, other.FonteReceita);
        }

        /// <summary>
        /// Copies the base part first through the base copy constructor, then assigns every member
        /// of this type. The copy is shallow: each property is a string or a value type, so the
        /// clone shares string instances, which cannot change. A `with` expression clones through
        /// this constructor, so a member left out here would come back with its default in the
        /// copy.
        /// </summary>
        protected ContaAReceberOutput(ContaAReceberOutput original) : base((DocumentoDeOrigemReceberOutput)original)
        {
            BorderoReceberOid = original.BorderoReceberOid;
            BorderoReceber = original.BorderoReceber;
            ContaDeCobrancaOid = original.ContaDeCobrancaOid;
            ContaDeCobranca = original.ContaDeCobranca;
            TipoDeCobrancaOid = original.TipoDeCobrancaOid;
            TipoDeCobranca = original.TipoDeCobranca;
            PortadorOid = original.PortadorOid;
            Portador = original.Portador;
            DocumentoDeOrigemAReceberOid = original.DocumentoDeOrigemAReceberOid;
            DocumentoDeOrigemAReceber = original.DocumentoDeOrigemAReceber;
            TipoDeVencimentoOid = original.TipoDeVencimentoOid;
            TipoDeVencimento = original.TipoDeVencimento;
            Vencimento = original.Vencimento;
            SituacaoProtestoCodigo = original.SituacaoProtestoCodigo;
            SituacaoProtesto = original.SituacaoProtesto;
            SituacaoPrevisaoCodigo = original.SituacaoPrevisaoCodigo;
            SituacaoPrevisao = original.SituacaoPrevisao;
            Pagamento = original.Pagamento;
            LimiteCartorio = original.LimiteCartorio;
            CreditoAcumulado = original.CreditoAcumulado;
            CotacaoData = original.CotacaoData;
            CotacaoDaMoeda2 = original.CotacaoDaMoeda2;
            CodigoInterno = original.CodigoInterno;
            Autorizado = original.Autorizado;
            NumeroCotacaoPedido = original.NumeroCotacaoPedido;
            UltimaBaixaParcial = original.UltimaBaixaParcial;
            FonteReceitaId = original.FonteReceitaId;
            FonteReceita = original.FonteReceita;
        }

        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless constructor, so this
        /// explicit one keeps `new ContaAReceberOutput()` and object initializers working; every
        /// property starts at its default.
        /// </summary>
        public ContaAReceberOutput()
        {
        }
    }
}
