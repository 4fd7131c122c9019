namespace Enterprise.UseCases.PedidoDeCompra
{
    // Divide um texto em pedaços de tamanho fixo e devolve o pedaço pedido (1 = primeiro);
    // usado para repartir a observação do pedido de compra nas colunas Observacao, Observacao2 e Observacao3.
    public class ObterFracaoDeUmTexto
    {
        public string Obter(string texto, int tamanho, int parte)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            var inicio = (parte - 1) * tamanho;

            if (inicio >= texto.Length)
                return string.Empty;

            return texto.Substring(inicio, Math.Min(tamanho, texto.Length - inicio));
        }
    }
}
