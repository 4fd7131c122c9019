/*
 * Mutable record with settable properties; the three identifier properties are excluded from JSON,
 * while the rest are nullable so absent JSON properties deserialize as null.
 */
using System;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Oferta
{
    public record AtualizarOfertaInput
    {
        /// <summary>
        /// JsonIgnore keeps these identifiers out of JSON binding, so code must assign them after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public int OidUsuario { get; set; }

        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }

        [JsonIgnore]
        public int OidOferta { get; set; }

        public DateTime? DataTermino { get; set; }

        public string? HoraInicio { get; set; }

        public string? HoraTermino { get; set; }

        public bool? ValidaParaEcommerce { get; set; }

        public bool? ValidaParaVendaIdentificada { get; set; }

        public bool? ValidaParaClienteDoProgramaRelacionamento { get; set; }
    }
}
