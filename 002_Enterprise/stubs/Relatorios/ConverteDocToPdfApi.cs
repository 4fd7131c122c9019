// SUBSTITUTO (stand-in): ConverteDocToPdfApi é um serviço externo de conversão DOCX -> PDF que não está
// no código nem existe como pacote. Aqui a conversão é entregue ao LibreOffice em modo headless
// ("soffice --headless --convert-to pdf"), quando ele está instalado; sem ele, devolve falha com a mensagem.
using System.Diagnostics;
using Enterprise.Utils;

namespace Enterprise.UseCases.Relatorios;

public class ConverteDocToPdfApi
{
    /// <summary>
    /// Converte um documento Word (bytes de um .docx) em PDF.
    /// </summary>
    public ResultadoOperacao<byte[]> ConverterDocToPDF(byte[] documento)
    {
        var pasta = Path.Combine(Path.GetTempPath(), "ConverteDocToPdf_" + Guid.NewGuid().ToString("N"));

        try
        {
            if (documento == null || documento.Length == 0)
                return ResultadoOperacao<byte[]>.Falha(new ErroSistema { Mensagem = "Documento para conversão em PDF não informado." });

            Directory.CreateDirectory(pasta);
            var arquivoDoc = Path.Combine(pasta, "documento.docx");
            File.WriteAllBytes(arquivoDoc, documento);

            var processo = new ProcessStartInfo("soffice")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            processo.ArgumentList.Add("--headless");
            processo.ArgumentList.Add("--convert-to");
            processo.ArgumentList.Add("pdf");
            processo.ArgumentList.Add("--outdir");
            processo.ArgumentList.Add(pasta);
            processo.ArgumentList.Add(arquivoDoc);

            using (var execucao = Process.Start(processo))
            {
                execucao!.WaitForExit(120_000);
            }

            var arquivoPdf = Path.Combine(pasta, "documento.pdf");
            if (!File.Exists(arquivoPdf))
                return ResultadoOperacao<byte[]>.Falha(new ErroSistema { Mensagem = "Não foi possível converter o documento em PDF." });

            return ResultadoOperacao<byte[]>.Sucesso(File.ReadAllBytes(arquivoPdf));
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return ResultadoOperacao<byte[]>.Falha(new ErroSistema { Mensagem = "Conversor de documentos para PDF (LibreOffice) não disponível." });
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<byte[]>.Obter(ex);
        }
        finally
        {
            try
            {
                if (Directory.Exists(pasta))
                    Directory.Delete(pasta, true);
            }
            catch
            {
                // pasta temporária: a falha ao apagar não interfere no resultado
            }
        }
    }
}
