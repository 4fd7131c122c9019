using Enterprise.Models;

namespace Enterprise.UseCases.Roteiro
{
    using Endereco = Enterprise.Models.Endereco;
    public record ValidarRoteiroInput
    {
        public string CodigoRoteiro { get; set; }

        /// <summary>
        /// Oid do usuário que está validando o roteiro, utilizado para buscar parâmetros que 
        /// sejam específicos da filial ou da empresa do usuário.
        /// </summary>
        public int? UsuarioOid { get; set; }

        /// <summary>
        /// Read only when the pre-registered neighborhoods parameter is "S"; then Endereco and its
        /// Bairro must be non-null.
        /// </summary>
        public Endereco Endereco { get; set; }
    }
}
