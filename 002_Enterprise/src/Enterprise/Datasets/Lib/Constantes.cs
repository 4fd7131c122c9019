namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Constantes comuns aos datasets.
    /// </summary>
    public static class Constantes
    {
        /// <summary>
        /// Oid do item "indeterminado" (Oid.INDETERMINADO): fornecedor/cliente não informado.
        /// </summary>
        public const int ItemIndeterminado = Enterprise.Oids.Oid.INDETERMINADO;
    }
}
