namespace Enterprise.Datasets.Danfe
{
    /// <summary>
    /// Prefixos e padrões de texto na descrição do histórico da nota (TNotaFiscalEletronica.observacao).
    /// Auditoria / suporte alinhada ao perfil NF-e.
    /// </summary>
    public static class TextosHistoricoNfe
    {
        /// <summary>
        /// Mensagem quando o XML está aguardando transmissão/envio (cadastro).
        /// </summary>
        public const string AguardandoEnvioPadrao = "Cadastro - Aguardando envio da nota fiscal%";

        /// <summary>
        /// Mensagem quando a operação de envio/cadastro não foi concluída por inconsistências.
        /// </summary>
        public const string OperacaoNaoRealizadaPorInconsistencias =
            "Cadastro - Operação não realizada por inconsistências.";

        /// <summary>
        /// Padrão para detectar registros de recuperação em homologação (ambiente/recuperado).
        /// </summary>
        public const string RecuperadaEmHomologacaoPadrao = "%recuperado% Amb : %2%";
    }
}
