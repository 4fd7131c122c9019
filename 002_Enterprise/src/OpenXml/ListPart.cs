/*
 * Repeats an element once per item of the collection its alias names on the instance, processing
 * each clone against its item and adding it to the original parent in collection order.
 */
namespace GalraRo.OpenXml;

using System.Collections;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using GalraRo.Core;
using GalraRo.OpenXml.Commands;

// ReSharper disable once InconsistentNaming
public class ListPart : ElementPart
{
    public ListPart(WordDocument wordDocument, OpenXmlElement element, object instance)
        : base(wordDocument, element, instance)
    {
    }

    public override void Process()
    {
        // The alias is read before ExecuteCommands runs, and its value then resolves the
        // collection from the instance, not from the value resolved in Create.
        var alias = OpenXmlHelper.GetAlias(this.Element);

        this.ExecuteCommands();

        if (OpenXmlHelper.IsHidden(this.Element))
        {
            return;
        }

        if (OpenXmlHelper.GetInstanceValue(this.Instance, alias.Val) is not IEnumerable instanceValue || !instanceValue.HasItems())
        {
            return;
        }

        // The template leaves the tree only once items exist, and every copy is cloned from that
        // same detached template.
        this.Element.Remove();

        foreach (object item in instanceValue)
        {
            OpenXmlElement contentElement = OpenXmlHelper.CloneElement(this.Element);

            contentElement.Descendants<SdtAlias>().FirstOrDefault()?.Remove();

            ElementPart elementPart = Create(this.WordDocument, contentElement, item);

            elementPart?.Process();

            if (this.Parent.LastChild is SectionProperties)
            {
                this.Parent.InsertBefore(contentElement, this.Parent.LastChild);
            }
            else
            {
                this.Parent.AppendChild(contentElement);
            }
        }
    }
}
