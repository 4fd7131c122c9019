// Reescrita mínima das partes da biblioteca do fornecedor (GalraRo.OpenXml.Commands) que não estão no código:
// comandos declarados no alias ("w:alias") de um controle de conteúdo do modelo Word.
// Formato do alias: "<comandos>#<expressão>#<:formato>", com os comandos separados por vírgula
// (ex.: "repeat#Data.Itens", "group#Data.Itens.GroupBy(i => i.Grupo)", "if#Data.Total > 0").
namespace GalraRo.OpenXml.Commands;

using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using GalraRo.Core;

public abstract class CommandBase
{
    protected CommandBase(string name, OpenXmlElement element, object instance, Evaluator eval)
    {
        this.Name = name;
        this.Element = element;
        this.Instance = instance;
        this.Eval = eval;
    }

    public string Name { get; }

    public OpenXmlElement Element { get; }

    public object Instance { get; }

    public Evaluator Eval { get; }

    /// <summary>
    /// Indica se o comando deve ser executado depois do processamento do elemento.
    /// </summary>
    public virtual bool IsAfterCommand => false;

    public abstract void Execute();

    /// <summary>
    /// Obtém a lista de comandos declarados no alias (parte anterior ao primeiro '#').
    /// </summary>
    public static IList<string> GetCommandsList(string alias)
    {
        if (string.IsNullOrWhiteSpace(alias) || !alias.Contains('#'))
        {
            return new List<string>();
        }

        return alias.Split('#')[0]
            .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(c => c.Trim().ToLowerInvariant())
            .ToList();
    }

    /// <summary>
    /// Cria e executa os comandos declarados no alias; retorna os comandos criados.
    /// </summary>
    public static IList<CommandBase> ExecuteCommands(string alias, OpenXmlElement element, object instance, Evaluator eval, bool afterCommands = false)
    {
        var commands = new List<CommandBase>();

        foreach (string name in GetCommandsList(alias))
        {
            CommandBase command = Create(name, element, instance, eval);

            if (command == null)
            {
                continue;
            }

            commands.Add(command);

            if (command.IsAfterCommand == afterCommands)
            {
                command.Execute();
            }
        }

        return commands;
    }

    private static CommandBase Create(string name, OpenXmlElement element, object instance, Evaluator eval)
    {
        return name switch
        {
            var n when n.StartsWith("group") => new GroupCommand(name, element, instance, eval),
            "if" or "showif" => new ShowIfCommand(name, element, instance, eval),
            "hideif" => new HideIfCommand(name, element, instance, eval),
            "repeat" => new RepeatCommand(name, element, instance, eval),
            _ => null
        };
    }
}
