/*
 * Offers a single GET endpoint, api/CustoMedio/ValidarPeriodoEncerramento, which checks a year and
 * month for period closing. It runs the ValidarPeriodoEncerramento use case with
 * TipoValidacao.Todas and returns 400 with its error or 200 with its output.
 */
using Enterprise.DB;
using Enterprise.UseCases.CustoMedio;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class CustoMedioController : ControllerBase
    {
        private readonly EnterpriseDBContext dbContext;
        public CustoMedioController(EnterpriseDBContext dbContext)
        {
            this.dbContext = dbContext;
        }

        [HttpGet("ValidarPeriodoEncerramento")]
        public async Task<IActionResult> ValidarPeriodoEncerramento(int ano, int mes)
        {
            Task<IActionResult> tarefa = new(() =>
            {
                // ano and mes come from the query string. Absent values bind as 0 and are not
                // checked here.
                UseCases.CustoMedio.ValidarPeriodoEncerramento.Input input = new UseCases.CustoMedio.ValidarPeriodoEncerramento.Input { Ano = ano, Mes = mes, TipoValidacao = UseCases.CustoMedio.ValidarPeriodoEncerramento.TipoValidacao.Todas };
                ResultadoOperacao<UseCases.CustoMedio.ValidarPeriodoEncerramento.Output> resultado = new UseCases.CustoMedio.ValidarPeriodoEncerramento().Executar(input, dbContext);
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return BadRequest(resultado.Erro);
                }

                return Ok(resultado.Resultado);
            });
            tarefa.Start();
            // Returning the awaited value is equivalent to reading tarefa.Result, as the other
            // controllers do.
            var resultado = await tarefa;
            return resultado;
        }
    }
}
