/*
 * Loads a tax classification by code for a Fox caller and flattens it, with its tax situation,
 * into Fox-facing output classes. The classification's detail list is not returned directly. It is
 * kept in a static cache, its count is reported in Registros, and the caller then fetches entries
 * one by one through ObterItem. ObterItem therefore sees only the details from the last successful
 * Executar call in the process.
 */
using Enterprise.DB;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria
{
    public class ObterClassificacaoTributaria
    {
        /// <summary>
        /// Static, so it is shared by every instance and thread. Each successful Executar replaces
        /// it, while an error result leaves the previous list in place.
        /// </summary>
        private static List<ClassificacaoTributariaDetalheOutPut> ListaCache;

        public ResultadoOperacaoFox Executar(string codigo)
        {
            try
            {
                var input = new ObterClassificacaoTributariaInput
                {
                    Codigo = codigo
                };

                var resEnterpriseDBContext = new ObterDBContext().Obter();

                var obterClassificacaoTributaria = new Enterprise.UseCases.ClassificacaoTributaria.ObterClassificacaoTributaria();
                var resultado = obterClassificacaoTributaria.Executar(input, resEnterpriseDBContext);
                // The use case's error is passed through unchanged, with no Resultado.
                if (resultado.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacaoFox
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = resultado.Erro,
                        Resultado = null
                    };
                }

                ListaCache = resultado.Resultado.ClassificacaoTributariaDetalhes;

                var resultadoFox = new ObterClassificacaoTributariaFoxOutput
                {
                    Codigo = resultado.Resultado.Codigo,
                    Descricao = resultado.Resultado.Descricao,
                    AtualizadoEm = resultado.Resultado.AtualizadoEm,
                    AtualizadoPor = resultado.Resultado.AtualizadoPor,
                    PercentualReducaoCBS = resultado.Resultado.PercentualReducaoCBS,
                    PercentualReducaoIBS = resultado.Resultado.PercentualReducaoIBS,
                    SituacaoTributaria = new SituacaoTributariaFox
                    {
                        Codigo = resultado.Resultado.SituacaoTributaria.Codigo,
                        Descricao = resultado.Resultado.SituacaoTributaria.Descricao,
                        AtualizadoEm = resultado.Resultado.SituacaoTributaria.AtualizadoEm,
                        AtualizadoPor = resultado.Resultado.SituacaoTributaria.AtualizadoPor
                    }
                };

                // Registros tells the caller how many details ObterItem can serve; a null detail
                // list counts as 0.
                return new ResultadoOperacaoFox
                {
                    Status = StatusOperacao.SUCESSO,
                    Erro = null,
                    Resultado = resultadoFox,
                    Registros = ListaCache != null ? ListaCache.Count : 0
                };
            }
            catch (Exception e)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }
        }

        /// <summary>
        /// id is 1-based: 1 returns the first detail and Registros returns the last. With no cache
        /// the method returns null, and an id outside 1..Registros makes the list indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ClassificacaoTributariaDetalheOutPut ObterItem(int id)
        {
            if (ListaCache != null)
                return ListaCache[id - 1];
            else
                return null;
        }

        /// <summary>
        /// Flattened classification sent to Fox; the CBS and IBS reduction percentages are copied
        /// exactly as the use case returns them.
        /// </summary>
        public class ObterClassificacaoTributariaFoxOutput
        {
            public string Codigo { get; set; }
            public string CodigoSituacaoTributaria { get; set; }
            public string Descricao { get; set; }
            public DateTime? AtualizadoEm { get; set; }
            public int? AtualizadoPor { get; set; }
            public decimal PercentualReducaoCBS { get; set; }
            public decimal PercentualReducaoIBS { get; set; }
            public SituacaoTributariaFox SituacaoTributaria { get; set; }
        }

        public class SituacaoTributariaFox
        {
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public DateTime? AtualizadoEm { get; set; }
            public int? AtualizadoPor { get; set; }
        }
    }
}
