/*
 * Record for one grouping entry, with the ids Oid, OidFornecedor and OidFilial, the text fields
 * RazaoSocial, Identificador, Filial and FilialNome, and a decimal Valor; every property can be
 * null.
 */
namespace Enterprise.UseCases.AgrupamentoFrete
{
    public record AgrupamentoFretePorPesoOutputItem
    {
        public int? Oid {get;set;}
        public int? OidFornecedor {get;set;}
        public string? RazaoSocial {get;set;}
        public string? Identificador {get;set;}
        public int? OidFilial {get;set;}
        public string? Filial {get;set;}
        public string? FilialNome {get;set;}
        public decimal? Valor {get;set;}

    }
}
