using System;

namespace Enterprise.UseCases.Financeiro.Contratos
{
    /// <summary>
    /// Receivable counterpart: Cliente and Saida take the place of the payable output's Fornecedor,
    /// Representante and Chegada. Setters are public, so changing a property alters the record's
    /// hash; don't mutate one held as a dictionary key or set member.
    /// </summary>
    public record DocumentoDeOrigemReceberOutput : DocumentoDeOrigemOutput
    {
        #region Propriedades

        /// <summary>
        /// Oid do emitente.
        /// </summary>
        public int EmitenteOid { get; set; } = 0;
       
        /// <summary>
        /// Emitente.
        /// </summary>
        public string Emitente { get; set; }
         
        /// <summary>
        /// Oid do cliente.
        /// </summary>
        public int ClienteOid { get; set; } = 0;
       
        /// <summary>
        /// Cliente.
        /// </summary>
        public string Cliente { get; set; }

        /// <summary>
        /// Oid do destinatário.
        /// </summary>
        public int DestinatarioOid { get; set; } = 0;
       
        /// <summary>
        /// Destinatário.
        /// </summary>
        public string Destinatario { get; set; }

        /// <summary>
        /// Saída.
        /// </summary>
        public DateTime? Saida { get; set; }

        /// <summary>
        /// Oid da forma de pagar.
        /// </summary>
        public int FormaDePagarOid { get; set; } = 0;

        /// <summary>
        /// Forma de pagar.
        /// </summary>
        public string FormaDePagar { get; set; }
       
        #endregion
    }
}
