using System;

namespace Enterprise.Models
{
    /// <summary>
    /// Configuração InterCompany (tabela ConfiguracaoInterCompany): bancos de dados de contas a receber (atacado)
    /// e de contas a pagar (varejo), emitentes, datas iniciais, locais portadores e documentos usados nas baixas.
    /// Escrita a partir de ConfiguracaoInterCompanyConfiguration.
    /// </summary>
    public class ConfiguracaoInterCompany
    {
        public int Id { get; set; }

        /// <summary>
        /// Host, name, user and password are read together to reach one database. ContaRec sets
        /// point at receivables and ContaPag sets at payables.
        /// </summary>
        public string HostBDContaRec { get; set; }
        public string NomeBDContaRec { get; set; }
        public string UsuarioBDContaRec { get; set; }
        public string SenhaBDContaRec { get; set; }

        public string HostBDContaPag { get; set; }
        public string NomeBDContaPag { get; set; }
        public string UsuarioBDContaPag { get; set; }
        public string SenhaBDContaPag { get; set; }

        /// <summary>
        /// Emitter Oids are kept as a single string rather than a relation, so they must be split
        /// before use.
        /// </summary>
        public string ListaOidEmitenteContaPag { get; set; }
        public string ListaOidEmitenteContaRec { get; set; }

        /// <summary>
        /// The initial dates are nullable, so a missing date means no date bound is stored.
        /// </summary>
        public DateTime? EmissaoInicialContaPag { get; set; }
        public DateTime? VencimentoInicialContaPag { get; set; }
        public DateTime? EmissaoInicialContaRec { get; set; }
        public DateTime? VencimentoInicialContaRec { get; set; }

        public int? LocalPortadorContaPagOid { get; set; }
        public int? LocalPortadorContaRecOid { get; set; }
        public int? DocumentoContaPagOid { get; set; }
        public int? DocumentoContaRecOid { get; set; }

        public DateTime? AtualizadoEm { get; set; }
    }
}
