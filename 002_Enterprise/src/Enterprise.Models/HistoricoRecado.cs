/*
 * Describes a stored message tied to an Item, recording who created and read it and when, plus
 * optional supplier, payment, freight and expense data. The class has no behaviour of its own.
 */
#region Usings
using System;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  recado     
     */
    public class HistoricoRecado
    {
        public int Oid { get; set; }
        /// <summary>
        /// Navigation paired with the ItemOid key value below.
        /// </summary>
        public Item Item { get; set; }
        public int ItemOid { get; set; }
        public int CategoriaOid { get; set; }
        public int CriadoPorOid { get; set; }
        public int LidoPorOid { get; set; }
        public string Assunto { get; set; }
        public string Texto { get; set; }
        public string Contato { get; set; }
        public string TelefoneContato { get; set; }
        public DateTime? DataCriacao { get; set; }
        public DateTime? DataLeitura { get; set; }
        public string IdentificadorAcessoExterno { get; set; }
        public int FornecedorOid { get; set; }
        public DateTime? Validade { get; set; }
        public int FormaDePagarOid { get; set; }
        public decimal? ValorFrete { get; set; }
        public decimal? ValorOutrasDespesas { get; set; }
        /// <summary>
        /// Nullable int rather than bool, so null means no value was stored.
        /// </summary>
        public int? Encerrado { get; set; }
        public string ObservacaoRascunho { get; set; }
    }
}
