/*
 * Where a settlement came from, with manual entry as the zero default.
 */
namespace Enterprise.UseCases.Tesouraria.Contratos;

public enum OrigemBaixa
{
    Manual = 0,
    PixAPrazo = 1,
    TecnoSpeed = 2,
    Intercompany = 3
}
