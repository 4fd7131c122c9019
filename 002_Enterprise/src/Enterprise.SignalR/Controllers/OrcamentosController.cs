/*
 * Groups the HTTP endpoints under api/Orcamentos that act on one order number: volume
 * characteristics, splitting an order item, product lot reservations, WhatsApp send status, and
 * marking or releasing an order as in use for checking on the collector. Every action follows the
 * same path. It takes the user from services, builds a new use case and calls its synchronous
 * Executar inside Task.Run with the order number, input and contexts. A status other than SUCESSO
 * becomes a 400 with Erro, and success becomes a 200 with Resultado.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using Enterprise.UseCases;
using Enterprise.UseCases.CaracteristicaVolume;
using Enterprise.UseCases.CaracteristicaVolume.Contratos;
using Enterprise.UseCases.Coletor;
using Enterprise.UseCases.Coletor.Contratos;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.DesdobrarItemPedido;
using Enterprise.UseCases.DesdobrarItemPedido.Contratos;
using Enterprise.UseCases.LoteProduto;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.StatusEnvioMensagemWhatsapp;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class OrcamentosController : ControllerBase
    {
        /// <summary>
        /// Both contexts arrive through the constructor and are handed to the use cases. The Buscar
        /// actions pass only dbContext, while the others also pass a transaction context.
        /// </summary>
        private ITransactionContext transactionContext { get; set; }
        private EnterpriseDBContext dbContext;
        private IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public OrcamentosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        [HttpPost("{numeroPedido}/CaracteristicaVolume")]
        public async Task<IActionResult> CadastrarCaracteristicaVolume(int numeroPedido, [FromBody] CadastrarAtualizarCaracteristicaVolumeInput dados, [FromServices] UsuarioLogado usuario) =>
            await Task.Run<IActionResult>(() =>
            {


                // OidUsuario.Value throws InvalidOperationException when the injected user has no
                // id, so such a request fails before the use case is called.
                ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> resultado = new CadastrarCaracteristicaVolume().Executar(numeroPedido, dados, usuario.OidUsuario.Value, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

        /// <summary>
        /// Unlike the other actions, this one receives its own database and transaction contexts as
        /// action parameters and hands those to the use case in place of the constructor-injected
        /// fields.
        /// </summary>
        [HttpPost("{numeroPedido}/DesdobrarItemPedido")]
        public async Task<IActionResult> DesdobrarItemPedido(int numeroPedido, [FromBody] DesdobrarItemPedidoInput dados, [FromServices] UsuarioLogado usuario, [FromServices] EnterpriseDBContext dbContext_, [FromServices] ITransactionContext transactionContext_) =>
            await Task.Run<IActionResult>(() =>
            {

                ResultadoOperacao<DesdobrarItemPedidoOutput> resultado = new DesdobrarItemPedido().Executar(numeroPedido, dados, usuario.OidUsuario.Value, dbContext_, transactionContext_);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

        /// <summary>
        /// Takes the same input and returns the same output type as the POST on this route. The
        /// PATCH verb selects AtualizarCaracteristicaVolume where the POST selects
        /// CadastrarCaracteristicaVolume.
        /// </summary>
        [HttpPatch("{numeroPedido}/CaracteristicaVolume")]
        public async Task<IActionResult> AtualizarCaracteristicaVolume(int numeroPedido, [FromBody] CadastrarAtualizarCaracteristicaVolumeInput dados, [FromServices] UsuarioLogado usuario) =>
            await Task.Run<IActionResult>(() =>
            {


                ResultadoOperacao<BuscarCadastrarAtualizarCaracteristicaVolumeOutput> resultado = new AtualizarCaracteristicaVolume().Executar(numeroPedido, dados, usuario.OidUsuario.Value, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });

        [HttpGet("{numeroPedido}/CaracteristicaVolume")]
        public async Task<IActionResult> BuscarCaracteristicaVolume(int numeroPedido, [FromServices] UsuarioLogado usuario) => await Task.Run<IActionResult>(() =>
        {
            // Passes null in the carga position. The overload below passes numeroCarga in that
            // position.
            ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>> resultado = new BuscarCaracteristicaVolume().Executar(numeroPedido, null, usuario.OidUsuario.Value, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });



        /// <summary>
        /// Shares the method name with the action above, and routing tells them apart by the extra
        /// {numeroCarga} segment. For example, GET api/Orcamentos/10/CaracteristicaVolume/2 lands
        /// here with numeroPedido 10 and numeroCarga 2.
        /// </summary>
        [HttpGet("{numeroPedido}/CaracteristicaVolume/{numeroCarga}")]
        public async Task<IActionResult> BuscarCaracteristicaVolume(int numeroPedido, int numeroCarga, [FromServices] UsuarioLogado usuario) => await Task.Run<IActionResult>(() =>
        {
            ResultadoOperacao<List<BuscarCadastrarAtualizarCaracteristicaVolumeOutput>> resultado = new BuscarCaracteristicaVolume().Executar(numeroPedido, numeroCarga, usuario.OidUsuario.Value, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        [HttpPost("{numeroPedido}/ReservaLote")]
        public async Task<IActionResult> Gravar(int numeroPedido, [FromBody] ReservarLotesProdutoInput dados, [FromServices] UsuarioLogado usuario) => await Task.Run<IActionResult>(() =>
        {
            // GetValueOrDefault yields 0 when the user has no id. Unlike the volume actions, this
            // call therefore goes ahead with user 0 and does not throw.
            ResultadoOperacao<List<ReservarLoteProdutoOutput>> resultado = new ReservarLotesProduto().Executar(numeroPedido, dados, usuario.OidUsuario.GetValueOrDefault(), dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        /// <summary>
        /// numeroCarga is nullable and is bound from the query string when present, so it is null
        /// when omitted. Both values go straight to the use case.
        /// </summary>
        [HttpGet("{numeroPedido}/ReservaLote")]
        public async Task<IActionResult> Buscar(int numeroPedido, int? numeroCarga, [FromServices] UsuarioLogado usuario) => await Task.Run<IActionResult>(() =>
        {
            ResultadoOperacao<List<ReservarLoteProdutoOutput>> resultado = new BuscarReservasLotesProduto().Executar(numeroPedido, numeroCarga, dbContext);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        [HttpPost("{numeroPedido}/StatusEnvioMensagemWhatsapp")]
        public async Task<IActionResult> CadastrarStatusEnvioMensagemWhatsapp(int numeroPedido, [FromBody] statusEnvioMensagemWhatsappInput dados, [FromServices] UsuarioLogado usuario) =>
        await Task.Run<IActionResult>(() =>
        {
            StatusEnvioMensagemWhatsapp useCase = new StatusEnvioMensagemWhatsapp();

            // A missing user id becomes 0 through GetValueOrDefault, the same as in the lot
            // reservation action.
            ResultadoOperacao<AdiconarEventoSucessoOutput> resultado = useCase.Executar(numeroPedido, dados, usuario.OidUsuario.GetValueOrDefault(), dbContext, transactionContext);
            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });

        [HttpPost("{numeroPedido}/Carga/{numeroCarga}/SinalizarEmUsoParaConferenciaNoColetor")]
        public async Task<IActionResult> SinalizarOrcamentoEmUsoParaConferenciaNoColetor(int numeroPedido, int numeroCarga, [FromServices] UsuarioLogado usuario)
        {
            // The server's local IP is read from the connection feature on the request thread,
            // before Task.Run, so the delegate only closes over the resulting string. The string
            // is null if the feature or its address is absent.
            string? enderecoIpApiEnterprise = HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpConnectionFeature>()?.LocalIpAddress?.ToString();
            return await Task.Run<IActionResult>(() =>
            {
                // Besides the order and load numbers, the user's id and name and that IP go to the
                // use case together with both contexts.
                ResultadoOperacao<SinalizarOrcamentoEmUsoNoColetorOutput> resultado = new SinalizarOrcamentoEmUsoNoColetor().Executar(numeroPedido, numeroCarga, usuario.OidUsuario.Value, usuario.Nome, enderecoIpApiEnterprise, dbContext, transactionContext);

                if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
        }

        [HttpPost("{numeroPedido}/Carga/{numeroCarga}/LiberarOrcamentoEmUsoNoColetor")]
        public async Task<IActionResult> LibeararOrcamentoEmUsoParaConferenciaNoColetor(int numeroPedido, int numeroCarga, [FromServices] UsuarioLogado usuario) => await Task.Run<IActionResult>(() =>
        {
            // Releasing passes only the order and load numbers and the two contexts to the use
            // case. No user data is passed.
            ResultadoOperacao<LiberarOrcamentoEmUsoNoColetorOutput> resultado = new LiberarOrcamentoEmUsoNoColetor().Executar(numeroPedido, numeroCarga, dbContext, transactionContext);

            if (resultado.Status != StatusOperacao.SUCESSO) return BadRequest(resultado.Erro);

            return Ok(resultado.Resultado);
        });
    }
}
