/*
 * Data holder with no logic. Inativo is an int rather than a bool, and HorarioCorte is kept as a
 * string.
 */
using System;

namespace Enterprise.Models
{
    public class TipoFrete
    {
        public int ID { get; set; }
        public string Descricao { get; set; }
        public int PrazoEntregaEmHoras { get; set; }
        public string HorarioCorte { get; set; }
        public int Inativo { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int RUsuario { get; set; }
    }
}
