namespace Enterprise
{
    public enum TipoLiberacao
    {
        // Limite inferior: a gravação da liberação exige um tipo acima dele (tipo informado)
        Preenchido = 0,
        /// <summary>
        /// An unset TipoLiberacao holds Preenchido, the zero default, not a real type.
        /// </summary>
        LiberaBloqueioCustoMedioOnlineProcessamentoNotas = 41343,
        LiberaEntregasTipoDocumentoExigeLiberacao = 38935
    }
}
