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
            /// <summary>
            /// Pago uses the same oid as SituacaoReceber.LIQUIDADO, so paid and liquidated are one
            /// value in the base.
            /// </summary>
            Pago = Oids.Oid.Categoria.SituacaoContasReceberPagar.PAGO,
            Aberto = Oids.Oid.Categoria.SituacaoContasReceberPagar.EM_ABERTO,
            Cancelado = Oids.Oid.Categoria.SituacaoContasReceberPagar.CANCELADO,
            // Pagamento solicitado, aguardando aprovação.
            EmAprovacao = Oids.Oid.Categoria.SituacaoContasReceberPagar.PAGAMENTO_SOLICITADO,
            // Em pagamento: liberado, ainda em aberto para a previsão.
            LiberadoParaPrever = Oids.Oid.Categoria.SituacaoContasReceberPagar.EM_PAGAMENTO,
            // Mesmo tratamento que o contas a receber dá à situação 2401 (valor a pagar = nominal, nominal zerado).
            PagarEmEspecie = 2401
        }
    }

    /// <summary>
    /// Situações das contas a receber (CONTAARECEBER.RSITUACAO).
    /// </summary>
    public static class SituacaoReceber
    {
        /// <summary>
        /// LIQUIDADO reuses PAGO and ABERTO reuses EM_ABERTO, so payable and receivable code
        /// compare against the same situation oids.
        /// </summary>
        public const int LIQUIDADO = Oids.Oid.Categoria.SituacaoContasReceberPagar.PAGO;
        public const int ABERTO = Oids.Oid.Categoria.SituacaoContasReceberPagar.EM_ABERTO;
    }

    /// <summary>
    /// Códigos gravados em SITUACAOPREVISAO (1 Previsto, 2 Consolidado, 3 Confirmado, 4 Liberado).
    /// </summary>
    public enum SituacoesPrevisao
    {
        /// <summary>
        /// These numbers are what SITUACAOPREVISAO stores, so renumbering them changes the meaning
        /// of existing rows. SituacaoPrevisaoEn uses the same codes: Real = 3 for Confirmado and
        /// Inadimplente = 4 for Liberado.
        /// </summary>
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
        /// <summary>
        /// These numbers are what SITUACAOPROTESTO stores, so changing them changes the meaning of
        /// stored rows.
        /// </summary>
        Cartorio = 1,
        Protesto = 2,
        Juizo = 3
    }

    /// <summary>
    /// Categorias (RTIPO) das contas a pagar com tratamento próprio nos relatórios.
    /// </summary>
    public static class Categoria
    {
        // Adiantamento (Oid.Categoria.TipoDocumento.Compromisso.ADIANTAMENTO): a consulta do contas a pagar
        // exclui este RTIPO das ações, como o contas a receber faz com CREDITO_COMPENSACAO.
        public const int AutoFatura = Oids.Oid.Categoria.TipoDocumento.Compromisso.ADIANTAMENTO;
    }

    /// <summary>
    /// Tipos de documento (RTIPO) das contas a receber com tratamento próprio nos relatórios.
    /// </summary>
    public static class TipoDocumento
    {
        // Crédito de adiantamento compensado (Oid.Categoria.TipoDocumento.Compromisso.ADIANTAMENTO).
        public const int CREDITO_COMPENSACAO = Oids.Oid.Categoria.TipoDocumento.Compromisso.ADIANTAMENTO;
    }

}
