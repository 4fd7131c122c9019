/*
 * Data class tracking the e-mail sending of a boleto for an order, with an emission date, a
 * nullable send date and integer send and error situations.
 */
using System;

namespace Enterprise.Models
{
    public class ControleBoletoEmail
    {
        public int Id { get; set; }
        public int NumeroPedido { get; set; }
        public int NumeroOrdem { get; set; }
        public int OidDocumentoOrigem { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime? DataEnvio { get; set; }
        public int OidContasReceber { get; set; }
        public int SituacaoEnvio { get; set; }
        public int SituacaoErro { get; set; }
    }
}
