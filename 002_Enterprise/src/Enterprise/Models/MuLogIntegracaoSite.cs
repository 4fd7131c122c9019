/*
 * Integration log row on BaseTabela recording an Objeto, Codigo and Operacao, event and
 * integration times, station, web-service user, protocol and its status, product code and a note;
 * both dates and OidPlataforma may be null.
 */
using System;

namespace Enterprise.Models
{
    public class MuLogIntegracaoSite : BaseTabela
    {
        public int Id { get; set; }
        public string Objeto { get; set; }
        public string Codigo { get; set; }
        public string Operacao { get; set; }
        public DateTime? Data { get; set; }
        public int? OidPlataforma { get; set; }
        public DateTime? IntegradoEm { get; set; }
        public string Estacao { get; set; }
        public string UsuarioWS { get; set; }
        public string Protocolo { get; set; }
        public string StatusProtocolo { get; set; }
        public string CodigoProdutoIntegrador { get; set; }
        public string Observacao { get; set;  }
    }
}
