using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace Enterprise.UseCases.CodigoBarras;

/// <summary>
/// Caso de uso para gerar um código de barras.
/// </summary>
public class GerarCodigoBarras : IGerarCodigoBarras
{
    #region Classe - Input

    /// <summary>
    /// Dados de entrada do caso de uso.
    /// </summary>
    public record Input
    {
        /// <summary>
        /// Conteúdo do código de barras.
        /// </summary>
        public string Codigo { get; set; }

        /// <summary>
        /// Formato do Código de Barras.
        /// </summary>
        public FormatoCodigoBarras FormatoCodigoBarras { get; set; }

        /// <summary>
        /// Saída do código de barras.
        /// </summary>
        public SaidaCodigoBarras SaidaCodigoBarras { get; set; }

        /// <summary>
        /// Formato da imagem do código de barras.
        /// </summary>
        public FormatoImagem FormatoImagem { get; set; }

        /// <summary>
        /// Largura.
        /// </summary>
        public int Largura { get; set; }

        /// <summary>
        /// Altura.
        /// </summary>
        public int Altura { get; set; }
    }

    #endregion

    #region Classe - Output

    /// <summary>
    /// Dados de saída do caso de uso.
    /// </summary>
    public record Output
    {
        /// <summary>
        /// Imagem.
        /// </summary>
        public byte[] Binario { get; set; }

        /// <summary>
        /// Caminho do arquivo.
        /// </summary>
        public string Arquivo { get; set; }
    }

    #endregion

    #region Enumerable

    /// <summary>
    /// Define o Formato do Código de Barras.
    /// </summary>
    public enum FormatoCodigoBarras
    {
        /// <summary>
        /// Aztec.
        /// </summary>
        Aztec = 1,

        /// <summary>
        /// Codabar.
        /// </summary>
        Codabar = 2,

        /// <summary>
        /// Code 39.
        /// </summary>
        Code39 = 3,

        /// <summary>
        /// Code 93.
        /// </summary>
        Code93 = 4,

        /// <summary>
        /// Code 128.
        /// </summary>
        Code128 = 5,

        /// <summary>
        /// Data Matrix.
        /// </summary>
        DataMatrix = 6,

        /// <summary>
        /// EAN 8.
        /// </summary>
        EAN8 = 7,

        /// <summary>
        /// EAN 13.
        /// </summary>
        EAN13 = 8,

        /// <summary>
        /// ITF.
        /// </summary>
        Intercalado2de5 = 9,

        /// <summary>
        /// MaxiCode.
        /// </summary>
        MaxiCode = 10,

        /// <summary>
        /// PDF 417.
        /// </summary>
        PDF417 = 11,

        /// <summary>
        /// QR Code.
        /// </summary>
        QRCode = 12,

        /// <summary>
        /// RSS 14.
        /// </summary>
        RSS14 = 13,

        /// <summary>
        /// RSS Expanded.
        /// </summary>
        RSSExpanded = 14,

        /// <summary>
        /// UPC A.
        /// </summary>
        UPC_A = 15,

        /// <summary>
        /// UPC E.
        /// </summary>
        UPC_E = 16,

        /// <summary>
        /// UPC/EAN Extension.
        /// </summary>
        UPC_EAN_EXTENSION = 17,

        /// <summary>
        /// MSI.
        /// </summary>
        MSI = 18,

        /// <summary>
        /// Plessey.
        /// </summary>
        Plessey = 19,

        /// <summary>
        /// Inelligent Mail Barcode.
        /// </summary>
        IntelligentMailBarcode = 20,

        /// <summary>
        /// Pharmacode.
        /// </summary>
        Pharmacode = 21
    }

    /// <summary>
    /// Define a Saída do Código de Barras.
    /// </summary>
    [Flags]
    public enum SaidaCodigoBarras
    {
        /// <summary>
        /// Binário.
        /// </summary>
        Binario = 1,

        /// <summary>
        /// Arquivo.
        /// </summary>
        Arquivo = 2
    }

    /// <summary>
    /// Define o Formato da Imagem.
    /// </summary>
    public enum FormatoImagem
    {
        /// <summary>
        /// PNG.
        /// </summary>
        Png = 1,

        /// <summary>
        /// BMP.
        /// </summary>
        Bmp = 2,

