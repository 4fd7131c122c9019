using System;

namespace Enterprise.UseCases.Financeiro.Contratos
{
    /// <summary>
    /// Payable-side origin document for the invoice query. When not assigned, each Oid stays 0 and
    /// its paired name stays null, so 0 cannot be told apart from an unset reference. As a record,
    /// equality compares every property, including inherited ones.
    /// </summary>
    public record DocumentoDeOrigemPagarOutput : DocumentoDeOrigemOutput
    {
        #region Propriedades

        /// <summary>
        /// Oid do destinatário
        /// </summary>
        public int DestinatarioOid { get; set; } = 0;

        /// <summary>
        /// Destinatário.
        /// </summary>
        public string Destinatario { get; set; }

        /// <summary>
        /// Oid do emitente.
        /// </summary>
        public int EmitenteOid { get; set; } = 0;

        /// <summary>
        /// Emitente.
        /// </summary>
        public string Emitente { get; set; }

        /// <summary>
        /// Oid do fornecedor.
        /// </summary>
        public int FornecedorOid { get; set; } = 0;

        /// <summary>
        /// Fornecedor.
        /// </summary>
        public string Fornecedor { get; set; }

        /// <summary>
        /// Oid do representante.
        /// </summary>
        public int RepresentanteOid { get; set; } = 0;

        /// <summary>
        /// Representante.
        /// </summary>
        public string Representante { get; set; }

        /// <summary>
        /// Chegada.
        /// </summary>
        public DateTime? Chegada { get; set; }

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
