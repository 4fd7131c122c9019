/*
 * Extension methods on EnterpriseDBContext that save entities and read key and table metadata from
 * the EF model. Two save strategies recover from a wrong insert-or-update guess.
 * SaveOrUpdateEntity inserts detached entities and retries as an update when SQL Server reports a
 * key clash. SaveEntityByUpdateOrInsert picks insert or update from the key value and falls back
 * to an insert when the update touched no row. Helpers that return a single key name throw for
 * composite keys because they call Single.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Enterprise.Logging;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Enterprise.DB
{
    public static class EnterpriseDBContextExtensions
    {

        /// <summary>
        /// Entities already tracked are only saved, so their current tracked state decides between
        /// insert and update.
        /// </summary>
        public static TEntity SaveOrUpdateEntity<TEntity>(this EnterpriseDBContext dBContext, TEntity entidade)
        {
            try
            {
                if (dBContext.Entry(entidade).State == Microsoft.EntityFrameworkCore.EntityState.Detached)
                {
                    dBContext.Add(entidade);
                }
                dBContext.SaveChanges();
                return entidade;
            }
            catch (DbUpdateException ex)
            {
                Log log = new("SaveOrUpdateEntity");

                // Use a local function to make the code more concise
                bool IsKeyViolation()
                {
                    // These match SQL Server's English error texts, so other server languages or
                    // providers will not be recognised as key clashes.
                    var isPrimaryKeyViolation = (Exception ex_) => !string.IsNullOrEmpty(ex_.Message) && ex_.Message.Contains("Violation of PRIMARY KEY constraint");
                    var isIdentityColumnViolation = (Exception ex_) => !string.IsNullOrEmpty(ex_.Message) && ex_.Message.Contains("Cannot insert explicit value for identity column in table");

                    // The walk goes down the InnerException chain, since the SQL error is usually
                    // wrapped by EF. It stops at a null inner exception or one that refers to
                    // itself.
                    Exception inner = ex;
                    Exception prev = ex;
                    do
                    {
                        log.Debug(inner.Message);
                        if (isPrimaryKeyViolation(inner) || isIdentityColumnViolation(inner))
                        {
                            return true;
                        }

                        prev = inner;
                        inner = inner.InnerException;
                    }
                    while (inner != null && !ReferenceEquals(prev, inner));

                    return false;
                }

                // Retry as an update when the insert hit an existing key
                if (IsKeyViolation())
                {
                    // After the failed insert the entity is still tracked as Added. The next line
                    // forces it to Modified, so the retry issues an UPDATE instead of repeating
                    // the INSERT.
                    var entry = dBContext.Update(entidade);
                    entry.State = EntityState.Modified;
                    dBContext.SaveChanges();
                    return entidade;
                }

                // A bare throw keeps the original stack trace for errors that are not key clashes.
                throw;
            }
            catch (Exception)
            {
                throw;
            }

        }
        public static void DisposeEntity<TEntity>(this EnterpriseDBContext dbContext, TEntity entidade)
        {
            try
            {
                if (entidade != null)
                {
                    dbContext.Entry(entidade).State = EntityState.Detached;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static TEntity SaveEntityByUpdateOrInsert<TEntity>(this EnterpriseDBContext dBContext, TEntity entidade)
        {
            // The runtime type is used, so the model lookup finds the mapping for the concrete
            // class actually passed in.
            Type type = entidade.GetType();
            //obter nome da chave pirmaria
            string KeyName = dBContext.Model.FindEntityType(type).FindPrimaryKey().Properties.Select(x => x.Name).Single();
            //Cria uma Propriedade para acessar a PK
            PropertyInfo prop = type.GetProperty(KeyName);
            Type propertyType = prop.PropertyType;
            bool isNew;
            if (propertyType == typeof(string))
            {
                // A string key is treated as new when it is null, empty or whitespace.
                var keyValue = GetKeyString(dBContext, entidade);
                isNew = string.IsNullOrWhiteSpace(keyValue);
            }
            else
            {
                var keyValue = prop.GetValue(entidade, null);
                // Other keys count as new when they equal their type's default. For example, an
                // int key of 0 equals Activator.CreateInstance(typeof(int)), so it is added, while
                // 42 leads to an update.
                isNew = keyValue == null || keyValue.Equals(Activator.CreateInstance(propertyType));
            }
            if (isNew)
            {
                dBContext.Add(entidade);
            }
            else
            {
                dBContext.Update(entidade);
            }
            try
            {
                dBContext.SaveChanges();
            }
            catch (DbUpdateConcurrencyException ex)
            {
                //diferente de update ou insert, seria replace into mysql...
                //caso o UPDATE não afete nenhuma linha, adiciona o registro.
                if (!isNew && ex.Message.Contains("affected 0 row"))
                {
                    dBContext.Add(entidade);
                    dBContext.SaveChanges();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return entidade;
        }
        /// <summary>
        /// The key value is unboxed to int, so any other key type throws InvalidCastException.
        /// </summary>
        public static int GetKey<T>(this EnterpriseDBContext dbContext, T entityObject)
        {
            string keyName = dbContext.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties
                .Select(x => x.Name).Single();

            return (int)entityObject.GetType().GetProperty(keyName).GetValue(entityObject, null);
        }
        /// <summary>
        /// A null key yields null. A key that is not a string throws InvalidCastException.
        /// </summary>
        public static string GetKeyString<T>(this EnterpriseDBContext dbContext, T entityObject)
        {
            string keyName = dbContext.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties
                .Select(x => x.Name).Single();

            return (string)entityObject.GetType().GetProperty(keyName).GetValue(entityObject, null);

        }
        public static string GetKeyName<T>(this EnterpriseDBContext dbContext)
        {
            string keyName = dbContext.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties
                .Select(x => x.Name).Single();
            return keyName;
        }
        /// <summary>
        /// GetTableName returns null when the type is not mapped to a table.
        /// </summary>
        public static string GetTableNameBD<T>(this EnterpriseDBContext dbContext)
        {
            string keyName = dbContext.Model.FindEntityType(typeof(T)).GetTableName();
            return keyName;
        }
        /// <summary>
        /// Composite keys are supported here and give mapped column names joined in key order, such
        /// as "OrderId, LineNo".
        /// </summary>
        public static string GetKeyNamesBD<T>(this EnterpriseDBContext dbContext)
        {
            IEntityType entity = dbContext.Model.FindEntityType(typeof(T));
            IKey pk = entity.FindPrimaryKey();
            List<string> columnNames = pk.Properties.Select(p => p.GetColumnName()).ToList();
            return string.Join(", ", columnNames);
        }
        /// <summary>
        /// Returns true as soon as any key property is generated on add or carries a SQL Server
        /// value-generation annotation whose value mentions Identity.
        /// </summary>
        public static bool KeyIsIdentity<T>(this EnterpriseDBContext dbContext)
        {
            IKey pk = dbContext.Model.FindEntityType(typeof(T)).FindPrimaryKey();
            foreach (IProperty property in pk.Properties)
            {
                if (property.ValueGenerated == ValueGenerated.OnAdd)
                {
                    return true;
                }
                if (property.GetAnnotations().Any(a => a.Name == "SqlServer:ValueGenerationStrategy" && a.Value?.ToString()?.Contains("Identity") == true))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only the server, database and user id are taken from the connection string. Settings
        /// missing from it come back as empty strings from SqlConnectionStringBuilder.
        /// </summary>
        public static Dictionary<string, string> ObterDadosConexao(this EnterpriseDBContext dbContext)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(dbContext.StringConexao);
            Dictionary<string, string> dadosSQLConection = new Dictionary<string, string>();
            dadosSQLConection.Add("SERVIDOR", builder.DataSource);
            dadosSQLConection.Add("BANCO", builder.InitialCatalog);
            dadosSQLConection.Add("USUARIO", builder.UserID);
            return dadosSQLConection;
        }

    }
}
