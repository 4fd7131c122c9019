/*
 * Row shape the listing query maps into: Numero is the six-digit text name, and DataBordero is the
 * creation date without its time.
 */
using System;

namespace Enterprise.UseCases.Bordero
{
    public record ListarBorderosAReceberOutput{
        public int Oid {get; set;}
        public string Numero {get; set;}
        public string Codigo {get; set;}
        public DateTime DataBordero {get; set;}
        public string TipoCobranca {get; set;}
        public string ContaCobranca {get; set;}
    }
}
