/*
 * Lists every tax situation code stored in SituacoesTributarias, ordered by code, as code and
 * description pairs wrapped in a successful ResultadoOperacao. Executar delegates to the private
 * query method. That method builds the result around the mapped list. Any exception raised along
 * the way is turned into an error result by ObterResultadoOperacaoParaExcecao rather than
 * propagated.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.ClassificacaoTributaria
{
    /// <summary>
    /// Caso de uso: Listar Códigos de Situação Tributária
    /// Lógica de Negócio: Listar todas as classificações fiscais CST que são aceitas pela reforma tributária
    /// </summary>
    public class ListarCodigosSituacaoTributaria
    {
        /// <summary>
        /// Exceptions from the database query are caught here, so callers receive an error result
        /// instead of an exception.
        /// </summary>
        public ResultadoOperacao<ListarSituacaoTributariaOutput> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                //Realiza as consultas no banco de dados
                ResultadoOperacao<ListarSituacaoTributariaOutput> resultado = _ObterInformacoesNoBancoDeDados(dbContext);

                return resultado;
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ListarSituacaoTributariaOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Always reports SUCESSO with Erro null; an empty table yields an empty list rather than
        /// an error.
        /// </summary>
        private ResultadoOperacao<ListarSituacaoTributariaOutput> _ObterInformacoesNoBancoDeDados(EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<ListarSituacaoTributariaOutput>()
            {
                Resultado = new ListarSituacaoTributariaOutput(){ClassificacoesTributarias = _ObterListaSituacaoTributaria(dbContext)},
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private List<SituacaoTributariaOutput> _ObterListaSituacaoTributaria(EnterpriseDBContext dbContext)
        {
            var listaRetorno = new List<SituacaoTributariaOutput>();
            // Ordering is applied before materialising, so the returned list keeps ascending
            // Codigo order.
            var listaConsulta = dbContext.SituacoesTributarias.OrderBy(x=> x.Codigo).ToList();
            // An empty table returns the empty list built above, so the output property is never
            // null.
            if(listaConsulta == null || listaConsulta.Count == 0)
            {
                return listaRetorno;
            }
            foreach(SituacaoTributaria situacaoTributaria in listaConsulta)
            {
                // Only Codigo and Descricao are copied; other columns of the entity are not
                // exposed.
                listaRetorno.Add(new SituacaoTributariaOutput(){ Codigo = situacaoTributaria.Codigo, Descricao = situacaoTributaria.Descricao});
            }
            return listaRetorno;
        }
    }

    public record SituacaoTributariaOutput()
    {
        public string Codigo {get;set;}

        public string Descricao {get;set;}
    }

    public record ListarSituacaoTributariaOutput()
    {
        public List<SituacaoTributariaOutput> ClassificacoesTributarias {get;set;}
    }
}
