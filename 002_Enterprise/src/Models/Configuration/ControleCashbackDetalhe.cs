/*
 * Data class for one cashback movement of a client: Valor, Observacao, CriadoEm, user Oid and a
 * byte Tipo, keyed by Id.
 */
using System;

namespace Enterprise.Models
{
    public class ControleCashbackDetalhe
    {
        public int Id { get; set; }
        public int OidCliente { get; set; }
        public int IdentificadorOperacao { get; set; }
        public decimal Valor { get; set; }
        public string Observacao { get; set; }
        public DateTime CriadoEm { get; set; }
        public int OidUsuario { get; set; }
        public byte Tipo { get; set; }
    }
}
