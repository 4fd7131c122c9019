/*
 * Data class for a client's cashback: initial value, current Saldo, optional Validade, CNPJCPF, a
 * byte Utilizado and its detail entries.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ControleCashback
    {
        public int OidCliente { get; set; }
        public decimal ValorInicial { get; set; }
        public decimal Saldo { get; set; }
        public DateTime? Validade { get; set; }
        public string CNPJCPF { get; set; }
        public byte Utilizado { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until set.
        /// </summary>
        public List<ControleCashbackDetalhe> ControleCashbackDetalhe { get; set; }
    }
}
