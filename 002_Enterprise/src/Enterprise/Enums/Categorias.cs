/*
 * Category identifiers for the delivery mode and the SAC occurrence classifications.
 */
namespace Enterprise;

public enum Categorias
{
    ModalidadeEntrega = 39665,
    MotivoOcorrenciaSac = 35816,
    TipoOcorrenciaSac = 35810,
    GeracaoOcorrenciaSac = 35813
}
