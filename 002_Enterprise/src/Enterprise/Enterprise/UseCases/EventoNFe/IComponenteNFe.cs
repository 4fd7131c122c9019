/*
 * Describes a settable NFe component: properties for environment, directories, certificate, UF,
 * CNPJ and timeout, plus string-based methods to load an ini file, list certificates and send TX2
 * events. IEnviarEventoNFe and ICancelarEventoNFe receive an instance together with
 * IConfigurarComponenteNFe. IConfigurarComponenteNFe's Executar takes no IComponenteNFe parameter.
 */
#nullable disable

namespace Enterprise.UseCases.EventoNFe
{
	public interface IComponenteNFe
	{
        /// <summary>
        /// This property has only a getter, so callers change the members of the returned object
        /// but cannot replace it through this interface.
        /// </summary>
        IComponenteNFePropriedadesAdicionais PropriedadesAdicionais { get; }
        Ambientes Ambiente { get; set; }
        string DiretorioLog { get; set; }
        string DiretorioTemporario { get; set; }
        string DiretorioLogErro { get; set; }
        string ArquivoServidoresHom { get; set; }
        string ArquivoServidoresProd { get; set; }
        string DiretorioEsquemas { get; set; }
        string DiretorioTemplates { get; set; }
        string UF { get; set; }
        string CNPJ { get; set; }
        string VersaoManual { get; set; }
        string HttpLibs { get; set; }
        ModosOperacao ModoOperacao { get; set; }
        TiposCertificado TipoCertificado { get; set; }
        string NomeCertificado { get; set; }
        string CaminhoCertificado { get; set; }
        string SenhaCertificado { get; set; }
        int TimeOut { get; set; }

        void ConfigurarSoftwareHouse(string aCNPJSoftwareHouse, string aKey);
        void LoadConfig(string aCaminhoArquivoIni);
        string ListarCertificados(string aDelimitador);
        string EnviarEventosTX2(string aEventoTX2);

        /// <summary>
        /// Values start at 1, so default(Ambientes), which is 0, matches no named member; an unset
        /// value is neither Producao nor Homologacao.
        /// </summary>
        public enum Ambientes
        {
            Producao = 1,
            Homologacao = 2,
        }

        /// <summary>
        /// Normal is 0, so an unset ModoOperacao reads as Normal.
        /// </summary>
        public enum ModosOperacao
        {
            Normal = 0,
            SVCAN = 1,
            SVCRS = 2,
            EPEC = 3,
        }

        /// <summary>
        /// File is 0, so an unset TipoCertificado reads as File; the values run from 0 to 4 without
        /// gaps.
        /// </summary>
        public enum TiposCertificado
        {
            File = 0,
            SmartCard = 1,
            Memory = 2,
            LocalMachine = 3,
            ActiveDirectory = 4
        }
	}

    /// <summary>
    /// Reached through PropriedadesAdicionais. CodigoIBGE is an int, while CodigoFilial and
    /// FusoHorarioUTC are strings.
    /// </summary>
    public interface IComponenteNFePropriedadesAdicionais
    {
        string CodigoFilial { get; set; }
        string FusoHorarioUTC { get; set; }
        int CodigoIBGE { get; set; }
    }
}
