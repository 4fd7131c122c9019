/*
 * Returns one page of InterCompany schedules, newest first, with a total count for paging. A null
 * input, or page values that are unset or not positive, fall back to page 1 and 50 rows. Each
 * filter left null matches every row. The count and the page are two queries over the same
 * filtered query, and any exception becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.InterCompany;

/// <summary>
/// Lista, paginados e do mais recente ao mais antigo, os agendamentos InterCompany que atendem aos filtros.
/// </summary>
public class ListarAgendamentoInterCompany
{
    public ResultadoOperacao<PagedResult<AgendamentoIntercompanyOutput>> Executar(ListarAgendamentoInterCompanyInput dados, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // A null input behaves as an empty filter, so every schedule is listed.
            dados ??= new ListarAgendamentoInterCompanyInput();

            int numeroPagina = dados.NumeroPagina.GetValueOrDefault() > 0 ? dados.NumeroPagina.Value : 1;
            int tamanhoPagina = dados.TamanhoPagina.GetValueOrDefault() > 0 ? dados.TamanhoPagina.Value : 50;

            // Each Where tests its filter for null first, so absent filters drop out of the query;
            // both creation-date bounds are inclusive.
            var consulta = dbContext.AgendamentosIntercompany.AsNoTracking()
                .Where(x => dados.Uid == null || x.Uid == dados.Uid)
                .Where(x => dados.Status == null || x.Status == dados.Status)
                .Where(x => dados.CriadoEmInicial == null || x.CriadoEm >= dados.CriadoEmInicial)
                .Where(x => dados.CriadoEmFinal == null || x.CriadoEm <= dados.CriadoEmFinal);

            // Counted before paging so RowsCount reflects all matches, not only this page.
            int totalRegistros = consulta.Count();

            // Example: page 3 with size 50 skips 100 rows and takes up to 50; a page past the last
            // returns an empty list.
            var agendamentos = consulta.OrderByDescending(x => x.CriadoEm)
                .Skip((numeroPagina - 1) * tamanhoPagina)
                .Take(tamanhoPagina)
                .Select(x => new AgendamentoIntercompanyOutput
                {
                    Uid = x.Uid,
                    OidUsuario = x.UsuarioOid,
                    CriadoEM = x.CriadoEm,
                    ProcessadoEM = x.ProcessadoEm,
                    Requisicao = x.Requisicao,
                    PayloadRequisicao = x.PayloadRequisicao,
                    RetornoRequisicao = x.RetornoRequisicao,
                    Status = x.Status
                })
                .ToList();

            // PageCount rounds up: 120 rows at 50 per page gives 3, and zero rows give 0.
            return new ResultadoOperacao<PagedResult<AgendamentoIntercompanyOutput>>
            {
                Resultado = new PagedResult<AgendamentoIntercompanyOutput>
                {
                    ActualPage = numeroPagina,
                    PageSize = tamanhoPagina,
                    RowsCount = totalRegistros,
                    PageCount = (int)Math.Ceiling(totalRegistros / (double)tamanhoPagina),
                    Entities = agendamentos
                },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<PagedResult<AgendamentoIntercompanyOutput>>.Obter(ex, ex.Message);
        }
    }
}
