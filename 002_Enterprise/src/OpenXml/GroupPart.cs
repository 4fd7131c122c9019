/*
 * Repeats an element once per item of the data produced by its group command, processing each copy
 * against its item and adding it to the original parent.
 */
namespace GalraRo.OpenXml;

using System.Collections;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using GalraRo.Core;
using GalraRo.OpenXml.Commands;

// ReSharper disable once InconsistentNaming
public class GroupPart : ElementPart
{
    public GroupPart(WordDocument wordDocument, OpenXmlElement element, object instance)
        : base(wordDocument, element, instance)
    {
    }

    public override void Process()
    {
        this.ExecuteCommands();

        if (OpenXmlHelper.IsHidden(this.Element))
        {
            return;
        }

        GroupCommand command = this.GetCommand<GroupCommand>();

        // With no group command, data that is not enumerable, or no items, the template element
        // stays in the document unchanged.
        if (command?.Data is not IEnumerable items || !items.HasItems())
        {
            return;
        }

        this.Element.Remove();

        foreach (var item in items)
        {
            OpenXmlElement contentElement = OpenXmlHelper.CloneElement(this.Element);

            // Each clone drops its first SdtAlias before Create classifies it again against the
            // item.
            contentElement.Descendants<SdtAlias>().FirstOrDefault()?.Remove();

            ElementPart elementPart = Create(this.WordDocument, contentElement, item);

            elementPart?.Process();

            // Section properties must stay the body's last child, so copies go just before them,
            // at the parent's end.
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
