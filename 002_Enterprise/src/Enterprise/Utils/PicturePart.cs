/*
 * Fills a picture placeholder with an image from disk. The element's alias names a member of the
 * instance whose value is a file path, and the path's extension selects the image part type. The
 * file's bytes go into a new image part of the main document, and the first Blip in the element is
 * then pointed at that part's relationship id. A missing alias, path, known type or file content
 * ends processing without error.
 */
using GalraRo.Core.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;

namespace GalraRo.OpenXml
{
    public class PicturePart : ElementPart
    {
        public PicturePart(WordDocument wordDocument, OpenXmlElement element, object instance) : base(wordDocument, element, instance) {}
        public override void Process()
        {
            var imagePath = OpenXmlHelper.GetAliasValue(this.Element);
            if (string.IsNullOrEmpty(imagePath))
                return;

            var imageFilePath = MemberHelper.GetValue(this.Instance, imagePath)?.ToString();
            if (string.IsNullOrEmpty(imageFilePath))
                return;

            var type = OpenXmlHelper.GetImagePartType(imageFilePath);
            if (!type.HasValue)
                return;

            var imageBytes = File.ReadAllBytes(imageFilePath);
            if(imageBytes == null || imageBytes.Length == 0)
                return;

            ImagePart imagePart = this.WordDocument.Document.MainDocumentPart!.AddImagePart(type.Value);
            imagePart.FeedData(new MemoryStream(imageBytes));

            var blip = this.Element.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().FirstOrDefault();
            if (blip == null)
                return;

            blip.Embed = this.WordDocument.Document.MainDocumentPart.GetIdOfPart(imagePart);
        }
    }
}
