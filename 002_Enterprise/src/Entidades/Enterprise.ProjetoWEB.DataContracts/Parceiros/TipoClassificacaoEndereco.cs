/*
 * Address classifications fixed to the integers 1064 to 1069 plus 11847, declared out of numeric
 * order, each with a StringValue that sets only a Description.
 */
namespace Enterprise
{
    public enum TipoClassificacaoEndereco
    {
        [Enterprise.ProjetoWeb.Core.StringValue(Description="Entrega")]
        Entrega = 1064,

        [Enterprise.ProjetoWeb.Core.StringValue(Description="Faturamento")]
        Faturamento = 1069,

        [Enterprise.ProjetoWeb.Core.StringValue(Description="Comercial")]
        Comercial = 1068,

        [Enterprise.ProjetoWeb.Core.StringValue(Description="Cobrança")]
        Cobranca = 1065,
        
        [Enterprise.ProjetoWeb.Core.StringValue(Description="Residencial")]
        Residencial = 1067,

        [Enterprise.ProjetoWeb.Core.StringValue(Description="Correspondência")]
        Correspondencia = 1066,

        /// <summary>
        /// EmissaoRelatorios lies outside the contiguous 1064–1069 block, so a range check over
        /// that block does not include it.
        /// </summary>
        [Enterprise.ProjetoWeb.Core.StringValue(Description="Emissão de Relatórios")]
        EmissaoRelatorios = 11847
    }
}
