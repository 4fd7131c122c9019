// Dublê de teste: o componente NF-e da TecnoSpeed (NFeX.spdNFeX, COM do Windows) é produto externo e não
// existe aqui; no programa ele é criado por InstanciarComponenteNFe/ComponenteNFe (late binding). Este substituto
// implementa IComponenteNFe guardando a configuração em propriedades e, em EnviarEventosTX2, guarda o TX2
// recebido e devolve o que a função RetornoSefaz der (o texto que a SEFAZ/componente devolveria: o XML
// nfeResultMsg ou uma mensagem de erro). Sem função, responde que o componente não está disponível.
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.EventoNFe
{
    public class ComponenteNFeSubstituto : IComponenteNFe
    {
        /// <summary>
        /// Set by each test. It receives the TX2 sent and returns the response text. Left null, the
        /// send returns the not-available message.
        /// </summary>
        public Func<string, string> RetornoSefaz { get; set; }

        /// <summary>
        /// Every TX2 received, in call order, so tests can assert a single send and the fields it
        /// carried.
        /// </summary>
        public List<string> Tx2Enviados { get; } = new();

        /// <summary>
        /// A real instance, not a stub, so additional properties behave as in the program.
        /// </summary>
        public IComponenteNFePropriedadesAdicionais PropriedadesAdicionais { get; } = new Enterprise.Fox.UseCases.EventoNFe.ComponenteNFePropriedadesAdicionais();
        public IComponenteNFe.Ambientes Ambiente { get; set; } = IComponenteNFe.Ambientes.Homologacao;
        public string DiretorioLog { get; set; }
        public string DiretorioTemporario { get; set; }
        public string DiretorioLogErro { get; set; }
        public string ArquivoServidoresHom { get; set; }
        public string ArquivoServidoresProd { get; set; }
        public string DiretorioEsquemas { get; set; }
        public string DiretorioTemplates { get; set; }
        public string UF { get; set; }
        public string CNPJ { get; set; }
        public string VersaoManual { get; set; }
        public string HttpLibs { get; set; }
        public IComponenteNFe.ModosOperacao ModoOperacao { get; set; }
        public IComponenteNFe.TiposCertificado TipoCertificado { get; set; }
        public string NomeCertificado { get; set; }
        public string CaminhoCertificado { get; set; }
        public string SenhaCertificado { get; set; }
        public int TimeOut { get; set; }

        /// <summary>
        /// No-op: configuration and file loading have no effect on this double.
        /// </summary>
        public void ConfigurarSoftwareHouse(string aCNPJSoftwareHouse, string aKey)
        {
        }

        public void LoadConfig(string aCaminhoArquivoIni)
        {
        }

        /// <summary>
        /// No certificates are ever listed.
        /// </summary>
        public string ListarCertificados(string aDelimitador) => string.Empty;

        public string EnviarEventosTX2(string aEventoTX2)
        {
            Tx2Enviados.Add(aEventoTX2);
            return RetornoSefaz != null
                ? RetornoSefaz(aEventoTX2)
                : "Componente NF-e da TecnoSpeed não disponível (substituto).";
        }
    }
}
