/*
 * Reports which Oid reservation method to use; its Metodo enum is a separate type from
 * IReservarFaixaDeOids.Metodo, although the two have identical members.
 */
#region

using Enterprise.DB;

#endregion

namespace Enterprise.UseCases.OidUseCases;

public interface IObterMetodoParaReservaDeOids
{
    public record Output
    {
        public Metodo Metodo { get; set; }
    }

    public enum Metodo
    {
        INCREMENTO,
        REUTILIZACAO
    }

    ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext);
}
