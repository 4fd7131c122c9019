/*
 * Holds one summary row with a key, a count, sale value, total weight, cubage and a group
 * description.
 */
namespace Enterprise.Datasets.Logistica;

public sealed class RegistroBaseResumo
{
    public string FilfatCodRot {get;set;}
    public int NumPedQuantPed {get;set;}
    public decimal ValorVenda {get;set;}
    public decimal PesoTotal {get;set;}
    public decimal Cubagem {get;set;}
    public string DescGrupo {get;set;}
}
