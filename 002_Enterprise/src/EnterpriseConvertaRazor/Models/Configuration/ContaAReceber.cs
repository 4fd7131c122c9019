/*
 * Receivable document entity deriving from DocumentoDeOrigem, with due, payment, protest,
 * forecast, collection and partial write-off data, plus Item navigations for its related oids. A
 * static helper turns the stored forecast situation number into display text. DefinirClasseOid
 * sets the class oid from the CONTA_A_RECEBER category constant.
 */
using System;

namespace Enterprise.Models
{
    public class ContaAReceber : DocumentoDeOrigem
    {
        public int DocumentoDeOrigemAReceberOid { get; set; }
        public string CodigoInterno { get; set; }
        public string NumeroCotacaoPedido { get; set; }
        public int TipoDeVencimentoOid { get; set; }
        public int PortadorOid { get; set; }
        public SituacaoProtesto? SituacaoProtesto { get; set; }
        public SituacaoPrevisao? SituacaoPrevisao { get; set; }
        public decimal? CreditoAcumulado { get; set; }
        public DateTime? CotacaoData { get; set; }
        public decimal? CotacaoDaMoeda2 { get; set; }
        public DateTime? LimiteCartorio { get; set; }
        public DateTime? Pagamento { get; set; }
        public DateTime? Vencimento { get; set; }
        public bool? Autorizado { get; set; }
        public int BorderoReceberOid { get; set; }
        public int ContaDeCobrancaOid { get; set; }
        public int TipoDeCobrancaOid { get; set; }
        public DateTime? UltimaBaixaParcial { get; set; }
        public Item BorderoReceber { get; set; }
        public Item ContaDeCobranca { get; set; }
        public Item DocumentoDeOrigemAReceber { get; set; }
        public Item Portador { get; set; }
        public Item TipoDeCobranca { get; set; }
        public Item TipoDeVencimento { get; set; }

        /// <summary>Descrição da situação de previsão (coluna SituacaoPrevisao) do documento.</summary>
        public static string ObterDescricaoSituacaoPrevisao(int situacaoPrevisao)
        {
            // The switch takes a raw int so a value read straight from the column can be passed
            // in; each case casts a SituacaoPrevisao enum member to compare against it.
            switch (situacaoPrevisao)
            {
                case (int)Enterprise.SituacaoPrevisao.Previsto: return "Previsto";
                case (int)Enterprise.SituacaoPrevisao.Consolidado: return "Consolidado";
                case (int)Enterprise.SituacaoPrevisao.Confirmado: return "Confirmado";
                case (int)Enterprise.SituacaoPrevisao.Liberado: return "Liberado";
                case (int)Enterprise.SituacaoPrevisao.PendentePrevisto: return "Pendente Previsto";
                case (int)Enterprise.SituacaoPrevisao.PendenteConfirmado: return "Pendente Confirmado";
                // Any number outside the six listed members yields an empty string rather than an
                // error.
                default: return string.Empty;
            }
        }

        protected override void DefinirClasseOid()
        {
            // Unlike ContaAPagar, the class oid comes from a shared category constant instead of a
            // literal.
            ClasseOid = Enterprise.Oids.Oid.Categoria.CONTA_A_RECEBER;
        }
    }
}
