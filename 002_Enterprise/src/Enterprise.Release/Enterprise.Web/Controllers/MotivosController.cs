/*
 * Reuses BaseCRUDController's CRUD handling for Motivo entities with string keys, handing it the
 * database context.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Web.Controllers
{
    public class MotivosController : BaseCRUDController<Motivo, string>
    {
        public MotivosController(EnterpriseDBContext context) : base(context)
        {
        }
    }
}
