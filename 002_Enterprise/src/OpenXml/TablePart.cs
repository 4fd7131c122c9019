// Reescrita mínima (biblioteca do fornecedor GalraRo.OpenXml): tabela com linhas em controle de conteúdo (SdtRow);
// a linha cujo alias aponta para uma coleção é repetida por item, as demais são preenchidas com a instância.
namespace GalraRo.OpenXml;

using System.Collections;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using GalraRo.Core;

/// <summary>
/// The template rows are copied with ToList first, because clones are inserted before each template
/// row and the template row is then removed, and both steps change the sequence being read.
/// </summary>
public class TablePart : ElementPart
{
    public TablePart(WordDocument wordDocument, Table element, object instance)
        : base(wordDocument, element, instance)
    {
    }

    public override void Process()
    {
        foreach (SdtRow linhaModelo in this.Element.Elements<SdtRow>().ToList())
        {
            SdtAlias alias = linhaModelo.SdtProperties?.GetFirstChild<SdtAlias>();
            // The alias text is a path resolved against the instance; a row with no alias or no
            // alias value gets null and takes the plain fill below.
            object valor = alias?.Val?.Value != null ? OpenXmlHelper.GetInstanceValue(this.Instance, alias.Val.Value) : null;

            // A collection repeats the template's inner rows once per item, in item order: 3 items
            // and 2 inner rows insert 6 rows, each filled from its own item.
            if (valor != null && valor.IsCollection())
            {
                foreach (object item in (IEnumerable)valor)
                {
                    foreach (TableRow linha in linhaModelo.SdtContentRow?.Elements<TableRow>() ?? Enumerable.Empty<TableRow>())
                    {
                        var novaLinha = (TableRow)linha.CloneNode(true);
                        this.Element.InsertBefore(novaLinha, linhaModelo);
                        this.PreencherLinha(novaLinha, item);
                    }
                }
            }
            else
            {
                // A value that is not a collection, including null, still clones the rows once,
                // filled from the whole instance rather than from the resolved value.
                foreach (TableRow linha in linhaModelo.SdtContentRow?.Elements<TableRow>().ToList() ?? new System.Collections.Generic.List<TableRow>())
                {
                    var novaLinha = (TableRow)linha.CloneNode(true);
                    this.Element.InsertBefore(novaLinha, linhaModelo);
                    this.PreencherLinha(novaLinha, this.Instance);
                }
            }

            // The template row goes after its clones are placed, so an empty collection leaves no
            // rows for it at all.
            linhaModelo.Remove();
        }
    }

    private void PreencherLinha(TableRow linha, object instancia)
    {
        foreach (TableCell celula in linha.Elements<TableCell>())
        {
            foreach (OpenXmlElement elemento in celula.Elements().ToList())
            {
                // Each cell child is dispatched through Create with the row's instance, and a null
                // part is skipped.
                ElementPart part = Create(this.WordDocument, elemento, instancia);
                part?.Process();
            }
        }

        // Runs once per row, after all its cells are filled.
        linha.RepairIds(this.WordDocument);
    }
}
