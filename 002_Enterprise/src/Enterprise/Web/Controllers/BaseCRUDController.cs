/*
 * Generic REST base that gives any entity set listing, counting, lookup by key, create, full
 * update and partial update over EnterpriseDBContext. GetAll and ObterQuantidade take filter and
 * order text parsed at runtime by System.Linq.Dynamic.Core. Put and Patch find the key member
 * through getIdProp, which looks for the [Key] attribute. Every action runs its body in a Task
 * started on the thread pool and awaited, so the context is used from that thread.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Enterprise.DB;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class BaseCRUDController<TEntity, TKey> : ControllerBase where TEntity : class
    {
        protected EnterpriseDBContext dbContext;

        public BaseCRUDController(EnterpriseDBContext dbContext)
        {
            this.dbContext = dbContext;
        }

        [HttpGet]
        public virtual async Task<IActionResult> GetAll([FromQuery] int? pagina, [FromQuery] int? tamanhoPagina, [FromQuery] string filtro, [FromQuery] string inclusoes, [FromQuery] string ordem)
        {
            var task = new Task<IActionResult>(() =>
            {
                DbSet<TEntity> source = dbContext.Set<TEntity>();
                // An empty filter keeps the whole set. Otherwise the text is parsed as a dynamic
                // LINQ predicate, and text that cannot be parsed throws.
                var dinamycLinq = string.IsNullOrEmpty(filtro) ? source :  source.Where(filtro);
                dinamycLinq = string.IsNullOrWhiteSpace(ordem) ? dinamycLinq : dinamycLinq.OrderBy(ordem);

                // Paging applies only when both values are given, with pages counted from 1. For
                // example, pagina 3 and tamanhoPagina 20 skip 40 rows and take 20.
                var queryResult = ((pagina.HasValue && tamanhoPagina.HasValue) ? dinamycLinq.Skip(tamanhoPagina.Value * (pagina.Value -1)).Take(tamanhoPagina.Value) : dinamycLinq);

                // Comma-separated navigation paths are chained as string Includes, so "a,b"
                // becomes Include("a").Include("b"). Names are not trimmed, so a space after a
                // comma stays part of the path.
                var queryResultComInclusoes = string.IsNullOrEmpty(inclusoes) ? queryResult : inclusoes.Split(",").Aggregate(queryResult, (comInclusoes, inclusaoAtual) => { return comInclusoes.Include(inclusaoAtual); });
                
                return Ok(queryResultComInclusoes.ToList());
            }); task.Start(); await task; return task.Result;
        }


        [HttpGet("{id}")]
        public virtual async Task<IActionResult> ObterPorId(TKey id)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dbSet = dbContext.Set<TEntity>();
                // Find returns an instance the context already tracks, or otherwise queries by
                // primary key. Null maps to 404.
                TEntity entity = dbSet.Find(id);
                if (entity == null)
                {
                    return NotFound();
                }
                return Ok(entity);
            }); task.Start(); await task; return task.Result;
        }

        [HttpGet]
        [Route("quantidade")]
        public virtual async Task<IActionResult> ObterQuantidade([FromQuery] string filtro)
        {
            var task = new Task<IActionResult>(() =>
            {
                DbSet<TEntity> source = dbContext.Set<TEntity>();
                var dinamycLinq = string.IsNullOrEmpty(filtro) ? source : source.Where(filtro);
                // Uses the same filter rules as GetAll but ignores paging, ordering and includes.
                return Ok(dinamycLinq.Count());
            }); task.Start(); await task; return task.Result;
        }

        [HttpPost]
        public virtual async Task<IActionResult> Save(TEntity entity)
        {
            var task = new Task<IActionResult>(() =>
            {
                dbContext.Add(entity);
                // SaveChanges fills store-generated values such as identity keys, so the returned
                // entity carries them.
                dbContext.SaveChanges();
                return Ok(entity);
            }); task.Start(); await task; return task.Result;
        }

        [HttpDelete("{id}")]
        public virtual async Task<IActionResult> Delete(TKey id)
        {
            var task = new Task<IActionResult>(() =>
            {
                return BadRequest("Não implementado");
            }); task.Start(); await task; return task.Result;
        }

        [HttpPut("{id}")]
        public virtual async Task<IActionResult> Put([FromBody] TEntity entity, [FromRoute] TKey id)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dbSet = dbContext.Set<TEntity>();
                TEntity exists = dbSet.Find(id);
                
                // The body's [Key] value must equal the route id. Equals on the boxed value is
                // false when the property's runtime type differs from TKey. A mismatch throws
                // before existence is checked.
                var idValue = getIdProp(entity).GetValue(entity);
                if (!idValue.Equals(id))
                    throw new ArgumentException("ids not match");

                if (exists != null)
                    dbContext.Entry(exists).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                Func<TEntity, TEntity> update = (_entity) =>
                {
                    dbSet.Update(_entity);
                    dbContext.SaveChanges();
                    return _entity;
                };

                // Update runs only when the row exists. It marks every property as modified, so
                // the body replaces all columns.
                return exists == null ? NotFound() : Ok(update(entity));

            }); task.Start(); await task; return task.Result;

        }

        [HttpPatch("{id}")]
        public virtual async Task<IActionResult> Patch([FromBody] TEntity partialEntity, [FromRoute] TKey id)
        {
            var task = new Task<IActionResult>(() =>
            {
                var dbSet = dbContext.Set<TEntity>();
                var existingEntity = dbSet.Find(id);
                if (existingEntity == null)
                {
                    return NotFound();
                }

                Action<object, object, PropertyInfo> copyPropertyIfNotNull = (object source, object target, PropertyInfo propertyInfo) =>
                {
                    var value = propertyInfo.GetValue(source);
                    // Copies only non-null values and never the key. Non-nullable value-type
                    // properties are never null, so their body values are always copied, including
                    // defaults such as 0.
                    if (value != null && propertyInfo.Name != getIdProp((TEntity)source).Name)
                    {
                        propertyInfo.SetValue(target, value);
                    }
                };

                Func<object, PropertyInfo[]> getAllProperties = (object obj) => obj.GetType().GetProperties();

                getAllProperties(existingEntity).ToList().ForEach((PropertyInfo p) =>
                {
                    copyPropertyIfNotNull(partialEntity, existingEntity, p);
                });


                // existingEntity is tracked since Find, so the copied values are detected and
                // saved without calling Update.
                dbContext.SaveChanges();

                return Ok(existingEntity);

            }); task.Start(); await task; return task.Result;

        }

        private PropertyInfo getIdProp(TEntity e)
        {
            // Returns the first property carrying [Key], or null when none does.
            return e.GetType().GetProperties().FirstOrDefault((p) => p.CustomAttributes.Any((attr) => attr.AttributeType == typeof(KeyAttribute)));
        }
    }
}
