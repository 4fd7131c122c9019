/*
 * Serves HTTP endpoints under api/Produtos for products and their images, videos, packagings,
 * branches and freight types, plus several lookup lists used to fill filters and forms. Each
 * action builds or completes an input from the route, query string, body and the injected
 * logged-in user, creates a new use-case instance and runs its synchronous Executar inside
 * Task.Factory.StartNew, awaiting the result. Every use case receives the controller's
 * EnterpriseDBContext, and the write actions also receive the ITransactionContext. A result whose
 * Status is not StatusOperacao.SUCESSO becomes a 400 carrying the use case's Erro; otherwise a 200
 * returns the part of Resultado that fits the action. The sub-resource listings also answer 400
 * when their list comes back empty.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "Produtos", so every template below is relative to
    /// api/Produtos. There is no ApiController attribute here, so a complex parameter is read from
    /// the body only where [FromBody] is written.
    /// </summary>
    [Route("api/[controller]")]
    public class ProdutosController : ControllerBase
    {
        /// <summary>
        /// Only the insert, update and delete actions pass this on; the read and listing actions
        /// hand their use cases just the database context.
        /// </summary>
        private readonly ITransactionContext transactionContext;
        /// <summary>
        /// This is injected into the controller instance and passed to every use case. Each action
        /// awaits its single background task before returning, so within one request only one
        /// Executar uses the context at a time.
        /// </summary>
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public ProdutosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// POST api/Produtos shares the CadastrarAtualizarProduto use case with Alterar. The only
        /// difference in the call is the first argument: null here, and the route code there.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Inserir([FromBody] CadastrarAtualizarProdutoInput dados, [FromServices] UsuarioLogado usuario)
        {
            // Executar is synchronous, so StartNew runs it on a thread-pool thread and the await
            // releases the request thread until it returns. An exception thrown inside the lambda
            // is rethrown at this await rather than being turned into a 400.
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new CadastrarAtualizarProduto();
                // OidUsuario is nullable. If the injected user has no id, .Value throws
                // InvalidOperationException and the use case never runs.
                var resultado = useCase.Executar(null, usuario.OidUsuario.Value, dados, dbContext, transactionContext);

                // Any status other than SUCESSO becomes 400 with Erro as the body. Every action
                // below repeats this check.
                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Only Resultado.Produto is serialized, not the whole result wrapper, so the
                // client gets the bare product.
                return Ok(resultado.Resultado.Produto);
            });
        }

        /// <summary>
        /// PATCH takes the same body type as the insert. The product code from the route becomes
        /// Executar's first argument, which is the only thing that separates this call from
        /// Inserir.
        /// </summary>
        [HttpPatch("{CodigoProduto}")]
        public async Task<IActionResult> Alterar([FromBody] CadastrarAtualizarProdutoInput dados, [FromRoute] string CodigoProduto, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new CadastrarAtualizarProduto();
                var resultado = useCase.Executar(CodigoProduto, usuario.OidUsuario.Value, dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Produto);
            });
        }

        /// <summary>
        /// Delete has no body. The use case receives only the route code and the caller's id.
        /// </summary>
        [HttpDelete("{CodigoProduto}")]
        public async Task<IActionResult> Deletar([FromRoute] string CodigoProduto, [FromServices] UsuarioLogado usuario)
        {
            // Unlike the insert actions, this input is filled on the request thread before the
            // task starts. A missing user id therefore throws before any background work is
            // queued.
            var dados = new DeletarProdutoInput();
            dados.OidUsuario = usuario.OidUsuario.Value;
            dados.CodigoProduto = CodigoProduto;
  
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new DeletarProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Here the whole Resultado is returned, not a single property taken from it.
                return Ok(resultado.Resultado);
            });
        }

        /// <summary>
        /// In attribute routing a literal segment takes precedence over a parameter. GET
        /// api/Produtos/listar therefore reaches the listing action, and this {CodigoProduto}
        /// template does not capture "listar" as a code.
        /// </summary>
        [HttpGet("{CodigoProduto}")]
        public async Task<IActionResult> Get(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarProdutoPorCodigo();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Produto);
            });
        }

        /// <summary>
        /// The simple parameters bind from the query string. A repeated key such as
        /// ?oidsFornecedores=3&amp;oidsFornecedores=7 fills the list with [3, 7], and an omitted
        /// idClassificacao stays null.
        /// </summary>
        [HttpGet("listar")]                           
        public async Task<IActionResult> Get(string codigoDescricao, int? idClassificacao, List<int> oidsFornecedores, [FromServices] UsuarioLogado usuario)
        {
            // The filters are copied exactly as received; null or empty values reach
            // ListarProdutos unchanged.
            var filtros = new ListarProdutosInput()
            {
                CodigoDescricao = codigoDescricao,
                IdClassificacao = idClassificacao,
                OidsFornecedores = oidsFornecedores
            };

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarProdutos();
                var resultado = useCase.Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Only the Produtos collection is returned. An empty collection still gets a 200
                // here, unlike the sub-resource listings further down.
                return Ok(resultado.Resultado.Produtos);
            });
        }

        #region Imagens
        /// <summary>
        /// Before the use case runs, the route code and the logged-in user's id overwrite any
        /// CodigoProduto and OidUsuario the body carried. The client therefore cannot set either
        /// through the body.
        /// </summary>
        [HttpPost("{CodigoProduto}/Imagem")]
        public async Task<IActionResult> InserirImagem(string CodigoProduto, [FromBody] CadastrarImagemProdutoInput dados, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.CodigoProduto = CodigoProduto;

                var useCase = new CadastrarImagemProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ImagemProduto);
            });
        }


        /// <summary>
        /// IDImagem comes from the route as an int. Without ApiController a non-numeric segment
        /// does not produce an automatic 400; the parameter keeps its default of 0 and the action
        /// still runs.
        /// </summary>
        [HttpDelete("{CodigoProduto}/Imagem/{IDImagem}")]
        public async Task<IActionResult> DeletarImagem([FromRoute] string CodigoProduto, [FromRoute] int IDImagem, [FromServices] UsuarioLogado usuario)
        {
            var dados = new DeletarImagemProdutoInput();
            dados.OidUsuario = usuario.OidUsuario.Value;
            dados.CodigoProduto = CodigoProduto;
            dados.Id = IDImagem;

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new DeletarImagemProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("{CodigoProduto}/Imagens")]
        public async Task<IActionResult> GetImagem(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarImagemProdutos();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                // A successful search that finds no images also answers 400, with whatever Erro
                // the result holds. A 200 from this endpoint therefore means at least one image
                // was returned.
                if (resultado.Status != StatusOperacao.SUCESSO || resultado.Resultado.ImagemProdutos.Count() <= 0)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.ImagemProdutos);
            });
        }
        #endregion

        #region Videos

        /// <summary>
        /// This is the same flow as InserirImagem: the route code and the user id are written onto
        /// the body object before CadastrarVideoProduto runs.
        /// </summary>
        [HttpPost("{CodigoProduto}/Video")]
        public async Task<IActionResult> InserirVideo(string CodigoProduto, [FromBody] CadastrarVideoProdutoInput dados, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.CodigoProduto = CodigoProduto;

                var useCase = new CadastrarVideoProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.VideoProduto);
            });
        }


        /// <summary>
        /// The template segment is IDVideo but the parameter is IdVideo. Model binding matches
        /// names without regard to case, so the route value still reaches the parameter.
        /// </summary>
        [HttpDelete("{CodigoProduto}/Video/{IDVideo}")]
        public async Task<IActionResult> DeletarVideo([FromRoute] string CodigoProduto, [FromRoute] int IdVideo, [FromServices] UsuarioLogado usuario)
        {
            var dados = new DeletarVideoProdutoInput();
            dados.OidUsuario = usuario.OidUsuario.Value;
            dados.CodigoProduto = CodigoProduto;
            dados.IdVideo = IdVideo;

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new DeletarVideoProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("{CodigoProduto}/Videos")]
        public async Task<IActionResult> GetVideo(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarVideoProdutos();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                // The empty-list rule for images applies here too: zero videos yields 400 even
                // when Status is SUCESSO.
                if (resultado.Status != StatusOperacao.SUCESSO || resultado.Resultado.VideoProdutos.Count() <= 0)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.VideoProdutos);
            });
        }
        #endregion

        #region Embalagem
        /// <summary>
        /// On success the response body is Resultado.VolumeProduto, the entry the packaging use
        /// case reports back.
        /// </summary>
        [HttpPost("{CodigoProduto}/Embalagem")]
        public async Task<IActionResult> InserirEmbalagemProduto(string CodigoProduto, [FromBody] CadastrarEmbalagemProdutoInput dados, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.CodigoProduto = CodigoProduto;

                var useCase = new CadastrarEmbalagemProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.VolumeProduto);
            });
        }


        /// <summary>
        /// A packaging is addressed by the barcode in the route, which is copied into
        /// CodigoDeBarras. Images and videos use numeric ids instead.
        /// </summary>
        [HttpDelete("{CodigoProduto}/Embalagem/{CodigoBarras}")]
        public async Task<IActionResult> DeletarEmbalagem([FromRoute] string CodigoProduto, [FromRoute] string CodigoBarras, [FromServices] UsuarioLogado usuario)
        {
            var dados = new DeletarEmbalagemProdutoInput();
            dados.OidUsuario = usuario.OidUsuario.Value;
            dados.CodigoProduto = CodigoProduto;
            dados.CodigoDeBarras = CodigoBarras;

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new DeletarEmbalagemProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("{CodigoProduto}/Embalagens")]
        public async Task<IActionResult> GetEmbalagemProduto(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarEmbalagensProduto();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                // An empty VolumeProdutos list gives 400, the same as for images and videos.
                if (resultado.Status != StatusOperacao.SUCESSO || resultado.Resultado.VolumeProdutos.Count() <= 0)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.VolumeProdutos);
            });
        }

        #endregion

        #region Filial

        /// <summary>
        /// The parameter codigoProduto receives the {CodigoProduto} route value through
        /// case-insensitive name matching.
        /// </summary>
        [HttpPost("{CodigoProduto}/Filial")]
        public async Task<IActionResult> InserirFilialProduto(string codigoProduto, [FromBody] CadastrarFilialProdutoInput dados, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.CodigoProduto = codigoProduto;

                var useCase = new CadastrarFilialProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.FilialProduto);
            });
        }

        /// <summary>
        /// Both route values are written over the body's CodigoProduto and CodigoFilial. The update
        /// then runs through AtualizarFilialProduto, a use case separate from the one that creates
        /// the link.
        /// </summary>
        [HttpPatch("{codigoProduto}/Filial/{codigoFilial}")]
        public async Task<IActionResult> AlterarFilialProduto([FromBody] AtualizarFilialProdutoInput dados, string codigoProduto, string codigoFilial, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.CodigoProduto = codigoProduto;
                dados.CodigoFilial = codigoFilial;

                var useCase = new AtualizarFilialProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.FilialProduto);
            });
        }


        /// <summary>
        /// The product-branch link is identified by two route codes, and both are copied into the
        /// input together with the user id.
        /// </summary>
        [HttpDelete("{CodigoProduto}/Filial/{CodigoFilial}")]
        public async Task<IActionResult> DeletarFilialProduto([FromRoute] string CodigoProduto, [FromRoute] string CodigoFilial, [FromServices] UsuarioLogado usuario)
        {
            var dados = new DeletarFilialProdutoInput();
            dados.OidUsuario = usuario.OidUsuario.Value;
            dados.CodigoProduto = CodigoProduto;
            dados.CodigoFilial = CodigoFilial;

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new DeletarFilialProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("{CodigoProduto}/Filiais")]
        public async Task<IActionResult> GetFilialProduto(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarFilialProdutos();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                // A 200 comes back only when FilialProdutos has at least one entry; an empty list
                // gives 400.
                if (resultado.Status != StatusOperacao.SUCESSO || resultado.Resultado.FilialProdutos.Count() <= 0)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.FilialProdutos);
            });
        }

        #endregion

        /// <summary>
        /// This template has two literal segments, so it never matches the one-segment
        /// {CodigoProduto} route. codigoNome comes from the query string and is passed unchanged.
        /// </summary>
        [HttpGet("Classificacoes/listar")]
        public async Task<IActionResult> ListarClassificacoes(string codigoNome)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarClassificacoesProduto();
                var resultado = useCase.Executar(codigoNome, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.Classificacoes);
            });
        }

        #region Tipo de frete
        [HttpPost("{CodigoProduto}/TipoDeFrete")]
        public async Task<IActionResult> InserirTipoFreteProduto(string CodigoProduto, [FromBody] CadastrarTipoFreteProdutoInput dados, [FromServices] UsuarioLogado usuario)
        {
            // When the request has no body, the binder leaves dados null. Substituting an empty
            // input here lets the assignments in the task run, so the use case receives an input
            // holding only the route code and the user id.
            dados = dados ?? new CadastrarTipoFreteProdutoInput();

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                dados.CodigoProduto = CodigoProduto;
                dados.OidUsuario = usuario.OidUsuario.Value;

                var useCase = new CadastrarTipoFreteProduto();
                var resultado = useCase.Executar(dados, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }


        [HttpDelete("{CodigoProduto}/TipoDeFrete/{IDTipoFrete}")]
        public async Task<IActionResult> DeletarTipoDeFreteProduto([FromRoute] string CodigoProduto, [FromRoute] int IDTipoFrete, [FromServices] UsuarioLogado usuario)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new DeletarTipoFreteProduto();
                // This use case takes the code, the freight type id and the user id as separate
                // arguments rather than through an input object.
                var resultado = useCase.Executar(CodigoProduto, IDTipoFrete, usuario.OidUsuario.Value, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("{CodigoProduto}/TipoDeFrete")]
        public async Task<IActionResult> GetTiposDeFreteProduto(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarTipoFreteProdutos();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                // An empty TiposFreteProdutos list returns 400, matching the other sub-resource
                // listings.
                if (resultado.Status != StatusOperacao.SUCESSO || resultado.Resultado.TiposFreteProdutos.Count() <= 0)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado.TiposFreteProdutos);
            });
        }
        #endregion

        /// <summary>
        /// Unlike the image, video, packaging, branch and freight listings, this has no emptiness
        /// check: on success the whole Resultado is returned.
        /// </summary>
        [HttpGet("{CodigoProduto}/Similares")]
        public async Task<IActionResult> GetProdutosSimilares(string CodigoProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new BuscarProdutoSimilar();
                var resultado = useCase.Executar(CodigoProduto, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        /// <summary>
        /// TamanhoPagina and NumeroPagina are non-nullable, so omitting them from the query leaves
        /// 0 in the filter that reaches the use case. FiltroContados binds from either its enum
        /// name or its numeric value.
        /// </summary>
        [HttpGet("listarProdutosInventariados")]
        public async Task<IActionResult> GetProdutosInventariados(string CodigoFilial, string CodigoProduto, string Lote, FiltroContados FiltroContados, int TamanhoPagina, int NumeroPagina, [FromServices] UsuarioLogado usuario)
        {
            // usuario is resolved but not placed in the filter; only the seven query values travel
            // to ListarProdutosInventariados.
            var filtros = new ListarProdutosInventariadosInput()
            {
                CodigoFilial = CodigoFilial,
                CodigoProduto = CodigoProduto,
                Lote = Lote,
                FiltroContados = FiltroContados,
                TamanhoPagina = TamanhoPagina,
                NumeroPagina = NumeroPagina,
            };

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarProdutosInventariados();
                var resultado = useCase.Executar(filtros, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                // Only Resultado.Entities goes back to the client.
                return Ok(resultado.Resultado.Entities);
            });
        }

        /// <summary>
        /// This takes no input; the use case is given only the database context.
        /// </summary>
        [HttpGet("listarStatusProduto")]
        public async Task<IActionResult> ListarStatusProduto()
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarStatusProduto();
                var resultado = useCase.Executar(dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        /// <summary>
        /// The name filter is passed through unchanged. The lines and measures lookups below follow
        /// exactly the same shape.
        /// </summary>
        [HttpGet("listarFamiliasProduto")]
        public async Task<IActionResult> ListarFamiliasProduto(string nomeFamiliaProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarFamiliasProduto();
                var resultado = useCase.Executar(nomeFamiliaProduto, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("listarLinhasProduto")]
        public async Task<IActionResult> ListarLinhasProduto(string nomeLinhaProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarLinhasProduto();
                var resultado = useCase.Executar(nomeLinhaProduto, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("listarMedidasProduto")]
        public async Task<IActionResult> ListarMedidasProduto(string nomeMedidaProduto)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarMedidasProduto();
                var resultado = useCase.Executar(nomeMedidaProduto, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("listarDisponibilidadesProduto")]
        public async Task<IActionResult> ListarDisponibilidadesProduto(string nomeDisponibilidadeProduto, bool removerNaoDisponivelParaVenda)
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarDisponibilidadesProduto();
                // removerNaoDisponivelParaVenda is false when it is absent from the query, and it
                // is handed to the use case alongside the name filter.
                var resultado = useCase.Executar(nomeDisponibilidadeProduto, removerNaoDisponivelParaVenda, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        /// <summary>
        /// Like ListarStatusProduto, this lookup needs nothing but the database context.
        /// </summary>
        [HttpGet("listarNaturezasProduto")]
        public async Task<IActionResult> ListarNaturezasProduto()
        {
            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new ListarNaturezasProduto();
                var resultado = useCase.Executar(dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("pesquisaproduto")]
        public async Task<IActionResult> PesquisaProduto(string D, string A)
        {
            // The single-letter query keys D and A are copied into Dados and Assinatura as they
            // stand. The controller reads or alters neither value before PesquisaProduto receives
            // them.
            var input = new PesquisaProdutoInput()
            {
                Dados = D,
                Assinatura = A
            };

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new PesquisaProduto();
                var resultado = useCase.Executar(input, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpGet("gerarlinkproduto")]
        public async Task<IActionResult> GerarLinkProduto(string codigoProduto, string filial, string areavenda)
        {
            // The three query strings are wrapped into one input without any checks, and the whole
            // Resultado of PesquisaProdutoGerarLink is returned on success.
            var input = new PesquisaProdutoGerarLinkInput()
            {
                CodigoProduto = codigoProduto,
                Filial = filial,
                AreaVenda = areavenda
            };

            return await Task.Factory.StartNew<IActionResult>(() =>
            {
                var useCase = new PesquisaProdutoGerarLink();
                var resultado = useCase.Executar(input, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

    }
}
