namespace DradeLia.Wpf.Infra;

/// <summary>
/// Leitura do log para a janela principal: as últimas linhas do arquivo.
/// Nunca carrega o arquivo inteiro para a tela (sessões longas geram logs grandes).
/// </summary>
public static class LeitorDeLog
{
    /// <summary>Número máximo de linhas devolvidas (1.000 linhas).</summary>
    public const int LimiteDeLinhas = 1000;

    /// <summary>
    /// Últimas <paramref name="maximo"/> linhas do arquivo, lendo do fim só o
    /// suficiente — com FileShare total, pois o log é escrito enquanto é lido.
    /// </summary>
    public static IReadOnlyList<string> UltimasLinhas(string? caminho, int maximo = LimiteDeLinhas)
    {
        // A blank path or a non-positive maximum returns empty without touching the file.
        if (string.IsNullOrWhiteSpace(caminho) || maximo <= 0)
            return Array.Empty<string>();

        try
        {
            // Sharing ReadWrite and Delete lets the logger keep writing, and even rotate the file,
            // while it is read.
            using var fluxo = new FileStream(
                caminho,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);

            long restante = fluxo.Length;
            if (restante == 0)
                return Array.Empty<string>();

            const int tamanhoDoBloco = 64 * 1024;
            var blocos = new List<byte[]>();
            int quebrasEncontradas = 0;

            // Reads 64 KiB blocks backwards until more than maximo '\n' are seen. One extra is
            // needed because the first line of the segment may be partial. Example: maximo 1000
            // stops after 1001 breaks or at the file start.
            while (restante > 0 && quebrasEncontradas <= maximo)
            {
                int tamanho = (int)Math.Min(tamanhoDoBloco, restante);
                restante -= tamanho;
                fluxo.Seek(restante, SeekOrigin.Begin);

                var bloco = new byte[tamanho];
                int lido = 0;
                while (lido < tamanho)
                {
                    int n = fluxo.Read(bloco, lido, tamanho - lido);
                    if (n <= 0)
                        break;

                    lido += n;
                }

                // A file that shrank during the read yields a shorter block.
                if (lido < tamanho)
                    Array.Resize(ref bloco, lido);

                // Conta quebras de linha no tamanho real lido, não no pedido.
                foreach (byte caractere in bloco)
                    if (caractere == (byte)'\n')
                        quebrasEncontradas++;

                blocos.Add(bloco);
            }

            // Blocks were collected from the end, so reversing restores file order. Decoding after
            // joining keeps multi-byte UTF-8 characters whole across block boundaries.
            blocos.Reverse();
            var bytes = new byte[blocos.Sum(b => b.Length)];
            int posicao = 0;
            foreach (byte[] bloco in blocos)
            {
                Buffer.BlockCopy(bloco, 0, bytes, posicao, bloco.Length);
                posicao += bloco.Length;
            }

            // O segmento lido pode ter começado no meio de uma linha: descarta até a
            // primeira quebra deste segmento.
            int inicioDoSegmento = 0;
            // Only when the file start was not reached. A UTF-8 character cut at the segment start
            // is always dropped with that partial line. If no break is found, nothing is kept.
            if (restante > 0)
            {
                int primeiraQuebra = Array.IndexOf(bytes, (byte)'\n');
                inicioDoSegmento = primeiraQuebra < 0 ? bytes.Length : primeiraQuebra + 1;
            }

            string texto = System.Text.Encoding.UTF8.GetString(bytes, inicioDoSegmento, bytes.Length - inicioDoSegmento);
            // Removes a leading BOM and turns CRLF into plain lines.
            var todas = texto.TrimStart('\uFEFF')
                .Split('\n')
                .Select(l => l.TrimEnd('\r'))
                .ToList();

            // A file ending in '\n' would otherwise yield an empty last line.
            if (todas.Count > 0 && todas[^1].Length == 0)
                todas.RemoveAt(todas.Count - 1);

            // Keeps the last maximo lines in file order.
            return todas.Count <= maximo ? todas : todas.GetRange(todas.Count - maximo, maximo);
        }
        catch (Exception)
        {
            // Log ausente/bloqueado não derruba a tela (RN-28).
            return Array.Empty<string>();
        }
    }
}
