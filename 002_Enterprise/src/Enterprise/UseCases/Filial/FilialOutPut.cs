/*
 * Record for one branch row returned by ListarFiliais: its code, name and Oid.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.Filial
{
    public record FilialOutPut
    {
        public string Codigo { get; set; }

        public string Nome { get; set; }

        public int Oid { get; set; }

    }
}
