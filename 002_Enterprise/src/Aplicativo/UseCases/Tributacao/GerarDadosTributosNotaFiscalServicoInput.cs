namespace Enterprise.UseCases.Tributacao
{
    public record GerarDadosTributosNotaFiscalServicoInput
    {
        /// <summary>OID do documento de origem (DOCDEORIGEM) da nota de serviço.</summary>
        public int OidDocDeorigem { get; set; }
    }
}