        /// <summary>
        /// GIF.
        /// </summary>
        Gif = 3
    }

    #endregion

    #region Método Público - Executar

    /// <summary>
    /// Executa o caso de uso de geração do código de barras.
    /// </summary>
    /// <param name="input">Dados de entrada para o caso de uso.</param>
    /// <returns>Resultado da operação.</returns>
    public ResultadoOperacao<Output> Executar(Input input)
    {
        #region Controle de Erro

        // Controle de erro:
        //
        // Caso ocorra algum erro nas validações ou na geração do código de barras, retorna o resultado da operação
        // correspondente à exceção.
        //
        try
        {
            #endregion

            #region Validações

            // Validation runs before any generation. SaidaCodigoBarras values 1, 2 and 3 pass,
            // while 0 or any other bit, such as 4, is rejected.
            if (!_ExecutarValidacoes(input, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            // The image is generated only after every validation rule has passed.
            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input));

            #endregion

            #region Tratamento de Exceção

        }
        catch (Exception e)
        {
            // Any exception becomes a failed ResultadoOperacao instead of propagating to the
            // caller. This includes exceptions from ZXing, ImageSharp or the file system.
            return Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
        #endregion
    }

    #endregion

    #region Métodos Auxiliares

    /// <summary>
    /// Executa validações, para verificar se os dados de entrada são válidos.
    /// </summary>
    /// <param name="input">Variável com os dados de entrada do caso de uso.</param>
    /// <param name="erroSistema">Validações que ocorreram, caso dados inválidos.</param>
    /// <returns>'true', caso tudo ok. 'false', caso contrário.</returns>
    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        // Faz validação Padrão para todos, como se input == null, se algum campo obrigatório é vazio, etc.

        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => !string.IsNullOrWhiteSpace(p.Codigo), "O conteúdo do código de barras é obrigatório.")
            .Adicionar(p => Enum.IsDefined(p.FormatoCodigoBarras),
                p => "Campo \"FormatoCodigoBarras\" com valor inválido.")
            .Adicionar(p => Enum.IsDefined(p.FormatoImagem),
                "O formato da imagem deve ser PNG, BMP ou GIF.")
            .Adicionar(p => p.SaidaCodigoBarras != 0 && (p.SaidaCodigoBarras & ~(SaidaCodigoBarras.Binario |
                                                                  SaidaCodigoBarras.Arquivo)) == 0,
                "A saída do código de barras deve ser Binário, Arquivo ou ambos.")
            .Adicionar(p => p.Largura > 0, "A largura do código de barras deve ser maior que zero.")
            .Adicionar(p => p.Altura > 0, "A altura do código de barras deve ser maior que zero.")
            .Executar();

