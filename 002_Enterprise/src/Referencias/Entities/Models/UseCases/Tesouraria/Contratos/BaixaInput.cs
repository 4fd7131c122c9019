/*
 * Settlement request shared by payables and receivables. The date, payment documents and accounts
 * come from the request body; the JsonIgnore fields are not read from JSON and are filled
 * elsewhere.
 */
using Enterprise.Web;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Tesouraria.Contratos
{
    /// <summary>
    /// Usando em Contas A pagar ou Contas A Receber
    /// </summary>
    public record BaixaInput : EstruturasDeDadosComuns.BaseInputComDadosUsuario
    {
        /// <summary>
        /// Intercompany
        /// </summary>
        [JsonIgnore]
        public bool Intercompany { get; set; }

        /// <summary>
        /// PAGAR OU RECEBER
        /// </summary>
        [JsonIgnore]
        public ClassesMasterEn Tipo { get; set; }

        [JsonIgnore]
        public OrigemBaixa Origem { get; set; }

        [JsonIgnore]
        public UsuarioLogado Usuario { get; set; }

        [Swashbuckle.AspNetCore.Annotations.SwaggerParameter(Description = "Formato = yyyy-mm-dd")]
        public DateTime DataPagamento { get; set; }
        /// <summary>
        /// Each entry becomes one negative fato financeiro in PrepararBaixaPagar.
        /// </summary>
        public IList<DocumentoFatoFinanceiroBaixaInput> DocumentosFatoFinanceiro { get; set; }
        /// <summary>
        /// Entries are matched to payables by ContaOid, and Valor is the amount settled for that
        /// payable.
        /// </summary>
        public IList<ContasBaixaInput> Contas { get; set; }

        [JsonIgnore]
        public string Observacao { get; set; }
    }
}
