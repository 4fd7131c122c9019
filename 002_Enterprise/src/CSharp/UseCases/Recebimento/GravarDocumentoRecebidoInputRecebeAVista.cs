/*
 * Mutable record for one entry of the RecebeAVista list: amount, cheque amount, type, identifier,
 * document number, instalment count and history text, with no validation.
 */
namespace Enterprise.UseCases.Recebimento
{
    public record GravarDocumentoRecebidoInputRecebeAVista
    {
        public decimal Valor { get; set; }

        public int Manual { get; set; }

        public decimal ValorCheques { get; set; }

        public int Tipo { get; set; }

        public int Oid { get; set; }

        public string NumeroDocumento { get; set; }

        public int NumeroParcelas { get; set; }

        public string Historico { get; set; }
    }
}
