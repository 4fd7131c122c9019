using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.NotasFiscaisSaida;
using Enterprise.UseCases.Produtos.DTO;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.DB.DAO.Enum;
using Enterprise.UseCases.Companies;
using Microsoft.EntityFrameworkCore;
using CrossCutting;
using Enterprise.UseCases.NotasFiscais.Saida;
using Microsoft.AspNetCore.Mvc.Rendering;
using Enterprise.Services.Seciometro;
using System;
using Newtonsoft.Json;
using Enterprise.UseCases.NotasFiscais.Saida.Graficos;
using Enterprise.DB.DAO;
using Enterprise.UseCases.NotasFiscaisItensSaida.Graficos;
using Enterprise.DB.Utils;
using Enterprise.DB.InterfacesDataAccess;
using Enterprise.Web.Services;
using Enterprise.Web.Utils;
using Enterprise.Web.Utils.Filtro;
using Enterprise.UseCases.Produtos;
using Enterprise.UseCases.NotasFiscais.Saida.ImpressaoDANFE;
using Enterprise.UseCases.NotasFiscaisSaida.CrossDocking;
using System.Threading.Tasks;
using Enterprise.UseCases.NotasFiscaisSaida.ObterNotasFiscaisCompativeisComCrossDocking;
using Enterprise.UseCases.NotasFiscaisSaida.CrossDocking.BuscarNotasSaidasCrossDockingParaEnviarWMS.Listar;
using Enterprise.UseCases.NotasFiscaisSaida.CrossDocking.BuscarNotasSaidasCrossDockingParaEnviarWMS.AssociarNotasEntradasSaidasParaEnviar;

namespace Enterprise.Web.Controllers
{
    [Route("api/NotasFiscais/Saida")]
    public class NotasFiscaislSaidaController : ControllerBase
    {
        private readonly ITransactionContext transactionContext;
        private readonly EnterpriseDBContext dbContext;
        private readonly IObterDadosUsuarioPorToken obterDadosUsuarioPorToken;

        public NotasFiscaislSaidaController(EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDadosUsuarioPorToken obterDadosUsuarioPorToken)
        {
            this.transactionContext = transactionContext;
            this.dbContext = dbContext;
            this.obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        }

        [HttpGet("CrossDocking")]
        public async Task<IActionResult> BuscarNotasSaidasCrossDockingParaEnviarWMS([FromQuery] BuscarNotasSaidasCrossDockingParaEnviarWMSInput filtros, [FromServices] UsuarioLogado usuario)
        {
            Task<IActionResult> task = new Task<IActionResult>(() =>
            {
                ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>> resultado =
                new BuscarNotasSaidasCrossDockingParaEnviarWMS().Executar(filtros, dbContext);

                if (resultado.Status != ResultadoPadrao.Sucesso)
                    return BadRequest(resultado.Erro);

                return Ok(resultado.Resultado);
            });
            task.Start();
            await task;
            return task.Result;
        }
    }
}
