using System;

namespace Enterprise.UseCases.Financeiro.Contratos
{
    /// <summary>
    /// Conta a pagar como a API devolve (ConversorContaAPagarOutput preenche a partir da entidade ContaAPagar).
    /// </summary>
    public record ContaAPagarOutput : DocumentoDeOrigemPagarOutput
    {
        /// <summary>Oid do documento de origem a pagar.</summary>
        public int DocumentoDeOrigemAPagarOid { get; set; }

        /// <summary>Documento de origem a pagar - número.</summary>
        public string DocumentoDeOrigemAPagar { get; set; }

        public int GrupoDeBorderoOid { get; set; }
        public string GrupoDeBordero { get; set; }

        public int TipoDeVencimentoOid { get; set; }
        public string TipoDeVencimento { get; set; }

        public int? SituacaoPrevisaoCodigo { get; set; }

        /// <summary>Descrição da situação da previsão.</summary>
        public string SituacaoPrevisao { get; set; }

        public int? SituacaoProtestoCodigo { get; set; }

        /// <summary>Descrição da situação do protesto.</summary>
        public string SituacaoProtesto { get; set; }

        public int PortadorOid { get; set; }
        public string Portador { get; set; }

        public DateTime? LimiteCartorio { get; set; }
        public DateTime? Pagamento { get; set; }
        public DateTime? Vencimento { get; set; }
        public bool? Autorizado { get; set; }
        public decimal ValorBase { get; set; }

        public int FavorecidoOid { get; set; }
        public string Favorecido { get; set; }

        public string CodigoInterno { get; set; }
        public DateTime? CotacaoData { get; set; }
        public decimal? CotacaoDaMoeda2 { get; set; }
        public decimal? CreditoAcumulado { get; set; }
    }
}
