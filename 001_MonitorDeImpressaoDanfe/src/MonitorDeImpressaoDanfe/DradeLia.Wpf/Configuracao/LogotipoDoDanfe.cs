using System.IO;

namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// Lê a logo para ser impressa no DANFE, na seção [Opcoes] do arquivo
/// renretra.ini, chave Logotipo. O arquivo pode não existir ou a chave pode
/// estar vazia; nesse caso não há logo. O caminho aponta para um arquivo de
/// imagem e o arquivo precisa ser legível.
/// </summary>
public static class LeitorDeLogotipo
{
    /// <summary>
    /// Caminho do arquivo renretra.ini quando não se informa o parâmetro.
    /// </summary>
    public const string CaminhoPadraoDoRenreTraIni = @"C:\Windows\renretra.ini";
    public const string SecaoOpcoes = "Opcoes";
    public const string ChaveLogotipo = "Logotipo";

    /// <summary>
    /// Ignora arquivos de imagem maiores que cinco megabytes.
    /// </summary>
    public const long TamanhoMaximoEmBytes = 5242880;

    /// <summary>
    /// Devolve os bytes do arquivo de logotipo da empresa, ou null se não
    /// existir, não puder ser lido ou não for uma imagem reconhecida.
    /// O caminho da logo fica na seção [Opcoes] do renretra.ini na chave
    /// Logotipo. Se o arquivo for grande demais (maior que
    /// <see cref="TamanhoMaximoEmBytes" />), a logo é ignorada.
    /// </summary>
    public static byte[]? Ler(string caminhoDoRenreTraIni = CaminhoPadraoDoRenreTraIni)
    {
        // Any failure reading the ini or the image ends as null, so callers only ever see bytes or
        // null.
        try
        {
            if (!File.Exists(caminhoDoRenreTraIni))
            {
                return null;
            }

            var ini = ArquivoIni.Ler(caminhoDoRenreTraIni);
            // Surrounding quotes are removed so that a quoted path containing spaces still
            // resolves.
            var caminho = ini.Obter(SecaoOpcoes, ChaveLogotipo)?.Trim().Trim('"');

            return LerImagem(caminho);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Devolve os bytes da imagem no caminho informado, respeitando o limite
    /// de tamanho e o formato. Nulo se o arquivo não existir, for grande demais,
    /// estiver vazio ou o conteúdo não for uma imagem.
    /// </summary>
    public static byte[]? LerImagem(string? caminho)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(caminho) || !File.Exists(caminho))
            {
                return null;
            }

            // The size is checked before reading, so an oversized file is never loaded. The limit
            // 5242880 is 5 × 1024 × 1024.
            var tamanho = new FileInfo(caminho).Length;
            // An empty file is rejected here, before the read.
            if (tamanho > TamanhoMaximoEmBytes || tamanho == 0)
            {
                return null;
            }

            var bytes = File.ReadAllBytes(caminho);
            return EhImagem(bytes) ? bytes : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Reconhece a imagem comparando os primeiros bytes com as assinaturas dos
    /// formatos aceitos (BMP, PNG, JPEG, GIF). Outros formatos são recusados.
    /// </summary>
    public static bool EhImagem(byte[] b)
    {
        // Arrays of 8 bytes or fewer are rejected, which also keeps the fixed index reads below in
        // bounds.
        if (b.Length <= 8)
        {
            return false;
        }

        // PNG 89 50 4E 47
        if (b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47)
        {
            return true;
        }

        // JPEG FF D8 FF
        if (b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF)
        {
            return true;
        }

        // GIF 47 49 46 38
        if (b[0] == 0x47 && b[1] == 0x49 && b[2] == 0x46 && b[3] == 0x38)
        {
            return true;
        }

        // BMP 42 4D
        return b[0] == 0x42 && b[1] == 0x4D;
    }
}
