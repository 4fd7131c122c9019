/*
 * Conversion modes: NaoIdentificarTipos is 0 and therefore the default.
 */
namespace Enterprise.Fox.UseCases.Planilha
{
    public enum ModoConversao
    {
        NaoIdentificarTipos,
        IdentificarTipos
    }
}
