
/*
 * Six boleto settlement states, numbered explicitly from 0 to 5 in declaration order.
 */
namespace Enterprise
{
    public enum StatusLiquidacaoBoletoTecnoSpeed
    {
        LIQUIDADO_INTEGRACAO = 0,
        LIQUIDADO_REPROCESSAMENTO = 1,
        ERRO = 2,
        PENDENTE = 3,
        ENCERRADO = 4,
        TENTAR_REPROCESSAR = 5
    }
}
