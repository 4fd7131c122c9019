/*
 * Turns open data readers into lists of ExpandoObjects, mapped objects, dictionaries or a paged
 * result, and wraps command execution so any failure is logged and rethrown as
 * SqlExecutionException. The reader converters share one pattern: return early when the reader has
 * no rows, read the column names once, then build one item per row as Read advances. Object
 * mapping resolves each column to a writable property once, before the row loop, and the paged
 * variant also reads the totals from the first row. The execute wrappers log the SQL with its
 * parameter values, but put only the raw SQL text in the thrown exception.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using GalraRo.Core;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Reflection;
using System.Text;



using Enterprise.DB.Utils;
using Enterprise.Logging;



namespace Enterprise.DB
{


    public static class DBObjectsExtensions
    {
        /// <summary>
        /// Reads every remaining row into an ExpandoObject whose member names are the column names.
        /// Because ExpandoObject members are set through its dictionary interface, two columns with
        /// the same name leave only the later value in that row.
        /// </summary>
        public static List<dynamic> ToListaDinamica(this DbDataReader reader, bool aplicarTrimEmStrings = false)
        {
            int fieldCount = reader.FieldCount;
            List<dynamic> results = new List<dynamic>();

            // With no rows the column names are never read and an empty list is returned.
            if (!reader.HasRows)
                return results;

            string[] colNames = new string[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                colNames[i] = reader.GetName(i);

            // The trim choice is made once, outside the row loop, so each row takes one fixed
            // path.
            if (aplicarTrimEmStrings)
            {
                while (reader.Read())
                {
                    results.Add(CriarDynamicDoDataReaderComTrim(reader, fieldCount, colNames));
                }
            }
            else
            {
                while (reader.Read())
                {
                    results.Add(CriarDynamicDoDataReaderSemTrim(reader, fieldCount, colNames));
                }
            }

            return results;
        }

        /// <summary>
        /// Right-trims string values only, so a column value "ABC   " is stored as "ABC" while
        /// numbers and dates pass through unchanged; DBNull becomes a real null.
        /// </summary>
        private static dynamic CriarDynamicDoDataReaderComTrim(DbDataReader reader, int fieldCount, string[] nomesColunas)
        {
            IDictionary<string, object?> expando = new ExpandoObject();

            for (int i = 0; i < fieldCount; i++)
            {
                if (reader.IsDBNull(i))
                {
                    expando[nomesColunas[i]] = null;
                    continue;
                }

                object val = reader.GetValue(i);

                if (val is string s)
                    val = s.TrimEnd();

                expando[nomesColunas[i]] = val;
            }

            return expando;
        }

        private static dynamic CriarDynamicDoDataReaderSemTrim(DbDataReader reader, int fieldCount, string[] nomesColunas)
        {
            IDictionary<string, object?> expando = new ExpandoObject();

            for (int i = 0; i < fieldCount; i++)
            {
                expando[nomesColunas[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }

            return expando;
        }

        /// <summary>
        /// Maps rows to new instances of T by matching column names to writable properties,
        /// ignoring case; columns with no matching property are skipped.
        /// </summary>
        public static List<T> ToListaDeObjetos<T>(this DbDataReader reader, bool aplicarTrimEmStrings = false)
            where T : class, new()
        {
            return ConverterDataReaderParaListaDeObjetos<T>(reader, aplicarTrimEmStrings);
        }


        /// <summary>
        /// Filled in by the converter when the caller wants paging totals, and read back by
        /// ToPagedResult after the conversion.
        /// </summary>
        record ContadorPaginacao
        {
            public int PageCount { get; set; }
            public int RowsCount { get; set; }
        }

        private static List<T> ConverterDataReaderParaListaDeObjetos<T>(DbDataReader reader, bool aplicarTrimEmStrings, ContadorPaginacao? paginacao = null)
            where T : class, new()
        {
            int fieldCount = reader.FieldCount;
            List<T> results = new List<T>();

            if (!reader.HasRows)
                return results;

            // Private and non-public writable properties are included; two properties whose names
            // differ only by case (such as Id and ID) make ToDictionary throw, because the keys
            // are upper-cased.
            var propsDict = typeof(T)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(x => x.CanWrite)
                .ToDictionary(x => x.Name.ToUpperInvariant(), x => x);

            //nomes em UPPER para combinar com o reader
            string[] colNames = new string[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                colNames[i] = reader.GetName(i).ToUpperInvariant();

            // colToProp[i] holds the property for column i, or null when none matches, so the row
            // loop never does a name lookup.
            PropertyInfo?[] colToProp = new PropertyInfo?[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                propsDict.TryGetValue(colNames[i], out colToProp[i]);

                // The first row is read apart from the loop so the paging totals are taken exactly
                // once, from that row.
                if (reader.Read())
                {

                    if (paginacao != null)
                    {
                        // The query must return _TotalRegistros and _TotalPaginas as columns
                        // whenever paging is requested; GetOrdinal throws if either is missing.
                        paginacao.RowsCount = reader.GetValue(reader.GetOrdinal("_TotalRegistros")).ToInt32();
                        paginacao.PageCount = reader.GetValue(reader.GetOrdinal("_TotalPaginas")).ToInt32();
                    }

                    results.Add(
                        aplicarTrimEmStrings
                            ? CriarObjetoDoDataReaderComTrim<T>(reader, fieldCount, colToProp)
                            : CriarObjetoDoDataReaderSemTrim<T>(reader, fieldCount, colToProp)
                    );

                    // Rows after the first use the same creator chosen by the flag, so the first
                    // row and the rest are mapped alike.
                    if (aplicarTrimEmStrings)
                    {
                        while (reader.Read())
                        {
                            results.Add(CriarObjetoDoDataReaderComTrim<T>(reader, fieldCount, colToProp));
                        }
                    }
                    else
                    {
                        while (reader.Read())
                        {
                            results.Add(CriarObjetoDoDataReaderSemTrim<T>(reader, fieldCount, colToProp));
                        }
                    }
                }

            

            return results;
        }

        private static T CriarObjetoDoDataReaderComTrim<T>(DbDataReader reader, int fieldCount, PropertyInfo?[] colToProp)
            where T : class, new()
        {
            var obj = new T();

            for (int i = 0; i < fieldCount; i++)
            {
                var prop = colToProp[i];
                if (prop == null) continue;

                // A DB null leaves the property at whatever value the constructor of T gave it,
                // instead of setting null or a default.
                object? val = reader.IsDBNull(i) ? null : reader.GetValue(i);
                if (val == null) continue;

                // For a nullable property such as int? the conversion targets int; the boxed int
                // is then accepted by SetValue for the int? property.
                Type targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                //já convertendo string com trim, e tipo nativo com convert
                if (targetType == typeof(string))
                {
                    if (val is string s)
                        val = s.TrimEnd();

                    prop.SetValue(obj, val);
                }
                else
                {
                    // Enums are built from the raw value, so an int column holding 2 becomes the
                    // member with value 2. Other types go through Convert.ChangeType, so a decimal
                    // 3.7 for an int property becomes 4, and a value that cannot be converted
                    // throws.
                    prop.SetValue(obj, targetType.IsEnum ? Enum.ToObject(targetType, val) : Convert.ChangeType(val, targetType));
                }
            }

            return obj;
        }

        private static T CriarObjetoDoDataReaderSemTrim<T>(DbDataReader reader, int fieldCount, PropertyInfo?[] colToProp)
            where T : class, new()
        {
            var obj = new T();

            for (int i = 0; i < fieldCount; i++)
            {
                var prop = colToProp[i];
                if (prop == null) continue;

                object? val = reader.IsDBNull(i) ? null : reader.GetValue(i);
                if (val == null) continue;

                Type targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                //converter string + nativos
                if (targetType == typeof(string))
                {
                    // Without trimming, a string column keeps its trailing spaces.
                    prop.SetValue(obj, val);
                }
                else
                {
                    prop.SetValue(obj, targetType.IsEnum ? Enum.ToObject(targetType, val) : Convert.ChangeType(val, targetType));
                }
            }

            return obj;
        }


        /// <summary>
        /// PageSize and ActualPage are copied from the arguments, not the reader; an empty reader
        /// leaves PageCount and RowsCount at 0 because the totals are only read from a first row.
        /// </summary>
        public static PagedResult<T> ToPagedResult<T>(this DbDataReader reader, int numeroPagina, int tamanhoPagina, bool aplicarTrimEmStrings = false)
            where T : class, new()
        {
            var paginacao = new ContadorPaginacao();
            var results = ConverterDataReaderParaListaDeObjetos<T>(reader, aplicarTrimEmStrings, paginacao);

            var paged = new PagedResult<T>
            {
                PageCount = paginacao.PageCount,
                RowsCount = paginacao.RowsCount,
                PageSize = tamanhoPagina,
                ActualPage = numeroPagina,
                Entities = results
            };

            return paged;
        }

        /// <summary>
        /// Each row becomes a case-insensitive dictionary of column name to text; DB nulls stay
        /// null, and other values use ToString, so numbers and dates are formatted in the current
        /// culture.
        /// </summary>
        public static List<Dictionary<string, string>> ToDicionario(this DbDataReader reader)
        {
            var results = new List<Dictionary<string, string>>();

            if (reader.HasRows)
            {
                int fieldCount = reader.FieldCount;
                string[] colNames = new string[fieldCount];

                for (int i = 0; i < fieldCount; i++)
                    colNames[i] = reader.GetName(i);

                while (reader.Read())
                {
                    var dict = new Dictionary<string, string>(fieldCount, StringComparer.OrdinalIgnoreCase);

                    for (int i = 0; i < fieldCount; i++)
                    {
                        dict[colNames[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i).ToString();
                    }

                    results.Add(dict);
                }
            }

            return results;
        }



        /// <summary>
        /// Like ToDicionario but keeps the provider values uncoverted; keys ignore case, so columns
        /// differing only by case collapse into one key with the later value.
        /// </summary>
        public static List<Dictionary<string, object>> ToDicionarioDeObjetos(this DbDataReader reader)
        {
            var results = new List<Dictionary<string, object>>();

            if (reader.HasRows)
            {
                int fieldCount = reader.FieldCount;
                string[] colNames = new string[fieldCount];

                for (int i = 0; i < fieldCount; i++)
                    colNames[i] = reader.GetName(i);

                while (reader.Read())
                {
                    var dict = new Dictionary<string, object>(fieldCount, StringComparer.OrdinalIgnoreCase);

                    for (int i = 0; i < fieldCount; i++)
                    {
                        dict[colNames[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }

                    results.Add(dict);
                }
            }

            return results;
        }




        /// <summary>
        /// Copies only name and value; type, size and direction are left to SqlParameter to infer.
        /// </summary>
        public static SqlParameter ToSqlParameter(this ParametroSQL param)
        {
            return new SqlParameter
            {
                ParameterName = param.Nome,
                Value = param.Valor 
            };
        }

        /// <summary>
        /// A null list adds nothing; each ParametroSQL is turned into a SqlParameter and appended
        /// in list order.
        /// </summary>
        public static void AdicionarParameters(this DbCommand comandoSql, List<ParametroSQL>? parametrosSql)
        {
            if (parametrosSql != null)
            {
                foreach (var item in parametrosSql)
                {
                    comandoSql.Parameters.Add(item.ToSqlParameter());
                }
            }

        }













        /// <summary>
        /// All execute wrappers follow one pattern: any exception is logged with the parameter
        /// values expanded, then rethrown as SqlExecutionException carrying only CommandText, with
        /// the original as inner exception.
        /// </summary>
        public static DbDataReader ExecuteReaderComTratamento(this DbCommand command, CommandBehavior commandBehavior, Log? log)
        {
            

            try
            {
                return command.ExecuteReader(commandBehavior);
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.MontarTextoComandoSqlParaLog()}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.CommandText}", ex);
            }
        }

        public static DbDataReader ExecuteReaderComTratamento(this DbCommand command, Log? log)
        {

            try
            {
                return command.ExecuteReader();
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.MontarTextoComandoSqlParaLog()}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.CommandText}", ex);
            }
        }





        /// <summary>
        /// These SqlCommand overloads are chosen when the receiver is statically a SqlCommand, so
        /// callers get a SqlDataReader without casting.
        /// </summary>
        public static SqlDataReader ExecuteReaderComTratamento(this SqlCommand command, CommandBehavior commandBehavior, Log? log)
        {


            try
            {
                return command.ExecuteReader(commandBehavior);
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.MontarTextoComandoSqlParaLog()}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.CommandText}", ex);
            }
        }

        public static SqlDataReader ExecuteReaderComTratamento(this SqlCommand command, Log? log)
        {

            try
            {
                return command.ExecuteReader();
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.MontarTextoComandoSqlParaLog()}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.CommandText}", ex);
            }
        }









        public static object? ExecuteScalarComTratamento(this DbCommand command, Log? log)
        {
            try
            {
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.MontarTextoComandoSqlParaLog()}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {command.CommandText}", ex);
            }
        }



        /// <summary>
        /// A null parameter list is replaced by an empty sequence before the call; the logged text
        /// has the parameters substituted in.
        /// </summary>
        public static int ExecuteSqlRawComTratamento(this DatabaseFacade databaseFacade, string sql, IEnumerable<object>? parameters, Log? log)
        {
            try
            {
                return databaseFacade.ExecuteSqlRaw(sql, parameters ?? Enumerable.Empty<object>());
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {MontarTextoExecuteSqlRawSqlComParametros(sql, parameters)}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {sql}", ex);
            }
        }

        public static int ExecuteSqlRawComTratamento(this DatabaseFacade databaseFacade, string sql, Log? log)
        {
            try
            {
                // Runs the SQL with no parameters; on failure the log shows the SQL as given.
                return databaseFacade.ExecuteSqlRaw(sql, []);
            }
            catch (Exception ex)
            {
                GerarLogErroSql($"Erro ao executar SQL: {ex.Message}\nComando SQL: {MontarTextoExecuteSqlRawSqlComParametros(sql, null)}", log);
                throw new SqlExecutionException($"Erro ao executar SQL: {ex.Message}\nComando SQL: {sql}", ex);
            }
        }







        /// <summary>
        /// Without a caller-supplied log the error goes to a new Log named "ErroExecutarSQL", so
        /// failures are recorded either way.
        /// </summary>
        private static void GerarLogErroSql(string texto, Log? log)
        {
            if (log != null)
            {
                log.Error(texto);
            }
            else
            {
                Log logErroSql = new Log("ErroExecutarSQL");
                logErroSql.Error(texto);
            }
        }





        /// <summary>
        /// Appends every parameter as name = 'value'; a null Value is formatted through
        /// DBNull.Value, whose text is empty, so it appears as ''.
        /// </summary>
        public static string MontarTextoComandoSqlParaLog(this DbCommand command)
        {
            string textoParametros = String.Empty;

            if (command.Parameters.Count > 0)
            {
                List<string> listaParametros = [];

                foreach (DbParameter item in command.Parameters)
                {
                    listaParametros.Add($"{item.ParameterName} = '{item.Value ?? DBNull.Value}'");
                }

                textoParametros = "\nParâmetros: " + String.Join(", ", listaParametros);
            }

            return command.CommandText + textoParametros;
        }



        /// <summary>
        /// Builds a readable SQL text for logs by writing values into the SQL. DbParameter items
        /// replace their @-prefixed name anywhere in the text; other items replace the positional
        /// placeholder {i}. For example, "UPDATE t SET a = {0}" with parameters [5] has "{0}"
        /// replaced by the text SqlHelper gives for 5.
        /// </summary>
        private static string MontarTextoExecuteSqlRawSqlComParametros(string sql, IEnumerable<object>? parameters)
        {
            if (parameters == null || parameters.Count() == 0)
                return sql;

            var textoFinal = new StringBuilder(sql);

            // The sequence is counted and indexed on each pass, so it is enumerated many times;
            // the index i gives each plain value its {i} placeholder.
            for (int i = 0; i < parameters.Count(); i++)
            {
                var param = parameters.ElementAt(i);

                if (param is DbParameter p)
                {
                    string nome = p.ParameterName; // "@p0"
                    string valor = SqlHelper.FormatarValorSql(p.Value, false);

                    // Names given without the @ prefix get one, so that they match how they are
                    // written in the SQL text.
                    if (!nome.StartsWith("@"))
                        nome = "@" + nome;

                    textoFinal.Replace(nome, valor);
                }
                else
                {
                    string placeholder = "{" + i + "}";

                    string valor = SqlHelper.FormatarValorSql(param, false);

                    textoFinal.Replace(placeholder, valor);
                }
            }

            return textoFinal.ToString();
        }










        //Retorna o valor da coluna de um DataReader pelo indice da coluna
        public static T ObterValor<T>(this DbDataReader reader, int columnIndex)
            where T : struct
        {
            // A DB null gives default(T), such as 0 for int, so a null cannot be told apart from a
            // real zero; GetFieldValue needs T to match the provider type.
            return reader.IsDBNull(columnIndex) ? default : reader.GetFieldValue<T>(columnIndex);
        }

        //Retorna o valor da coluna de um DataReader pelo indice da coluna
        public static T? ObterValorNulavel<T>(this DbDataReader reader, int columnIndex)
            where T : struct
        {
            // Keeps DB null as a null T? so callers can tell it apart from a zero value.
            return reader.IsDBNull(columnIndex) ? (T?)null : reader.GetFieldValue<T>(columnIndex);
        }

        //Retorna o valor da coluna de um DataReader pelo indice da coluna
        public static string? ObterValorString(this DbDataReader reader, int columnIndex)
        {
            // GetString expects a text column; DB null comes back as null.
            return reader.IsDBNull(columnIndex) ? null : reader.GetString(columnIndex);
        }

        //Retorna um dicionario em que a Key é o nome da coluna e o valor é o indice da coluna
        public static Dictionary<string, int> ObterPosicoesColunas(this DbDataReader reader)
        {
            int fieldCount = reader.FieldCount;

            // Uses the default case-sensitive comparer, so lookups must match the column name's
            // case exactly; a repeated column name keeps the index of its last occurrence.
            var columns = new Dictionary<string, int>(fieldCount);

            for (int i = 0; i < fieldCount; i++)
            {
                columns[reader.GetName(i)] = i;
            }

            return columns;
        }




    }



}
