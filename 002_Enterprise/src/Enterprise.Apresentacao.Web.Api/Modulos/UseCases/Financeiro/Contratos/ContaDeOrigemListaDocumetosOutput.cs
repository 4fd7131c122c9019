/*
 * Record for one row of an origin account's document list, with its amounts, currency, due date
 * and status. Newtonsoft.Json leaves the branch and class fields out when it serializes the
 * record.
 */
using System;
using System.Text.Json.Nodes;
using Newtonsoft.Json;

namespace Enterprise.UseCases.Financeiro.Contratos
{
    public record ContaDeOrigemListaDocumetosOutput
    {
        /// <summary>
        /// The attribute comes from Newtonsoft.Json, so only that serializer honours it.
        /// </summary>
        [JsonIgnore]
        public int FilialOid { get; set; }
        [JsonIgnore]
        public ClassesMasterEn Tipo { get; set; }
        public int DocumentoOid { get; set; }
        public string Numero { get; set; }
        public decimal Valor { get; set; }
        public decimal Creditos { get; set; }
        public string Moeda { get; set; }
        /// <summary>
        /// Nullable, so a row may have no due date.
        /// </summary>
        public DateTime? Vencimento { get; set; }
        public string Situacao { get; set; }
        public string Descricao { get; set; }
    }
}
