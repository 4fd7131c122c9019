namespace Enterprise.UseCases.Recebimento
{
    /// <summary>Um encargo ou desconto aplicado no recebimento de um documento (GravarAcaoFinanceira).</summary>
    public record GravarAcaoFinanceiraInputEncargoDesconto
    {
        /// <summary>Tipo de documento do encargo/desconto (vira o tipo do pagamento e do ENCARGO gravado).</summary>
        public int OidTipo { get; set; }

        /// <summary>Valor gravado no ENCARGO (o informado/cadastrado).</summary>
        public decimal Valor { get; set; }

        /// <summary>Valor efetivamente calculado para a data do pagamento (vira o valor do PAGAMENTO).</summary>
        public decimal ValorCalculado { get; set; }
    }
}
