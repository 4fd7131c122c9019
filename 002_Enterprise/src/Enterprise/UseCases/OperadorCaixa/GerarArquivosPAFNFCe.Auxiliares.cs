using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    /// <summary>
    /// Auxiliares da geração dos arquivos do PAF-NFC-e: limpeza de textos dos registros e o filtro de
    /// transferências usado pelas consultas (Identificação das RE).
    /// </summary>
    public partial class GerarArquivosPAFNFCe
    {
        private static string RemoverCaracteresEspeciaisEAcentos(string texto)
        {
            return FormatarTexto.RemoverCaracteresEspeciaisEAcentos(texto ?? string.Empty);
        }

        /// <summary>
        /// Trecho de filtro (T-SQL, sobre NFSAIDACAD NF) que exclui as notas de transferência entre filiais: as do TPO
        /// de saída por transferência da empresa da filial (parâmetro TPO_SAIDA_TRANSFERENCIA). Vazio se não configurado.
        /// </summary>
        public string ObterFiltroTransferenciaTroca(int oidFilial, EnterpriseDBContext dbContext)
        {
            var empresaOid = dbContext.Filiais.Where(p => p.Oid == oidFilial).Select(p => p.EmpresaOid).FirstOrDefault();

            var parametro = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = Parametros.SistemaVendas.Empresa.TPO_SAIDA_TRANSFERENCIA,
                OidItem = empresaOid
            }, dbContext, true, suppressError: true);

            var tpoTransferencia = parametro.Status == StatusOperacao.SUCESSO ? parametro.Resultado?.Valor?.Trim() : null;

            return string.IsNullOrWhiteSpace(tpoTransferencia)
                ? string.Empty
                : $" AND NF.TPO <> '{tpoTransferencia.Replace("'", "''")}' ";
        }
    }
}
