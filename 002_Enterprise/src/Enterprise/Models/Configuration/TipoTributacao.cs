/*
 * Taxation type row holding a numeric Id, a short Tipo text and a Descricao.
 */
using System;

namespace Enterprise.Models
{
    public class TipoTributacao
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
    }
}
