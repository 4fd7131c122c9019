/*
 * Defines one parameter of a platform: display and internal names, a type held as text, a linked
 * object list, informational text, the Ilimitado and Geral flags and a note.
 */
namespace Enterprise.Models
{
    public class ParametroECommerce : BaseTabela
    {
        public int Id { get; set; }

        public int PlataformaECommerceOid { get; set; }

        public string Nome { get; set; }

        public string NomeInterno { get; set; }

        public string Tipo { get; set; }

        public int ListaDeObjetosOid { get; set; }

        public string InformacaoMU { get; set; }

        public bool Ilimitado { get; set; }

        public bool Geral { get; set; }

        public string Observacao { get; set; }
    }
}
