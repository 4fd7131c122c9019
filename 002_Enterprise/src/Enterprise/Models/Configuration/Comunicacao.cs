/*
 * Ties a Valor string to a Categoria, an Item and an optional Endereco. EnderecoOid is the only
 * nullable key, so the other keys read zero when unset.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Comunicacao
    {
        public Categoria Categoria { get; set; }
        public int CategoriaOid { get; set; }
        public Endereco Endereco { get; set; }
        public int? EnderecoOid { get; set; }
        public int Ident { get; set; }
        public Item Item { get; set; }
        public int ItemOid { get; set; }
        public int Oid { get; set; }
        public string Valor { get; set; }
    }
}
