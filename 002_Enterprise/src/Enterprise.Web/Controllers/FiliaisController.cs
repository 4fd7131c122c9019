/*
 * Exposes HTTP endpoints that list and look up branch records for the logged-in user. Each action
 * runs one use case against the injected database context inside a task that is created, started
 * and then awaited. The use case returns a result wrapper: any status other than success becomes a
 * 400 response carrying its error, and success becomes a 200 response with all or part of the
 * result. Most actions take the logged-in user from the service container and pass the user id or
 * company id on to the use case.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Logotipo;
using Enterprise.UseCases.Logotipo.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{

    /// <summary>
    /// The route comes from the class name without its "Controller" suffix, so every action here
    /// sits under api/Filiais.
    /// </summary>
    [Route("api/[controller]")]
    public class FiliaisController : ControllerBase
    {
        /// <summary>
        /// These references come from the constructor and are shared by the closures that each
        /// action runs.
        /// </summary>
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public FiliaisController(
             EnterpriseDBContext dbContext,
             ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// Lists the branches of the logged-in user's company, using the company id taken from the
        /// injected user.
        /// </summary>
        [HttpGet("listarPorEmpresaUsuarioLogado")]
        public async Task<IActionResult> ListarPorEmpresaUsuarioLogado([FromServices] UsuarioLogado usuario)
        {
            // The task is created cold, so it does nothing until Start is called; its body runs on
            // the current task scheduler and returns the action result.
            var task = new Task<IActionResult>(() =>
            {
                // Reading OidEmpresa.Value throws if the user has no company id; that exception is
                // thrown inside the task and surfaces again at the await.
                ResultadoOperacao<ListarFiliaisOutput> resultadoOperacao = new ListarFiliaisPorEmpresa().Executar(usuario.OidEmpresa.Value, dbContext);

                // A failed operation becomes a 400 response whose body is the error from the
                // result wrapper.
                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                // Only the branch list is sent back, not the whole output object.
                return Ok(resultadoOperacao.Resultado.Filiais);
            });

            // Without this call the cold task would never run and the await below would never
            // finish.
            task.Start();

            await task;

            // By this point the task has finished, so reading Result returns its value without
            // blocking.
            return task.Result;
        }

        /// <summary>
        /// The branch code comes from the last route segment and goes to the logo lookup unchanged.
        /// </summary>
        [HttpGet("logo/{CodigoFilial}")]
        public async Task<IActionResult> BuscarLogo([FromServices] UsuarioLogado usuario, string CodigoFilial)
        {
            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<BuscarLogotipoOutput> resultadoOperacao = new BuscarLogotipo().Executar(CodigoFilial, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("listarFiliaisAutorizadasPorUsuario")]
        public async Task<IActionResult> ListarAutorizadasPeloUsuario([FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The user id is converted to int for this use case, and a fixed 0 is passed as
                // the third argument.
                var resultadoOperacao = new ListarFiliaisAutorizadasPorUsuario().Executar(Convert.ToInt32(usuario.OidUsuario), dbContext, 0);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                // The use case's list is filtered in memory so that only branches whose company id
                // equals the logged-in user's company id are returned, and the filter is run at
                // once with ToList.
                return Ok(resultadoOperacao.Resultado.Filiais.Where(x => x.EmpresaOid == usuario.OidEmpresa).ToList());
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("obterdadosporusuariologado")]
        public async Task<IActionResult> BuscarEndereco([FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Only the logged-in user's id is sent; the use case decides which branch data
                // belongs to that user.
                var resultadoOperacao = new ObterOutrosDadosFilial().Executar(Convert.ToInt32(usuario.OidUsuario), dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpPost("listarfiliais")]
        public async Task<IActionResult> ListarFiliais([FromServices] UsuarioLogado usuario, FiliaisWebInput input)
        {
            // When no body is bound, an empty input is used so the property reads below do not
            // throw; each filter then keeps its default value.
            if (input == null)
            {
                input = new FiliaisWebInput();

            }


            // The filters are copied on the request thread before the task starts; a missing user
            // id becomes 0 through GetValueOrDefault.
            FilialInput filtros = new FilialInput()
            {
                UsuarioOid = usuario.OidUsuario.GetValueOrDefault(),
                RegionalOid = input.RegionalOid,
                Codigo = input.Codigo,
                NomeFilial = input.NomeFilial,
                NomeCidade = input.NomeCidade,
                SiglaEstado = input.SiglaEstado
            };

            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<ListarFiliaisOutPut> resultadoOperacao = new ListarFiliais().Executar(filtros, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado.Filiais);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("listarfiliaisporcidade")]
        public async Task<IActionResult> ListarFiliaisPorCidade([FromServices] UsuarioLogado usuario, string NomeCidade)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The city name from the query string and the user id, or 0 when it is missing,
                // are wrapped into one input object.
                ResultadoOperacao<ListarFiliaisPorCidadeOutput> resultadoOperacao = new ListarFiliaisPorCidade().Executar(new FilialPorCidadeInput() { NomeCidade = NomeCidade, UsuarioOid = usuario.OidUsuario.GetValueOrDefault() }, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado.Filiais);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("listarfiliaisporestado")]
        public async Task<IActionResult> ListarFiliaisPorEstado([FromServices] UsuarioLogado usuario, string Sigla)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Works like the city lookup, but filters by the state abbreviation taken from the
                // Sigla query parameter.
                ResultadoOperacao<ListarFiliaisPorEstadoOutput> resultadoOperacao = new ListarFiliaisPorEstado().Executar(new FilialPorEstadoInput() { SiglaEstado = Sigla, UsuarioOid = usuario.OidUsuario.GetValueOrDefault() }, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado.Filiais);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("listarfiliaispornome")]
        public async Task<IActionResult> ListarFiliaisPorNome([FromServices] UsuarioLogado usuario, string Nome)
        {
            var task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<ListarFiliaisPorNomeOutput> resultadoOperacao = new ListarFiliaisPorNome().Executar(new FilialPorNomeInput() { Nome = Nome, UsuarioOid = usuario.OidUsuario.GetValueOrDefault() }, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado.Filiais);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("listarfiliaisporregionalcompras")]
        public async Task<IActionResult> ListarFiliaisPorRegionalCompras([FromServices] UsuarioLogado usuario, int regionalOid)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The regional id binds from the query string as an int, so it is 0 when the
                // parameter is absent.
                ResultadoOperacao<ListarFiliaisPorRegionalCompraOutput> resultadoOperacao = new ListarFiliaisPorRegionalCompra().Executar(new FilialPorRegionalCompraInput() { RegionalOid = regionalOid, UsuarioOid = usuario.OidUsuario.GetValueOrDefault() }, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado.Filiais);
            });

            task.Start();

            await task;

            return task.Result;
        }

        [HttpGet("obterfilialporcodigo")]
        public async Task<IActionResult> ObterFilialPorCodigo([FromServices] UsuarioLogado usuario, string codigoFilial)
        {
            var task = new Task<IActionResult>(() =>
            {
                // Returns the whole output object instead of only a list, because this lookup is
                // for a single branch code.
                ResultadoOperacao<ObterFilialPorCodigoOutPut> resultadoOperacao = new ObterFilialPorCodigo().Executar(new ObterFilialPorCodigoInput() { Codigo = codigoFilial, UsuarioOid = usuario.OidUsuario.GetValueOrDefault() }, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                return Ok(resultadoOperacao.Resultado);
            });

            task.Start();

            await task;

            return task.Result;
        }

        /// <summary>
        /// This action does not take the logged-in user; the count depends only on the oid
        /// argument.
        /// </summary>
        [HttpGet("ObterQuantidadeFiliaisComDadoAdicionalAtivo")]
        public async Task<IActionResult> ObterQuantidadeFiliaisComDadoAdicionalAtivo(int oid)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The oid argument is sent to the use case as ItemOid.
                ResultadoOperacao<QuantidadeFiliaisDadoAdicionalOutPut> resultadoOperacao = new ObterQuantidadeFiliaisComDadoAdicionalAtivo().Executar(new ObterQuantidadeFiliaisDadoAdicionalAtivoInput() { ItemOid = oid }, dbContext);

                if (resultadoOperacao.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultadoOperacao.Erro);

                // Only the number is returned as the response body.
                return Ok(resultadoOperacao.Resultado.Quantidade);
            });

            task.Start();

            await task;

            return task.Result;
        }

    }


}
