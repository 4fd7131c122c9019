/*
 * Log record with no logic: an integer Id, a product code, the Comando, Tipo and Mensagem texts,
 * optional catalogue and status keys, a Variacao flag and a nullable CriadoEm.
 */
using System;

namespace Enterprise.Models
{
    public class LogCatalogoPadrao
    {
        public int Id { get; set; }
        public string CodigoProduto { get; set; }
        public int? OidPlataforma { get; set; }
        public string Comando { get; set; }
        public string Tipo { get; set; }
        public string Mensagem { get; set; }
        public int? CodigoCatalogo { get; set; }
        public int? OidStatusCatalogo { get; set; }
        public bool Variacao { get; set; }
        public DateTime? CriadoEm { get; set; }
    }
}
