/*
 * Data holder with no logic: validity dates, a usage cap, an optional minimum sale and discount
 * value, flags, and the FilaisCupom, ProdutosCupom and Controles child lists.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class CupomDesconto
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public DateTime ValidadeInicial { get; set; }
        public DateTime ValidadeFinal { get; set; }
        public int MaximoUtilizacao { get; set; }
        public decimal? ValorMinimoVenda { get; set; }
        public string ClienteMais { get; set; }
        public decimal? ValorDesconto { get; set; }
        public DateTime AtualizadoEm { get; set; }
        public int OidUsuario { get; set; }
        /// <summary>
        /// Stored as an int; the TipoDescontoCupom enum names its values 1, 2 and 3, e.g. casting 2
        /// gives TipoDescontoCupom.Valor.
        /// </summary>
        public int TipoDesconto { get; set; }
        public bool Inativo { get; set; }
        public bool Acumulativo { get; set; }
        public bool AplicavelSobreProdutoEmOferta { get; set; }
        public List<CupomDescontoFilial> FilaisCupom { get; set; }
        public List<CupomDescontoProduto> ProdutosCupom { get; set; }
        public List<CupomDescontoControle> Controles { get; set; }
    }
}
