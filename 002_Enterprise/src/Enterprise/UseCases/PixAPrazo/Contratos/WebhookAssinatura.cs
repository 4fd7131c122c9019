/*
 * Data classes shaping a Pix transaction: PixTransacao holds the end-to-end id, txid, amount,
 * time, payer info and key, with ComponentesValor breaking the amount into parts and Devolucoes
 * listing refunds. Every amount and time is kept as a string, so any parsing into numbers or dates
 * falls to the callers. In ReprocessarBaixaDeContaAReceber a deserialized PixTransacao supplies
 * the Txid written into each output entry and is passed whole to RealizarBaixaDeContaAReceber.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public class PixTransacao
    {
        public string EndToEndId { get; set; }
        public string Txid { get; set; }
        /// <summary>
        /// Amount stays as text exactly as received; nothing in these classes converts or checks
        /// it.
        /// </summary>
        public string Valor { get; set; }
        public string Horario { get; set; }
        public string InfoPagador { get; set; }
        public string Chave { get; set; }
        public ComponentesValor ComponentesValor { get; set; }
        public List<Devolucao> Devolucoes { get; set; }
    }

    public class ComponentesValor
    {
        /// <summary>
        /// Saque and Troco share the SaqueTroco shape, while the other components each have their
        /// own single-field class.
        /// </summary>
        public ValorSimples Original { get; set; }
        public SaqueTroco Saque { get; set; }
        public SaqueTroco Troco { get; set; }
        public Juros Juros { get; set; }
        public Multa Multa { get; set; }
        public Abatimento Abatimento { get; set; }
        public Desconto Desconto { get; set; }
    }

    public class ValorSimples
    {
        public string Valor { get; set; }
    }

    public class SaqueTroco
    {
        public string Valor { get; set; }
        public string ModalidadeAgente { get; set; }
        public string PrestadorDeServicoDeSaque { get; set; }
    }

    public class Juros
    {
        public string Valor_Juros { get; set; }
    }

    public class Multa
    {
        public string Valor_Multa_Documento_Cobranca_Pix { get; set; }
    }

    public class Abatimento
    {
        public string Valor_Abatimento_Documento_Cobranca_Pix { get; set; }
    }

    public class Desconto
    {
        public string Valor_Desconto_Documento_Cobranca_Pix { get; set; }
    }

    public class Devolucao
    {
        public string Id { get; set; }
        public string RtrId { get; set; }
        public string Valor { get; set; }
        public string Natureza { get; set; }
        public string Decricao { get; set; }
        /// <summary>
        /// Holds two times as strings: when the refund was requested and when it settled.
        /// </summary>
        public Horario Horario { get; set; }
        public string Status { get; set; }
        public string Motivo { get; set; }
    }

    public class Horario
    {
        public string Solicitacao { get; set; }
        public string Liquidacao { get; set; }
    }
}
