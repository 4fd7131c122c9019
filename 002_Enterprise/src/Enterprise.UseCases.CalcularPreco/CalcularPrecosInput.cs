/*
 * Bundles every value a price calculation reads into one mutable record: the starting price, tax
 * rates and flags, supplier data, composition items, and three optional service objects that can
 * supply data. Several properties start at non-default values, so a caller only overrides what
 * differs.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco
{
    /// <summary>
    /// Record equality is by value, but Composicoes is compared by reference, so two inputs with
    /// equal item lists are unequal unless they share one list instance.
    /// </summary>
    public record CalcularPrecosInput
    {
        public decimal       PrecoInicial                    { get; set; }
        public int           OidPesquisa                     { get; set; } = 7;
        public string?       CodigoProduto                   { get; set; } 
        public string?       CodigoFilial                    { get; set; }
        public int           OidEmpresa                      { get; set; } = 7;
        public int           ComSubstituicao                 { get; set; }
        public string        TipoSubstituicao                { get; set; } = "A";
        public bool          ApuraIpi                        { get; set; }
        public bool          ApuraIpiCusto                   { get; set; }
        public bool          TratarReducao                   { get; set; }
        /// <summary>
        /// Nullable, so it has three states; null stays distinct from false.
        /// </summary>
        public bool?         RecuperaIpi                     { get; set; }
        public decimal       PercBaseIcmsDeb                 { get; set; }
        public decimal       AliqIcmsDeb                     { get; set; }
        public decimal       PercSubsTrib                    { get; set; }
        /// <summary>
        /// Starts at -1, not 0, so it reads as negative until a caller assigns it.
        /// </summary>
        public decimal       ValorSubstEntrada               { get; set; } = -1;
        public decimal       ValorBaseCalculoSubst           { get; set; }
        public int           OidFornecedor                   { get; set; } = 7;
        public string        EstadoFornecedor                { get; set; } = "";
        public int           IgnoraIcms                      { get; set; }
        public bool          TratarPisCofins                 { get; set; }
        public bool          AbaterPisCofins                 { get; set; } = true;
        public bool          InibirCreditoIcms               { get; set; }
        public bool          FornecedorSimplesNacional       { get; set; }
        public bool          TransportadorSimplesNacional    { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is never null unless a caller assigns null.
        /// </summary>
        public List<ItemComposicao> Composicoes              { get; set; } = new List<ItemComposicao>();

        /// <summary>
        /// The three service properties default to null, so any code that uses them must check
        /// before calling.
        /// </summary>
        public ICarregarComposicaoPorPesquisa? CarregarComposicaoPorPesquisa { get; set; }

        public IObterParametrosParaCalcularPreco? ObterParametros { get; set; }

        public IObterUfPorEntidade? ObterUfPorEntidade { get; set; }
    }
}
