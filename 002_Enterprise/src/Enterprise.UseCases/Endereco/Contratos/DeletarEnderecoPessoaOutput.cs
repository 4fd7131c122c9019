namespace Enterprise.UseCases.Endereco.Contratos
{
    /// <summary>
    /// Resultado da exclusão de um endereço de uma pessoa.
    /// </summary>
    public record DeletarEnderecoPessoaOutput
    {
        /// <summary>
        /// Oid of the address the deletion targeted, returned alongside whether it was removed.
        /// </summary>
        public int OidEnderecoExcluido { get; set; }

        public bool Excluido { get; set; }
    }
}
