/*
 * Carries the same optional branch filters as FilialInput, without the UsuarioOid field.
 */
namespace Enterprise.UseCases.Filial
{
    public record FiliaisWebInput
    {
        public int RegionalOid { get; set; }

        public string NomeFilial { get; set; }

        public string SiglaEstado { get; set; }

        public string NomeCidade { get; set; }

        public string Codigo { get; set; }
    }
}
