
/*
 * Two person-type enums: TipoPessoa counts from 0, while TipoPessoaComOid uses 45 and 46.
 */
namespace Enterprise
{
    public enum TipoPessoa
    {
        FISICA = 0,
        JURIDICA = 1,
        INDETERMINADO = 2
    }
    
    public enum TipoPessoaComOid
    {
        Fisica = 45,
        Juridica = 46
    }
}
