/*
 * Stores one text Valor for a platform parameter, keyed by platform, ParametroECommerceId and
 * FilialOid.
 */
namespace Enterprise.Models
{
    public class ParametrizacaoECommerce : BaseTabela
    {
        public int Id { get; set; }

        public int PlataformaECommerceOid { get; set; }

        public int ParametroECommerceId { get; set; }

        public string Valor { get; set; }

        public int FilialOid { get; set; }
    }
}
