namespace Enterprise.Utils
{
    /// <summary>
    /// Obtém o número de casas decimais significativas de um valor (zeros à direita não contam: 1,50 tem 1 casa).
    /// </summary>
    public class ObterNumeroCasasDecimais
    {
        public int Executar(decimal valor)
        {
            // Dividir por 1,000...0 remove os zeros à direita da escala do decimal
            var normalizado = valor / 1.000000000000000000000000000000000m;

            return (decimal.GetBits(normalizado)[3] >> 16) & 0xFF;
        }

        public int _(decimal valor) => Executar(valor);
    }
}
