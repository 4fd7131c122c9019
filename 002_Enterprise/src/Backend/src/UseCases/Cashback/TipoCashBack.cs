namespace Enterprise.UseCases.Cashback
{
    /// <summary>
    /// Tipo do movimento do detalhe do controle de cashback (ControleCashbackDetalhe.Tipo).
    /// Os valores 1 a 6 são os tipos recebidos por UtilizarCashback:
    /// 1 Pedido, 2 NF saída, 3 Devolução de venda, 4 Cancelamento de pedido, 5 Cancelamento NF saída, 6 Cancelamento devolução de venda.
    /// 0 é o movimento de cadastro/alteração manual (AtualizarCadastrarCashback).
    /// </summary>
    public enum TipoCashBack
    {
        /// <summary>Cadastro ou alteração manual do cashback.</summary>
        CADASTRO = 0,

        /// <summary>Uso do cashback no pedido (identificador = número do pedido).</summary>
        USO_PARCIAL = 1,

        /// <summary>Gerado pela NF de saída (identificador = ordem de venda).</summary>
        GERADO_VENDA = 2,

        /// <summary>Gerado pela devolução de venda (identificador = ordem da devolução).</summary>
        GERADO_DEVOLUCAO = 3,

        /// <summary>Cancelamento do pedido: estorno do uso (identificador = número do pedido).</summary>
        USO_TOTAL = 4,

        /// <summary>Cancelamento da NF de saída (identificador = ordem de venda).</summary>
        VENDA_VENDIDO = 5,

        /// <summary>Cancelamento da devolução de venda (identificador = ordem da devolução).</summary>
        DEVOLUCAO_DEVOLVIDO = 6,

        /// <summary>Exclusão do controle de cashback do cliente.</summary>
        EXCLUIDO = 7
    }

    /// <summary>
    /// Situação de utilização do controle de cashback (ControleCashback.Utilizado).
    /// </summary>
    public enum StatusUtilizacaoCashback : byte
    {
        /// <summary>Saldo disponível para uso.</summary>
        Utilizavel = 0,

        /// <summary>Cashback já utilizado.</summary>
        Utilizado = 1
    }
}
