/*
 * Plain data class with no logic or validation. Data and AtualizadoEm are nullable; Ativa is an
 * int, not a bool, so callers decide what its values mean. ValorTransacao and
 * PercentualComissaoAdministradora are decimals. Item here is an int property, not the Item base
 * class.
 */
using System;

namespace Enterprise.Models
{
    public class TransacaoCartao
    {
        public int Item { get; set; }
        public int NumeroOrdem { get; set; }
        public DateTime? Data { get; set; }
        public int NumeroParcelas { get; set; }
        public decimal ValorTransacao { get; set; }
        public int OidAdministradora { get; set; }
        public int Ativa { get; set; }
        public string Estabelecimento { get; set; }
        public int OidPrevisaoPedido { get; set; }
        public int RItemPrevCliConf { get; set; }
        public decimal PercentualComissaoAdministradora { get; set; }
        public string Filial { get; set; }
        public int Caixa { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public string NsuAdministradora { get; set; }
        public string Autorizacao { get; set; }
        public string Terminal { get; set; }
    }
}
