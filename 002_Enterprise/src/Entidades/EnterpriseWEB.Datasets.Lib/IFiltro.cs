/*
 * Filter contract with two boolean checks and WHERE-clause text built for a given column name.
 */
namespace Enterprise.Datasets.Lib
{
    public interface IFiltro
    {
        bool FiltroPreenchido();

        bool PossuiValorReal();

        string ToSqlWhere(string nomeColuna);
    }
}
