namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    /// <summary>Resultado do reprocessamento da baixa de uma cobrança PIX a prazo (uma por transação).</summary>
    public record ReprocessarBaixaDeContaAReceberOutput
    {
        /// <summary>txid da transação PIX reprocessada.</summary>
        public string PixTxid { get; set; }

        public bool SucessoReprocessamento { get; set; }

        /// <summary>Ato financeiro da baixa gerada (só quando houve sucesso).</summary>
        public int AtoFinanceiroOid { get; set; }

        public string AtoFinanceiroNome { get; set; }
    }
}
