/*
 * A plain settable data holder implementing IComponenteNFePropriedadesAdicionais, carrying
 * CodigoFilial and FusoHorarioUTC as strings and CodigoIBGE as an int.
 */
using Enterprise.UseCases.EventoNFe;
using Enterprise.Fox.UseCases.EventoNFe;

namespace Enterprise.Fox.UseCases.EventoNFe
{
    public class ComponenteNFePropriedadesAdicionais : IComponenteNFePropriedadesAdicionais
    {
        public string CodigoFilial { get; set; }
        public string FusoHorarioUTC { get; set; }
        public int CodigoIBGE { get; set; }
    }
}
