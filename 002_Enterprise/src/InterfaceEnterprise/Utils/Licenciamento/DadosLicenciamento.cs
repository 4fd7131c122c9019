/*
 * Holds the licensing fields that DecodificarDadosLicenciamento fills by deserializing decrypted
 * JSON.
 */
namespace Enterprise.Utils.Licenciamento
{
    public class DadosLicenciamento
    {
        public string? MaquinaRemota { get; set; }
        public int? SessionId { get; set; }
        public string? Maquina { get; set; }
        public string? Usuario { get; set; }
    }
}
