/*
 * Reserves a range of Oids, returned as an int array, using either INCREMENTO or REUTILIZACAO;
 * delta and oidAcimaDe both default to zero.
 */
#region

using Enterprise.DB;

#endregion

namespace Enterprise.UseCases;

public interface IReservarFaixaDeOids
{
    public record Output
    {
        public int[] Oids { get; set; }
    }

    public enum Metodo
    {
        INCREMENTO,
        REUTILIZACAO
    }


    ResultadoOperacao<Output> Executar(EnterpriseDBContext ctx, Metodo metodo, int delta = 0, int oidAcimaDe = 0);
}
