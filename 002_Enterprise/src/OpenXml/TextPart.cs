// Reescrita mínima (biblioteca do fornecedor GalraRo.OpenXml): controle de conteúdo de texto,
// cujo conteúdo é trocado pelo valor (propriedade ou expressão do alias, com formato opcional).
namespace GalraRo.OpenXml;

using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

public class TextPart : ElementPart
{
    public TextPart(WordDocument wordDocument, OpenXmlElement element, object instance)
        : base(wordDocument, element, instance)
    {
    }

    public override void Process()
    {
        SdtAlias alias = OpenXmlHelper.GetAlias(this.Element);

        if (alias?.Val?.Value == null)
        {
            return;
        }

        this.ExecuteCommands(alias);

        if (OpenXmlHelper.IsHidden(this.Element))
        {
            return;
        }

        string valor = OpenXmlHelper.GetInstanceString(this.Instance, alias.Val.Value, this.Eval) ?? string.Empty;

        OpenXmlElement conteudo = this.Element.Descendants().FirstOrDefault(e =>
            e is SdtContentRun || e is SdtContentBlock || e is SdtContentCell || e is SdtContentRow) ?? this.Element;

        Text primeiroTexto = conteudo.Descendants<Text>().FirstOrDefault();

        if (primeiroTexto != null)
        {
            primeiroTexto.Text = valor;
            primeiroTexto.Space = SpaceProcessingModeValues.Preserve;

            foreach (Text outroTexto in conteudo.Descendants<Text>().Skip(1).ToList())
            {
                outroTexto.Remove();
            }
        }

        // O conteúdo deixa de ser o texto de exemplo (placeholder) do modelo
        foreach (ShowingPlaceholder exibindo in this.Element.Descendants<ShowingPlaceholder>().ToList())
        {
            exibindo.Remove();
        }

        this.ExecuteAfterCommands(alias);
    }
}
