/*
 * One grouped row: the CGC text as stored, with its summed total.
 */
namespace Enterprise.UseCases.OperadorCaixa
{
    public record TotalizacaoSaidasOutput {

        public string Cnpj { get; set; }

        public decimal TotalSaidas { get; set; }
    }
}
