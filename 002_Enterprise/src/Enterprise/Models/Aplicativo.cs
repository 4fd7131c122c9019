/*
 * Item subtype adding Chave, LimiteDeSessoes, Licenciado, Validade, Versao, Dominio and optional
 * OidCliente; its DefinirClasseOid override pins ClasseOid to ClassesMasterEn.Aplicativo.
 */
namespace Enterprise.Models
{
    public class Aplicativo : Item
    {
        public string Chave { get; set; }
        public double? LimiteDeSessoes { get; set; }
        public string Licenciado { get; set; }
        public DateTime Validade { get; set; }
        public string Versao { get; set; }
        public string Dominio { get; set; }
        public int? OidCliente { get; set; }

        protected override void DefinirClasseOid() => ClasseOid = (int)ClassesMasterEn.Aplicativo;
    }
}
