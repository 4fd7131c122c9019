namespace Enterprise.UseCases.Endereco.Contratos
{
    /// <summary>
    /// Dados para editar um endereço de uma pessoa (PATCH /api/pessoas/{oidPessoa}/endereco/{oid}).
    /// Os mesmos campos do cadastro, mais o Oid do endereço (preenchido com o da rota).
    /// </summary>
    public record EditarEnderecoPessoaInput : CadastrarEnderecoPessoaInput
    {
        /// <summary>
        /// Record equality also compares every inherited registration field, not just this Oid.
        /// </summary>
        public int Oid { get; set; }
    }
}
