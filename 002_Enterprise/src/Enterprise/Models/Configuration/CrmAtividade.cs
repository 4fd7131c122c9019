/*
 * Data holder with no logic. Each Pessoa reference (Cliente, Contato, ProximoVendedor, Vendedor)
 * and CrmPosNegocio sits beside a non-nullable int key, so unset keys read as zero.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class CrmAtividade
    {
        public int AtividadeOid { get; set; }
        public Pessoa Cliente { get; set; }
        public int ClienteOid { get; set; }
        public Pessoa Contato { get; set; }
        public int ContatoOid { get; set; }
        public CrmPosNegocio CrmPosNegocio { get; set; }
        public int CrmPosNegocioOid { get; set; }
        public DateTime Data { get; set; }
        public string Observacao { get; set; }
        public int Oid { get; set; }
        public int ProximaAtividadeOid { get; set; }
        /// <summary>
        /// ProximoContato is a non-nullable DateTime, so when unset it holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime ProximoContato { get; set; }
        public Pessoa ProximoVendedor { get; set; }
        public int ProximoVendedorOid { get; set; }
        public Pessoa Vendedor { get; set; }
        public int VendedorOid { get; set; }
    }
}
