/*
 * Serves the api/Vendedores endpoints for checking a seller's password, searching sellers, and
 * paging through people limited to one classification category. The constructor takes the database
 * context and transaction context from dependency injection. Each action runs a use case inside a
 * started and awaited Task. A non-SUCESSO status gives 400 with Erro; otherwise the action returns
 * 200 with a chosen part of Resultado.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Pessoa;
using Enterprise.UseCases.Vendedor;
using GalraRo.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers;

[Route("api/[controller]")]
public class VendedoresController : ControllerBase
{
    private ITransactionContext transactionContext;
    private EnterpriseDBContext dbContext;
    public VendedoresController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        this.transactionContext = transactionContext;
        this.dbContext = dbContext;
    }

    [HttpPost("validarSenha")]
    public async Task<IActionResult> Validar([FromBody] ValidarVendendorInput filtros, [FromServices] UsuarioLogado usuario)
    {
        var task = new Task<IActionResult>(() =>
        {
            // Overwrites any UsuarioOid sent in the body with the logged-in user's id before
            // validation.
            filtros.UsuarioOid = usuario.OidUsuario;
            var usecase = new ValidarVendendor();
            var result = usecase.Executar(filtros, dbContext);

            if (result.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(result.Erro);
            }
            // Only the Vendedor member of Resultado is returned.
            return Ok(result.Resultado.Vendedor);
        });

        task.Start();
        await task;

        return task.Result;
    }


    [HttpPost("buscar")]
    public async Task<IActionResult> Buscar([FromBody] BuscarVendedoresInput filtros)
    {
        var task = new Task<IActionResult>(() =>
        {
            var usecase = new BuscarVendedores();
            var result = usecase.Executar(filtros, dbContext);

            if (result.Status != StatusOperacao.SUCESSO)
            {
                return BadRequest(result.Erro);
            }

            // Only the Vendedores collection is returned, not the whole Resultado.
            return Ok(result.Resultado.Vendedores);
        });

        task.Start();
        await task;

        return task.Result;
    }

    /// <summary>
    /// Lista, de forma paginada, apenas pessoas da categoria de classificação 2522 (vendedores master).
    /// </summary>
    [HttpGet("pessoas/listar")]
    public async Task<IActionResult> ListarVendedoresMasterEn(ListarPessoasPorClassificacaoInputSemCategoria filtros, [FromServices] UsuarioLogado usuario)
    {
        // Adiciona o filtro de categoria 2522 (master en )
        var filtrosVendedor = new ListarPessoasPorClassificacaoInput();
        // Copies the caller's filters onto the full input type. The category is set after the
        // copy, so the final list holds exactly the one category.
        filtros.CopyPropertiesTo(filtrosVendedor);
        filtrosVendedor.CategoriaClassificacaoOid = new[] { 2522 };

        var task = new Task<IActionResult>(() =>
        {
            // Uses the paged variant of the use case; the whole paged Resultado is returned.
            var result = new ListarPessoasPorClassificacao().ExecutarPaginado(filtrosVendedor, dbContext);

            if (result.Status != StatusOperacao.SUCESSO)
                return BadRequest(result.Erro);

            return Ok(result.Resultado);
        });

        task.Start();
        await task;

        return task.Result;
    }
}
