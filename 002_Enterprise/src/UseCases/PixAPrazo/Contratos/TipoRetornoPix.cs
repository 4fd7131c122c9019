/*
 * Outcome categories for Pix calls: success, validation error, general error or unknown.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos;

public enum TipoRetornoPix
{
    Sucesso = 0,
    ErroValidacao = 1,
    ErroGeral = 2,
    Desconhecido = 3
}
