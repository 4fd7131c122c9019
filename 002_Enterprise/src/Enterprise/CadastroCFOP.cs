/*
 * CFOP registry row with code, description and type; flag-like fields such as ApuraDiferencaICMS
 * and RecuperaIPI are strings, while TipoCreditoPISCOFINS is a decimal.
 */
namespace Enterprise.Models
{
    public class CadastroCFOP
    {
        public string CodigoCFOP { get; set; }
        public string Descricao { get; set; }
        public string Tipo { get; set; }
        public string ApuraDiferencaICMS { get; set; }
        public string PrestacaoServico { get; set; }
        public string RecuperaIPI { get; set; }
        public int Classificacao { get; set; }
        public decimal TipoCreditoPISCOFINS { get; set; }
        public int Bonificacao { get; set; }
    }
}
