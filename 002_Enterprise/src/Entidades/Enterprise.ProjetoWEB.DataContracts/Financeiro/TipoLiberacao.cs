namespace Enterprise
{
    public enum TipoLiberacao
    {
        LiberaBloqueioCustoMedioOnlineProcessamentoNotas = 41343,
        LiberaEntregasTipoDocumentoExigeLiberacao = 38935
    }
}
