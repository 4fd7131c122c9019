/*
 * Exposes CadastroCFOP records, keyed by string, through BaseCRUDController while switching off
 * the four write actions it overrides. Save, Delete, Patch and Put are each moved to a "disabled"
 * route and throw NotSupportedException, so a call that reaches them fails before touching any
 * data.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;

namespace Enterprise.Web.Controllers
{
    public class CFOPController : BaseCRUDController<CadastroCFOP, string>
    {
        private ITransactionContext transactionContext;

        /// <summary>
        /// The database context is handed to the base class; the transaction context is only stored
        /// in this class's own field.
        /// </summary>
        public CFOPController(EnterpriseDBContext dbContext, ITransactionContext transactionContext) : base(dbContext)
        {
            this.transactionContext = transactionContext;
        }

        [HttpPost("disabled")]
        public override Task<IActionResult> Save(CadastroCFOP entity)
        {
            throw new NotSupportedException();
        }

        [HttpDelete("disabled")]
        public override Task<IActionResult> Delete(string id)
        {
            throw new NotSupportedException();
        }

        [HttpPatch("disabled")]
        public override Task<IActionResult> Patch(CadastroCFOP partialEntity, string id)
        {
            throw new NotSupportedException();
        }

        [HttpPut("disabled")]
        public override Task<IActionResult> Put(CadastroCFOP entity, string id)
        {
            throw new NotSupportedException();
        }
    }
}
