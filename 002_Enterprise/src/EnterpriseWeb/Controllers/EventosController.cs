/*
 * Accepts event requests over HTTP and hands each one off for later delivery. The invoice endpoint
 * publishes directly to a Kafka topic. The email, WhatsApp and deferred-PIX endpoints run a use
 * case with the request's database and transaction contexts plus a Kafka sender object. Every
 * use-case endpoint builds an unstarted task, starts it, awaits it, and maps the output status to
 * 200 with the result or 400 with the error. The WhatsApp endpoint first reads a per-branch
 * parameter to choose between the API route and the bot route.
 */
using Confluent.Kafka;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Evento;
using static Enterprise.UseCases.Evento.AdicionarEventoMuWhatsappApi;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.PixAPrazo;
using Enterprise.UseCases.MuWhatsapp;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Oids;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Enterprise.UseCases.Contratos;

namespace Enterprise.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class EventosController : ControllerBase
{
    /// <summary>
    /// These are only passed on to the use cases; the controller never queries them itself.
    /// </summary>
    private ITransactionContext transactionContext;
    private EnterpriseDBContext dbContext;

    public EventosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        this.transactionContext = transactionContext;
        this.dbContext = dbContext;
    }

    [Route("notaFiscalVenda/emitida")]
    [HttpPost]
    public async Task<IActionResult> NotaFiscalVendaEmitida([FromBody]DadosNotaFiscal dados, [FromServices]UsuarioLogado usuario)
    {
        // A new producer is built and disposed for each request, pointed at the broker address
        // from the helper. Awaiting ProduceAsync means the 200 is returned only after the broker
        // acknowledges the message, and a delivery failure surfaces as an exception.
        var enderecoServidor = Utils.ObterEnderecoMicroKafka.@_();
        var config = new ProducerConfig { BootstrapServers = enderecoServidor };
        using (var producer = new ProducerBuilder<Null, string>(config).Build())
        {
            // The message has a Null key and a camel-case JSON value such as
            // {"idNota":42,"oidUsuario":5}; a user without an id is written as null.
            await producer.ProduceAsync(
                "NotaFiscalVendaEmitida-Nivel1",
                new Confluent.Kafka.Message<Null, string>
                {
                    Value = JsonSerializer.Serialize(new{
                        idNota = dados.IdNota,
                        oidUsuario = usuario.OidUsuario
                    })
                });
        }
        return Ok();
    }

    [Route("email")]
    [HttpPost]
    public async Task<IActionResult> AdicionarEventoEmail([FromBody]EventoEmailInput dados, [FromServices]UsuarioLogado usuario)
    {
        // Caller-supplied ids are overwritten from the logged-in user. A missing user id becomes 0
        // and a missing company id falls back to 7.
        dados.OidUsuario = usuario.OidUsuario ?? 0;
        dados.OidEmpresa = usuario.OidEmpresa ?? 7;
        // The task is created unstarted and then run with Start. Awaiting it keeps the request
        // open until the use case returns, so reading task.Result afterwards does not block.
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            var output = new AdicionarEventoEmail().Executar(dados, this.dbContext, transactionContext, new RegistrarEnvioEmailMicroKafka());
            if (output.Status != StatusOperacao.SUCESSO)
                return BadRequest(output.Erro);

            return Ok(output.Resultado);
        });
        task.Start();
        await task;
        return task.Result;
    }
    /// <summary>
    /// This action has no Route attribute of its own, so it answers POST on the controller route
    /// itself and takes a whole list of messages in one call.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> AdicionarEventoMuWhatsappApi([FromBody] List<EventoMuWhatsappApiInput> dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            var output = new AdicionarEventoMuWhatsappApi().Executar(dados, usuario.OidUsuario ?? 0, this.dbContext, transactionContext, new RegistrarEnvioWhatsappApiMicroKafka());
            if (output.Status != StatusOperacao.SUCESSO)
                return BadRequest(output.Erro);
            return Ok(output.Resultado);
        });
        task.Start();
        await task;
        return task.Result;
    }

    [Route("whatsapp")]
    [HttpPost]
    public async Task<IActionResult> enviarMensagemWhatsapp([FromBody] EventoWhatsappInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            var obterParametroInput = new ObterParametroInput
            {
                NomeInterno = "METODO_ENVIO_MENSAGEM_WHATSAPP",
                OidItem = usuario.OidFilial ?? 1,
            };
            // The method is read for the user's branch, or branch 1 when the user has none. A
            // missing parameter or value becomes an empty string, which matches neither branch
            // below and ends in error E000C.
            var metodoEnvioMensagens = new ObterParametros().Executar(obterParametroInput, dbContext, true).Resultado?.Valor ?? string.Empty;
            if (metodoEnvioMensagens == Oid.Categoria.TIPO_ENVIO_MENSAGEM_WHATSAPP_API.ToString())
            {
                var input = new EnviarMensagemWhatsappInput
                {
                    Telefone = dados.Telefone,
                    ListaTelefoneCopia = dados.ListaTelefoneCopia,
                    Mensagem = dados.Mensagem,
                    Anexos = dados.Anexos,
                    TipoMensagem = dados.TipoMensagem,
                    IdentificadorTipoMensagem = dados.IdentificadorTipoMensagem
                };
                // Only the fields copied above reach the API send; any other field of dados is
                // dropped on this route.
                var output = new EnviarMensagemWhatsapp().Executar(input, usuario, null, "SESSAOPADRAO", dbContext, transactionContext);
                if (output.Status != StatusOperacao.SUCESSO)
                    return BadRequest(output.Erro);

                return Ok(output.Resultado);
            }
            else if (metodoEnvioMensagens == Oid.Categoria.TIPO_ENVIO_MENSAGEM_WHATSAPP_BOT.ToString())
            {
                // The bot route passes the request as received and queues it through a Kafka
                // sender.
                var output = new AdicionarEventoWhatsapp().Executar(dados, usuario.OidUsuario ?? 0, dbContext, transactionContext, new RegistrarEnvioWhatsappMicroKafka());
                if (output.Status != StatusOperacao.SUCESSO)
                    return BadRequest(output.Erro);

                return Ok(output.Resultado);
            }

            return BadRequest(new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = "Configure o parâmetro [Método de envio de mensagens para whatsapp] como 'API' ou 'BOT' para enviar mensagens via WhatsApp."
            });
        });
        task.Start();
        await task;
        return task.Result;
    }

    [Route("faturamento/cobrancapixaprazo")]
    [HttpPost]
    public async Task<IActionResult> AdicionarCobrancaPIXAPrazo([FromBody] PixAPrazoInput dados, [FromServices] UsuarioLogado usuario)
    {
        Task<IActionResult> task = new Task<IActionResult>(() =>
        {
            var output = new AdicionarEventoCobrancaPIXAPrazo().Executar(dados, this.dbContext, transactionContext, new RegistrarEnvioPixAPrazoMicrokafka());
            if (output.Status != StatusOperacao.SUCESSO)
                return BadRequest(output.Erro);

            return Ok(output.Resultado);
        });
        task.Start();
        await task;
        return task.Result;
    }
}

/// <summary>
/// This is the request body for the invoice event; only the numeric note id is read.
/// </summary>
public class DadosNotaFiscal
{
    public int IdNota { get; set; }
}