        // The pipeline message is inserted into the E000A template through the "%mensagem" key.
        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                {
                    ["%mensagem"] = resultadoValidacao.Mensagem
                })
            };
            return false;
        }

        // On success the out parameter is null, and callers rely on the return value instead.
        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input)
    {
        // PureBarcode suppresses the human-readable text under linear codes. Margin is the quiet
        // zone passed to ZXing.
        var writer = new ZXing.BarcodeWriterPixelData()
        {
            Format = _DefinirFormatoCodigoBarras(input.FormatoCodigoBarras),
            Options = new EncodingOptions()
            {
                Width = input.Largura,
                Height = input.Altura,
                Margin = 10,
                PureBarcode = true
            }
        };

        // If the content does not suit the chosen format, Write throws, for example letters given
        // for EAN13. The catch in Executar turns that into a failed result.
        PixelData pixelData = writer.Write(input.Codigo);
        var imagem = _ConverterParaImagem(pixelData, input.FormatoImagem);

        var output = new Output();

        // The flags are independent, so value 3 fills both Binario and Arquivo. A field whose flag
        // is absent stays null.
        if (input.SaidaCodigoBarras.HasFlag(SaidaCodigoBarras.Binario))
        {
            output.Binario = imagem;
        }

        if (input.SaidaCodigoBarras.HasFlag(SaidaCodigoBarras.Arquivo))
        {
            // The file receives the same encoded bytes that are returned in Binario.
            output.Arquivo = _GravarArquivoTemporario(imagem, input.Codigo, input.FormatoImagem);
        }

        return output;
    }

    /// <summary>
    /// This switch has no default arm, so an unmapped value throws SwitchExpressionException.
    /// Enum.IsDefined in the validation admits every declared member, so each new
    /// FormatoCodigoBarras member needs an arm here.
    /// </summary>
    private static BarcodeFormat _DefinirFormatoCodigoBarras(FormatoCodigoBarras formatoCodigoBarras) =>
        formatoCodigoBarras switch
        {
            FormatoCodigoBarras.Aztec => BarcodeFormat.AZTEC,
            FormatoCodigoBarras.Codabar => BarcodeFormat.CODABAR,
            FormatoCodigoBarras.Code39 => BarcodeFormat.CODE_39,
            FormatoCodigoBarras.Code93 => BarcodeFormat.CODE_93,
            FormatoCodigoBarras.Code128 => BarcodeFormat.CODE_128,
            FormatoCodigoBarras.DataMatrix => BarcodeFormat.DATA_MATRIX,
            FormatoCodigoBarras.EAN8 => BarcodeFormat.EAN_8,
            FormatoCodigoBarras.EAN13 => BarcodeFormat.EAN_13,
            FormatoCodigoBarras.Intercalado2de5 => BarcodeFormat.ITF,
            FormatoCodigoBarras.MaxiCode => BarcodeFormat.MAXICODE,
            FormatoCodigoBarras.PDF417 => BarcodeFormat.PDF_417,
            FormatoCodigoBarras.QRCode => BarcodeFormat.QR_CODE,
            FormatoCodigoBarras.RSS14 => BarcodeFormat.RSS_14,
            FormatoCodigoBarras.RSSExpanded => BarcodeFormat.RSS_EXPANDED,
            FormatoCodigoBarras.UPC_A => BarcodeFormat.UPC_A,
            FormatoCodigoBarras.UPC_E => BarcodeFormat.UPC_E,
            FormatoCodigoBarras.UPC_EAN_EXTENSION => BarcodeFormat.UPC_EAN_EXTENSION,
            FormatoCodigoBarras.MSI => BarcodeFormat.MSI,
            FormatoCodigoBarras.Plessey => BarcodeFormat.PLESSEY,
            FormatoCodigoBarras.IntelligentMailBarcode => BarcodeFormat.IMB,
            FormatoCodigoBarras.Pharmacode => BarcodeFormat.PHARMA_CODE
        };

    private static byte[] _ConverterParaImagem(PixelData dadosPixels, FormatoImagem formato)
    {
        using Image<Bgra32> imagem = Image.LoadPixelData<Bgra32>(dadosPixels.Pixels, dadosPixels.Width, dadosPixels.Height);

        // ToArray copies the buffer, so the returned array remains valid after the stream is
        // disposed.
        using var streamMemoria = new MemoryStream();
        imagem.Save(streamMemoria, _ObterCodificadorImagem(formato));

        return streamMemoria.ToArray();
    }

    private static string _GravarArquivoTemporario(byte[] imagem, string codigo, FormatoImagem formato)
    {
        var diretorioTemp = Path.Combine(Path.GetTempPath(), "GalraRoCodigoBarras");
        if (!Directory.Exists(diretorioTemp))
        {
            Directory.CreateDirectory(diretorioTemp);
        }

        // Characters invalid in file names are replaced by "_", so "12/34" becomes "12_34". Codes
        // that differ only in those characters, or repeated codes, map to the same file, and
        // WriteAllBytes overwrites it.
        var codigoSeguro = string.Join("_", codigo.Split(Path.GetInvalidFileNameChars()));
        // The extension is the enum member name in lower case, so FormatoImagem.Png gives ".png".
        // Renaming a member changes the extension.
        var nomeArquivo = Path.Combine(diretorioTemp, codigoSeguro + "." + formato.ToString().ToLower());
        File.WriteAllBytes(nomeArquivo, imagem);
        return nomeArquivo;
    }

    private static IImageEncoder _ObterCodificadorImagem(FormatoImagem formato)
    {
        // This switch has no default arm either. A new FormatoImagem member passes validation but
        // throws here unless it gets an encoder.
        IImageEncoder codificador = formato switch
        {
            FormatoImagem.Png => new PngEncoder(),
            FormatoImagem.Bmp => new BmpEncoder(),
            FormatoImagem.Gif => new GifEncoder()
        };
        return codificador;
    }

    #endregion
}
