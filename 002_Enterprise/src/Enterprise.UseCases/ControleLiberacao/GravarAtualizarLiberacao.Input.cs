/*
 * Carries the values GravarAtualizarLiberacao validates and writes to a ControleLiberacao row.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.ControleLiberacao;

public partial class GravarAtualizarLiberacao
{
    public record Input
    {
        public int NumeroPedido { get; set; }
        public int ItemOid { get; set; }
        public TipoLiberacao TipoLiberacao { get; set; }
        public string? CodigoSenhaLiberacao { get; set; }
        /// <summary>
        /// ControleOid must be 0 with blank Controle, or above 7 with non-blank Controle.
        /// </summary>
        public int ControleOid { get; set; }
        public string? Controle { get; set; }
        public bool SempreIncluir { get; set; }
    }
}
