using Enterprise.DB;
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto.Conversores
{
    /// <summary>
    /// Converte o vídeo do produto (registro de imagem marcado como vídeo) no contrato de saída.
    /// </summary>
    public class ConversorVideoProdutoOutput
    {
        public VideoProdutoOutput ConverterObjetoVideoProdutoEmVideoProdutoOutput(Enterprise.Models.ImagemProduto video, EnterpriseDBContext dbContext)
        {
            if (video == null)
                return null;

            return new VideoProdutoOutput
            {
                ID = video.Id,
                CodigoProduto = video.CodigoProduto?.Trim(),
                Nome = video.NomeDaImagem?.Trim(),
                URL = video.ImagemDoProduto?.Trim(),
                Ordem = video.Ordem
            };
        }
    }
}
