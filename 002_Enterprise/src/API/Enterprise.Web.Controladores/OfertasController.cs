/*
 * Provides the offer (Oferta) REST endpoints under api/Ofertas. Each action is a thin adapter: it
 * fills an input object, hands it to a newly created use-case object and turns the returned
 * ResultadoOperacao into an HTTP response. Write actions copy the caller's user and branch ids,
 * plus the company id for CadastrarOferta, from the injected UsuarioLogado, and pass both the
 * EnterpriseDBContext and the ITransactionContext. Read actions pass only the EnterpriseDBContext.
 * Every action runs its use case synchronously inside a cold Task that is started on the thread
 * pool and awaited, then returns 400 with the error when the status is not SUCESSO, otherwise 200.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.Oferta;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Application.ContextoOferta.Inputs;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// Controller de Ofertas.
    /// </summary>
    [Route("api/[controller]")]
    public class OfertasController : ControllerBase
    {
        /// <summary>
        /// Contexto transacional.
        /// </summary>
        private ITransactionContext transactionContext;
        /// <summary>
        /// Database context shared by every use case this controller creates. The same instance is
        /// passed to each Executar call, together with transactionContext on the write paths.
        /// </summary>
        private EnterpriseDBContext dbContext;
        /// <summary>
        /// Class Use Case para obter dados do usuário via token.
        /// </summary>
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        /// <summary>
        /// Construtor do controller OfertasController.
        /// </summary>
        /// <param name="dbContext">Banco de dados Context.</param>
        /// <param name="transactionContext">TransactionContext</param>
        /// <param name="obterDadosUsuarioPorToken">Class Use Case para obter dados do usuário via token.</param>
        public OfertasController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        /// <summary>
        /// Método para cadastrar as ofertas
        /// </summary>
        [HttpPost]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarOferta([FromBody] CadastrarOfertaInput dados, [FromServices] UsuarioLogado usuario)
        {
            // The Task is created cold, so its delegate does not run until Start schedules it on
            // the default TaskScheduler, which uses the thread pool.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // These assignments overwrite whatever the body held, so any OidUsuario,
                // OidEmpresa or OidFilialUsuario a client sends is replaced by the caller's ids.
                // Each .Value throws InvalidOperationException when that nullable id has no value,
                // and the await below rethrows it.
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.OidEmpresa = usuario.OidEmpresa.Value;
                dados.OidFilialUsuario = usuario.OidFilial.Value;


                // The transaction context is passed through unchanged. The controller opens and
                // commits nothing itself; it only reads the returned Status.
                ResultadoOperacao<DadosOfertaOutput> retorno = new CadastrarOferta().Executar(dados, dbContext,transactionContext);

                // Any status other than SUCESSO, not just ERRO, becomes 400 with retorno.Erro as
                // the response body.
                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            // Start must come before the await. Awaiting a cold task that was never started never
            // completes, so the request would hang.
            task.Start();
            await task;

            // The task has already finished after the await, so Result returns at once without
            // blocking.
            return task.Result;
        }

        /// <summary>
        /// Método para cadastrar as filias habilitadas ou desabilitadas para a oferta
        /// </summary>
        [HttpPost("{oid}/filiais")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarFiliaisOferta(int oid, [FromBody] CadastrarFiliaisOfertaInput dados, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // Unlike CadastrarOferta, no company id is set here, only the user id, the branch
                // id and the offer id from the route.
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.OidFilialUsuario = usuario.OidFilial.Value;
                // The route oid takes precedence over any OidOferta in the body, so the branches
                // are always registered for the offer named in the URL.
                dados.OidOferta = oid;
               

                // This use case receives the transaction context like the other write actions. Its
                // CadastrarFiliaisOfertaOutput is returned whole on success.
                ResultadoOperacao<CadastrarFiliaisOfertaOutput> retorno = new CadastrarFiliaisOferta().Executar(dados, dbContext,transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para cadastrar as formas de pagamento
        /// </summary>
        /// <param name="oid">OidOferta</param>
        /// <param name="dados">Dados do body para cadastrar as formas de pagamento relacionadas a uma oferta.</param>
        /// <param name="usuario">Usuário que está acessando o método.</param>
        [HttpPost("{oid}/formasdepagamento")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarFormasDePagamentoOferta(int oid, [FromBody] CadastrarFormasDePagamentoOfertaInput dados, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                dados.OidUsuario = usuario.OidUsuario.Value;
                dados.OidFilialUsuario = usuario.OidFilial.Value;
                // The route oid replaces the body's OidOferta. For example, POST
                // api/Ofertas/12/formasdepagamento always runs with OidOferta 12, whatever the
                // JSON says.
                dados.OidOferta = oid;
               

                // The payment methods are registered in a single Executar call, which receives the
                // shared DbContext and transaction context.
                ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput> retorno = new CadastrarFormasDePagamentoOferta().Executar(dados, dbContext,transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para cadastrar os tipos de documento de uma forma de pagamento da oferta
        /// </summary>
        /// <param name="oid">OidOferta</param>
        /// <param name="oidFormaDePagamento">OidFormaDePagamento</param>
        /// <param name="filtros">Dados do body para cadastrar os tipos de documento da forma de pagamento.</param>
        /// <param name="usuario">Usuário que está acessando o método.</param>
        [HttpPost("{oid}/formasdepagamento/{oidFormaDePagamento}/tiposdedocumento")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarTiposDocumentosPagamentoOferta(int oid, int oidFormaDePagamento, [FromBody] CadastrarTipoDocumentoFormaPagamentoOfertaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // This input is named filtros but it carries data to register. The caller ids are
                // stamped on it in the same way as the other POST bodies.
                filtros.OidUsuario = usuario.OidUsuario.Value;
                filtros.OidFilialUsuario = usuario.OidFilial.Value;
                filtros.OidOferta = oid;
                // Both route ids are copied in. For example, POST
                // api/Ofertas/7/formasdepagamento/3/tiposdedocumento executes with OidOferta 7 and
                // OidFormaDePagamento 3, even if the body names other ids.
                filtros.OidFormaDePagamento = oidFormaDePagamento;


                // On success the body is a ListaFormaPagamentoOutput, the same output type that
                // BucarFormaPagamentoOfertas returns for reads.
                ResultadoOperacao<ListaFormaPagamentoOutput> retorno = new CadastrarTipoDocumentoFormaPagamentoOferta().Executar(filtros, dbContext, transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para cadastrar os clientes na oferta
        /// </summary>
        /// <param name="oid">Código Oferta</param>
        /// <param name="filtros">Filtro para cadastrar o cliente na oferta</param>
        /// <param name="usuario">Serviço do Usuario Logado</param>
        /// <returns>Retorna os clientes da oferta</returns>
        [HttpPost("{oid}/clientes")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarClientesOferta(int oid, [FromBody] CadastroClienteOfertaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                filtros.OidUsuario = usuario.OidUsuario.Value;
                filtros.OidFilialUsuario = usuario.OidFilial.Value;
                // The offer id comes only from the route, so one request can register clients for
                // a single offer.
                filtros.OidOferta = oid;


                // On success this returns ListaPromocaoClienteOutput, the same type that
                // BuscarClientesOferta returns.
                ResultadoOperacao<ListaPromocaoClienteOutput> retorno = new CadastroClienteOferta().Executar(filtros, dbContext,transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para cadastrar os produtos na oferta
        /// </summary>
        /// <param name="oid">Código Oferta</param>
        /// <param name="filtros">Produtos a cadastrar na oferta</param>
        /// <param name="usuario">Serviço do Usuario Logado</param>
        [HttpPost("{oid}/produtos")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarProdutosOferta(int oid, [FromBody] List<CadastrarProdutosOfertaInput> filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // An empty array is rejected here, before any id is read from usuario and before
                // any use case runs.
                if (filtros.Count == 0)
                {
                    // The ResultadoOperacao<bool> only packages the fixed code E000A and its
                    // message. The code and the ERRO status are never sent to the client.
                    var errorMessageTreasury = new ResultadoOperacao<bool>
                    {
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = "Nenhum produto informado.",
                        },
                        Status = StatusOperacao.ERRO,
                    };
                    // Only Mensagem is returned, so this 400 carries plain text. Failures reported
                    // later by the use case carry the whole error object instead.
                    return BadRequest(errorMessageTreasury.Erro.Mensagem);
                }

                // Every item receives the same user id, branch id and route offer id, so all
                // products in one request are attached to the same offer.
                filtros.ForEach(x =>
                {
                    x.OidUsuario = usuario.OidUsuario.Value;
                    x.OidFilialUsuario = usuario.OidFilial.Value;
                    x.OidOferta = oid;
                });

                // The whole list goes to a single Executar call, unlike the other POST actions,
                // which pass one input object.
                ResultadoOperacao<CadastrarProdutosOfertaOutput> retorno = new CadastrarProdutosOferta().Executar(filtros, dbContext, transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }


        /// <summary>
        /// Método para buscar as informações das ofertas 
        /// </summary>
        [HttpGet("{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarOfertas(int oid, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The lookup uses only the route oid and the DbContext. No transaction context is
                // passed to read actions.
                ResultadoOperacao<DadosOfertaOutput> retorno = new BuscarOferta().Executar(oid, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para buscar as filiais das ofertas 
        /// </summary>
        [HttpGet("{oid}/filiais")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarFiliaisOfertas(int oid, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // On success this returns BucarFiliaisOfertaOutput, the read counterpart of the
                // branches registered by CadastrarFiliaisOferta.
                ResultadoOperacao<BucarFiliaisOfertaOutput> retorno = new BuscarFiliaisOferta().Executar(oid, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para buscar a forma de pagamento da oferta
        /// </summary>
        /// <param name="oid">OidOferta</param>
        [HttpGet("{oid}/formadepagamento")]
        [ModelStateValidate]
        public async Task<IActionResult> BucarFormaPagamentoOfertas(int oid, [FromServices] UsuarioLogado usuario)
        {
            // The read path segment is formadepagamento (singular). The POST uses
            // formasdepagamento and the DELETE uses formaPagamento, so clients must use each
            // segment exactly as written.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The result is the list of payment methods for the offer, looked up by oid alone.
                ResultadoOperacao<ListaFormaPagamentoOutput> retorno = new BuscarFormaPagamentoOferta().Executar(oid, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para buscar os clientes da oferta
        /// </summary>
        [HttpGet("{oid}/clientes")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarClientesOfertas(int oid, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The clients are looked up by the offer id alone and returned as
                // ListaPromocaoClienteOutput.
                ResultadoOperacao<ListaPromocaoClienteOutput> retorno = new BuscarClientesOferta().Executar(oid, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para buscar os produtos da oferta
        /// </summary>
        [HttpGet("{oid}/produtos")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarProdutosOfertas(int oid, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // On success the whole BuscarProdutosOfertaOutput is serialized as the body.
                ResultadoOperacao<BuscarProdutosOfertaOutput> retorno = new BuscarProdutosOferta().Executar(oid, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para buscar as informações da Oferta 
        /// </summary>
        [HttpGet("listar")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarLista(ListarOfertasInput filtros, [FromServices] UsuarioLogado usuario)
        {
            // The literal segment listar takes precedence over the {oid} template of
            // BuscarOfertas, so GET api/Ofertas/listar reaches this action. filtros has no
            // FromBody, so its values come from the request's query string or route values.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The result is a list of Enterprise.Models.Promocao entities, serialized as
                // returned rather than mapped to an output type.
                ResultadoOperacao<List<Enterprise.Models.Promocao>> retorno = new ListarOfertas().Executar(filtros, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para buscar as informações da Oferta 
        /// </summary>
        [HttpPost("listargrupo")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarListaGrupoOfertas([FromBody] GrupoDeOfertasInput filtros, [FromServices] UsuarioLogado usuario)
        {
            // Although this is a query, it uses POST and reads its filters from the JSON body.
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<ListarGrupoDeOfertasOutput> retorno = new ListarGrupoDeOfertas().Executar(filtros, dbContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    // Only the ListaGrupoDeOfertas property is sent on success, not the whole
                    // ListarGrupoDeOfertasOutput.
                    return Ok(retorno.Resultado.ListaGrupoDeOfertas);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }


        /// <summary>
        /// Método responsável por Deletar uma Oferta
        /// </summary>
        [HttpDelete("{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> DeletarOfertas(int oid,[FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The input is built entirely from the route and the caller, so DELETE requests
                // read no body.
                ResultadoOperacao<GenericDeletarOutput> retorno = new DeletarOferta().Executar(new DeletarOfertaInput()
                {
                    OidOferta = oid,
                    OidUsuario = usuario.OidUsuario.Value,
                    OidFilialUsuario = usuario.OidFilial.Value,
                }, dbContext, transactionContext);


                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    // Only the Excluido flag of GenericDeletarOutput is returned. Every delete
                    // action in this controller answers the same way.
                    return Ok(retorno.Resultado.Excluido);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método responsável por Deletar as Filiais habilitadas ou desabilitadas da Oferta
        /// </summary>
        [HttpDelete("{oid}/filiais/{Codigo}")]
        [ModelStateValidate]
        public async Task<IActionResult> DeletarFiliaisOfertas(int oid, string Codigo, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // Here Codigo is a string and goes into CodigoFilial. The payment-method and
                // client deletes take an int id instead.
                ResultadoOperacao<GenericDeletarOutput> retorno = new DeletarFiliaisOferta().Executar(new DeletarFiliaisOfertaInput()
                {
                    OidOferta = oid,
                    OidUsuario = usuario.OidUsuario.Value,
                    CodigoFilial = Codigo,
                    OidFilialUsuario = usuario.OidFilial.Value,
                }, dbContext, transactionContext);


                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado.Excluido);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método responsável por Deletar as Formas de Pagamento da Oferta
        /// </summary>
        /// <param name="oid">OidOferta</param>
        /// <param name="Codigo">OidFormaPagamentoDoCliente</param>
        [HttpDelete("{oid}/formaPagamento/{Codigo}")]
        [ModelStateValidate]
        public async Task<IActionResult> DeletarFormaPagamentoOfertas(int oid, int Codigo, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // Codigo is stored as OidFormaPagamento. The offer id and the caller ids complete
                // the input for the transactional delete.
                ResultadoOperacao<GenericDeletarOutput> retorno = new DeletarFormaPagamentoOferta().Executar(new DeletarFormaPagamentoOfertaInput()
                {
                    OidOferta = oid,
                    OidUsuario = usuario.OidUsuario.Value,
                    OidFormaPagamento = Codigo,
                    OidFilialUsuario = usuario.OidFilial.Value,
                }, dbContext, transactionContext);


                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado.Excluido);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para deletar os clientes da oferta
        /// </summary>
        [HttpDelete("{oid}/clientes/{Codigo}")]
        [ModelStateValidate]
        public async Task<IActionResult> DeletarClienteOfertas(int oid, int Codigo, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // The route Codigo is an int client id, stored in OidCliente.
                ResultadoOperacao<GenericDeletarOutput> retorno = new DeletarClienteOferta().Executar(new DeletarClienteOfertaInput()
                {
                    OidOferta = oid,
                    OidUsuario = usuario.OidUsuario.Value,
                    OidCliente = Codigo,
                    OidFilialUsuario = usuario.OidFilial.Value,
                }, dbContext, transactionContext);


                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado.Excluido);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método para deletar os produtos da oferta
        /// </summary>
        [HttpDelete("{oid}/produtos/{Codigo}")]
        [ModelStateValidate]
        public async Task<IActionResult> DeletarProdutoOfertas(int oid, string Codigo, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // Products are identified by the string CodigoProduto, the same key that
                // AlterarProduto uses.
                ResultadoOperacao<GenericDeletarOutput> retorno = new DeletarProdutoOferta().Executar(new DeletarProdutoOfertaInput()
                {
                    OidOferta = oid,
                    OidUsuario = usuario.OidUsuario.Value,                    
                    CodigoProduto = Codigo,
                    OidFilialUsuario = usuario.OidFilial.Value,
                }, dbContext, transactionContext);


                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado.Excluido);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }

        /// <summary>
        /// Método responsável por Alterar a Oferta
        /// </summary>
        /// <param name="oid">OidOferta</param>
        /// <param name="filtros">Dados do Body para alteração da Oferta</param>
        /// <param name="usuario">Usuario Logado</param>
        [HttpPatch("{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> Alterar(int oid, [FromBody] AtualizarOfertaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                // This PATCH copies the route oid and the caller ids into the body object before
                // AtualizarOferta runs, overriding any values the client sent.
                filtros.OidOferta = oid;
                filtros.OidUsuario = usuario.OidUsuario.Value;
                filtros.OidFilialUsuario = usuario.OidFilial.Value;

                // On success it returns a DadosOfertaOutput, the same type as CadastrarOferta and
                // BuscarOfertas.
                ResultadoOperacao<DadosOfertaOutput> retorno = new AtualizarOferta().Executar(filtros, dbContext, transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }
        /// <summary>
        /// Método responsável por Alterar o Produto da Oferta
        /// </summary>
        /// <param name="oid">OidOferta</param>
        /// <param name="Codigo">Codigo do Produto na Oferta</param>
        /// <param name="filtros">Dados do Body</param>
        /// <param name="usuario">Usuario Logado</param>
        [HttpPatch("{oid}/produtos/{Codigo}")]
        [ModelStateValidate]
        public async Task<IActionResult> AlterarProduto(int oid, string Codigo, [FromBody] AtualizarProdutoOfertaInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                filtros.OidOferta = oid;

                // The product code comes from the route as a string, which replaces any
                // CodigoProduto in the body.
                filtros.CodigoProduto = Codigo;
               
                filtros.OidUsuario = usuario.OidUsuario.Value;
                filtros.OidFilialUsuario = usuario.OidFilial.Value;



                // AtualizarProdutoOferta receives the transaction context. Its
                // AtualizarProdutoOfertaOutput is returned whole on success.
                ResultadoOperacao<AtualizarProdutoOfertaOutput> retorno = new AtualizarProdutoOferta().Executar(filtros, dbContext, transactionContext);

                if (retorno.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(retorno.Erro);
                }
                else
                {
                    return Ok(retorno.Resultado);
                }
            }
            );

            task.Start();
            await task;

            return task.Result;
        }
    }
}
