/*
 * Exposes the inter-company HTTP API: configuration, open titles, settlement of payables and
 * receivables, lookups by business segment, origin documents and scheduling records. Each action
 * builds a use-case object, calls its Executar with the request data, the logged-in user and the
 * shared database context (plus the transaction context for writes and scheduling), and turns the
 * returned operation into a response. An operation carries Status, Erro and Resultado. A
 * non-success status becomes 400 with Erro, and several lookups turn a successful but empty result
 * into 404. Every use-case call runs inside a manually started task that the action then awaits.
 */
using Enterprise.UseCases.InterCompany;
using Enterprise.UseCases.InterCompany.Contratos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System;
using Enterprise.DB.Utils;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Pessoa;
using Enterprise.UseCases.PessoaBancaria;
using Enterprise.UseCases.Categoria;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Comum;
using Enterprise.UseCases.Financeiro.Receber;
using Enterprise.UseCases.Financeiro.Pagar;

namespace Enterprise.Web.Controllers
{
    /// <summary>
    /// Every route below sits under api/InterCompany. The database context and transaction context
    /// handed to the base class are the ones each action passes on to its use cases.
    /// </summary>
    [Route("api/[controller]")]
    public class InterCompanyController : BaseControllerMU
    {
        /// <summary>
        /// The transaction context is optional and defaults to null, so actions that forward
        /// _transactionContext may pass null to the use case when none is supplied.
        /// </summary>
        public InterCompanyController(EnterpriseDBContext dbContext, ITransactionContext transactionContext = null) : base(dbContext, transactionContext) { }

