/*
 * One row of the offer listing, filled column by column from the SQL reader in
 * ListarProdutosEmOferta.
 */
namespace Enterprise.UseCases.AjustaEst
{
    public record ProdutosEmOfertaOutPutItem
    {
        public int     Oid { get; set; }
        public int     OidPromocao { get; set; }
        public string  NomePromocao { get; set; }
        public string  CodigoProduto { get; set; }
        public decimal QuantidadeReservadaArmazenada { get; set; } = 0;
        /// <summary>
        /// In that listing, both Apurada quantities arrive as zero from the query.
        /// </summary>
        public decimal QuantidadeReservadaApurada { get; set; } = 0;
        public decimal QuantidadeVendidaArmazenada { get; set; } = 0;
        public decimal QuantidadeVendidaApurada { get; set; } = 0;
    }
}
