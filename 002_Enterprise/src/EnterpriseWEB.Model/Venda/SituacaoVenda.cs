/*
 * Sale and quote situations, each pairing an explicit integer with a StringValue code and a
 * Portuguese Description; AguardandoLiberacao (0) is the default value.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum SituacaoVenda
    {
        [StringValue("0", Description = "Aguardando liberação")]
        AguardandoLiberacao = 0,
        [StringValue("1", Description = "Aguardando faturamento")]
        AguardandoFaturamento = 1,
        [StringValue("2", Description = "Faturado")]
        Faturado = 2,
        [StringValue("3", Description = "Cancelado")]
        Cancelado = 3,
        [StringValue("4", Description = "Não aprovado")]
        NaoAprovado = 4,
        [StringValue("5", Description = "Pendente")]
        Pendente = 5,
        /// <summary>
        /// From here on the StringValue codes are letters while the integers keep counting, e.g.
        /// code "A" is 6 and code "Q" is 11, so a code cannot be parsed into the integer or the
        /// reverse.
        /// </summary>
        [StringValue("A", Description = "Apenas orçando, não faz reserva de estoque")]
        ApenasOrcandoNaoFazReservaEstoque = 6,
        [StringValue("E", Description = "Orcamento de venda aguardando transferência")]
        AguardandoTransferencia = 7,
        [StringValue("H", Description = "Faturado parcialmente")]
        FaturadoParcialmente = 8,
        [StringValue("M", Description = "Confirmação da montagem do orçamento interno")]
        ConfirmacaoMontagemOrcamentoInterno = 9,
        [StringValue("P", Description = "Orçamento aguardando produção")]
        OrcamentoAguardandoProducao = 10,
        [StringValue("Q", Description = "Orçamento em produção")]
        OrcamentoEmProducao = 11,
    }
}
