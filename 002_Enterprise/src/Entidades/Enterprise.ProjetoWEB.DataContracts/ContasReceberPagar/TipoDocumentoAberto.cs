/*
 * Open-document filters numbered 1 to 3; zero matches no member.
 */
namespace Enterprise
{
    public enum TipoDocumentoAberto
    {
        ApenasAberto = 1,
        EmProtesto = 2,
        TituloVencido = 3
    }
}
