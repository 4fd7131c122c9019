/*
 * Exposes HTTP endpoints under api/ProdutosECommerce for reading, creating, updating and deleting
 * e-commerce products, their variations and the images of both. Each action copies route, query or
 * body values into an input object. It then calls Executar on a new use-case instance, passing the
 * database context and, for writes, the transaction context. A returned status other than SUCESSO
 * becomes a 400 carrying Erro; otherwise a 200 carries Resultado or one of its properties. The
 * use-case call runs inside a cold Task that the action starts and awaits, so the synchronous work
 * runs on the current task scheduler rather than inline in the action.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases.ProdutoECommerce;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Web.Middleware;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// The [controller] token resolves to api/ProdutosECommerce. The class has no [ApiController]
    /// attribute, so an invalid model does not produce an automatic 400, and unattributed simple
    /// parameters bind from route values or the query string.
    /// </summary>
    [Route("api/[controller]")]
    public class ProdutosECommerceController : ControllerBase
    {
        /// <summary>
        /// Passed to every use case that writes: insert, update, convert, reference change, delete,
        /// and image insert or delete. The read actions never receive it.
        /// </summary>
        readonly ITransactionContext transactionContext;
        /// <summary>
        /// Handed to every use-case call. Each action starts a single task and awaits it before
        /// returning, so within one request only one use case uses this context at a time.
        /// </summary>
        private readonly EnterpriseDBContext dbContext;
        /// <summary>
        /// Both dependencies come from the DI container; the constructor only stores them.
        /// </summary>
        public ProdutosECommerceController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        #region Produto

        /// <summary>
        /// Handles GET api/ProdutosECommerce/listar. The literal segment outranks the {id} template
        /// in routing, so "listar" is never read as a product id. Only oidPlataforma is marked
        /// [FromQuery]; the other simple parameters also bind from the query string because no
        /// route value supplies them. A missing nullable filter arrives as null and is passed on
        /// unchanged, while a missing non-nullable int arrives as 0.
        /// </summary>
        [HttpGet("listar")]
        public async Task<IActionResult> Buscar(
            [FromQuery] int oidPlataforma,
            int? idProdutoIntegrador,
            int? idProdutoErp,
            string? codigoProdutoErp,
            string? codigoProdutoIntegrador,
            DateTime? dataAtualizacao,
            bool? considerarDesativados,
            bool? buscarAtualizacaoIntegrador,
            bool? integradoSite,
            bool? possuiVariacao,
            int? oidStatusCatalogo,
            int? codigoCatalogo,
            int tamanhoPagina,
            int numeroPagina,
            [FromServices] UsuarioLogado usuario
            )
        {
            // Created before the task and captured by its closure, so the filters are logged from
            // inside the task.
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET com Filtros" }, false);

            // Cold task: the delegate is only stored here and does not run until Start is called.
            var task = new Task<IActionResult>(() =>
            {
                // Some query names change on the way in: idProdutoErp becomes Id and
                // codigoProdutoIntegrador becomes Referencia. Page values at or below zero fall
                // back to defaults. For example, tamanhoPagina=0 and numeroPagina=-2 give page
                // size 10 and page 1, while 25 and 3 pass through unchanged. No upper bound is
                // placed on the page size here.
                var listarProdutosECommerceInput = new ListarProdutosECommerceInput()
                {
                    OidPlataforma = oidPlataforma,
                    IdProdutoIntegrador = idProdutoIntegrador,
                    Id = idProdutoErp,
                    CodigoProdutoErp = codigoProdutoErp,
                    Referencia = codigoProdutoIntegrador,
                    DataAtualizacao = dataAtualizacao,
                    ConsiderarDesativados = considerarDesativados,
                    IntegradoSite = integradoSite,
                    BuscarAtualizacaoIntegrador = buscarAtualizacaoIntegrador,
                    TamanhoPagina = tamanhoPagina > 0 ? tamanhoPagina : 10,
                    NumeroPagina = numeroPagina > 0 ? numeroPagina : 1,
                    OidStatusCatalogo = oidStatusCatalogo,
                    CodigoCatalogo = codigoCatalogo,
                    PossuiVariacao = possuiVariacao,
                };

                // The interpolation uses the input's ToString, so what gets logged depends on that
                // type.
                log.Info($"Filtros: {listarProdutosECommerceInput}");
                // A new use-case instance is built for each call, so nothing is kept in the
                // controller between requests. The status it returns decides the HTTP result.
                var resultado = new ListarProdutosECommerce().Executar(listarProdutosECommerceInput, dbContext);
                // Every status other than SUCESSO, not just one particular error value, maps to a
                // 400 with Erro as the body.
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // The list endpoint returns the whole Resultado object, while the single-item
                // reads unwrap a property from it.
                return Ok(resultado.Resultado);
            });

            // Start must come before the await. An unstarted cold task never completes, so the
            // await would never resume, and starting the same task twice throws
            // InvalidOperationException.
            task.Start();
            // If the delegate throws, the await rethrows that exception here and the action ends
            // with neither Ok nor BadRequest. Failures reported through Status take the BadRequest
            // path instead.
            await task;
            // The task has already completed at this point, so Result returns at once without
            // blocking; every action below ends with this same three-step pattern.
            return task.Result;
        }

        /// <summary>
        /// Handles GET api/ProdutosECommerce/{id}. The template has no type constraint, so a
        /// segment that isn't a number still matches and binding leaves id at 0.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> Buscar([FromServices] UsuarioLogado usuario, int id)
        {
            var task = new Task<IActionResult>(() =>
            {
                var ObterProdutoECommerceInput = new ObterProdutoECommerceInput()
                {
                    Id = id
                };
                // Only Id is set on the input; its other fields keep their defaults.
                var resultado = new ObterProdutoECommerce().Executar(ObterProdutoECommerceInput, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Only the ProdutoECommerce property of the result is returned, not the full
                // Resultado.
                return Ok(resultado.Resultado.ProdutoECommerce);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// The variation id goes into Id and the parent product id into IdProdutoECommerce, so both
        /// route values reach the use case.
        /// </summary>
        [HttpGet("{id}/variacao/{idVariacao}")]
        public async Task<IActionResult> BuscarVariacaoPorId([FromServices] UsuarioLogado usuario, int id, int idVariacao)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET Variação por Id:" }, false);

            var task = new Task<IActionResult>(() =>
            {
                var obterVariacaoInput = new ObterVariacaoInput()
                {
                    Id = idVariacao,
                    IdProdutoECommerce = id
                };
                log.Info($"Filtros: {obterVariacaoInput}");
                var resultado = new ObterVariacao().Executar(obterVariacaoInput, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Variacao);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles GET {id}/variacao/porReferencia/{referencia}. oidPlataforma comes from the query
        /// string, e.g. .../5/variacao/porReferencia/ABC?oidPlataforma=2 gives id 5, referencia ABC
        /// and platform 2.
        /// </summary>
        [HttpGet("{id}/variacao/porReferencia/{referencia}")]
        public async Task<IActionResult> BuscarVariacaoPorReferencia([FromServices] UsuarioLogado usuario, int id, string referencia, [FromQuery] int oidPlataforma)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET Variação por Id:" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // Uses the same use case and input type as BuscarVariacaoPorId, but keyed by
                // Referencia and OidPlataforma; Id is left at its default.
                var obterVariacaoInput = new ObterVariacaoInput()
                {
                    IdProdutoECommerce = id,
                    Referencia = referencia,
                    OidPlataforma =oidPlataforma
                    
                };
                log.Info($"Filtros: {obterVariacaoInput}");
                var resultado = new ObterVariacao().Executar(obterVariacaoInput, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Variacao);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles POST api/ProdutosECommerce with the product in the JSON body and returns the
        /// ProdutoECommerce from the result.
        /// </summary>
        [HttpPost()]
        public async Task<IActionResult> Inserir([FromServices] UsuarioLogado usuario, [FromBody] CadastrarAtualizarProdutoECommerceInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET com Filtros" }, false);
            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Dados: {dados}");
                // Shares CadastrarAtualizarProdutoECommerce with Atualizar. The only difference is
                // the first argument: 0 here, the route id there.
                var resultado = new CadastrarAtualizarProdutoECommerce().Executar(0, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ProdutoECommerce);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles PATCH api/ProdutosECommerce/{id}; the body uses the same input type as the POST.
        /// </summary>
        [HttpPatch("{id}")]
        public async Task<IActionResult> Atualizar([FromServices] UsuarioLogado usuario, int id, [FromBody] CadastrarAtualizarProdutoECommerceInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET com Filtros" }, false);

            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Id: {id}");
                log.Info($"Dados: {dados}");
                // The route id is passed apart from the body, so this controller never reads any
                // id carried inside dados.
                var resultado = new CadastrarAtualizarProdutoECommerce().Executar(id, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ProdutoECommerce);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles PATCH {id}/converterEmVariacao; unlike the other writes, nothing is logged
        /// around the call.
        /// </summary>
        [HttpPatch("{id}/converterEmVariacao")]
        public async Task<IActionResult> ConverterEmVariacao([FromServices] UsuarioLogado usuario, int id, [FromBody] ConverterEmProdutoECommerceComVariacaoInput dados)
        {
            var task = new Task<IActionResult>(() =>
            {
                // This is a write, so the transaction context goes along with the database
                // context. The converted product is returned from Resultado.ProdutoECommerce.
                var resultado = new ConverterEmProdutoECommerceComVariacao().Executar(id, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ProdutoECommerce);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles POST {id}/variacao, which creates a variation under the product given by the
        /// route id.
        /// </summary>
        [HttpPost("{id}/variacao")]
        public async Task<IActionResult> InserirVariacao(int id, [FromServices] UsuarioLogado usuario, [FromBody] CadastrarAtualizarVariacaoInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "POST - Variação" }, false);

            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Dados: {dados}");
                // The use case takes the product id and then the variation id. It gets 0 as the
                // variation id here, and the route idVariacao in AtualizarVariacao.
                var resultado = new CadastrarAtualizarVariacao().Executar(id,0, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Variacao);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles PATCH {id}/variacao/{idVariacao}, sharing the body type and use case with
        /// InserirVariacao.
        /// </summary>
        [HttpPatch("{id}/variacao/{idVariacao}")]
        public async Task<IActionResult> AtualizarVariacao(int id, int idVariacao, [FromServices] UsuarioLogado usuario, [FromBody] CadastrarAtualizarVariacaoInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "PATCH - Variação" }, false);

            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Dados: {dados}");
                // Both route ids reach the use case, and the Variacao property of the result is
                // returned.
                var resultado = new CadastrarAtualizarVariacao().Executar(id,idVariacao, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Variacao);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles PATCH {id}/alterarReferencia and returns the product from the result.
        /// </summary>
        [HttpPatch("{id}/alterarReferencia")]
        public async Task<IActionResult> AlterarReferenciaPrincipal(int id, [FromServices] UsuarioLogado usuario, [FromBody] AlterarReferenciaPrincipalInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "PATCH - Variação" }, false);

            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Dados: {dados}");
                // This is the only action that reads the injected user. OidUsuario must have a
                // value, because .Value on an empty nullable throws InvalidOperationException
                // inside the task, and the await then rethrows it.
                var resultado = new AlterarReferenciaPrincipal().Executar(usuario.OidUsuario.Value, id, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ProdutoECommerce);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles DELETE {id}; on success the use case's whole Resultado is the response body.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<IActionResult> Deletar([FromServices] UsuarioLogado usuario, int id)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "Delete" }, false);

            var task = new Task<IActionResult>(() =>
            {
                var resultado = new DeletarProdutoECommerce().Executar(id, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles DELETE {id}/variacao/{idVariacao}; on success it returns the whole Resultado.
        /// </summary>
        [HttpDelete("{id}/variacao/{idVariacao}")]
        public async Task<IActionResult> DeletarVariacao([FromServices] UsuarioLogado usuario, int id, int idVariacao)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "Delete" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // The route idVariacao is assigned to IdVaricao and the product id to
                // IdProdutoECommerce.
                var resultado = new DeletarVariacao().Executar(new DeletarVariacaoInput() {IdProdutoECommerce = id, IdVaricao = idVariacao}, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }
        #endregion

        #region Variação

        /// <summary>
        /// Handles GET variacao/listar, which pages through variations across products. This is a
        /// separate literal route, so it does not collide with {id}/variacao/{idVariacao}.
        /// </summary>
        [HttpGet("variacao/listar")]
        public async Task<IActionResult> ObterListaVariacoes(
            [FromQuery] int oidPlataforma,
            string? codigoProdutoErp,
            string? codigoProdutoIntegrador,
            bool? considerarDesativados,
            int? oidStatusCatalogo,
            int? codigoCatalogo,
            bool? integradoSite,
            int tamanhoPagina,
            int numeroPagina,
            [FromServices] UsuarioLogado usuario)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET Variações com Filtros" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // codigoProdutoIntegrador maps to Referencia. Page size and page number get the
                // same fallbacks as the product list: a value of 0 or less becomes 10 and 1.
                var input = new ListarVariacoesProdutosECommerceInput
                {
                    CodigoProdutoErp = codigoProdutoErp,
                    Referencia = codigoProdutoIntegrador,
                    OidPlataforma = oidPlataforma,
                    ConsiderarDesativados = considerarDesativados,
                    OidStatusCatalogo = oidStatusCatalogo,
                    CodigoCatalogo = codigoCatalogo,
                    IntegradoSite = integradoSite,
                    TamanhoPagina = tamanhoPagina > 0 ? tamanhoPagina : 10,
                    NumeroPagina = numeroPagina > 0 ? numeroPagina : 1,
                };

                log.Info($"Filtros: {input}");
                var resultado = new ListarVariacoesProdutosECommerce().Executar(input, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);


                // As in the product list, the whole Resultado is returned rather than a single
                // property.
                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }
        #endregion

        #region ImagemProduto
        /// <summary>
        /// Handles GET {id}/imagens and returns only the Imagens collection from the result.
        /// </summary>
        [HttpGet("{id}/imagens")]
        public async Task<IActionResult> BuscarImagensProduto([FromServices] UsuarioLogado usuario, int id)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET Imagens Produto por Id:" }, false);

            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Filtro: {id}");
                // The product id is passed to the use case directly, not wrapped in an input
                // object.
                var resultado = new BuscarImagensProdutoECommerce().Executar(id, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Imagens);
            });

            task.Start();
            await task;
            return task.Result;
        }
        #endregion

        #region ImagemVariação
        /// <summary>
        /// Handles GET {id}/variacao/{idVariacao}/imagens and returns the Imagens collection of
        /// that variation.
        /// </summary>
        [HttpGet("{id}/variacao/{idVariacao}/imagens")]
        public async Task<IActionResult> BuscarImagensVariacao([FromServices] UsuarioLogado usuario, int id, int idVariacao)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "GET Imagens Variação por Id:" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // The filter carries both ids, so the variation is identified together with its
                // product. InserirImagemVariacao builds the same filter type.
                var filtro = new FiltroVariacaoInput() { IdVariacao = idVariacao, IdProdutoECommerce = id };
                log.Info($"Filtros: {filtro}");
                var resultado = new BuscarImagensVariacao().Executar(filtro, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Imagens);
            });

            task.Start();
            await task;
            return task.Result;
        }
        #endregion

        #region DELETAR IMAGEM PRODUTO/VARIAÇÃO
        /// <summary>
        /// Handles DELETE {id}/imagem/{idImagem}; on success it returns the whole Resultado.
        /// </summary>
        [HttpDelete("{id}/imagem/{idImagem}")]
        public async Task<IActionResult> DeletarImagemProduto([FromServices] UsuarioLogado usuario, int id, int idImagem)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "Delete imagem produto" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // idImagem becomes Id and the route product id becomes ProdutoECommerceId.
                var input = new DeletarImagemProdutoECommerceInput() { ProdutoECommerceId = id, Id = idImagem };
                var resultado = new DeletarImagemProdutoECommerce().Executar(input, dbContext, transactionContext);


                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles DELETE {id}/variacao/{idVariacao}/imagem/{idImagem}, which needs all three ids.
        /// </summary>
        [HttpDelete("{id}/variacao/{idVariacao}/imagem/{idImagem}")]
        public async Task<IActionResult> DeletarImagemVariacao([FromServices] UsuarioLogado usuario, int id, int idVariacao, int idImagem)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "Delete imagem variação" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // The variation route id goes into SkuProdutoECommerceId, alongside the product id
                // and the image id.
                var input = new DeletarImagemVariacaoInput() { ProdutoECommerceId = id, SkuProdutoECommerceId = idVariacao, Id = idImagem };
                var resultado = new DeletarImagemVariacao().Executar(input, dbContext, transactionContext);


                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

            task.Start();
            await task;
            return task.Result;
        }
        #endregion

        #region INSERIR IMAGEM PRODUTO/VARIAÇÃO
        /// <summary>
        /// Handles POST {id}/imagem, which adds an image to a product and returns the Imagem
        /// property of the result.
        /// </summary>
        [HttpPost("{id}/imagem")]
        public async Task<IActionResult> InserirImagemProduto(int id, [FromServices] UsuarioLogado usuario, [FromBody] CadastrarImagemProdutoECommerceInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "POST - Imagem Produto" }, false);

            var task = new Task<IActionResult>(() =>
            {
                log.Info($"Dados: {dados}");
                // The product id goes in as its own argument, ahead of the body, as in
                // CadastrarAtualizarProdutoECommerce.
                var resultado = new CadastrarImagemProdutoECommerce().Executar(id, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Imagem);
            });

            task.Start();
            await task;
            return task.Result;
        }

        /// <summary>
        /// Handles POST {id}/variacao/{idVariacao}/imagem. The body type is the same as for product
        /// images, but a different use case handles it.
        /// </summary>
        [HttpPost("{id}/variacao/{idVariacao}/imagem")]
        public async Task<IActionResult> InserirImagemVariacao(int id, int idVariacao, [FromServices] UsuarioLogado usuario, [FromBody] CadastrarImagemProdutoECommerceInput dados)
        {
            var log = new Log(nameof(ProdutosECommerceController), new string[] { "POST - Imagem Produto" }, false);

            var task = new Task<IActionResult>(() =>
            {
                // Both route ids are packed into the same filter type that BuscarImagensVariacao
                // uses.
                var filtro = new FiltroVariacaoInput() { IdVariacao = idVariacao, IdProdutoECommerce = id };
                log.Info($"Dados: {dados}");
                // CadastrarImagemVariacao receives the filter in place of a bare id and returns
                // the created Imagem.
                var resultado = new CadastrarImagemVariacao().Executar(filtro, dados, dbContext, transactionContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Imagem);
            });

            task.Start();
            await task;
            return task.Result;
        }
        #endregion
    }
}
