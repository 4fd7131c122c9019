namespace Enterprise.Utils
{
    /// <summary>
    /// Constantes do núcleo usadas pelos casos de uso: códigos de erro na forma enumerada
    /// (CoreConstants.CodigoErro.E000E.ToString() == "E000E"), os mesmos dos arquivos de mensagem em Erros/.
    /// </summary>
    public static class CoreConstants
    {
        public enum CodigoErro
        {
            E000A,
            E000E
        }
    }
}
