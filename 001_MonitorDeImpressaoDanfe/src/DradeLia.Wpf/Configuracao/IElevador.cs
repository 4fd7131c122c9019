namespace DradeLia.Wpf.Configuracao
{
    /// <summary>
    /// A costura do reenvio elevado do monitor.
    /// </summary>
    public interface IElevador
    {
        /// <summary>
        /// The arguments arrive as one string. The meaning of the returned int is left to the
        /// implementation.
        /// </summary>
        int ExecutarComoAdministrador(string argumentos);
    }
}
