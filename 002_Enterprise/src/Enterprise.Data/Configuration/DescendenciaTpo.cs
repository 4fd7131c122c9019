/*
 * Relates a lower and an upper Tpo by oid at a given Nivel.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DescendenciaTpo
    {
        public int Nivel { get; set; }
        public int TpoInferior { get; set; }
        public int TpoSuperior { get; set; }
    }
}
