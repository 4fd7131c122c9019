/*
 * Entity holding only a description, with its Oid from the inherited GerarOid-based generation.
 */
namespace Enterprise.Models
{
    public class ChaveUnica: BaseTabelaComOidGeradoPeloControlaOid
    {
        public string Descricao { get; set; }
    }
}
