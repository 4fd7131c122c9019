/*
 * Exposes HTTP endpoints under api/Obras to save, search, fetch and delete obras, and to produce
 * per-obra and sales-tracking reports as Word or PDF downloads. Each action wraps its work in a
 * Task that it starts and then awaits. Inside, the action takes identity values from the injected
 * UsuarioLogado, calls a use-case class with the shared EnterpriseDBContext, and turns a
 * StatusOperacao other than SUCESSO into BadRequest with the result's Erro. Save and delete also
 * pass the ITransactionContext. The report actions chain a search into PipeResultado, build a
 * report input from further lookups on the same context, and return the generated bytes as a file.
 * The Word and PDF variants of each report build the same input and differ only in generator class
 * and content type.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.Obra;
using Enterprise.UseCases.Obra.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// Attribute routing resolves [controller] to Obras, so every action below lives under
    /// api/Obras. The class derives from ControllerBase without [ApiController], so body binding
    /// relies on the explicit [FromBody] attributes and invalid models are not rejected
    /// automatically with a 400.
    /// </summary>
    [Route("api/[controller]")]
    public class ObrasController : ControllerBase
    {
        /// <summary>
        /// Passed only to the save and delete use cases, the two actions here that write.
        /// </summary>
        private ITransactionContext transactionContext;
        /// <summary>
        /// Shared by every action. All queries, including the many report lookups, run through this
        /// one context from inside the started task, in sequence, because each action awaits its
        /// task before returning.
        /// </summary>
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        /// <summary>
        /// The dependencies come from the DI container. The logged-in user is not injected here but
        /// per action, through [FromServices] UsuarioLogado.
        /// </summary>
        public ObrasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// POST api/Obras creates or updates an obra through CadastrarAtualizarObra. It returns the
        /// use case's Resultado with 200, or its Erro with 400.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Salvar(
            [FromBody] CadastrarAtualizarObraInput dados,
            string token,
            [FromServices] UsuarioLogado usuario)
        {
            // The work is built as an unstarted Task and started explicitly. Nothing runs until
            // Start is called, so removing that call would leave the await below waiting forever.
            var tarefa = new Task<IActionResult>(() =>
           {
               // Owner user and filial are overwritten from the logged-in user, so values sent in
               // the body are ignored. An absent or unreadable body leaves dados null, and this
               // line then throws inside the task.
               dados.DadosGerais.OidUsuario = usuario.OidUsuario;
               dados.DadosGerais.OidFilial = usuario.OidFilial;

               // A new use-case instance is created for each request. It receives both the shared
               // database context and the transaction context.
               var resultado = new CadastrarAtualizarObra().Executar(dados, dbContext, transactionContext);

               if (resultado.Status != StatusOperacao.SUCESSO)
               {
                   return BadRequest(resultado.Erro);
               }

               return Ok(resultado.Resultado);
           });

            // Start queues the delegate on TaskScheduler.Current.
            tarefa.Start();

            // Awaiting releases the request thread and rethrows any exception raised in the
            // delegate. Once the await returns, the task has completed, so reading Result returns
            // at once without blocking.
            await tarefa;
            return tarefa.Result;
        }

        /// <summary>
        /// POST api/Obras/buscar takes optional paging values from the query string, passed as null
        /// when absent, and the filters from the body. Only the Obras list of the search result is
        /// sent back.
        /// </summary>
        [HttpPost("buscar")]
        public async Task<IActionResult> Buscar(
            [FromQuery] int? pagina,
            [FromQuery] int? tamanhoPagina,
            [FromBody] BuscarObrasInput filtros,
            string token,
            [FromServices] UsuarioLogado usuario)
        {
            var tarefa = new Task<IActionResult>(() =>
            {
                // The filter is forced to the logged-in user's oid, overriding any UsuarioOid sent
                // in the body.
                filtros.UsuarioOid = usuario.OidUsuario;

                var resultado = new BuscarObras().Executar(
                    filtros,
                    pagina,
                    tamanhoPagina,
                    dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado.Obras);
            });


            // Same start, await and Result sequence as in Salvar.
            tarefa.Start();

            await tarefa;
            return tarefa.Result;
        }

        /// <summary>
        /// GET api/Obras/{id} reuses the search use case with an id filter and no paging rather
        /// than a dedicated lookup.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> Get(int id, string token, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The search filters by both the obra id and the logged-in user's oid.
                var filtro = new BuscarObrasInput()
                {
                    IdObra = id,
                    UsuarioOid = usuario.OidUsuario
                };

                var resultado = new BuscarObras().Executar(filtro, null, null, dbContext);

                // Exactly one match is returned with 200, and a successful search with zero
                // matches gives 404. Anything else falls through to BadRequest with
                // resultado.Erro: a failed search, or a success with two or more matches.
                if (resultado.Status == StatusOperacao.SUCESSO
                    && resultado.Resultado.Obras.Count == 1)
                {
                    return Ok(resultado.Resultado.Obras[0]);
                }
                if (resultado.Status == StatusOperacao.SUCESSO
                    && resultado.Resultado.Obras.Count == 0)
                {
                    return NotFound();
                }

                return BadRequest(resultado.Erro);
            });
            // Same start, await and Result sequence as in Salvar.
            task.Start();

            await task;
            return task.Result;
        }

        /// <summary>
        /// DELETE api/Obras/{idObra} passes the obra id, the user's oid and both contexts to
        /// ExcluirObra. Whatever Resultado comes back is sent with 200.
        /// </summary>
        [HttpDelete("{idObra}")]
        public async Task<IActionResult> Delete(
            int idObra,
            [FromServices] UsuarioLogado usuario)
        {
            var tarefa = new Task<IActionResult>(() =>
           {
               var resultado = new ExcluirObra().Executar(idObra, usuario.OidUsuario, dbContext, transactionContext);

               if (resultado.Status != StatusOperacao.SUCESSO)
               {
                   return BadRequest(resultado.Erro);
               }

               return Ok(resultado.Resultado);
           });

            tarefa.Start();

            await tarefa;
            return tarefa.Result;
        }


        /// <summary>
        /// GET api/Obras/{idObra}/relatorio produces a Word document for one obra found for the
        /// logged-in user. The document is built from the search result plus lookups of related
        /// names.
        /// </summary>
        [HttpGet("{idObra}/relatorio")]
        public async Task<IActionResult> GeraRelatorio(int idObra, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                // The search is by id, scoped to the user. Only the zero-match success case is
                // handled before PipeResultado.
                var resultado = new BuscarObras().Executar(new BuscarObrasInput()
                {
                    IdObra = idObra,
                    UsuarioOid = usuario.OidUsuario
                }, null, null, this.dbContext);

                // Returning 404 here means that, whenever the search succeeded, Obras holds at
                // least one element by the time the piped lambda reads Obras[0].
                if (resultado.Status == StatusOperacao.SUCESSO
                    && resultado.Resultado.Obras.Count == 0)
                {
                    return NotFound();
                }

                // The search result goes to PipeResultado with a lambda that builds the report.
                // The Status and Erro of the returned result decide the response below.
                var resultadoGeracao = resultado.PipeResultado(buscaObra =>
                {
                    // If the search matched more than one obra, only the first is used.
                    var obra = buscaObra.Resultado!.Obras[0];

                    // Company data for the logged-in user. The function is called twice in the
                    // report input below: once for the company name and once for the filial
                    // lookup.
                    var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
                    {
                        var resultado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                        if (resultado.Status != StatusOperacao.SUCESSO)
                        {
                            // With this fallback the report is still generated. Empresa becomes an
                            // empty string, and Filial is looked up with Oid 0, giving null unless
                            // a row has that Oid.
                            return new ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
                        }
                        return resultado.Resultado;
                    }).Memoize();


                    // Owner display name: Nome if non-empty, else RazaoSocial if non-empty, else
                    // an empty string. For example, a null Nome with a set RazaoSocial yields
                    // RazaoSocial, and no matching Pessoa yields "". SingleOrDefault throws if two
                    // Pessoas share the Oid.
                    var BuscarProprietario = new Func<string>(() =>
                    {
                        var pessoa = this.dbContext
                                       .Pessoas
                                       .SingleOrDefault(p => p.Oid == obra.OidProprietario);

                        return string.IsNullOrEmpty(pessoa?.Nome) ? (string.IsNullOrEmpty(pessoa?.RazaoSocial) ? "" : pessoa.RazaoSocial) : pessoa.Nome;
                    });

                    // Maps the indicating professionals' oids to their names in one query, where
                    // Contains becomes an IN filter. An empty oid list yields an empty result, and
                    // no order relative to the input list is imposed.
                    var BuscarProfissionaisIndicadores = new Func<IList<int>, IList<GerarRelatorioInput.Profissionalindicador>>((oidProfissionaisIndicador) =>
                    {
                        var pessoas = from p in dbContext.Pessoas.Include(c => c.Classificacoes)
                                      where oidProfissionaisIndicador.Contains(p.Oid)
                                      select new GerarRelatorioInput.Profissionalindicador
                                      {
                                          Nome = p.Nome,
                                      };
                        return pessoas.ToList();
                    });

                    // Same pattern for destination ids: a nullable-int list matched against
                    // DestinoImoveis.Id.
                    var BuscarDestinosImoveis = new Func<IList<int?>, IList<GerarRelatorioInput.DestinoImovel>>((oidDestinosImoveis) =>
                    {
                        var destinoImoveis = from p in dbContext.DestinoImoveis
                                             where oidDestinosImoveis.Contains(p.Id)
                                             select new GerarRelatorioInput.DestinoImovel
                                             {
                                                 Nome = p.Nome,
                                             };
                        return destinoImoveis.ToList();
                    });

                    // Same pattern for status ids, matched against StatusObras.Id.
                    var BuscarStatusObras = new Func<IList<int?>, IList<GerarRelatorioInput.ListaNomeStatusObra>>((oidsStatusObra) =>
                    {
                        var statusObras = from p in dbContext.StatusObras
                                          where oidsStatusObra.Contains(p.Id)
                                          select new GerarRelatorioInput.ListaNomeStatusObra
                                          {
                                              Nome = p.Nome,
                                          };
                        return statusObras.ToList();
                    });

                    // Technician names come from the obra's technician relationship rows. The
                    // query reads obra.Id and obra.OidsProfissionaisTecnicos from the closure, and
                    // the call site passes that same list as the argument. A technician listed on
                    // the obra without a relationship row for this obra is left out.
                    var BuscarTrabalhadoresTecnicos = new Func<IList<int>, IList<GerarRelatorioInput.ListaNomeTrabalhadoresTecnicos>>((OidsProfissionaisTecnicos) =>
                           {
                               var trabalhadoresTecnico = from r in dbContext.RelacionamentosObrasTecnicos
                                                          where r.ObraId == obra.Id && obra.OidsProfissionaisTecnicos.Contains(r.TecnicoOid)
                                                          select new GerarRelatorioInput.ListaNomeTrabalhadoresTecnicos
                                                          {
                                                              Nome = r.Tecnico.Nome,
                                                          };
                               return trabalhadoresTecnico.ToList();
                           });


                    // One entry per phase relationship row, with the phase name and its reference
                    // date. There is no grouping, so a phase linked twice appears twice.
                    var BuscarFasesObra = new Func<int, IList<GerarRelatorioInput.ListaFasesObra>>((obraId) =>
                    {
                        var fasesObra = from r in dbContext.RelacionamentosObrasFases.Where(r => r.ObraId == obraId).Include(r => r.FaseObra)
                                        select new GerarRelatorioInput.ListaFasesObra
                                        {
                                            Nome = r.FaseObra.Nome,
                                            DataReferencia = r.DataReferencia
                                        };
                        return fasesObra.ToList();
                    });


                    // Loads the store links with their store and phase, then groups them in memory
                    // by store. Each store appears once, with all its phase names joined by a
                    // comma and a space. For example, rows for store 7 in phases A and B give Nome
                    // of store 7 and NomeFase "A, B".
                    var BuscarLojasCompras = new Func<int, IList<GerarRelatorioInput.ListaNomeLojasCompras>>((obraId) =>
                   {
                       // Include is needed because LojaCompra and FaseObra are read after ToList,
                       // when grouping and projection run on loaded objects instead of in SQL.
                       var lojasCompras = dbContext
                             .RelacionamentosObrasLojasCompras
                              .Where(r => r.ObraId == obraId)
                              .Include(r => r.LojaCompra)
                              .Include(r => r.FaseObra)
                              .ToList()
                              .GroupBy(x => x.LojaCompraOid)
                             .Select(g => new GerarRelatorioInput.ListaNomeLojasCompras
                             {
                                 Nome = g.Select(x => x.LojaCompra.Nome).First(),
                                 NomeFase = string.Join(", ", g.Select(x => x.FaseObra.Nome).ToList())
                             });

                       return lojasCompras.ToList();
                   });

                    // Same shape for lost-sale reasons, grouped by CodigoMotivoPerdaVenda. Each
                    // reason appears once, named from its first row, with every phase it was
                    // recorded in.
                    var BuscarPerdasVendas = new Func<int, IList<GerarRelatorioInput.ListaNomePerdaVenda>>((obraId) =>
                    {
                        var perdaPorObra = dbContext
                                .RelacionamentosObrasMotivosPerdaVenda
                                .Where(r => r.ObraId == obraId)
                                .Include(r => r.FaseObra)
                                .Include(r => r.Motivo)
                                .ToList()
                                .GroupBy(x => x.CodigoMotivoPerdaVenda)
                                .Select(g => new GerarRelatorioInput.ListaNomePerdaVenda
                                {
                                    Nome = g.Select(x => x.Motivo.Nome).First(),
                                    NomeFase = string.Join(", ", g.Select(x => x.FaseObra.Nome).ToList()),
                                });


                        return perdaPorObra.ToList();
                    });


                    // Every field is evaluated while this initializer runs, so all lookups hit the
                    // database before GerarRelatorio starts. Single-value lookups use
                    // SingleOrDefault and give null names when nothing matches. DataAtual takes
                    // the server's local clock as day/month/year with 24-hour time. PrevisaoCusto
                    // is cast to decimal? and passed through _ with argument 2.
                    return new GerarRelatorio().Executar(new GerarRelatorioInput
                    {
                        NomeUsuario = usuario.Nome,
                        Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                        VendedorVinculado = dbContext.Vendedores.SingleOrDefault(v => v.Codigo == obra.CodigoVendedorVinculado)?.Nome,
                        Filial = dbContext.Filiais.SingleOrDefault(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.Nome,
                        Apelido = obra.Apelido,
                        DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                        Proprietario = BuscarProprietario(),
                        NomeCaptador = dbContext.Vendedores.SingleOrDefault(v => v.Codigo == obra.CodigoVendedor)?.Nome,
                        EnderecoEntrega = dbContext.Enderecos.SingleOrDefault(e => e.Oid == obra.OidEnderecoEntregaProprietario)?.Rua,
                        DataHora = obra.DataCriacao,
                        PrevisaoCusto = ((decimal?)obra.PrevisaoCusto)._(2),
                        IdObra = obra.Id,

                        ProfissionaisIndicadores = BuscarProfissionaisIndicadores(obra.OidsProfissionaisIndicadores),
                        DestinosImovel = BuscarDestinosImoveis(obra.IdsDestinosImovel),

                        AreaTerreno = obra.AreaTerreno,
                        AreaConstruida = obra.AreaConstruida,
                        AreaReformada = obra.AreaReformada,
                        TipoImovel = dbContext.TiposImoveis.SingleOrDefault(t => t.Id == obra.IdTipoImovel)?.Nome,

                        StatusObra = BuscarStatusObras(obra.IdsListaStatusObra),
                        Fase = BuscarFasesObra(obra.Id),

                        TrabalhadoresTecnicos = BuscarTrabalhadoresTecnicos(obra.OidsProfissionaisTecnicos),
                        LojasCompras = BuscarLojasCompras(obra.Id),
                        PerdasVendas = BuscarPerdasVendas(obra.Id),

                        Observacao = obra.Observacao
                    });
                });



                // The search's own failure status is not checked separately above. The response
                // depends only on the status of the result that PipeResultado returns.
                if (resultadoGeracao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoGeracao.Erro);
                }

                // The generated bytes are sent as a Word download. The download name is only the
                // file-name part of the generated document's path, so the directory part is
                // dropped.
                return File(resultadoGeracao.Resultado!.BytesRelatorio, "application/msword", Path.GetFileName(resultadoGeracao.Resultado.EnderecoArquivoDocGerado));
            });

            // Same start, await and Result sequence as in Salvar.
            task.Start();

            await task;
            return task.Result;
        }

        /// <summary>
        /// GET api/Obras/{idObra}/relatorioPDF mirrors GeraRelatorio step for step, with the same
        /// 404 rule and the same report input. Only the generator, GerarRelatorioPDF, and the
        /// content type differ, so any change to how the input is assembled has to be made in both
        /// actions.
        /// </summary>
        [HttpGet("{idObra}/relatorioPDF")]
        public async Task<IActionResult> GeraRelatorioPDF(int idObra, [FromServices] UsuarioLogado usuario)
        {
            var task = new Task<IActionResult>(() =>
            {
                var resultado = new BuscarObras().Executar(new BuscarObrasInput()
                {
                    IdObra = idObra,
                    UsuarioOid = usuario.OidUsuario
                }, null, null, this.dbContext);

                // As in GeraRelatorio, this 404 keeps the Obras[0] read below from running on an
                // empty list.
                if (resultado.Status == StatusOperacao.SUCESSO
                    && resultado.Resultado.Obras.Count == 0)
                {
                    return NotFound();
                }

                var resultadoGeracao = resultado.PipeResultado(buscaObra =>
                {
                    var obra = buscaObra.Resultado!.Obras[0];

                    // Same company lookup and fallback as the Word report, again used for both the
                    // company name and the filial lookup.
                    var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
                    {
                        var resultado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                        if (resultado.Status != StatusOperacao.SUCESSO)
                        {
                            return new ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
                        }
                        return resultado.Resultado;
                    }).Memoize();


                    var BuscarProprietario = new Func<string>(() =>
                    {
                        var pessoa = this.dbContext
                                       .Pessoas
                                       .SingleOrDefault(p => p.Oid == obra.OidProprietario);

                        return string.IsNullOrEmpty(pessoa?.Nome) ? (string.IsNullOrEmpty(pessoa?.RazaoSocial) ? "" : pessoa.RazaoSocial) : pessoa.Nome;
                    });

                    var BuscarProfissionaisIndicadores = new Func<IList<int>, IList<GerarRelatorioInput.Profissionalindicador>>((oidProfissionaisIndicador) =>
                    {
                        var pessoas = from p in dbContext.Pessoas.Include(c => c.Classificacoes)
                                      where oidProfissionaisIndicador.Contains(p.Oid)
                                      select new GerarRelatorioInput.Profissionalindicador
                                      {
                                          Nome = p.Nome,
                                      };
                        return pessoas.ToList();
                    });

                    var BuscarDestinosImoveis = new Func<IList<int?>, IList<GerarRelatorioInput.DestinoImovel>>((oidDestinosImoveis) =>
                    {
                        var destinoImoveis = from p in dbContext.DestinoImoveis
                                             where oidDestinosImoveis.Contains(p.Id)
                                             select new GerarRelatorioInput.DestinoImovel
                                             {
                                                 Nome = p.Nome,
                                             };
                        return destinoImoveis.ToList();
                    });

                    var BuscarStatusObras = new Func<IList<int?>, IList<GerarRelatorioInput.ListaNomeStatusObra>>((oidsStatusObra) =>
                    {
                        var statusObras = from p in dbContext.StatusObras
                                          where oidsStatusObra.Contains(p.Id)
                                          select new GerarRelatorioInput.ListaNomeStatusObra
                                          {
                                              Nome = p.Nome,
                                          };
                        return statusObras.ToList();
                    });

                    // As in the Word report, the query reads the obra's own id and technician list
                    // from the closure.
                    var BuscarTrabalhadoresTecnicos = new Func<IList<int>, IList<GerarRelatorioInput.ListaNomeTrabalhadoresTecnicos>>((OidsProfissionaisTecnicos) =>
                    {
                        var trabalhadoresTecnico = from r in dbContext.RelacionamentosObrasTecnicos
                                                   where r.ObraId == obra.Id && obra.OidsProfissionaisTecnicos.Contains(r.TecnicoOid)
                                                   select new GerarRelatorioInput.ListaNomeTrabalhadoresTecnicos
                                                   {
                                                       Nome = r.Tecnico.Nome,
                                                   };
                        return trabalhadoresTecnico.ToList();
                    });


                    var BuscarFasesObra = new Func<int, IList<GerarRelatorioInput.ListaFasesObra>>((obraId) =>
                    {
                        var fasesObra = from r in dbContext.RelacionamentosObrasFases.Where(r => r.ObraId == obraId).Include(r => r.FaseObra)
                                        select new GerarRelatorioInput.ListaFasesObra
                                        {
                                            Nome = r.FaseObra.Nome,
                                            DataReferencia = r.DataReferencia
                                        };
                        return fasesObra.ToList();
                    });


                    // Include loads the store and phase before ToList, since grouping and naming
                    // happen in memory afterwards.
                    var BuscarLojasCompras = new Func<int, IList<GerarRelatorioInput.ListaNomeLojasCompras>>((obraId) =>
                    {
                        var lojasCompras = dbContext
                              .RelacionamentosObrasLojasCompras
                               .Where(r => r.ObraId == obraId)
                               .Include(r => r.LojaCompra)
                               .Include(r => r.FaseObra)
                               .ToList()
                               .GroupBy(x => x.LojaCompraOid)
                              .Select(g => new GerarRelatorioInput.ListaNomeLojasCompras
                              {
                                  Nome = g.Select(x => x.LojaCompra.Nome).First(),
                                  NomeFase = string.Join(", ", g.Select(x => x.FaseObra.Nome).ToList())
                              });

                        return lojasCompras.ToList();
                    });

                    var BuscarPerdasVendas = new Func<int, IList<GerarRelatorioInput.ListaNomePerdaVenda>>((obraId) =>
                    {
                        var perdaPorObra = dbContext
                                .RelacionamentosObrasMotivosPerdaVenda
                                .Where(r => r.ObraId == obraId)
                                .Include(r => r.FaseObra)
                                .Include(r => r.Motivo)
                                .ToList()
                                .GroupBy(x => x.CodigoMotivoPerdaVenda)
                                .Select(g => new GerarRelatorioInput.ListaNomePerdaVenda
                                {
                                    Nome = g.Select(x => x.Motivo.Nome).First(),
                                    NomeFase = string.Join(", ", g.Select(x => x.FaseObra.Nome).ToList()),
                                });


                        return perdaPorObra.ToList();
                    });


                    // Input assembled exactly as for the Word report. Only the generator class
                    // differs.
                    return new GerarRelatorioPDF().Executar(new GerarRelatorioInput
                    {
                        NomeUsuario = usuario.Nome,
                        Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                        VendedorVinculado = dbContext.Vendedores.SingleOrDefault(v => v.Codigo == obra.CodigoVendedorVinculado)?.Nome,
                        Filial = dbContext.Filiais.SingleOrDefault(f => f.Oid == obterEmpresaUsuarioLogado().OidFilialPadraoUsuario)?.Nome,
                        Apelido = obra.Apelido,
                        DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                        Proprietario = BuscarProprietario(),
                        NomeCaptador = dbContext.Vendedores.SingleOrDefault(v => v.Codigo == obra.CodigoVendedor)?.Nome,
                        EnderecoEntrega = dbContext.Enderecos.SingleOrDefault(e => e.Oid == obra.OidEnderecoEntregaProprietario)?.Rua,
                        DataHora = obra.DataCriacao,
                        PrevisaoCusto = ((decimal?)obra.PrevisaoCusto)._(2),
                        IdObra = obra.Id,

                        ProfissionaisIndicadores = BuscarProfissionaisIndicadores(obra.OidsProfissionaisIndicadores),
                        DestinosImovel = BuscarDestinosImoveis(obra.IdsDestinosImovel),

                        AreaTerreno = obra.AreaTerreno,
                        AreaConstruida = obra.AreaConstruida,
                        AreaReformada = obra.AreaReformada,
                        TipoImovel = dbContext.TiposImoveis.SingleOrDefault(t => t.Id == obra.IdTipoImovel)?.Nome,

                        StatusObra = BuscarStatusObras(obra.IdsListaStatusObra),
                        Fase = BuscarFasesObra(obra.Id),

                        TrabalhadoresTecnicos = BuscarTrabalhadoresTecnicos(obra.OidsProfissionaisTecnicos),
                        LojasCompras = BuscarLojasCompras(obra.Id),
                        PerdasVendas = BuscarPerdasVendas(obra.Id),

                        Observacao = obra.Observacao
                    });
                });



                // The status of the piped result alone decides between this 400 and the download.
                if (resultadoGeracao.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultadoGeracao.Erro);
                }

                // PDF bytes go out as application/pdf, named with the file-name part of the
                // generated path.
                return File(resultadoGeracao.Resultado!.BytesRelatorio, "application/pdf", Path.GetFileName(resultadoGeracao.Resultado.EnderecoArquivoDocGerado));
            });

            // Same start, await and Result sequence as in Salvar.
            task.Start();

            await task;
            return task.Result;
        }

        /// <summary>
        /// POST api/Obras/RelatorioVendaAcompanhamentoObra searches sales linked to obras using the
        /// body's filters. It logs the rows, computes totals and returns a Word report.
        /// </summary>
        [HttpPost("RelatorioVendaAcompanhamentoObra")]
        public async Task<IActionResult> GeraRelatorioVendaAcompanhamentoObra([FromBody] BuscarVendaAcompanhamentoObraInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var tarefa = new Task<IActionResult>(() =>
            {
                // A null user oid becomes 0 here, overwriting any OidUsuario sent in the body.
                filtros.OidUsuario = usuario.OidUsuario ?? 0;

                // The search result is piped into report generation. The status check after the
                // chain handles whatever PipeResultado returns.
                var resultado = new BuscarVendaAcompanhamentoObra().Executar(
                    filtros,
                    dbContext)

                    .PipeResultado(listBuscaVendaAcompanhamentoObra =>
                    {
                        // Same company lookup and fallback as the per-obra reports. Here it is
                        // called only for the company name.
                        var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
                        {
                            var resultado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                            if (resultado.Status != StatusOperacao.SUCESSO)
                            {
                                return new ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
                            }
                            return resultado.Resultado;
                        }).Memoize();

                        // Counts result entries whose IdObra is greater than 0. It counts entries,
                        // not distinct obras, so two entries for the same obra count as two.
                        Func<List<BuscarVendaAcompanhamentoObraOutput>, int> BuscaQuantidadeObra = listPedidos =>
                        {
                            return listPedidos.Where(p => p.IdObra > 0).Count();
                        };

                        // Debug logging writes each result and each of its items through their
                        // string form. The PDF variant does no such logging.
                        var log = new Enterprise.Logging.Log("Controller_RelatorioVendaAcompanhamentoObra");

                        listBuscaVendaAcompanhamentoObra.Resultado.ForEach(p =>
                        {
                            log.Debug($"Resultado: {p}");
                            p.Itens.ForEach(i =>
                            {
                                log.Debug($"Itens: {i}");
                            });
                        });

                        // TotalVendas sums TotalPedidoDecimal over all entries, including those
                        // without an obra. ValorMedioPorObra sums only entries with IdObra above 0
                        // and divides by their count, giving 0 when there are none, so the decimal
                        // division never divides by zero. Example: totals 100 and 50 on obras plus
                        // 30 without one give TotalVendas 180, QuantidadeObras 2 and
                        // ValorMedioPorObra 75.
                        return new GerarRelatorioVendaAcompanhamentoObra().Executar(new GerarRelatorioVendaAcompanhamentoObraInput
                        {
                            Modelo = filtros.Modelo,
                            Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                            NomeUsuario = usuario.Nome,
                            DataInicial = filtros.DataInicial,
                            DataFinal = filtros.DataFinal,
                            DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                            VendasAcompanhamentoObra = listBuscaVendaAcompanhamentoObra.Resultado,

                            TotalVendas = ((decimal?)listBuscaVendaAcompanhamentoObra.Resultado.Sum(p => p.TotalPedidoDecimal))._(2),
                            QuantidadeObras = BuscaQuantidadeObra(listBuscaVendaAcompanhamentoObra.Resultado),
                            ValorMedioPorObra = ((decimal?)(BuscaQuantidadeObra(listBuscaVendaAcompanhamentoObra.Resultado) == 0
                                                ? 0
                                                : listBuscaVendaAcompanhamentoObra.Resultado.Where(p => p.IdObra > 0).Sum(p => p.TotalPedidoDecimal) / BuscaQuantidadeObra(listBuscaVendaAcompanhamentoObra.Resultado)
                                            ))._(2),
                        });
                    });

                // Any status other than SUCESSO from the chained result becomes 400 with its Erro.
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                // Word download named after the file-name part of the generated path.
                return File(resultado.Resultado!.BytesRelatorio, "application/msword", Path.GetFileName(resultado.Resultado.EnderecoArquivoDocGerado));
            });

            // Same start, await and Result sequence as in Salvar.
            tarefa.Start();

            await tarefa;
            return tarefa.Result;
        }

        /// <summary>
        /// POST api/Obras/RelatorioVendaAcompanhamentoObraPDF repeats the Word sales report with
        /// the same totals and fallbacks, but without the debug logging. It returns a PDF from
        /// GerarRelatorioVendaAcompanhamentoObraPDF.
        /// </summary>
        [HttpPost("RelatorioVendaAcompanhamentoObraPDF")]
        public async Task<IActionResult> GeraRelatorioVendaAcompanhamentoObraPDF([FromBody] BuscarVendaAcompanhamentoObraInput filtros, [FromServices] UsuarioLogado usuario)
        {
            var tarefa = new Task<IActionResult>(() =>
            {
                // Same defaulting of a null user oid to 0 as the Word variant.
                filtros.OidUsuario = usuario.OidUsuario ?? 0;

                var resultado = new BuscarVendaAcompanhamentoObra().Executar(
                    filtros,
                    dbContext)

                    .PipeResultado(listBuscaVendaAcompanhamentoObra =>
                    {
                        var obterEmpresaUsuarioLogado = new MemoizeNoArguments<ObterEmpresaUsuarioLogadoOutput>(() =>
                        {
                            var resultado = new ObterEmpresaUsuarioLogado().Executar(usuario.OidUsuario, dbContext);
                            if (resultado.Status != StatusOperacao.SUCESSO)
                            {
                                return new ObterEmpresaUsuarioLogadoOutput { NomeEmpresa = "", OidFilialPadraoUsuario = 0 };
                            }
                            return resultado.Resultado;
                        }).Memoize();

                        // Same counting rule: entries with IdObra above 0, duplicates of one obra
                        // included.
                        Func<List<BuscarVendaAcompanhamentoObraOutput>, int> BuscaQuantidadeObra = listPedidos =>
                        {
                            return listPedidos.Where(p => p.IdObra > 0).Count();
                        };

                        // Input is built exactly as in the Word sales report, so keep the two in
                        // step when changing totals or averages.
                        return new GerarRelatorioVendaAcompanhamentoObraPDF().Executar(new GerarRelatorioVendaAcompanhamentoObraInput
                        {
                            Modelo = filtros.Modelo,
                            Empresa = obterEmpresaUsuarioLogado().NomeEmpresa,
                            NomeUsuario = usuario.Nome,
                            DataInicial = filtros.DataInicial,
                            DataFinal = filtros.DataFinal,
                            DataAtual = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                            VendasAcompanhamentoObra = listBuscaVendaAcompanhamentoObra.Resultado,

                            TotalVendas = ((decimal?)listBuscaVendaAcompanhamentoObra.Resultado.Sum(p => p.TotalPedidoDecimal))._(2),
                            QuantidadeObras = BuscaQuantidadeObra(listBuscaVendaAcompanhamentoObra.Resultado),
                            ValorMedioPorObra = ((decimal?)(BuscaQuantidadeObra(listBuscaVendaAcompanhamentoObra.Resultado) == 0
                                                ? 0
                                                : listBuscaVendaAcompanhamentoObra.Resultado.Where(p => p.IdObra > 0).Sum(p => p.TotalPedidoDecimal) / BuscaQuantidadeObra(listBuscaVendaAcompanhamentoObra.Resultado)
                                            ))._(2),
                        });
                    });

                // Any failure status in the chained result is returned as 400 with its Erro.
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                // PDF download named after the file-name part of the generated path.
                return File(resultado.Resultado!.BytesRelatorio, "application/pdf", Path.GetFileName(resultado.Resultado.EnderecoArquivoDocGerado));

            });

            // Same start, await and Result sequence as in Salvar.
            tarefa.Start();

            await tarefa;
            return tarefa.Result;
        }


    }
}
