// Reescrita mínima (GalraRo.OpenXml.Commands): comandos de visibilidade e de repetição.
namespace GalraRo.OpenXml.Commands;

using DocumentFormat.OpenXml;
using GalraRo.Core;

/// <summary>
/// "if": oculta o elemento quando a expressão resulta em falso.
/// </summary>
public class ShowIfCommand : CommandBase
{
    public ShowIfCommand(string name, OpenXmlElement element, object instance, Evaluator eval)
        : base(name, element, instance, eval)
    {
    }

    public override void Execute()
    {
        if (this.Eval?.Execute() is bool mostrar && !mostrar)
        {
            this.Element.Hide();
        }
    }
}

/// <summary>
/// "hideif": oculta o elemento quando a expressão resulta em verdadeiro.
/// </summary>
public class HideIfCommand : CommandBase
{
    public HideIfCommand(string name, OpenXmlElement element, object instance, Evaluator eval)
        : base(name, element, instance, eval)
    {
    }

    public override void Execute()
    {
        if (this.Eval?.Execute() is bool ocultar && ocultar)
        {
            this.Element.Hide();
        }
    }
}

/// <summary>
/// "repeat": marca o elemento para ser repetido por item da coleção (o trabalho é feito pelo ListPart/TablePart).
/// </summary>
public class RepeatCommand : CommandBase
{
    public RepeatCommand(string name, OpenXmlElement element, object instance, Evaluator eval)
        : base(name, element, instance, eval)
    {
    }

    public override void Execute()
    {
    }
}
