/*
 * A named status with an Inativo flag, a nullable Id and a list of RelacionaObraStatus links that
 * is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class StatusObra
    {
        public int? Id { get; set; }
        public bool Inativo { get; set; }
        public string Nome { get; set; }
        public IList<RelacionaObraStatus> RelacionamentoObrasStatus { get; set; }
    }
}
