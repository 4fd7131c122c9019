/*
 * Detail line of a note with product Oid, quantity and unit price. DocumentoDeOrigem and Unidade
 * each appear both as an Oid and as a navigation, while the product has only its Oid.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DetalheDeNota
    {
        public string Descricao { get; set; }
        public DocumentoDeOrigem DocumentoDeOrigem { get; set; }
        public int DocumentoDeOrigemOid { get; set; }
        public int Oid { get; set; }
        public int ProdutoOid { get; set; }
        public decimal Quantidade { get; set; }
        public Unidade Unidade { get; set; }
        public int UnidadeOid { get; set; }
        public decimal ValorUnitario { get; set; }
    }
}
