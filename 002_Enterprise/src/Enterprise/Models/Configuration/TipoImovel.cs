/*
 * Plain data class with no logic; IdFase is nullable and sits beside a FaseObra reference that the
 * class never keeps in step with it.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class TipoImovel
    {
        public FaseObra FaseObra { get; set; }
        public int? Id { get; set; }
        public int? IdFase { get; set; }
        public bool Inativo { get; set; }
        public string Nome { get; set; }
        public decimal ValorM2 { get; set; }
    }
}
