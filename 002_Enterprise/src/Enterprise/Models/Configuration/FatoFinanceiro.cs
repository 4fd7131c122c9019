/*
 * Specialises Item with integer keys, nullable dates, Valor and three nullable enum fields
 * (StatusEmissao, Sinal, Situacao). Its only behaviour is the DefinirClasseOid override.
 */
using System;

namespace Enterprise.Models
{
    public class FatoFinanceiro : Item
    {
        public int MoedaOid { get; set; }
        public int TipoOid { get; set; }
        public int FontePagadoraOid { get; set; }
        public int AtoFinanceiroOid { get; set; }
        public int HistoricoOid { get; set; }
        /// <summary>
        /// TpoOid is nullable, while the other keys are plain ints that read zero when unset.
        /// </summary>
        public int? TpoOid { get; set; }
        public int FatoFinanceiroOid { get; set; }
        public DateTime? Disponibilidade { get; set; }
        public DateTime? Data { get; set; }
        public DateTime? DataConciliado { get; set; }
        public string Historico { get; set; }
        public decimal Valor { get; set; }
        public StatusDeEmissaoDocOrigem? StatusEmissao { get; set; }
        public Sinal? Sinal { get; set; }
        public SituacaoFatoFinanceiro? Situacao { get; set; }
        public int FilialAlternativaOid { get; set; }
        public int IdFonteReceita { get; set; }
        public int Transferencia { get; set; }

        protected override void DefinirClasseOid()
        {
            // Fixes ClasseOid to a category constant, as the other Item subtypes here do with
            // their own constants.
            ClasseOid = Enterprise.Oids.Oid.Categoria.FATO_FINANCEIRO;
        }
    }
}
