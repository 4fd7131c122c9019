namespace Enterprise.UseCases.Cidade.Contratos
{
    /// <summary>
    /// Cidade de um endereço (usada em EnderecoOutput e EnderecoETLOutput).
    /// </summary>
    public record CidadeOutput
    {
        public int Oid { get; set; }
        public string? Nome { get; set; }
        public int OidProvincia { get; set; }
    }
}
