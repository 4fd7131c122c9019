/*
 * Property-only saved report filter for a user and report code, with the filter stored as a string
 * and creation and update dates.
 */
using System;

namespace Enterprise.Models
{
    public class FiltroRelatorio
    {
        public int Id { get; set; }
        public string CodigoRelatorio { get; set; }
        public int OidUsuario { get; set; }
        public string Nome { get; set; }
        public string Filtro { get; set; }
        public DateTime DataAtualizacao { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
