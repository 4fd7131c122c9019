/*
 * Payment type entry with Id, Descricao and TPag.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class TipoPagamento
    {
        public string Descricao { get; set; }
        public int Id { get; set; }
        public string TPag { get; set; }
    }
}
