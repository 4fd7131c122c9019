/*
 * Extension helpers for working with WordprocessingML element trees when content is cloned,
 * hidden, filled or removed. CloneElement makes a deep copy without bookmarks or placeholder
 * doc-part references. RepairIds, RepairAnchors and RepairInlines then assign new ids from a
 * WordDocument, so a copy does not repeat the identifiers of its source. Hide marks runs,
 * paragraph marks and table rows as hidden, and IsHidden detects those marks. GetInstanceString
 * and GetInstanceValue resolve a field name, which may contain '#' expression segments and a ':'
 * format, against an object instance.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using GalraRo.Core;
using GalraRo.Core.Reflection;
using DocumentFormat.OpenXml.Packaging;

namespace GalraRo.OpenXml
{
    public static class OpenXmlHelper
    {
        /// <summary>
        /// Deep-copies the element, then clears placeholder doc-part references and removes every
        /// bookmark start and end from the copy; the source element is left untouched.
        /// </summary>
        public static OpenXmlElement CloneElement(this OpenXmlElement element)
        {
            var clone = element.CloneNode(true);
            
            // Update the rsids in the SdtPlaceholders, as they are reference to the original Sdt (in the same document), and if they ramain the same, the document will be corrupted when saved
            var sdts = clone.Descendants<SdtPlaceholder>();
            // The values are cleared only when at least one placeholder in the copy carries a
            // doc-part reference.
            if (sdts != null && sdts.Any(p => p.DocPartReference != null))
            {
                foreach(var sdt in sdts)
                    sdt.DocPartReference!.Val = null;
            }

            // Remove BookmarkStart and BookmarkEnd elements
            RemoveElements<BookmarkStart>(clone);
            RemoveElements<BookmarkEnd>(clone);

            return clone;
        }
        /// <summary>
        /// Returns the first alias in document order anywhere beneath the element, or null when
        /// there is none.
        /// </summary>
        public static SdtAlias? GetAlias(this OpenXmlElement element)
        {
            return element.Descendants<SdtAlias>().FirstOrDefault();
        }
        /// <summary>
        /// Uses the same lookup as GetAlias but returns only the alias text, or null when no alias
        /// exists.
        /// </summary>
        public static string? GetAliasValue(this OpenXmlElement element)
        {
            var alias = element.Descendants<SdtAlias>().FirstOrDefault();
            return alias?.Val;
        }
        /// <summary>
        /// Climbs to the nearest ancestor whose subtree contains a T and returns that subtree's
        /// first T in document order. That T may lie outside the element's own branch. Returns null
        /// when no ancestor qualifies.
        /// </summary>
        public static OpenXmlElement? GetChildFromFirstParent<T>(this OpenXmlElement element) where T : OpenXmlElement
        {
            var existingChildParent = GetFirstParentThatHasChildType<T>(element);
            return existingChildParent?.Descendants<T>().FirstOrDefault();
        }
        /// <summary>
        /// Returns every composite descendant that has a Run at any depth, so nested containers
        /// such as a table, its rows and their paragraphs can all appear together.
        /// </summary>
        public static IEnumerable<OpenXmlCompositeElement> GetCompositeElementsWithRuns(this OpenXmlElement element)
        {
            return element.Descendants<OpenXmlCompositeElement>().Where(e => e.Descendants<Run>().Any());
        }
        /// <summary>
        /// Walks up the parents recursively and returns the nearest ancestor of type T. The element
        /// itself is never returned, and null comes back once the root is passed.
        /// </summary>
        public static OpenXmlElement? GetFirstParent<T>(this OpenXmlElement element)
        {
            if (element.Parent == null)
                return null;

            return element.Parent is T ? element.Parent : element.Parent.GetFirstParent<T>();
        }
        /// <summary>
        /// Returns the nearest ancestor that has a T anywhere in its subtree, not only as a direct
        /// child. The element's own subtree counts, because it lies inside every ancestor.
        /// </summary>
        public static OpenXmlElement? GetFirstParentThatHasChildType<T>(this OpenXmlElement element) where T : OpenXmlElement
        {
            if (element.Parent == null)
                return null;

            return !element.Parent.Descendants<T>().Any()
                ? element.Parent.GetFirstParentThatHasChildType<T>()
                : element.Parent;
        }
        /// <summary>
        /// Maps a file extension to an image part type, ignoring case. For "Photo.JPG" the
        /// extension becomes ".jpg" and yields Jpeg. A path with no extension, or with an extension
        /// not in the list, returns null.
        /// </summary>
        public static ImagePartType? GetImagePartType(string path)
        {
            var extension = Path.GetExtension(path)?.ToLower();
            if(string.IsNullOrEmpty(extension))
                return null;

            if(!extension.StartsWith("."))
                extension = "." + extension;

            return extension switch
            {
                ".jpg" or ".jpeg" => ImagePartType.Jpeg,
                ".gif" => ImagePartType.Gif,
                ".bmp" => ImagePartType.Bmp,
                ".png" => ImagePartType.Png,
                ".icon" => ImagePartType.Icon,
                ".tiff" => ImagePartType.Tiff,
                ".wmf" => ImagePartType.Wmf,
                _ => null
            };
        }
        /// <summary>
        /// Resolves a field reference to display text. Without '#', the text before ':' is a
        /// property path and the text after it is a format, so "Price:N2" reads Price and formats
        /// it with "{0:N2}". With '#', the evaluator's result is used and the format comes after
        /// ':' in the third '#' segment, so "#expr#x:C" uses "C". A null value returns null.
        /// </summary>
        public static string? GetInstanceString(object instance, string propertyName, Evaluator eval)
        {
            var propNameArr = propertyName.Split('#');
            // Starting as an empty string means an expression with no evaluator yields "" rather
            // than null.
            object? val = string.Empty;

            string? formatStr = null;
            // Not an expression?
            if(propNameArr.Length == 1)
            {
                // Check if property with format
                propNameArr = propertyName.Split(':');

                val = PropertyHelper.GetPropertyValue(instance, propNameArr[0]);
                if(propNameArr.Length > 1)
                    formatStr = propNameArr[1];
            }
            else if(eval != null)
            {
                val = eval.Execute();

                if(propNameArr.Length == 3 && !string.IsNullOrEmpty(propNameArr[2]))
                {
                    var expressionPropNameArr = propNameArr[2].Split(':');
                    if(expressionPropNameArr.Length > 1)
                        formatStr = expressionPropNameArr[1];
                }
            }
            
            if(val == null)
                return null;

            // The inner Format builds the pattern, turning "N2" into "{0:N2}"; the outer Format
            // then applies that pattern to the value.
            return string.IsNullOrEmpty(formatStr) ? val.ToString() : string.Format(string.Format("{{0:{0}}}",formatStr), val);
        }
        /// <summary>
        /// Reads a property by path. When '#' is present the second segment is the path, so
        /// "a#Total#x" reads Total and "#Total" also reads Total.
        /// </summary>
        public static object? GetInstanceValue(object instance, string propertyName)
        {
            var propNameArr = propertyName.Split('#');
            // Not an expression? (Use #)
            var propertyNameFinal = propNameArr.Length > 1 ? propNameArr[1] : propNameArr[0];
            var val = PropertyHelper.GetPropertyValue(instance, propertyNameFinal);
            return val;
        }
        /// <summary>
        /// True when any ancestor, not only the direct parent, is a T; false at the root.
        /// </summary>
        public static bool HasParent<T>(this OpenXmlElement element)
        {
            return element.Parent != null && (element.Parent is T || element.Parent.HasParent<T>());
        }
        /// <summary>
        /// Walks up the ancestors and returns true at the first paragraph whose ParagraphProperties
        /// hold a Vanish as a direct child; returns false once the root is passed.
        /// </summary>
        public static bool HasParentWithChild<T>(this OpenXmlElement element)
        {
            if (element.Parent != null)
            {
                return element.Parent is Paragraph && element.Parent.Elements<ParagraphProperties>().Any(p => p.Elements<Vanish>().Any())
                    ? true
                    : element.Parent.HasParentWithChild<T>();
            }

            return false;
        }
        /// <summary>
        /// Hides content by setting Vanish on the SdtBlock's own run properties, on each descendant
        /// run and on each paragraph mark, and by setting Hidden on each table row. Any missing
        /// property container is created at index 0, because property elements come first among
        /// their parent's children in the schema.
        /// </summary>
        public static void Hide(this OpenXmlElement element)
        {
            if (element is SdtBlock)
            {
                var sdtProperties = element.Elements<SdtProperties>().FirstOrDefault() ?? element.InsertAt(new SdtProperties(), 0);
                var runProperties = sdtProperties.Elements<RunProperties>().FirstOrDefault() ?? sdtProperties.InsertAt(new RunProperties(), 0);

                // Assigning the property replaces any existing Vanish rather than adding a second
                // one.
                runProperties.Vanish = new Vanish();
            }

            var runs = element.Descendants<Run>();
    
            foreach (var run in runs)
            {
                var runPropertyObject = run.Elements<RunProperties>().FirstOrDefault() ?? run.InsertAt(new RunProperties(), 0);

                runPropertyObject.Vanish = new Vanish();
            }

            var paragraphs = element.Descendants<Paragraph>();
            foreach (var paragraph in paragraphs)
            {
                var paragraphProperties = paragraph.Elements<ParagraphProperties>().FirstOrDefault() ?? paragraph.InsertAt(new ParagraphProperties(), 0);
                // Vanish in the paragraph mark run properties hides the mark itself, not only the
                // text in the paragraph's runs.
                var paragraphMarkRunProperties = paragraphProperties.Elements<ParagraphMarkRunProperties>().FirstOrDefault() ?? paragraphProperties.InsertAt(new ParagraphMarkRunProperties(), 0);

                // Checked first so that repeated Hide calls do not append duplicate Vanish
                // elements.
                if (!paragraphMarkRunProperties.Elements<Vanish>().Any())
                    paragraphMarkRunProperties.AppendChild(new Vanish());
            }

            var tableRows = element.Descendants<TableRow>();
            foreach (var tableRow in tableRows)
            {
                var tableRowProperties = tableRow.Elements<TableRowProperties>().FirstOrDefault() ?? tableRow.InsertAt(new TableRowProperties(), 0);
                // Hidden in the row properties hides the whole row; the check keeps repeated calls
                // from adding duplicates.
                if(!tableRowProperties.Elements<Hidden>().Any())
                    tableRowProperties.AppendChild(new Hidden());
            }
        }
        /// <summary>
        /// True if any Vanish exists beneath the element, so a single hidden run marks the whole
        /// element as hidden. Also true if HasParentWithChild finds an ancestor paragraph marked as
        /// vanished.
        /// </summary>
        public static bool IsHidden(this OpenXmlElement element)
        {
            return element.Descendants<Vanish>().Any() || element.HasParentWithChild<Vanish>();
        }
        /// <summary>
        /// When the element sits inside a table cell or cell content control at any depth, an empty
        /// paragraph is appended to its direct parent before removal, so the container is not left
        /// without a paragraph.
        /// </summary>
        public static void RemoveElement(this OpenXmlElement element)
        {
            if (element.HasParent<SdtCell>() || element.HasParent<TableCell>())
            {
                element.Parent!.Append(new Paragraph());
            }

            element.Remove();
        }
        public static void RemoveElements<T>(this OpenXmlElement element) where T : OpenXmlElement
        {
            // Materialised to a list first, so removing nodes does not change the tree while it is
            // being enumerated.
            var descendants = element.Descendants<T>().ToList();

            if (descendants != null && descendants.Any())
            {
                foreach (var descendant in descendants)
                    descendant.Remove();
            }
        }
        /// <summary>
        /// Applies the single-element overload to each element; a null sequence does nothing.
        /// </summary>
        public static void RemoveRemainingRuns(this IEnumerable<OpenXmlElement>? elements)
        {
            if(elements == null)
                return;

            foreach (var element in elements!)
                RemoveRemainingRuns(element);
        }
        /// <summary>
        /// Keeps the first Run in document order beneath the content and removes every later one,
        /// nested runs included. With three runs, the first stays and two are removed. Null
        /// content, or content with no runs, leaves the tree unchanged.
        /// </summary>
        public static void RemoveRemainingRuns(this OpenXmlElement? content)
        {
            // ToList takes a snapshot of the runs, so removals inside the loop do not disturb the
            // enumeration.
            var runs = content?.Descendants<Run>().ToList();
        
            if (runs == null || runs.Any() == false)
                return;
            
            var i = 0;

            foreach (var run in runs)
            {
                if(i > 0)
                    run.Remove();
                i++;
            }
        }
        /// <summary>
        /// Handles each anchored drawing that has DocProperties and a VML line found through
        /// GetChildFromFirstParent. It assigns the drawing a fresh id from the document and names
        /// it "Line {id}". It then writes that name into the line's id attribute, so the drawing
        /// and the line carry matching names.
        /// </summary>
        public static void RepairAnchors(this OpenXmlElement element, WordDocument wordDocument)
        {
            var anchors = element.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor>();
            if (!anchors.Any())
                return;

            foreach (var anchor in anchors)
            {
                var docProperties = anchor.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().FirstOrDefault();
                var lineVml = anchor.GetChildFromFirstParent<DocumentFormat.OpenXml.Vml.Line>();
                if (lineVml != null && docProperties != null)
                {
                    var uniqueId = wordDocument.GetUniqueId();
                    // Convert throws if the id from GetUniqueId cannot be converted to a uint.
                    docProperties.Id = Convert.ToUInt32(uniqueId);
                    docProperties.Name = $"Line {uniqueId}";
                    lineVml.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute("id", string.Empty, docProperties.Name!));
                }
            }
        }
        /// <summary>
        /// Clears the rsid and paragraph-id attributes on paragraphs, runs and the first table row,
        /// and clears placeholder doc-part references. It also gives the first SdtId a new id from
        /// the document, so a cloned subtree does not repeat identifiers from its source.
        /// </summary>
        public static void RepairIds(this OpenXmlElement element, WordDocument wordDocument)
        {
            if (element is Paragraph paragraph)
            {
                paragraph.RsidParagraphAddition = null;
                paragraph.RsidParagraphMarkRevision = null;
                paragraph.ParagraphId = null;
                paragraph.RsidParagraphProperties = null;
            }

            if (element is Run run)
            {
                run.RsidRunAddition = null;
                run.RsidRunProperties = null;
            }

            if (element is SdtPlaceholder placeholder)
                placeholder.DocPartReference!.Val = null;

            var sdtId = element.Descendants<SdtId>().FirstOrDefault();
            if (sdtId != null)
            {
                sdtId.Val = wordDocument.GetUniqueId();
            }

            // Tables
            var tableRow = element.Descendants<TableRow>().FirstOrDefault();
            if (tableRow != null)
            {
                tableRow.RsidTableRowAddition = null;
                tableRow.RsidTableRowMarkRevision = null;
                tableRow.RsidTableRowProperties = null;
            }

            var paragraphs = element.Descendants<Paragraph>();
            if (paragraphs != null && paragraphs.Any())
            {
                foreach (var descendant in paragraphs)
                    RepairIds(descendant, wordDocument);
            }

            var runs = element.Descendants<Run>();
            if (runs != null && runs.Any())
            {
                foreach (var descendant in runs)
                    RepairIds(descendant, wordDocument);
            }

            var placeholders = element.Descendants<SdtPlaceholder>();
            if (placeholders != null && placeholders.Any())
            {
                foreach (var descendant in placeholders)
                    RepairIds(descendant, wordDocument);
            }
        }
        /// <summary>
        /// Gives each inline drawing's DocProperties a new id from the document, so drawings in
        /// copied content get ids of their own.
        /// </summary>
        public static void RepairInlines(this OpenXmlElement element, WordDocument wordDocument)
        {
            var inlines = element.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline>();
            if (!inlines.Any())
                return;

            foreach (var inline in inlines)
            {
                var docProperties = inline.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().FirstOrDefault();
                if (docProperties != null)
                {
                    var uniqueId = wordDocument.GetUniqueId();
                    docProperties.Id = Convert.ToUInt32(uniqueId);
                }
            }
        }
    }
}
