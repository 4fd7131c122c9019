/*
 * Holds three settable records: host device details, and two request shapes for sending a file or
 * an image to a phone. The file request repeats the group, newsletter and lid flags of the message
 * request. The image request keeps only isGroup and uses capitalized property names.
 */
namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record HostDeviceInfo
    {
        public string id { get; set; }
        public string platform { get; set; }
        public int smbTos { get; set; }
        public string pushname { get; set; }
        public bool stale { get; set; }
        public bool blockStoreAdds { get; set; }
        public bool meReadyTriggered { get; set; }
        public string phoneNumber { get; set; }
    }

    public record EnviarArquivoWhatsappInput
    {

        public string phone { get; set; }
        public bool isGroup { get; set; }
        public bool isNewsletter { get; set; }
        public bool isLid { get; set; }
        public string filename { get; set; }
        public string caption { get; set; }
        public string base64 { get; set; }
    }

    public record EnviarImagemWhatsappInput
    {

        public string phone { get; set; }
        public bool isGroup { get; set; }
        public string NomeArquivo { get; set; }
        public string Legenda { get; set; }
        public string Base64Imagem { get; set; }
    }
}
