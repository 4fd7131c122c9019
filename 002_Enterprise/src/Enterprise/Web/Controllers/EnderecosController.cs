/*
 * Exposes Endereco records under api/Enderecos through the inherited BaseCRUDController actions,
 * except Save. Save is bound to a "disabled" route and throws NotSupportedException on every call.
 * The injected transaction context is kept in a field.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    public class EnderecosController : BaseCRUDController<Endereco, int>
    {
        private ITransactionContext transactionContext;

        public EnderecosController(EnterpriseDBContext dbContext, ITransactionContext transactionContext) : base(dbContext)
        {
            this.transactionContext = transactionContext;
        }

        [HttpPost("disabled")]
        public override Task<IActionResult> Save(Endereco entity)
        {
            throw new NotSupportedException();
        }
    }
}
