    /*
     * Wraps a late-bound COM component, reached through a dynamic field, behind IComponenteNFe.
     * The constructor creates the object from its ProgID and registers software-house credentials.
     * Every property then reads and writes the component's own value directly, with no copy kept
     * here. So values set by LoadConfig or by a setter show at once in the getters. The methods
     * pass their arguments straight to the component and return its result unchanged.
     */
    using System;
    using Enterprise.UseCases.EventoNFe;
    using System.Runtime.Versioning;

    namespace Enterprise.Fox.UseCases.EventoNFe
    {
        /// <summary>
        /// COM activation by ProgID works only on Windows, hence the platform attribute.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public class ComponenteNFe : IComponenteNFe
        {
            /// <summary>
            /// Member names on this field are resolved at run time, so a misspelled or absent
            /// member fails only when that call runs.
            /// </summary>
            private readonly dynamic nfe;

            /// <summary>
            /// This object is kept in this class alone; nothing in it is passed to the component.
            /// </summary>
            public IComponenteNFePropriedadesAdicionais PropriedadesAdicionais { get; private set; } = new ComponenteNFePropriedadesAdicionais();

            public ComponenteNFe()
            {
                // If the ProgID is not registered, GetTypeFromProgID returns null and
                // CreateInstance throws, so the constructor fails.
                nfe = Activator.CreateInstance(Type.GetTypeFromProgID("NFeX.spdNFeX"));
                // This runs before any caller can touch the object, so every instance starts with
                // these values; ConfigurarSoftwareHouse below can set others afterwards.
                nfe.ConfigurarSoftwareHouse("00000000000000", "SOFTWARE_HOUSE_KEY");
            }

            public IComponenteNFe.Ambientes Ambiente
            {
                // The component's value is converted to int first and then to the enum, so the
                // enum's numbers must match the component's codes; the setter hands the enum over
                // directly.
                get { return (IComponenteNFe.Ambientes)(int)nfe.Ambiente; }
                set { nfe.Ambiente = value; }
            }

            public string DiretorioLog
            {
                get { return nfe.DiretorioLog; }
                set { nfe.DiretorioLog = value; }
            }

            public string DiretorioTemporario
            {
                get { return nfe.DiretorioTemporario; }
                set { nfe.DiretorioTemporario = value; }
            }

            public string DiretorioLogErro
            {
                get { return nfe.DiretorioLogErro; }
                set { nfe.DiretorioLogErro = value; }
            }

            public string ArquivoServidoresHom
            {
                get { return nfe.ArquivoServidoresHom; }
                set { nfe.ArquivoServidoresHom = value; }
            }

            public string ArquivoServidoresProd
            {
                get { return nfe.ArquivoServidoresProd; }
                set { nfe.ArquivoServidoresProd = value; }
            }

            public string DiretorioEsquemas
            {
                get { return nfe.DiretorioEsquemas; }
                set { nfe.DiretorioEsquemas = value; }
            }

            public string DiretorioTemplates
            {
                get { return nfe.DiretorioTemplates; }
                set { nfe.DiretorioTemplates = value; }
            }

            public string UF
            {
                get { return nfe.UF; }
                set { nfe.UF = value; }
            }

            public string CNPJ
            {
                get { return nfe.CNPJ; }
                set { nfe.CNPJ = value; }
            }

            public string VersaoManual
            {
                get { return nfe.VersaoManual; }
                set { nfe.VersaoManual = value; }
            }

            public IComponenteNFe.TiposCertificado TipoCertificado
            {
                // Same numbering rule as Ambiente: the enum values must equal the component's
                // codes.
                get { return (IComponenteNFe.TiposCertificado)(int)nfe.TipoCertificado; }
                set { nfe.TipoCertificado = value; }
            }

            public string NomeCertificado
            {
                get { return nfe.NomeCertificado; }
                set { nfe.NomeCertificado = value; }
            }

            public string CaminhoCertificado
            {
                get { return nfe.CaminhoCertificado; }
                set { nfe.CaminhoCertificado = value; }
            }

            public string SenhaCertificado
            {
                get { return nfe.SenhaCertificado; }
                set { nfe.SenhaCertificado = value; }
            }

            public string HttpLibs
            {
                get { return nfe.HttpLibs; }
                set { nfe.HttpLibs = value; }
            }

            public IComponenteNFe.ModosOperacao ModoOperacao
            {
                // Same numbering rule as Ambiente applies to the operating modes.
                get { return (IComponenteNFe.ModosOperacao)(int)nfe.ModoOperacao; }
                set { nfe.ModoOperacao = value; }
            }

            public int TimeOut
            {
                // The dynamic result is converted to int at run time; a value that cannot convert
                // throws here rather than at compile time.
                get { return nfe.TimeOut; }
                set { nfe.TimeOut = value; }
            }


            public void ConfigurarSoftwareHouse(string aCNPJSoftwareHouse, string aKey)
            {
                nfe.ConfigurarSoftwareHouse(aCNPJSoftwareHouse, aKey);
            }

            public string EnviarEventosTX2(string aEventoTX2)
            {
                // The component's reply string is returned as-is, with no parsing or error check
                // in this class.
                return nfe.EnviarEventosTX2(aEventoTX2);
            }

            public string ListarCertificados(string aDelimitador)
            {
                return nfe.ListarCertificados(aDelimitador);
            }

            public void LoadConfig(string aCaminhoArquivoIni)
            {
                // After loading, the property getters above return the file's settings, since they
                // read the component live.
                nfe.LoadConfig(aCaminhoArquivoIni);
            }
        }
    }
