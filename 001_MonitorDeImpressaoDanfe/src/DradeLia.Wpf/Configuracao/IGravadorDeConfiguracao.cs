namespace DradeLia.Wpf.Configuracao
{
    /// <summary>
    /// A escrita do arquivo de configuração.
    /// </summary>
    public interface IGravadorDeConfiguracao
    {
        /// <summary>
        /// Grava os campos editáveis da configuração do monitor indicado.
        /// </summary>
        ResultadoGravacao Gravar(string caminho, DadosDeConfiguracao dados, int indiceDoMonitor);
    }
}
