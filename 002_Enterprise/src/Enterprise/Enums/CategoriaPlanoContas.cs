/*
 * Chart of accounts categories, with ids 1915 to 1918 plus Combinado at 2085.
 */
namespace Enterprise;

public enum CategoriaPlanoContas
{
    Gerencial = 1915,
    Fasb = 1916,
    Contábil = 1917,
    Orcamento = 1918,
    Combinado = 2085
}
