/*
 * Cursor field types: None is 0 and the default, and Caractere through Memo run 1 to 5.
 */
namespace Enterprise.Fox.UseCases.Planilha
{
    internal enum TipoCampoCursor
    {
        None=0,
        Caractere = 1,
        Data = 2,
        Numerico = 3,
        Logico = 4,
        Memo = 5
    }
}
