/*
 * Lists clients that belong to an association grouping, either as a full list or one page at a
 * time. Both public entry points store the caller's database context in a field, then pass the
 * shared executor a null-input check and a query method that reads that field. Both query paths
 * build the same SELECT through _MontarSelect, which adds a creation-date cutoff only in paged
 * mode.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using GalraRo.Core;
using System.Collections.Generic;

namespace Enterprise.UseCases.Pessoa
{
    public class ListarClientesAssociados
    {
        protected EnterpriseDBContext _dbContext;

        public ResultadoOperacao<List<ListarClientesAssociadosOutput>> Executar(ListarClientesAssociadosInput input, EnterpriseDBContext dbContext)
        {
            // Must be set before the executor runs, because _BuscarNoBanco reads the context from
            // this field rather than from a parameter.
            _dbContext = dbContext;
            return Enterprise.Utils.ExecutarParaObterResultadoOperacao.Executar(input,
                        _ => _ExecutarValidacoes(input),
                        (_) => _BuscarNoBanco(input)
                     );
        }

        public ResultadoOperacao<PagedResult<ListarClientesAssociadosOutput>> ExecutarPaginado(ListarClientesAssociadosInput input, EnterpriseDBContext dbContext)
        {
            _dbContext = dbContext;
            return Enterprise.Utils.ExecutarParaObterResultadoOperacao.Executar(input,
                        _ => _ExecutarValidacoes(input),
                        (_) => _BuscarNoBancoPaginado(input)
                     );
        }

        private Validacoes.ResultadoValidacao<bool> _ExecutarValidacoes(ListarClientesAssociadosInput input)
        {
            return new Validacoes.PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Executar();
        }

        public PagedResult<ListarClientesAssociadosOutput> _BuscarNoBancoPaginado(ListarClientesAssociadosInput input)
        {
            // Missing paging values fall back to page 1 and 100 rows; for example, NumeroPagina
            // null and TamanhoPagina 20 request page 1 of 20 rows.
            var pagina = input.NumeroPagina.HasValue ? input.NumeroPagina.Value : 1;
            var tamanhoPagina = input.TamanhoPagina.HasValue ? input.TamanhoPagina.Value : 100;

            SqlTextBuilder sql = new SqlTextBuilder();
            _MontarSelect(input, sql, paginado: true);

            return sql.BuscarDadosPaginados<ListarClientesAssociadosOutput>(pagina, tamanhoPagina, _dbContext);

        }

        public List<ListarClientesAssociadosOutput> _BuscarNoBanco(ListarClientesAssociadosInput input)
        {
            SqlTextBuilder sql = new SqlTextBuilder();
            _MontarSelect(input, sql);

            return sql.BuscarDados<ListarClientesAssociadosOutput>(_dbContext);
        }

        public void _MontarSelect(ListarClientesAssociadosInput input, SqlTextBuilder sql, bool paginado = false)
        {
            sql
            .Adicionar("SELECT C.Oid, C.Nome, C.RazaoSocial, C.IDENTIFICADOR CpfCnpj, ")
            .Adicionar("(CASE WHEN A.SVALOR IS NULL THEN '' ELSE A.SVALOR END) AS InscricaoEstadual ")
            .Adicionar("FROM CLIENTE_R C (NOLOCK)")
            .Adicionar(" LEFT JOIN ADITIVO A (NOLOCK) ON A.RITEM = C.OID AND A.RDEFINICAO IN (3009, 28252)")
            .Adicionar("WHERE EXISTS(SELECT 1 FROM AGRUPAMENTO AG (NOLOCK) WHERE AG.RGRUPO = C.OID AND AG.RPAPEL = 27684) ")
            .AdicionarAndCondicao("C.NOME", input.Nome, "LIKE")
            .AdicionarAndCondicao("C.RAZAOSOCIAL", input.RazaoSocial, "LIKE")
            .AdicionarAndCondicao("C.IDENTIFICADOR", input.CpfCnpj?.FormatarCpfOuCnpj(), "=")
            .AdicionarAndCondicao("A.SVALOR", input.InscricaoEstadual, "=");

            if (paginado)
                sql.AdicionarAndCondicao("C.CRIADOEM", input.DataHoraConsulta, "<=", dataFinalSomarMaisUm: false);


            sql
            .Adicionar("ORDER BY C.Nome");
        }
    }
}
