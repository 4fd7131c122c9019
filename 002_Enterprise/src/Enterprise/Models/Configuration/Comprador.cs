/*
 * Data holder with no logic. The *SemAprovacao day and value fields are stored as they are, and
 * nothing here checks any purchase against them.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Comprador
    {
        public string Codigo { get; set; }
        public int DiasEstoqueSemAprovacao { get; set; }
        public string Nome { get; set; }
        public bool PermiteEstoqueMinimo { get; set; }
        public string Senha { get; set; }
        public decimal ValorMensalSemAprovacao { get; set; }
        public decimal ValorPedidoSemAprovacao { get; set; }
    }
}
