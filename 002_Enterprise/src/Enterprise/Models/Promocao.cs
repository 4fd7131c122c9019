/*
 * Promotion derived from Item with a start date, an optional end, and optional start and end
 * times. It holds a minimum value, manager and seller discounts, and installment, grace and
 * down-payment conditions, with several yes/no options stored as ints or strings.
 */
using System;

namespace Enterprise.Models
{
    public class Promocao : Item
    {
        public int OidTipoPromocao { get; set; }
        public int OidTipoPlano { get; set; }
        public int OidTipoProduto { get; set; }
        public string Cor { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Termino { get; set; }
        public decimal ValorMinimo { get; set; }
        public decimal DescontoGerente { get; set; }
        public decimal DescontoVendedor { get; set; }
        public int NumeroParcelas { get; set; }
        public string Carencia { get; set; }
        public decimal FatorPromocao { get; set; }
        public string TaxaPromocao { get; set; }
        public string BrindeUnico { get; set; }
        public string CondicaoParcela { get; set; }
        public string CondicaoCarencia { get; set; }
        public decimal FatorEntrada { get; set; }
        public string Entrada { get; set; }
        public decimal PercentualComissaoOferta { get; set; }
        public int PermitidoEcommerce { get; set; }
        public int ClienteCadastrado { get; set; }
        public TimeSpan? HorarioInicio { get; set; }
        public TimeSpan? HorarioTermino { get; set; }
        public int VendaIdentificada { get; set; }

        /// <summary>
        /// Sets ClasseOid to a fixed 252 for every promotion, whereas DocumentoDeOrigem and
        /// LivroFiscalImpostoRenda leave it unset in their overrides.
        /// </summary>
        protected override void DefinirClasseOid()
        {
            ClasseOid = 252;
        }
    }
}
