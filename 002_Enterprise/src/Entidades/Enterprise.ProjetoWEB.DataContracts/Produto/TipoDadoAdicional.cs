namespace Enterprise
{
    public enum TipoDadoAdicional
    {
        Caracter = 1013,
        Numerico = 1014,
        DataHora = 1015,
        TextoLongo = 1016,

        //Identidade de 21611 até 30000 são estáticos  usados para funcionalidades especificas dentro dos agregados.
        Identidade = 21611,

        /// <summary>
        /// Codigo usado na integração com o WMS e abrange paises, regioes, cidades e bairros.
        /// </summary>
        WmsCodigoIntegracao = 38588,

        ClienteMais = 39488
        
    }
}
