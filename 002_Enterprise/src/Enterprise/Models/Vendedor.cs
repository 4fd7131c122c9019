

/*
 * Plain data holder for a Vendedor record, pairing an integer PessoaOid with a Pessoa navigation
 * and allowing optional Inativo and AreaDeVenda.
 */
namespace Enterprise.Models
{
    public class Vendedor
    {
        public string Codigo { get; set; }

        public string Nome { get; set; }

        public string CodigoFilial { get; set; }

        public string CodigoGerente { get; set; }

        public string Senha { get; set; }

        public int PessoaOid { get; set; }

        public Pessoa Pessoa { get; set; }

        /// <summary>
        /// Nullable, so null is a third state distinct from false.
        /// </summary>
        public bool? Inativo { get; set; }

        public int? AreaDeVenda { get; set; }

        public string TipoComissao { get; set; }

    }
}
