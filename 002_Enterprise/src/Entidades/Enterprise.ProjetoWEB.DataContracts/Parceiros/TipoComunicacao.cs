/*
 * Communication channel kinds, each with a positional StringValue whose code is the integer
 * written as text, e.g. "1071" for Telefone, followed by a Portuguese label.
 */
namespace Enterprise
{
    public enum TipoComunicacao
    {
        [Enterprise.ProjetoWeb.Core.StringValue("1071","Telefone")]
        Telefone = 1071,

        [Enterprise.ProjetoWeb.Core.StringValue("1072", "Fax")]
        Fax = 1072,

        [Enterprise.ProjetoWeb.Core.StringValue("1073", "E-mail de comunicação")]
        EmailComunicacao = 1073,

        [Enterprise.ProjetoWeb.Core.StringValue("1075", "Telefone Celular")]
        TelefoneCelular = 1075,
        
        /// <summary>
        /// Usuario (1121) and the entries after it leave the 1071–1075 block, and that block has a
        /// gap of its own, since 1074 is unnamed.
        /// </summary>
        [Enterprise.ProjetoWeb.Core.StringValue("1121", "Usuário")]
        Usuario = 1121,

        [Enterprise.ProjetoWeb.Core.StringValue("19526", "CNPJ de entrega")]
        CnpjEntrega = 19526,

        [Enterprise.ProjetoWeb.Core.StringValue("19530", "Insc Est Entrega")]
        InscricaoEstadualEntrega = 19530,

        [Enterprise.ProjetoWeb.Core.StringValue("32979", "E-mail de comunicação NFe")]
        EmailComunicacaoNFe = 32979,

        [Enterprise.ProjetoWeb.Core.StringValue("34362", "E-mail Intranet")]
        EmailIntranet = 34362,

        [Enterprise.ProjetoWeb.Core.StringValue("39619", "WhatsApp")]
        WhatsApp = 39619
    }

}
