namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public class FiltroSimNao
    {
        /// <summary>
        /// Construtor da classe
        /// </summary>
        public FiltroSimNao()
        {
        }

        /// <summary>
        /// SIM
        /// </summary>
        public static string SIM = "S";

        /// <summary>
        /// NÃO
        /// </summary>
        public static string NAO = "N";

    }
}
