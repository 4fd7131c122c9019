
namespace Enterprise.UseCases.Expedicao
{
    public partial class ObterNotasFiscaisGerarRomaneioEntrega : IObterNotasFiscaisGerarRomaneioEntrega
    {
        public partial record OutputNotaFiscal
        {
        }
    }
}
