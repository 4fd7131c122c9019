/*
 * Filter criteria for ListarFiliais; UsuarioOid must be positive, while an empty string or a zero
 * RegionalOid leaves that filter off.
 */
namespace Enterprise.UseCases.Filial
{
    public record FilialInput
    {
        public int RegionalOid { get; set; }

        public int UsuarioOid { get; set; }

        public string NomeFilial { get; set; }

        public string SiglaEstado { get; set; }

        public string NomeCidade { get; set; }

        public string Codigo { get; set; }
    }
}
