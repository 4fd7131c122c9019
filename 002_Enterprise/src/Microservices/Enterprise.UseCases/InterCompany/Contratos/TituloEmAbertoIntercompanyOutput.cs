/*
 * Flat result row that holds, side by side, an incoming invoice with its payable and an outgoing
 * invoice with its receivable. Each side carries number, branch, ids, issue and due dates, status,
 * amount and the origin document id.
 */
using System;
using Swashbuckle.AspNetCore.Annotations;

namespace Enterprise.UseCases.InterCompany.Contratos
{
    public record TituloEmAbertoIntercompanyOutput
    {
        public int NotaFiscalEntradaNumeroOrdem { get; set; }
        public string NotaFiscalEntradaNumero { get; set; }
        public string NotaFiscalEntradaFilial { get; set; }

        public int ContaPagarOid { get; set; }
        public string ContaPagarNumero { get; set; }

        /// <summary>
        /// The SwaggerParameter text only documents the expected yyyy-mm-dd form in the API
        /// description. The property itself is a nullable DateTime and enforces no format.
        /// </summary>
        [SwaggerParameter(Description = "Formato = yyyy-mm-dd")]
        public DateTime? ContaPagarEmissao { get; set; }

        [SwaggerParameter(Description = "Formato = yyyy-mm-dd")]
        public DateTime? ContaPagarVencimento { get; set; }

        public string ContaPagarSituacao { get; set; }

        /// <summary>
        /// The amount is a non-nullable decimal, so it defaults to 0 when not set, while the dates
        /// above stay null.
        /// </summary>
        public decimal ContaPagarValor { get; set; }

        public int DocumentoDeOrigemAPagarOid { get; set; }

        public int NotaFiscalSaidaNumeroOrdem { get; set; }
        public string NotaFiscalSaidaNumero { get; set; }
        public string NotaFiscalSaidaFilial { get; set; }

        public int ContaReceberOid { get; set; }
        public string ContaReceberNumero { get; set; }

        [SwaggerParameter(Description = "Formato = yyyy-mm-dd")]
        public DateTime? ContaReceberEmissao { get; set; }

        [SwaggerParameter(Description = "Formato = yyyy-mm-dd")]
        public DateTime? ContaReceberVencimento { get; set; }

		public string ContaReceberSituacao { get; set; }

		public decimal ContaReceberValor { get; set; }

        public int DocumentoDeOrigemAReceberOid { get; set; }
    }
}
