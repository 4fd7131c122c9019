/*
 * Picks the handler for one Word element bound to a data object, and gives handlers shared command
 * helpers. Create returns a concrete part or null, and the caller then runs Process. Subclasses
 * call ExecuteCommands first, which sets Eval and Commands for GetCommand to read.
 */
namespace GalraRo.OpenXml;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GalraRo.Core;
using GalraRo.OpenXml.Commands;

// ReSharper disable once InconsistentNaming
public abstract class ElementPart
{
    protected ElementPart(WordDocument wordDocument, OpenXmlElement element, object instance)
    {
        this.WordDocument = wordDocument;
        this.Element = element;
        // Parent is kept here because subclasses remove Element from the tree before inserting
        // copies, and after that Element.Parent no longer reaches the container.
        this.Parent = element.Parent;
        this.Instance = instance;
    }

    public OpenXmlElement Element { get; set; }

    public Evaluator Eval { get; set; }

    public object Instance { get; set; }

    public OpenXmlElement Parent { get; set; }

    public WordDocument WordDocument { get; set; }

    public IList<CommandBase> Commands { get; set; }

    public static ElementPart Create(WordDocument wordDocument, OpenXmlElement element, object instance)
    {
        if (element is SdtProperties or RunProperties or ParagraphProperties)
        {
            return null;
        }

        string alias = OpenXmlHelper.GetAlias(element)?.Val;

        // Without an alias there is no value; with an alias, a value that resolves to null falls
        // back to the instance itself.
        object instanceValue = alias != null ? OpenXmlHelper.GetInstanceValue(instance, alias) ?? instance : null;

        IList<string> commands = alias != null ? CommandBase.GetCommandsList(alias) : null;

        // Tables with row-level content controls go to TablePart before any alias rule is tried.
        if (element is Table && element.Elements<SdtRow>().Any())
        {
            return new TablePart(wordDocument, element as Table, instance);
        }

        // Cases are tested in order, so a repeated collection wins over a group, and a block wins
        // over text and picture.
        switch (instanceValue)
        {
            case var _ when instanceValue != null && instanceValue.IsCollection() && commands != null && commands.Any(c => c == "repeat"):
                return new ListPart(wordDocument, element, instance);

            case var _ when instanceValue != null && commands != null && commands.Any(c => c.Contains("group")):
                return new GroupPart(wordDocument, element, instance);

            case var _ when element.Descendants<SdtElement>().Any(b =>
                b.Descendants<SdtPlaceholder>().Any()):
                return new BlockPart(wordDocument, element, instance);

            case var _ when element.Descendants<SdtPlaceholder>().Any() && element.Descendants<Text>().Any():
                return new TextPart(wordDocument, element, instance);

            case var _ when element.Descendants<SdtContentPicture>().Any():
                return new PicturePart(wordDocument, element, instance);

            default:
                return null;
        }
    }

    public abstract void Process();

    protected void ExecuteAfterCommands(SdtAlias alias = null)
    {
        this.ExecuteCommands(alias, true);
    }

    protected void ExecuteCommands(SdtAlias alias = null, bool afterCommands = false)
    {
        if (alias == null)
        {
            alias = OpenXmlHelper.GetAlias(this.Element);
        }

        // An alias such as "name#expr" splits into two parts, and parts[1] feeds the evaluator,
        // while the whole alias value still goes to CommandBase.
        var parts = alias?.Val.Value.Split('#');

        // With no '#' nothing runs, and Commands and Eval keep their earlier values, which are
        // null on a fresh part.
        if (parts == null || parts.Length <= 1)
        {
            return;
        }

        this.Eval = new Evaluator(parts[1], this.Instance);

        this.Commands = CommandBase.ExecuteCommands(alias.Val, this.Element, this.Instance, this.Eval, afterCommands);
    }

    protected T GetCommand<T>()
        where T : CommandBase
    {
        // Matches the exact runtime type, so a subclass of T is not found; returns null when no
        // commands have run.
        return (T)this.Commands?.FirstOrDefault(c => c.GetType() == typeof(T));
    }
}
