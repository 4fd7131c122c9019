/*
 * Pairs a CodigoRelatorio string with an OidUsuario and a DataCriacao timestamp.
 */
using System;

namespace Enterprise.Models
{
    public class RelatoriosFavoritos
    {
        public int Id { get; set; }
        public string CodigoRelatorio { get; set; }
        public int OidUsuario { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
