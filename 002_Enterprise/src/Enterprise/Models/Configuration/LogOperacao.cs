/*
 * Log record with no logic. It holds Cliente and Usuario references with their int keys, several
 * code strings, a Data timestamp, HistoricoAlteracao text and an Exportado flag.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class LogOperacao
    {
        public string Arquivo { get; set; }
        public Pessoa Cliente { get; set; }
        public int ClienteOid { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoOperacao { get; set; }
        public string CodigoProduto { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// This is a plain bool, so new records start as false unless it is set.
        /// </summary>
        public bool Exportado { get; set; }
        public string HistoricoAlteracao { get; set; }
        public string NumeroDocumento { get; set; }
        public int NumeroOrdem { get; set; }
        public int Oid { get; set; }
        public string Opcao { get; set; }
        public string Referencia { get; set; }
        public string Sistema { get; set; }
        public Usuario Usuario { get; set; }
        public int UsuarioOid { get; set; }
    }
}
