/*
 * Carries the filter values for listing clients: the calling user, optional client and segment
 * oids, and optional code, name, identifier and periodicity.
 */
namespace Enterprise.UseCases.Pessoa
{
    public record ClienteInput
    {
        public int UsuarioOid { get; set; }
        public int ClienteOid { get; set; }
        public string? Codigo { get; set; }
        public string? Nome { get; set; }
        public string? Identificador { get; set; }
        public string? Periodicidade { get; set; }
        public int SegmentoOid { get; set; }
    }
}
