/*
 * Product detail records, plus an image type that can turn its own URL into an inline data URI on
 * demand.
 */
using System;
using System.Linq;

namespace Enterprise.UseCases.Produto
{
    public record Produto
    {
        public string DescricaoCurta { get; set; }
        public string DescricaoLonga { get; set; }
        public decimal Preco { get; set; }
        public decimal QuantidadeEstoqueFilial { get; set; }
        public string Unidade1 { get; set; }
        public Imagem[] Imagens { get; set; }
        public string TextoTecnico { get; set; }
    }
    public class Imagem
    {
        public string Caminho { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Each read downloads the image again and blocks on the HTTP call. It returns null for a
        /// missing path or name, YouTube or Vimeo links, and any download failure.
        /// </summary>
        public string Base64
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Caminho) || string.IsNullOrWhiteSpace(Nome))
                    return null;

                // Video hosts are skipped because their pages are not image files.
                if (Caminho.ToUpper().Contains("YOUTUBE.COM") || Caminho.ToUpper().Contains("YOUTU.BE") || Caminho.ToUpper().Contains("VIMEO"))
                    return null;

                try
                {
                    using var client = new System.Net.Http.HttpClient();
                    var urlNormalizada = Caminho.Replace("localhost", "127.0.0.1");
                    var bytes = client.GetByteArrayAsync(urlNormalizada).GetAwaiter().GetResult();

                    // The MIME type is chosen from the file name's extension and not from the
                    // bytes. For example, "foto.JPG" gives image/jpeg, and unknown extensions fall
                    // back to image/png.
                    string mimeType = "image/png";
                    if (Nome.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || Nome.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/jpeg";
                    else if (Nome.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/gif";
                    else if (Nome.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/bmp";
                    else if (Nome.EndsWith(".webp", StringComparison.OrdinalIgnoreCase))
                        mimeType = "image/webp";

                    return $"data:{mimeType};base64,{Convert.ToBase64String(bytes)}";
                }
                catch
                {
                    // Any failure, such as a network error or a bad URL, gives null instead of an
                    // exception.
                    return null;
                }
            }
        }
    }
}
