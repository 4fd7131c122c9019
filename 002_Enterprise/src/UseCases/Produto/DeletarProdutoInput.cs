/*
 * Carries the user oid and product code for a product deletion; both properties are marked
 * JsonIgnore, so Newtonsoft.Json neither writes nor reads them.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.Produto
{
    public record DeletarProdutoInput
    {
        private int oidUsuario;

        [JsonIgnore]
        public int OidUsuario
        {
            get { return oidUsuario; }
            set { oidUsuario = value; }
        }

        private string codigoProduto;

        [JsonIgnore]
        public string CodigoProduto
        {
            get { return codigoProduto; }
            set { codigoProduto = value; }
        }
    }

}
