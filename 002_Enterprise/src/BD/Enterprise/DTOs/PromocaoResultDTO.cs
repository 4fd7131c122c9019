/*
 * Holds an offer name together with a product code and an internal lot string.
 */
namespace Enterprise.DTOs
{
    public class PromocaoResultDTO
    {
        public string NomeOferta { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
    }
}
