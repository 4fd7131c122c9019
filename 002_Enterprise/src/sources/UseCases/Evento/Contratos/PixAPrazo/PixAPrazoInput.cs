/*
 * Declares a mutable record carrying an order number, e-mail addresses, an instalment, amount, due
 * date, customer and receiver data, account identifiers and a cancel flag.
 */
namespace Enterprise.UseCases.Evento.Contratos.PixAPrazo
{
    public record PixAPrazoInput
    {
        public int NumeroPedido { get; set; }
        public string[] Emails { get; set; }
        public int IDParcela { get; set; }
        public decimal Valor { get; set; }
        public string DataVencimento { get; set; }
        public string IDIntegracao { get; set ; }
        public string CPFCNPJCliente { get; set; }
        public string NomeCliente { get; set ; }
        public string ChavePIXRecebedor { get; set ; }
        public int OIDContaBancaria { get; set ; }
        public int OIDBanco { get; set ; }
        public int OIDContaAReceber { get; set ; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? Cancelar { get; set; }
    }
}
