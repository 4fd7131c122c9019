/*
 * Result of GravarAtualizarLiberacao; Gravou is true once SaveChanges has run.
 */
namespace Enterprise.UseCases.ControleLiberacao;

public partial class GravarAtualizarLiberacao
{
    public record Output
    {
        public bool Gravou { get; set; }
    }
}
