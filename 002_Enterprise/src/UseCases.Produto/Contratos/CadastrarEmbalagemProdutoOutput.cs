using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Contrato de saída do usecase CadastrarEmbalagem.
    /// </summary>
    public record CadastrarVolumeProdutoOutput
    {
        /// <summary>
        /// Retorna as informações da embalagem.
        /// </summary>
        public VolumeProdutoOutput VolumeProduto { get; set; }
    }
}
