// Reescrita mínima (biblioteca do fornecedor GalraRo.OpenXml): elemento que contém outros controles de conteúdo;
// cada controle interno é processado com a mesma instância.
namespace GalraRo.OpenXml;

using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

public class BlockPart : ElementPart
{
    public BlockPart(WordDocument wordDocument, OpenXmlElement element, object instance)
        : base(wordDocument, element, instance)
    {
    }

    public override void Process()
    {
        // Controles de conteúdo internos de primeiro nível (os mais internos são tratados por cada parte)
        var controles = this.Element.Descendants<SdtElement>().Where(this.EhDePrimeiroNivel).ToList();

        foreach (SdtElement controle in controles)
        {
            ElementPart part = Create(this.WordDocument, controle, this.Instance);
            part?.Process();
        }
    }

    private bool EhDePrimeiroNivel(SdtElement controle)
    {
        OpenXmlElement pai = controle.Parent;

        while (pai != null && pai != this.Element)
        {
            if (pai is SdtElement)
            {
                return false;
            }

            pai = pai.Parent;
        }

        return true;
    }
}
