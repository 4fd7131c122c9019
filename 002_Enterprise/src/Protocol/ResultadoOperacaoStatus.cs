namespace Enterprise
{
    /// <summary>
    /// Nomes alternativos dos valores de <see cref="StatusOperacao"/>, usados na comparação com o Status dos resultados.
    /// </summary>
    public static class ResultadoOperacaoStatus
    {
        public const StatusOperacao Sucesso = StatusOperacao.SUCESSO;
    }
}
