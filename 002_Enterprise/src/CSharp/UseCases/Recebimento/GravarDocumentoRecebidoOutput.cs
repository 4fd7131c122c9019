/*
 * Record that returns the CartaoSemTef entries for a recorded document; the list stays null unless
 * it is set.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Recebimento
{
    public record GravarDocumentoRecebidoOutput
    {
        public List<GravarDocumentoRecebidoOutputCartaoSemTef> CartaoSemTef { get; set; }
    }
}
