// Reescrita mínima (GalraRo.OpenXml.Commands): comando "group", cujo resultado da expressão
// (uma coleção de grupos) fica em Data para o GroupPart repetir o elemento por grupo.
namespace GalraRo.OpenXml.Commands;

using DocumentFormat.OpenXml;
using GalraRo.Core;

public class GroupCommand : CommandBase
{
    public GroupCommand(string name, OpenXmlElement element, object instance, Evaluator eval)
        : base(name, element, instance, eval)
    {
    }

    public object Data { get; set; }

    public override void Execute()
    {
        this.Data = this.Eval?.Execute();
    }
}
