/*
 * Person category kinds with explicit identifiers; declaration order is not numeric order, for
 * example Fornecedor 2125 comes before Cliente 2121, and PessoaFisica is only 45.
 */
#region


#endregion

namespace Enterprise;

public enum CategoriaPessoa
{
    Fornecedor = 2125,
    Cliente = 2121,
    ProdutorRural = 35964,
    Empresa = 2123,
    Filial = 2124,
    Financeira = 17752,
    PessoaFisica = 45,
    PessoaJuridica = 46,
    PessoaBancaria = 138,
    Representante = 2128,
    Vendedor = 2522,
    Fabricante = 11679,
    AgenciaDePublicidade = 19426,
    Transportadora = 19869,
    Revenda = 20110,
    PrestadorDeServico = 23832,
    OperadoraDeTelefonia = 29808,
    ResponsavelPorOS = 37239
}
