/*
 * Carries a flat set of values with no behavior of its own: every property is public and settable,
 * so callers fill it by assignment or object initializer.
 */
using System;

namespace Enterprise.UseCases.ColetaPrecos.Contratos {

    /// <summary>
    /// Being a record, two instances compare equal when all their property values match.
    /// </summary>
    public record RegistrarDadosDeColetaOutput {
        public int ItemOid { get; set; }
        public int CategoriaOid { get; set; }
        public int CriadoPorOid { get; set; }
        public int LidoPorOid { get; set; }
        public string Assunto { get; set; }
        public string Texto { get; set; }
        public string Contato { get; set; }
        public string TelefoneContato { get; set; }
        /// <summary>
        /// Nullable dates stay null when unset, while the non-nullable int properties default to 0
        /// and cannot signal absence.
        /// </summary>
        public DateTime? DataCriacao { get; set; }
        public DateTime? DataLeitura { get; set; }
        public int OidHistoricoRecado { get; set; }
        public string IdentificadorAcessoExterno { get; set; }
        public int FornecedorOid { get; set; }
        public DateTime? Validade { get; set; }
        public decimal? ValorFrete { get; set; }
        public decimal? ValorOutrasDespesas { get; set; }
        public int? Encerrado { get; set; }
        public string Observacao { get; set; }
        public int? FormaDePagarOid { get; set; }
        public int FornecedorOidColetaRascunho { get; set; }
        public int DetalheColetaOid { get; set; }
        public decimal? Quantidade { get; set; }
        /// <summary>
        /// Unlike Quantidade, the unit price is non-nullable, so an unset price reads as 0.
        /// </summary>
        public decimal PrecoUnitario { get; set; }
        public int PrazoEntregaEmDias { get; set; }
        public int OidRascunho { get; set; }
    }
}
