namespace DradeLia.Wpf.Bandeja
{
    /// <summary>
    /// Ocultar a janela ou encerrar. Fechar a janela não é a finalização — ou o monitor
    /// seria fechado em silêncio na primeira vez que alguém clicasse no X.
    /// </summary>
    public enum AcaoDeFechamento
    {
        Ocultar,
        Encerrar,
    }

    /// <summary>Resultado de <see cref="ControladorDaBandeja.AoFecharJanela"/>.</summary>
    public readonly record struct DecisaoDeFechamento(AcaoDeFechamento Acao, bool AvisarPrimeiraVez);

    /// <summary>
    /// Os itens do menu da bandeja, na ordem em que aparecem — o gancho de teste dispara pelo
    /// mesmo enum.
    /// </summary>
    public enum AcaoDoMenu
    {
        Abrir,
        Configuracoes,
        AbrirLogs,
        Pare,
        Monitorar,
        Sair,
    }

    /// <summary>
    /// Decide o fechamento da janela e habilita os itens da bandeja — é testado sem o NotifyIcon,
    /// que é Windows Forms.
    /// </summary>
    /// <remarks>
    /// Fechar a janela a oculta na bandeja no lugar de finalizar: o monitor segue monitorando
    /// até que Sair seja pedido.
    /// </remarks>
    public sealed class ControladorDaBandeja
    {
        public bool JanelaVisivel { get; private set; } = true;
        public bool Saindo { get; private set; }
        public bool ConfiguracaoAberta { get; private set; }
        public int Ocultacoes { get; private set; }

        private bool _avisoDaPrimeiraOcultacaoDado;

        /// <summary>
        /// After exit is requested, closing ends the app with no notice and leaves the counter
        /// alone. Otherwise it hides the window and counts the hide, and only the first hide asks
        /// for the notice.
        /// </summary>
        public DecisaoDeFechamento AoFecharJanela()
        {
            if (Saindo)
            {
                return new DecisaoDeFechamento(AcaoDeFechamento.Encerrar, false);
            }

            JanelaVisivel = false;
            Ocultacoes++;
            // The flag is read before it is set, so only one call ever gets true. If IniciarOculta
            // ran first, no call gets it.
            var avisar = !_avisoDaPrimeiraOcultacaoDado;
            _avisoDaPrimeiraOcultacaoDado = true;
            return new DecisaoDeFechamento(AcaoDeFechamento.Ocultar, avisar);
        }

        /// <summary>
        /// This is ignored once exit has started, so a late show cannot mark the window visible
        /// during shutdown.
        /// </summary>
        public void AoMostrarJanela()
        {
            if (!Saindo)
            {
                JanelaVisivel = true;
            }
        }

        /// <summary>
        /// Entrada com a janela oculta. O balão da primeira ocultação já conta como dado — vale
        /// só para o clique no X.
        /// </summary>
        public void IniciarOculta()
        {
            JanelaVisivel = false;
            _avisoDaPrimeiraOcultacaoDado = true;
        }

        /// <summary>
        /// A janela ficou visível por outro caminho. Mantém o estado coerente para a
        /// habilitação dos itens do menu.
        /// </summary>
        public void AoJanelaExibida()
        {
            JanelaVisivel = true;
        }

        /// <summary>
        /// A saída pode ser pedida mais de uma vez; só a primeira chamada vale, e a
        /// partir dela o fechamento deixa de ocultar.
        /// </summary>
        public bool SolicitarSaida()
        {
            if (Saindo)
            {
                return false;
            }

            Saindo = true;
            return true;
        }

        /// <summary>
        /// This returns false while a configuration window is open, so at most one exists.
        /// AoFecharConfiguracao must be called, or the item stays disabled.
        /// </summary>
        public bool TentarAbrirConfiguracao()
        {
            if (Saindo || ConfiguracaoAberta)
            {
                return false;
            }

            ConfiguracaoAberta = true;
            return true;
        }

        public void AoFecharConfiguracao() => ConfiguracaoAberta = false;

        /// <summary>
        /// O balão da falha crítica avisa só com a janela oculta e fora da saída.
        /// </summary>
        public bool DeveMostrarBalaoCritico() => !JanelaVisivel && !Saindo;

        // Habilitação dos itens do menu.

        public bool PodeAbrir => !Saindo;

        public bool PodeConfigurar => !Saindo && !ConfiguracaoAberta;

        public bool PodeAbrirLogs => !Saindo;

        public bool PodeSair => !Saindo;

        /// <summary>
        /// The monitoring state comes from the caller, not from this class. With the same value,
        /// Pare and Monitorar are never enabled together.
        /// </summary>
        public bool PodePare(bool monitorando) => !Saindo && monitorando;

        public bool PodeMonitorar(bool monitorando) => !Saindo && !monitorando;
    }
}
