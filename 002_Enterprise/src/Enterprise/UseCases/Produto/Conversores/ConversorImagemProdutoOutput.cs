/*
 * Turns a product image entity into ImagemProdutoOutput, trimming the text fields and giving Video
 * a definite value.
 */
using Enterprise.DB;
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto.Conversores
{
    /// <summary>
    /// Converte a imagem do produto (entidade) no contrato de saída.
    /// </summary>
    public class ConversorImagemProdutoOutput
    {
        public ImagemProdutoOutput ConverterObjetoImagemProdutoEmImagemProdutoOutput(Enterprise.Models.ImagemProduto imagem, EnterpriseDBContext dbContext)
        {
            if (imagem == null)
                return null;

            // A null Video on the entity becomes false. Ordem keeps its null.
            return new ImagemProdutoOutput
            {
                ID = imagem.Id,
                CodigoProduto = imagem.CodigoProduto?.Trim(),
                Nome = imagem.NomeDaImagem?.Trim(),
                CaminhoImagem = imagem.ImagemDoProduto?.Trim(),
                Ordem = imagem.Ordem,
                Video = imagem.Video ?? false
            };
        }
    }
}
