namespace Enterprise.UseCases.Endereco.Contratos
{
    /// <summary>
    /// Dados para cadastrar um endereço de uma pessoa (POST /api/pessoas/{oidPessoa}/endereco).
    /// </summary>
    public record CadastrarEnderecoPessoaInput
    {
        public int CidadeOid { get; set; }

        public string? Bairro { get; set; }

        public string? Complemento { get; set; }

        public string? Numero { get; set; }

        public string? Cep { get; set; }

        public string? Rua { get; set; }

        public string? Referencia { get; set; }

        public string? Latitude { get; set; }

        public string? Longitude { get; set; }

        /// <summary>Classificações do endereço (categorias filhas de ENDERECO: comercial, entrega, cobrança...).</summary>
        public int[] CategoriasOids { get; set; } = new int[0];

        /// <summary>Preenchido pelo controller com o usuário do token.</summary>
        public int UsuarioOid { get; set; }
    }
}
