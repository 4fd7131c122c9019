/*
 * Plain data class; Mes and Ano are strings, not numbers, so any formatting or padding is up to
 * callers.
 */
using System;

namespace Enterprise.Models
{
    public class CustoMedioPonderado
    {
        public int Id { get; set; }
        public string Filial { get; set; }
        public string Mes { get; set; }
        public string Ano { get; set; }
        public string CodigoProduto { get; set; }
        public decimal Valor { get; set; }
    }
}
