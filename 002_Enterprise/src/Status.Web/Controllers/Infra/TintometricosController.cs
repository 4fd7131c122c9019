/*
 * Provides one POST endpoint that runs a synchronization use case through an external client. It
 * is guarded by a fixed bearer token and a process-wide semaphore, so only one sync runs at a
 * time. The semaphore is tried without waiting before the work starts and released in the finally
 * block after the task completes. The work's token is cancelled if the client disconnects or 30
 * minutes pass.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.Tintometrico.Suvinil;
using Enterprise.Utils;
using GalraRo.Core;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class TintometricosController : ControllerBase
    {
        /// <summary>
        /// It is static so that every per-request controller instance shares it; with a count of 1
        /// it admits a single sync.
        /// </summary>
        private static readonly SemaphoreSlim SincronizacaoSuvinilLock = new(initialCount: 1, maxCount: 1);
        private static readonly TimeSpan TimeoutSincronizacaoSuvinil = TimeSpan.FromMinutes(30);
        private ITransactionContext transactionContext;
        private EnterpriseDBContext dbContext;

        public TintometricosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
        }

        [HttpPost("ObterCadastrosSuvinil")]
        public async Task<IActionResult> ObterCadastrosSuvinil()
        {
            var authorization = HttpContext.Request.Headers["Authorization"].ToString();
            // The "Bearer " prefix is stripped case-insensitively, so "bearer abc" becomes "abc";
            // a header without the prefix is compared whole.
            var token = authorization?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true
                ? authorization.Substring("Bearer ".Length).Trim()
                : authorization;
            if (string.IsNullOrWhiteSpace(token) || token != "<SINCRONIZACAO_SUVINIL_TOKEN>")
            {
                return Unauthorized("Token inválido ou não fornecido.");
            }

            // WaitAsync(0) returns at once, so a concurrent request gets 409 instead of queueing.
            // The token is checked first, so unauthorized requests never take the semaphore.
            var semaforoTomado = await TintometricosController.SincronizacaoSuvinilLock.WaitAsync(0);
            if (!semaforoTomado)
            {
                return Conflict("Sincronizacao Suvinil ja esta em andamento.");
            }

            // Both sources are disposed when the method exits; the linked token fires on whichever
            // comes first, the request abort or the timeout.
            using var timeoutCancellationTokenSource = new CancellationTokenSource(TimeoutSincronizacaoSuvinil);

            using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                HttpContext.RequestAborted,
                timeoutCancellationTokenSource.Token);
            var task = new Task<IActionResult>(() =>
            {
                using SelfColorClient sc = new SelfColorClient();
                var sincronizarSuvinilAPI = new SincronizarSuvinilAPI(sc);

                var result = sincronizarSuvinilAPI.Executar(null, this.dbContext, cancellationTokenSource.Token);

                if (result.Status != StatusOperacao.SUCESSO)
                    return BadRequest(result.Erro);

                return Ok(result.Resultado);
            });
            // Start and await sit inside try, so the semaphore is released even if the task
            // throws. The early returns above happen before the semaphore is held, so they must
            // not release it.
            try
            {
                task.Start();
                await task;
                return task.Result;
            }
            finally
            {
                TintometricosController.SincronizacaoSuvinilLock.Release();
            }
        }
    }
}
