namespace Enterprise.ProjetoWeb.Core
{
    // Situações e tipos de documento das contas a pagar/receber usados pelos datasets financeiros.
    // Os oids vêm de Enterprise.SituacaoContasReceberPagar e de Oid.Financeiro; onde o código não
    // trazia o oid, o valor foi deduzido dos trechos equivalentes (comentados abaixo).

    /// <summary>
    /// Situações (RSITUACAO) das contas.
    /// </summary>
    public static class Situacoes
    {
        /// <summary>
        /// Situações da rotina de pagamento (CONTAAPAGAR.RSITUACAO).
        /// </summary>
        public enum RotinaPagamento
        {
            Pago = 2346,
            Aberto = 2347,
            Cancelado = 2348,
            // Pagamento solicitado, aguardando aprovação.
            EmAprovacao = 30200,
            // Em pagamento: liberado, ainda em aberto para a previsão.
            LiberadoParaPrever = 2371,
            // Mesmo tratamento que o contas a receber dá à situação 2401 (valor a pagar = nominal, nominal zerado).
            PagarEmEspecie = 2401
        }
    }

    /// <summary>
    /// Situações das contas a receber (CONTAARECEBER.RSITUACAO).
    /// </summary>
    public static class SituacaoReceber
    {
        public const int LIQUIDADO = 2346;
        public const int ABERTO = 2347;
    }

    /// <summary>
    /// Códigos gravados em SITUACAOPREVISAO (1 Previsto, 2 Consolidado, 3 Confirmado, 4 Liberado).
    /// </summary>
    public enum SituacoesPrevisao
    {
        Previsto = 1,
        Consolidado = 2,
        Confirmado = 3,
        Liberado = 4
    }

    /// <summary>
    /// Códigos gravados em SITUACAOPROTESTO (1 Cartório, 2 Protesto, 3 Juízo).
    /// </summary>
    public enum SituacoesCartorio
    {
        Cartorio = 1,
        Protesto = 2,
        Juizo = 3
    }

    /// <summary>
    /// Categorias (RTIPO) das contas a pagar com tratamento próprio nos relatórios.
    /// </summary>
    public static class Categoria
    {
        // Adiantamento (Oid.Financeiro.TipoDocumento.Compromisso.ADIANTAMENTO): a consulta do contas a pagar
        // exclui este RTIPO das ações, como o contas a receber faz com CREDITO_COMPENSACAO.
        public const int AutoFatura = 23669;
    }

    /// <summary>
    /// Tipos de documento (RTIPO) das contas a receber com tratamento próprio nos relatórios.
    /// </summary>
    public static class TipoDocumento
    {
        // Crédito de adiantamento compensado (Oid.Financeiro.TipoDocumento.Compromisso.ADIANTAMENTO).
        public const int CREDITO_COMPENSACAO = 23669;
    }

}
