/*
 * E-commerce warehouse per platform with code, description, nullable stock percentage and disabled
 * flag, and its stock rows in EstoquesArmazem.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ArmazemECommerce : BaseTabela
    {
        public int Id { get; set; }
        public int OidPlataforma { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public decimal? PercentualEstoque { get; set; }
        public bool? Desativado { get; set; }
        public List<EstoqueArmazemECommerce> EstoquesArmazem { get; set; }
    }
}
