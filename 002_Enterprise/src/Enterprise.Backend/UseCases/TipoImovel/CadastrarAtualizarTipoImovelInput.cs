/*
 * Input for create-or-update: a null or zero Id inserts and a positive Id updates; an IdFase of 0
 * means no phase.
 */
namespace Enterprise.UseCases.TipoImovel
{
    public record CadastrarAtualizarTipoImovelInput
    {
        public int? Id { get; set; }
        public string Nome { get; set; }
        public decimal ValorM2 { get; set; }
        public bool Inativo { get; set; }
        public int? UsuarioOid { get; set; }
        public int IdFase { get; set; }

    }
}
