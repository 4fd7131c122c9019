/*
 * Pairs a string Codigo with its Descricao; holds no logic.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class CodigoCEST
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
