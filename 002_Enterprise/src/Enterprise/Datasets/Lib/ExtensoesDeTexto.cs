namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Extensões de texto usadas pelos datasets. O código original usava a extensão
    /// IsNullOrEmpty do pacote Microsoft.IdentityModel.Tokens, que deixou de ser pública.
    /// </summary>
    public static class ExtensoesDeTexto
    {
        /// <summary>
        /// Texto nulo ou vazio.
        /// </summary>
        public static bool IsNullOrEmpty(this string valor) => string.IsNullOrEmpty(valor);
    }
}