        /// <summary>
        /// Returns the inter-company configuration. The logged-in user is bound but not passed to
        /// the lookup, which receives only the database context.
        /// </summary>
        [HttpGet("configuracao")]
        public async Task<IActionResult> Listar([FromServices] UsuarioLogado usuario)
        {
            // The work goes into a cold task so it runs off the request thread once Start
            // schedules it. Awaiting it rethrows any exception from the use case, and Result is
            // read only after the await, so it never blocks.
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new BuscarConfiguracaoInterCompany().Executar(_dbContext);
                // Comparing Status to SUCESSO and testing `is false` is a plain negation: any
                // status other than SUCESSO, whatever its value, returns 400 with the operation's
                // error.
                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Creates the configuration. It shares the use case with the PATCH action, and the
        /// Operacao flag written into the input is what tells the two apart.
        /// </summary>
        [HttpPost("configuracao")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarConfiguracao([FromBody] ConfiguracaoInterCompanyInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                // The client's Operacao value is always overwritten here, so a POST is treated as
                // an insert even if the body says otherwise.
                filtros.Operacao = Operacao.INCLUSAO;
                var operacao = new AtualizarCadastrarConfiguracaoInterCompany().Executar(filtros, usuario, _dbContext, _transactionContext);
                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }
        /// <summary>
        /// Updates the configuration through the same use case as the POST, inside the same
        /// transaction context.
        /// </summary>
        [HttpPatch("configuracao")]
        [ModelStateValidate]
        public async Task<IActionResult> AtualizarConfiguracao([FromBody] ConfiguracaoInterCompanyInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                // Forcing ATUALIZACAO here is the only difference from the POST path. Removing it
                // would let the body's value choose between insert and update.
                filtros.Operacao = Operacao.ATUALIZACAO;
                var operacao = new AtualizarCadastrarConfiguracaoInterCompany().Executar(filtros, usuario, _dbContext, _transactionContext);
                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Settles a batch of payable and receivable titles in one call. Unlike the configuration
        /// writes, no transaction context is passed, only the database context.
        /// </summary>
        [HttpPost("BaixarContasAPagarEReceber")]
        [ModelStateValidate]
        public async Task<IActionResult> BaixarContasAPagarEReceber([FromBody] TitulosBaixarContasAPagarEReceberIntercompanyInput dados, [FromServices] UsuarioLogado usuario)
        {
            // This explicit check returns the model-state errors as a 400 before any task is
            // created, so the use case never sees an invalid body.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new BaixarContasAPagarEReceberIntercompany().Executar(dados, usuario, _dbContext);
                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Lists open titles matching the filters in the body. It uses POST because the filters
        /// travel as a JSON body.
        /// </summary>
        [HttpPost("TitulosEmAberto")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterTitulosEmAberto([FromBody] ObterTitulosEmAbertoIntercompanyInput filtros, [FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new ObterTitulosEmAbertoIntercompany().Executar(filtros, usuario, _dbContext);

                // The 404 applies only when the operation succeeded and both Resultado and
                // Entities are non-null with zero items. A success with a null Entities still
                // reaches the next check and returns 200 with that result.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado != null && operacao.Resultado.Entities != null)
                {
                    if (operacao.Resultado.Entities?.Count == 0)
                    {
                        return NotFound("Nenhum registro encontrado");
                    }
                }

                // The whole Resultado is returned, not just Entities, so paging or count fields on
                // it reach the client.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Lists the receiving locations for a business segment taken from the query string.
        /// </summary>
        [HttpGet("LocaisDeRecebimento")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterLocaisDeRecebimento(SegmentoAtuacao segmentoAtuacao, [FromServices] UsuarioLogado usuario)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // An enum parameter can bind from any integer. A request with segmentoAtuacao=3 passes
            // binding but fails IsDefined here, so it gets this 400 before any database work.
            if (!Enum.IsDefined(typeof(SegmentoAtuacao), segmentoAtuacao))
            {
                return BadRequest("Segmento de atuação inválido. use 1 para Atacado ou 2 para Varejo");
            }
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new ListarLocaisDeRecebimentoIntercompany().Executar(segmentoAtuacao, usuario, _dbContext);

                // Once the status is success, LocalDeRecebimento is read without a null check, so
                // the use case must return a non-null Resultado and list. An empty list becomes
                // 404.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.LocalDeRecebimento.Count == 0)
                {
                    return NotFound("Nenhum registro encontrado");
                }

                // Only the list is serialized, not the wrapping result object.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado.LocalDeRecebimento);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Lists the settlement document types (categories) for a segment, with the same segment
        /// validation as the receiving-locations action.
        /// </summary>
        [HttpGet("TipoDeDocumentoDeBaixa")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterTipoDeDocumentoDeBaixaIntercompany(SegmentoAtuacao segmentoAtuacao, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (!Enum.IsDefined(typeof(SegmentoAtuacao), segmentoAtuacao))
            {
                return BadRequest("Segmento de atuação inválido. use 1 para Atacado ou 2 para Varejo");
            }
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new ObterTipoDeDocumentoDeBaixaIntercompany().Executar(segmentoAtuacao, usuarioLogado, _dbContext);

                // A successful empty list becomes 404, and a successful non-empty list becomes 200
                // with just Categorias.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.Categorias.Count == 0)
                {
                    return NotFound("Nenhum registro encontrado.");
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.Categorias.Count > 0)
                {
                    return Ok(operacao.Resultado.Categorias);
                }

                // Reached only when the status is not success, because for a success the two
                // checks above cover counts of zero and above.
                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Fetches one payable by its integer id. Any outcome that is not SUCESSO, including a
        /// missing record if the use case reports it that way, becomes 400 rather than 404.
        /// </summary>
        [HttpGet("ContasAPagar/{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterContaPagarIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new ObterContaPagarIntercompany().Executar(oid, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// The receivable counterpart of the payable lookup, with the same 400-on-failure rule.
        /// </summary>
        [HttpGet("ContasAReceber/{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterContaReceberIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new ObterContaReceberIntercompany().Executar(oid, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Lists the branches of the current company that the user may use within the given
        /// segment.
        /// </summary>
        [HttpGet("FiliaisAutorizadasEmpresaCorrente")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterFiliaisAutorizadasEmpresaCorrente(SegmentoAtuacao segmentoAtuacao, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (!Enum.IsDefined(typeof(SegmentoAtuacao), segmentoAtuacao))
            {
                return BadRequest("Segmento de atuação inválido. use 1 para Atacado ou 2 para Varejo");
            }
            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new ObterFiliaisAutorizadasEmpresaCorrenteIntercompany().Executar(segmentoAtuacao, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                {
                    // With Filiais null, `Filiais?.Count == 0` is false, so a null list does not
                    // produce a 404 here.
                    if (operacao.Resultado.Filiais?.Count == 0)
                    {
                        return NotFound("Nenhum registro encontrado.");
                    }
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                {
                    // With Filiais null, `null > 0` is also false. A successful operation with a
                    // null Filiais therefore falls through both checks and returns 400 with Erro.
                    if (operacao.Resultado.Filiais?.Count > 0)
                    {
                        return Ok(operacao.Resultado.Filiais);
                    }
                }

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Settles a single receivable through the shared settlement input.
        /// </summary>
        [HttpPost("ContasAReceber/Baixa")]
        [ModelStateValidate]
        public async Task<IActionResult> BaixarContaReceberIntercompany([FromBody] BaixaInput dados, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                // These four fields are always set on the server, so whatever the client sent for
                // type, inter-company flag, user or origin is replaced before the use case reads
                // them.
                dados.Tipo = ClassesMasterEn.ContaAReceber;
                dados.Intercompany = true;
                dados.Usuario = usuarioLogado;
                dados.Origem = OrigemBaixa.Intercompany;

                // The user goes in twice, once inside dados.Usuario and once as an argument, so
                // both stay the same object for this request.
                var operacao = new BaixarContaReceberIntercompany().Executar(dados, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Settles a single payable and mirrors the receivable action, except that Tipo is
        /// ContaAPagar.
        /// </summary>
        [HttpPost("ContasAPagar/Baixa")]
        [ModelStateValidate]
        public async Task<IActionResult> BaixarContaPagarIntercompany([FromBody] BaixaInput dados, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                // Tipo decides which side is settled. Marking the input as inter-company and
                // setting its origin likewise happen here, not on the client.
                dados.Tipo = ClassesMasterEn.ContaAPagar;
                dados.Intercompany = true;
                dados.Usuario = usuarioLogado;
                dados.Origem = OrigemBaixa.Intercompany;

                var operacao = new BaixarContaPagarIntercompany().Executar(dados, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is false)
                    return BadRequest(operacao.Erro);
                return Ok(operacao.Resultado);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Fetches a payable origin document by id. The segment is always Varejo here, and the
        /// receivable side is always Atacado.
        /// </summary>
        [HttpGet("DocumentosOrigemAPagar/{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterDocumentosOrigemAPagarIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new BuscarDocumentoDeOrigemPagarIntercompany().Executar(SegmentoAtuacao.Varejo, oid, usuarioLogado, _dbContext);

                // A successful empty list gives a 404 with no body.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.DocumentoDeOrigemPagar.Count == 0)
                {
                    return NotFound();
                }

                // Only a count of exactly one returns 200, with that single element. A successful
                // result with two or more documents matches neither check and falls to the 400
                // below.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.DocumentoDeOrigemPagar.Count == 1)
                {
                    return Ok(operacao.Resultado.DocumentoDeOrigemPagar[0]);
                }

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Lists the payables generated from an origin document. It shares its use case with the
        /// receivable route, and the segment argument decides the side.
        /// </summary>
        [HttpGet("DocumentosOrigemAPagar/{oid}/contasAPagar")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterContaPagarDoDocumentosOrigemIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new ObterContasDoDocumentosOrigemIntercompany().Executar(SegmentoAtuacao.Varejo, oid, usuarioLogado, _dbContext);

                // As with open titles, the 404 needs a non-null Resultado and Contas with zero
                // items. A success with a null Contas still returns 200, and that body is null.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado != null && operacao.Resultado.Contas != null)
                {
                    if (operacao.Resultado.Contas?.Count == 0)
                    {
                        return NotFound("Nenhum registro encontrado");
                    }
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado.Contas);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Returns invoice details for a payable origin document. The details use case is shared
        /// with the receivable route and is told apart only by the segment.
        /// </summary>
        [HttpGet("DocumentosOrigemAPagar/{oid}/detalhes")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigemPagarIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigemIntercompany().Executar(SegmentoAtuacao.Varejo, oid, usuarioLogado, _dbContext);

                // Here "not found" means a success with a null Resultado, not an empty collection.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado is null)
                {
                    return NotFound("Nenhum registro encontrado");
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Fetches a receivable origin document by id, fixed to the Atacado segment, with the same
        /// 0 → 404, 1 → 200, other → 400 rule as the payable version.
        /// </summary>
        [HttpGet("DocumentosOrigemAReceber/{oid}")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterDocumentosOrigemAReceberIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new BuscarDocumentoDeOrigemReceberIntercompany().Executar(SegmentoAtuacao.Atacado, oid, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.DocumentoDeOrigemReceber.Count == 0)
                {
                    return NotFound();
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.DocumentoDeOrigemReceber.Count == 1)
                {
                    return Ok(operacao.Resultado.DocumentoDeOrigemReceber[0]);
                }

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Lists receivables from an origin document. It is the Atacado mirror of the contasAPagar
        /// route and follows the same null and empty handling.
        /// </summary>
        [HttpGet("DocumentosOrigemAReceber/{oid}/contasAReceber")]
        [ModelStateValidate]
        public async Task<IActionResult> ObterContaReceberDoDocumentosOrigemIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new ObterContasDoDocumentosOrigemIntercompany().Executar(SegmentoAtuacao.Atacado, oid, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado != null && operacao.Resultado.Contas != null)
                {
                    if (operacao.Resultado.Contas?.Count == 0)
                    {
                        return NotFound("Nenhum registro encontrado");
                    }
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado.Contas);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Returns invoice details for a receivable origin document, using the Atacado segment.
        /// </summary>
        [HttpGet("DocumentosOrigemAReceber/{oid}/detalhes")]
        [ModelStateValidate]
        public async Task<IActionResult> BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigemReceberIntercompany(int oid, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {

                var operacao = new BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigemIntercompany().Executar(SegmentoAtuacao.Atacado, oid, usuarioLogado, _dbContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado is null)
                {
                    return NotFound("Nenhum registro encontrado");
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Creates a scheduling record from the body, inside the transaction context, and returns
        /// the use case's result on success.
        /// </summary>
        [HttpPost("Agendamento")]
        [ModelStateValidate]
        public async Task<IActionResult> CadastrarAgendamentoInterCompany([FromBody] CadastrarAgendamentoInterCompanyInput dados, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new CadastrarAgendamentoInterCompany().Executar(dados, usuarioLogado, _dbContext, _transactionContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

        /// <summary>
        /// Updates the response data of one scheduling record named in the route. The use case gets
        /// no user, only the input, the database context and the transaction context.
        /// </summary>
        [HttpPatch("Agendamento/{uid}")]
        [ModelStateValidate]
        public async Task<IActionResult> AtualizarRetornoRequisicaoInterCompanyInput(string uid, [FromBody] AtualizarRetornoRequisicaoInterCompanyInput dados, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                // The route segment is parsed inside the task, so a uid that is not a valid GUID
                // throws FormatException. The await rethrows it instead of this code returning a
                // 400.
                dados.Uid = Guid.Parse(uid);

                var operacao = new AtualizarRetornoRequisicaoInterCompany().Executar(dados, _dbContext, _transactionContext);

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }


        /// <summary>
        /// Lists scheduling records that match the body filters, within the transaction context.
        /// </summary>
        [HttpPost("Agendamento/listar")]
        [ModelStateValidate]
        public async Task<IActionResult> ListarAgendamentosInterCompany([FromBody] ListarAgendamentoInterCompanyInput dados, [FromServices] UsuarioLogado usuarioLogado)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Task<IActionResult> retorno = new Task<IActionResult>(() =>
            {
                var operacao = new ListarAgendamentoInterCompany().Executar(dados, usuarioLogado, _dbContext, _transactionContext);

                // Emptiness is judged by RowsCount, not by a collection length, so a success with
                // RowsCount 0 returns 404. Any other success returns the full result object.
                if ((operacao.Status == StatusOperacao.SUCESSO) is true && operacao.Resultado.RowsCount == 0)
                {
                    return NotFound("Nenhum registro encontrado");
                }

                if ((operacao.Status == StatusOperacao.SUCESSO) is true)
                    return Ok(operacao.Resultado);

                return BadRequest(operacao.Erro);
            });
            retorno.Start();
            await retorno;
            return retorno.Result;
        }

    }
}
