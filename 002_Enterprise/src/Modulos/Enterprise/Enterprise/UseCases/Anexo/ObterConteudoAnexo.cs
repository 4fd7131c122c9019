/*
 * Returns the text stored on an attachment's linked item as Windows-1252 bytes, wrapped in a
 * ResultadoOperacao<byte[]>, with any exception turned into an error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Anexo
{
    public class ObterConteudoAnexo
    {
        public ResultadoOperacao<byte[]> Executar(int oid, EnterpriseDBContext dbContext)
        {
            try
            {
                return new ResultadoOperacao<byte[]>()
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _ObterConteudo(oid, dbContext),
                    Erro = null
                };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<byte[]>.Obter(ex);
            }
        }

        private byte[] _ObterConteudo(int oid, EnterpriseDBContext dbContext)
        {
            // The join keeps only attachments whose linked item exists in Itens. With no match, or
            // with blank text, an empty array is returned.
            var dados = (from a in dbContext.Anexos.AsNoTracking()
                         join b in dbContext.Itens on a.ItemExterno.Oid equals b.Oid
                         where a.Oid == oid
                         select a.ItemExterno.DadoTexto).FirstOrDefault();

            var resultado = Array.Empty<byte>();
            if (!string.IsNullOrEmpty(dados) && !string.IsNullOrWhiteSpace(dados))
            {
                // Code page 1252 is unavailable on .NET Core until the code-pages provider is
                // registered, and without it GetEncoding would throw. Characters outside that code
                // page are replaced by the encoder's fallback.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                var encodingDestino = System.Text.Encoding.GetEncoding(1252);
                resultado = encodingDestino.GetBytes(dados);
            }

            return resultado;
        }
    }
}
