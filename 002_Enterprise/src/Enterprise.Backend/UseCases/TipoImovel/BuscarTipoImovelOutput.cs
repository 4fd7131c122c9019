/*
 * Result of a single property-type lookup, carrying the eager-loaded FaseObra entity next to its
 * IdFase.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.TipoImovel
{
    using Enterprise.Models;

    public record BuscarTipoImovelOutput 
    {
        public int? Id { get; set; }
        public string Nome { get; set; }
        public int? IdFase { get; set; }
        
        public decimal ValorM2 { get; set; }
        
        public FaseObra  FaseObra { get; set; }
        public bool Inativo { get; set; }
    }
}
