/*
 * Supplier category kinds, each bound to an explicit numeric identifier value.
 */
#region


#endregion

namespace Enterprise;
public enum CategoriaFornecedor
{
    LinhaDeProdutos = 22945,
    FamíliaDeProdutos = 22950,
    MedidasDeProdutos = 22955,
    Bitola = 27611,
    Tonalidade = 27612,
    TipoDeServico = 29172
}
