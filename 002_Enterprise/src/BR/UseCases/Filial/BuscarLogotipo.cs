/*
 * Executar checks the code, loads the branch and its DIRETORIO_LOGOTIPO parameter, then passes the
 * trimmed parameter value to _LocalizarArquivo, which turns it into a file path or null. A null
 * path still gives a success result, with the name, extension and image fields left empty. Errors
 * raised while querying or reading the file are caught and returned as a ResultadoOperacao, so
 * callers never see an exception.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.UseCases.Logotipo.Contratos;

namespace Enterprise.UseCases.Logotipo
{
    /// <summary>
    /// Busca o logotipo de uma filial (GET /api/Filiais/logo/{codigoFilial}): o parâmetro
    /// DIRETORIO_LOGOTIPO da filial indica o arquivo da imagem, ou a pasta onde ela está
    /// (arquivo com o código da filial ou "logo" no nome). A imagem volta em base64.
    /// </summary>
    public class BuscarLogotipo
    {
        /// <summary>
        /// The list is compared against extensions lowercased with ToLowerInvariant, so ".PNG"
        /// matches ".png". New entries must be written in lowercase.
        /// </summary>
        private static readonly string[] _EXTENSOES_IMAGEM = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };

        public ResultadoOperacao<BuscarLogotipoOutput> Executar(string codigoFilial, EnterpriseDBContext dbContext)
        {
            try
            {
                // A blank code is rejected before any database access.
                if (string.IsNullOrWhiteSpace(codigoFilial))
                    return ResultadoOperacao<BuscarLogotipoOutput>.ErroValidacao("Código da filial não informado.");

                var filial = dbContext.Filiais.Where(f => f.CodigoFilial == codigoFilial).FirstOrDefault();
                if (filial == null)
                    return ResultadoOperacao<BuscarLogotipoOutput>.ErroValidacao($"Filial [{codigoFilial}] não cadastrada.");

                // OidItem = filial.Oid makes the lookup read the parameter value for this branch.
                var parametro = new ObterParametros().Executar(new ObterParametroInput
                {
                    NomeInterno = Parametros.NucleoComum.Filial.DIRETORIO_LOGOTIPO,
                    OidItem = filial.Oid
                }, dbContext, true);

                // When the parameter lookup does not succeed, its error is passed on as a Falha.
                if (parametro.Status != StatusOperacao.SUCESSO)
                    return ResultadoOperacao<BuscarLogotipoOutput>.Falha(parametro.Erro);

                // If the parameter or its value is missing, null is passed on, and
                // _LocalizarArquivo reads that as "no logo".
                var arquivo = _LocalizarArquivo(parametro.Resultado?.Valor?.Trim(), codigoFilial);

                // CodigoFilial is always echoed back. The extension loses its dot and is
                // lowercased, so "Logo.PNG" gives "png".
                return ResultadoOperacao<BuscarLogotipoOutput>.Sucesso(new BuscarLogotipoOutput
                {
                    CodigoFilial = codigoFilial,
                    NomeArquivo = arquivo != null ? Path.GetFileName(arquivo) : null,
                    Extensao = arquivo != null ? Path.GetExtension(arquivo).TrimStart('.').ToLowerInvariant() : null,
                    ImagemCodificada = arquivo != null ? Convert.ToBase64String(File.ReadAllBytes(arquivo)) : null
                });
            }
            catch (Exception ex)
            {
                // Failures from File.ReadAllBytes end here as well as database errors.
                return ObterResultadoOperacaoParaExcecao<BuscarLogotipoOutput>.Obter(ex);
            }
        }

        private static string _LocalizarArquivo(string caminho, string codigoFilial)
        {
            if (string.IsNullOrWhiteSpace(caminho))
                return null;

            // An existing file path is returned as is, without the extension check that applies to
            // folder contents.
            if (File.Exists(caminho))
                return caminho;

            if (!Directory.Exists(caminho))
                return null;

            // Only files directly in the folder are searched. They are sorted by full path, so the
            // same folder always yields the same choice.
            var imagens = Directory.GetFiles(caminho)
                .Where(a => _EXTENSOES_IMAGEM.Contains(Path.GetExtension(a).ToLowerInvariant()))
                .OrderBy(a => a)
                .ToList();

            // A name containing the branch code wins over one containing "logo", and both checks
            // ignore case. For code "01" with "logo.png" and "filial01.jpg", the result is
            // filial01.jpg. With no match at all the result is null.
            return imagens.FirstOrDefault(a => Path.GetFileNameWithoutExtension(a).Contains(codigoFilial.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? imagens.FirstOrDefault(a => Path.GetFileNameWithoutExtension(a).Contains("logo", StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Enterprise.UseCases.Logotipo.Contratos
{
    public record BuscarLogotipoOutput
    {
        public string CodigoFilial { get; set; }
        public string NomeArquivo { get; set; }
        public string Extensao { get; set; }

        /// <summary>Imagem em base64; nula quando a filial não tem logotipo configurado.</summary>
        public string ImagemCodificada { get; set; }
    }
}
