/*
 * Holds the filters for listing offers: a name, a validity date range shown in Swagger as
 * yyyy-mm-dd, start and end times as plain strings, and three optional yes/no flags.
 */
using Swashbuckle.AspNetCore.Annotations;
using System;

namespace Enterprise.UseCases.Oferta
{
    public record ListarOfertasInput
    {
        public string Nome { get; set; }
        [SwaggerParameter("Formato = yyyy-mm-dd")]
        public DateTime ValidadeInicial { get; set; }
        [SwaggerParameter(Description = "Formato = yyyy-mm-dd")]
        public DateTime ValidadeFinal { get; set; }
        public string HorarioInicio { get; set; }
        public string HorarioTermino { get; set; }
        /// <summary>
        /// These three flags are nullable, so a caller can leave each one unset, which stays
        /// distinct from an explicit false.
        /// </summary>
        public bool? SomenteClienteDoProgramaRelacionamento { get; set; }
        public bool? SomenteParaEnvioEcommerce { get; set; }
        public bool? SomenteParaVendaIdentificada { get; set; }
    }
}
