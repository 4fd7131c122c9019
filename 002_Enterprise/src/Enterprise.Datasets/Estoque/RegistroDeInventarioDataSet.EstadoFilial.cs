using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.CalcularPreco;

namespace Enterprise.Datasets.Estoque
{
    public partial class RegistroDeInventarioDataSet
    {
        /// <summary>
        /// UF (sigla) da filial do filtro, pelo endereço da pessoa da filial; vazio se a filial não tiver endereço com UF.
        /// Usada para achar a substituição tributária de entrada e a alíquota de ICMS do estado.
        /// </summary>
        private string ObterEstadoFilial(EnterpriseDBContext dbContext)
        {
            var oidFilial = dbContext.Filiais.Where(x => x.CodigoFilial == Filial.Valor).Select(x => x.Oid).FirstOrDefault();
            if (oidFilial == 0)
                return string.Empty;

            var uf = new ObterUfPorEntidade().Executar(new ObterUfPorEntidadeInput { OidEntidade = oidFilial }, dbContext);
            return uf.Status == StatusOperacao.SUCESSO ? (uf.Resultado?.Uf ?? string.Empty) : string.Empty;
        }
    }
}
