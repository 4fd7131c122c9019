// Reescrita mínima da classe WordDocument da biblioteca do fornecedor (GalraRo.OpenXml), que não está no código:
// abre um modelo .docx, preenche os controles de conteúdo a partir dos dados (ver ElementPart) e devolve o documento gerado.
namespace GalraRo.OpenXml;

using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

public class WordDocument : IDisposable
{
    private readonly MemoryStream _stream;
    private int _ultimoId;
    private bool _processado;

    /// <param name="data">Dados do relatório (os aliases do modelo apontam para propriedades deste objeto, ex.: "Data.Nome").</param>
    /// <param name="templatePath">Caminho do modelo .docx.</param>
    /// <param name="outputPath">Caminho onde gravar o documento gerado (opcional).</param>
    public WordDocument(object data, string templatePath, string outputPath)
    {
        this.Data = data;
        this.OutputPath = outputPath;

        _stream = new MemoryStream();
        using (var arquivo = File.OpenRead(templatePath))
        {
            arquivo.CopyTo(_stream);
        }

        _stream.Position = 0;
        this.Document = WordprocessingDocument.Open(_stream, true);

        _ultimoId = this.Document.MainDocumentPart?.Document?.Descendants<SdtId>()
            .Select(s => s.Val?.Value ?? 0)
            .DefaultIfEmpty(0)
            .Max() ?? 0;
    }

    public object Data { get; }

    public string OutputPath { get; }

    public WordprocessingDocument Document { get; }

    /// <summary>
    /// Gera um identificador único no documento (para controles de conteúdo e desenhos clonados).
    /// </summary>
    public int GetUniqueId()
    {
        return ++_ultimoId;
    }

    /// <summary>
    /// Preenche o modelo com os dados (corpo, cabeçalhos e rodapés).
    /// </summary>
    public void Process()
    {
        if (_processado)
        {
            return;
        }

        _processado = true;

        MainDocumentPart mainPart = this.Document.MainDocumentPart;

        if (mainPart?.Document?.Body != null)
        {
            ProcessElements(mainPart.Document.Body);
        }

        foreach (HeaderPart header in mainPart?.HeaderParts ?? Enumerable.Empty<HeaderPart>())
        {
            ProcessElements(header.Header);
        }

        foreach (FooterPart footer in mainPart?.FooterParts ?? Enumerable.Empty<FooterPart>())
        {
            ProcessElements(footer.Footer);
        }
    }

    private void ProcessElements(OpenXmlElement container)
    {
        if (container == null)
        {
            return;
        }

        foreach (OpenXmlElement element in container.Elements().ToList())
        {
            ElementPart part = ElementPart.Create(this, element, this.Data);
            part?.Process();
        }
    }

    /// <summary>
    /// Preenche o modelo e devolve o documento gerado (.docx); grava também em <paramref name="outputPath"/>
    /// (ou no caminho informado no construtor), quando houver.
    /// </summary>
    public byte[] SaveAsDoc(string outputPath)
    {
        this.Process();

        this.Document.MainDocumentPart?.Document?.Save();
        this.Document.Save();

        byte[] bytes;
        using (var copia = new MemoryStream())
        {
            using (this.Document.Clone(copia))
            {
            }

            bytes = copia.ToArray();
        }

        string destino = outputPath ?? this.OutputPath;
        if (!string.IsNullOrWhiteSpace(destino))
        {
            File.WriteAllBytes(destino, bytes);
        }

        return bytes;
    }

    public void Dispose()
    {
        this.Document?.Dispose();
        _stream?.Dispose();
    }
}
