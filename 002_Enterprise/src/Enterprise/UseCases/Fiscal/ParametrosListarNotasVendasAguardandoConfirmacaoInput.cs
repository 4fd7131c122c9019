namespace Enterprise.UseCases.Fiscal
{
    /// <summary>
    /// Filtros da listagem de notas de venda aguardando confirmação (CONTROLECONFIRMACAONF com STATUSNF = 0).
    /// As datas vão como texto para os parâmetros @DataInicio/@DataFim do SQL (vazio = sem filtro).
    /// </summary>
    public record ParametrosListarNotasVendasAguardandoConfirmacaoInput
    {
        public string CodigoFilial { get; set; } = string.Empty;
        public string DataInicio { get; set; } = string.Empty;
        public string DataFim { get; set; } = string.Empty;
        public int NumeroPedido { get; set; }
    }
}
