namespace Enterprise
{
    /// <summary>
    /// Declaration order is not numeric order. LiberacaoPedidoVenda is declared first but has the
    /// highest number (40210), so Enum.GetValues, which sorts by value, lists it last.
    /// </summary>
    public enum TipoOperacaoEcf
    {
        /// <summary>
        /// Registro que identifica o enviado ao ecf para a liberação do pedido de venda, esse registro é o significado da finalização da operação com o pedido de venda.
        /// </summary>
        LiberacaoPedidoVenda = 40210,
        VendaComRecebimentoAntecipado = 26749,
        Venda = 26750,
        RecebimentoDocProprio = 26751,
        RecebimentoDocDeTerceiros = 26752,
        EntregaDeVendaRecebidaAnteriormente = 26753,
        EntregaDeVendaCorrente = 26754,
        Sangria = 26755,
        FundoDeCaixa = 26756,
        LeituraX = 26757,
        ReducaooZ = 26758,
        Brinde = 26810,
        IncioDoDia = 27633,
        LeituraDeMemoriaFiscalPorData = 27634,
        LeituraDeMemoriaFiscalPorReducao = 27635,
        CancelamentoDeCupomCechado = 27636,
        CancelamentoDeCupomAberto = 27637,
        TEF_CNFVinculadoACupomFiscal = 27638,
        TEF_CNFVinculadoACupomNaoFiscal = 27639,
        TEF_FuncoesAdministrativas = 27640,
        CancelamentoDeSangria = 27655,
        EstornoDeRecebimento = 28325,
        BaixaDeCreditoDevolucao = 34790
    }
}
