/*
 * Serves category lookups by person type, by parent category, by oid and by descendants, and lists
 * the person classification types. The database context and an optional transaction context go to
 * BaseControllerMU, and the actions read the database context back as _dbContext. Each action runs
 * one use case on a started task and turns a failed status into 400 with the error.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Enterprise.UseCases.Categoria;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using GalraRo.Core;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CategoriasController : BaseControllerMU
    {
        /// <summary>
        /// transactionContext defaults to null, so the controller can be built without one; the
        /// actions below use only _dbContext.
        /// </summary>
        public CategoriasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext)
        {
        }

        [HttpGet("TipoPessoa/{tipoPessoa}")]
        [ModelStateValidate]
        public async Task<IActionResult> Buscar(string tipoPessoa, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                ObterCategoriasPorTipoPessoa usecase = new ObterCategoriasPorTipoPessoa();
                var resultado = usecase.Executar(tipoPessoa, this._dbContext);
                // Only the Categorias list from the result is returned, not the whole result
                // object.
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado.Categorias);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpGet]
        [ModelStateValidate]
        public async Task<IActionResult> Get(int categoriaPaiOid, bool? somentePrimeiroNivel, [FromServices] UsuarioLogado usuarioLogado)
        {
            // Invalid model state returns 400 with the validation messages before any use case
            // runs.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var task = new Task<IActionResult>(() =>
            {
                // Any parent oid at or below 7 is replaced by 18 inside the task, including 0 when
                // the query omits it; for example, 3 becomes 18, while 8 is kept.
                if (categoriaPaiOid.ToInt32() <= 7)
                {
                    categoriaPaiOid = 18;
                }

                ObterCategoriasPorTipo usecase = new ObterCategoriasPorTipo();
                // A missing somentePrimeiroNivel is passed as true.
                var resultado = usecase.Executar(categoriaPaiOid.ToInt32(), somentePrimeiroNivel.HasValue ? somentePrimeiroNivel.Value : true, usuarioLogado, this._dbContext);
                // Success with an empty list yields 404, success with items yields 200 with the
                // list, and any failure falls through to 400 with the error.
                if (resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.Categorias.Count == 0) return NotFound();
                return resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.Categorias.Count > 0 ? Ok(resultado.Resultado.Categorias) : (IActionResult) BadRequest(resultado.Erro);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpGet("{oid}")]
        public async Task<IActionResult> BuscarPorOid(int oid, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                ObterCategoriaPorOid usecase = new ObterCategoriaPorOid();
                var resultado = usecase.Executar(oid, this._dbContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        /// <summary>
        /// input is a complex type bound from request values; ModelState is checked first, so
        /// invalid filters never reach ListarCategoriasDescendentes.
        /// </summary>
        [HttpGet("Descendentes")]
        public async Task<IActionResult> ListarCategoriasDescendentes(
        ListarCategoriasDescendentesInput input
        , [FromServices] UsuarioLogado usuario
        )
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var task = new Task<IActionResult>(() =>
            {
                ListarCategoriasDescendentes usecase = new ListarCategoriasDescendentes();
                var resultado = usecase.Executar(input, this._dbContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }

        [HttpGet("classificacoesPessoa")]
        public async Task<IActionResult> ListarTiposClassificacoesPessoa([FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var task = new Task<IActionResult>(() =>
            {
                ListarTiposClassificacoesPessoa usecase = new ListarTiposClassificacoesPessoa();
                var resultado = usecase.Executar(this._dbContext);
                return resultado.Status != StatusOperacao.SUCESSO ? BadRequest(resultado.Erro) : (IActionResult) Ok(resultado.Resultado);
            });
            task.Start(); await task;
            return task.Result;
        }
    }
}
