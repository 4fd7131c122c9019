/*
 * Deferred Pix charge identified by the string IDIntegracao, for an order and installment. It
 * holds the request and payload, status, note, user and optional timestamps. Historicos starts as
 * an empty list, so adding entries to a new instance needs no null check.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class CobrancaPixAPrazo
    {
        public string IDIntegracao { get; set; }
        public DateTime? CriadoEm { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int NumeroPedido { get; set; }
        public int IDParcela { get; set; }
        public string Requisicao { get; set; }
        public string PayloadRequisicao { get; set; }
        public string Status { get; set; }
        public string Observacao { get; set; }
        public int OidUsuario { get; set; }
        public ICollection<CobrancaPixAPrazoHistorico> Historicos { get; set; } = new List<CobrancaPixAPrazoHistorico>();
    }
}
