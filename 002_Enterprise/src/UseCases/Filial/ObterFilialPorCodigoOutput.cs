/*
 * A single filial from the code lookup, where Nome and Codigo are never null.
 */
namespace Enterprise.UseCases.Filial;

public record ObterFilialPorCodigoOutPut
{
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public int Oid { get; set; }

}
