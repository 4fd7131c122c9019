/*
 * Plain mutable record carrying one parameter's identifiers, internal name and string value, with
 * no behavior or validation of its own.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.Parametro
{
    public record ObterParametroECommerceOutput
    {
        public int Id { get; set; }
        public int PlataformaECommerceOid { get; set; }
        public int ParametrizacaoEcommerceId { get; set; }
        public string NomeInterno { get; set; }
        public string Valor { get; set; }
    }
}
