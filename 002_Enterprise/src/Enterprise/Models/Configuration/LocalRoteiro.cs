/*
 * Links a Roteiro through its string CodigoRoteiro with a Cidade and a Categoria
 * (CategoriaBairro); the last two also carry integer keys.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class LocalRoteiro
    {
        public Categoria CategoriaBairro { get; set; }
        public int CategoriaBairroOid { get; set; }
        public Cidade Cidade { get; set; }
        public int CidadeOid { get; set; }
        public string CodigoRoteiro { get; set; }
        public Roteiro Roteiro { get; set; }
    }
}
