/*
 * Load capacity per branch and date with observation, last update time and user, and integer
 * Encaixe and Bloqueado; every field but Id may be null.
 */
using System;

namespace Enterprise.Models
{
    public class CapacidadeDeCarga
    {
        public int Id { get; set; }
        public string Filial { get; set; }        
        public DateTime? Data { get; set; }
        public int? Capacidade { get; set; }
        public string Observacao { get; set; }

        public DateTime? AtualizadoEm { get; set; }
        public int? Usuario { get; set; }

        public int? Encaixe { get; set; }
        public int? Bloqueado { get; set; }
    }
}
