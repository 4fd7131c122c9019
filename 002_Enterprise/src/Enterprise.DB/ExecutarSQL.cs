using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data;
using System.Data.Common;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using Newtonsoft.Json;

namespace Enterprise.DB
{
    /// <summary>
    /// Traz os métodos para executar SQL.
    /// </summary>
    public class ExecutarSQL
    {
        /// <summary>
        /// Usado para verificar retorno de colunas de uma query qualquer retornando dicionário
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dBContext"></param>
        /// <param name="parametrosSql"></param>
        public static List<Dictionary<string, string>> Dict(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.Dict") : null;
            // string.GetHashCode is randomized per process in .NET, so the #hash# only pairs the
            // "Executando" and "Executado" lines of one run. It cannot match the same query across
            // restarts or machines. It is computed only when LOG_SQL is "S".
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";

            // The connection string is read from the context's DbConnection, but the query runs on
            // a new SqlConnection, outside any transaction the context holds. An empty string is
            // rejected here so the error names the cause instead of failing later at Open.
            string conexaoBanco = dBContext.Database.GetDbConnection().ConnectionString;
            if (string.IsNullOrWhiteSpace(conexaoBanco))
                throw new InvalidOperationException("ExecutarSQL.cs | Dict | DbContext sem ConnectionString (Database.GetDbConnection().ConnectionString vazio).");
            using (SqlConnection conexao = new SqlConnection(conexaoBanco))
            using (SqlCommand comando = new SqlCommand(query, conexao))
            {
                comando.AdicionarParameters(parametrosSql);
                log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                comando.Connection.Open();
                // 999999 seconds is about 11.6 days, so in practice the command never times out.
                // Setting the value after Open still takes effect, because the timeout is read
                // when the command executes.
                comando.CommandTimeout = 999999;
                // CloseConnection closes the connection when the reader is disposed, and the outer
                // using blocks dispose it as well.
                using (var reader = comando.ExecuteReaderComTratamento(CommandBehavior.CloseConnection, log))
                {
                    log?.Info($"Executado SQL #{hashQuery}#\n");
                    log?.Info($"Iniciando dicionário. Colunas: {reader.FieldCount}");
                    // All rows are copied into the list while the reader is open, so the result
                    // remains usable after the connection closes.
                    var retornoDicionario = reader.ToDicionario();
                    log?.Info($"Registros: {retornoDicionario.Count}");
                    log?.Info($"Finalizado dicionário");
                    return retornoDicionario;
                }
            }
        }

        /// <summary>
        /// Usado para verificar retorno de colunas de uma query qualquer retornando dicionário de objetos
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dBContext"></param>
        /// <param name="parametrosSql"></param>
        public static List<Dictionary<string, object>> DictAsObject(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.DictAsObject") : null;
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";

            string conexaoBanco = dBContext.Database.GetDbConnection().ConnectionString;
            if (string.IsNullOrWhiteSpace(conexaoBanco))
                throw new InvalidOperationException("ExecutarSQL.cs | DictAsObject | DbContext sem ConnectionString (Database.GetDbConnection().ConnectionString vazio).");
            using (SqlConnection conexao = new SqlConnection(conexaoBanco))
            using (SqlCommand comando = new SqlCommand(query, conexao))
            {
                comando.AdicionarParameters(parametrosSql);
                log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                comando.Connection.Open();
                comando.CommandTimeout = 999999;
                using (var reader = comando.ExecuteReaderComTratamento(CommandBehavior.CloseConnection, log))
                {
                    log?.Info($"Executado SQL #{hashQuery}#\n");
                    log?.Info($"Iniciando dicionário Objeto. Colunas: {reader.FieldCount}");
                    // Values keep their database types as objects here, whereas Dict returns
                    // strings.
                    var retornoDict = reader.ToDicionarioDeObjetos();
                    log?.Info($"Registros: {retornoDict.Count}");
                    log?.Info($"Finalizado dicionário objeto");
                    return retornoDict;
                }
            }
        }

        /// <summary>
        /// Executa SQL no banco em questão. Banco deve estar cadastrado na tabela de CTI de banco.
        /// </summary>
        /// <param name="codigoBanco">Código do banco que será executado o SQL</param>
        /// <param name="sql">SQL em questão.</param>
        /// <remarks>Esta função não retorna nada, então caso você não queira executar algo na mão, você pode usar o ObterQueryParaMultiSelect, para selecionar dados de um banco de dados</remarks>
        public static void ParaBancoCTI(string codigoBanco, string sql)
        {
            // A new context is created for this single script and disposed right after it runs.
            using (var _dbContext = new ObterDBContext().ObterParaCTI(codigoBanco))
                ExecutarSQL.ExecutarScript(_dbContext, sql);
        }

        /// <summary>
        /// Executa a função RetornarDataReader em um especifico banco do CTI passado como parametro.
        /// </summary>
        /// <param name="codigoBanco">Código do banco que será executado o SQL</param>
        /// <param name="sql">SQL em questão.</param>
        public static SqlDataReader ParaBancoCTIRetornarDataReader(string codigoBanco, string sql)
        {
            // The reader runs on its own SqlConnection built from StringConexao, not on the
            // context's connection, so it stays open after the context is disposed here. The
            // caller must dispose the reader, which closes that connection.
            using (var _dbContext = new ObterDBContext().ObterParaCTI(codigoBanco))
                return ExecutarSQL.RetornarDataReader(sql, _dbContext);
        }

        /// <summary>
        /// Runs the query on the CTI database identified by codigoBanco. All rows are written as an
        /// indented JSON array of column-name/value objects to a new file in the temp folder, with
        /// a random name and a .json extension. The method returns the file path and never deletes
        /// the file, so the caller owns it.
        /// </summary>
        public static string ParaBancoCTIRetornarJson(string codigoBanco, string sql)
        {
            using var dataReader = ExecutarSQL.ParaBancoCTIRetornarDataReader(codigoBanco, sql);
            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            
            while (dataReader.Read())
            {
                var dic = new Dictionary<string, object>();

                // Add throws on a repeated column name, so every column in the query needs a
                // distinct name or alias.
                for (var i = 0; i < dataReader.FieldCount; i++)
                    dic.Add(dataReader.GetName(i), dataReader.GetValue(i));

                data.Add(dic);
            }

            string dataJson = JsonConvert.SerializeObject(data, Formatting.Indented);

            // GetRandomFileName returns a random name with its own extension, and ChangeExtension
            // replaces that extension with .json.
            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), ".json"));
            File.WriteAllText(path, dataJson);

            return path;
        }

        /// <summary>
        /// Faz a execução no banco padrão do Enterprise, enviado localmente pelo .env
        /// </summary>
        /// <param name="sql">Deve passar o código SQL para ser executado.</param>
        /// <remarks>Caso queira executar algum SQL mais dinamico, pode usar a propriedade StringPadraoConexao de um EnterpriseDBContext com o método Executar ou usar o método RetornarDataReader</remarks>
        public static void ParaBancoPadrao(string sql)
        {
            // This follows the same path as ParaBancoCTI, using the fixed code
            // "BancoBaseEnterprise".
            using (var _dbContext = new ObterDBContext().ObterParaCTI("BancoBaseEnterprise"))
                ExecutarSQL.ExecutarScript(_dbContext, sql);
        }

        /// <summary>
        /// Executa um SQL específico no banco de dados passado. Caso queira executar um script, use o ExecutarScript. Consegue passar parâmetros.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="sql"></param>
        /// <param name="parametrosSql">Passa um objeto do tipo Parametro informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        public static void Executar(EnterpriseDBContext dbContext, string sql, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.Executar") : null;
            var hashScript = log != null ? sql.GetHashCode().ToString() : "";

            // The whole text is sent in one call with no GO splitting, so a script with GO
            // separators needs ExecutarScript.
            log?.Info($"Executando SQL #{hashScript}# \n@@\n{sql}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
            // An empty list is treated like null, and no parameters are sent.
            if (parametrosSql?.Count > 0)
            {
                List<SqlParameter> parametros = new List<SqlParameter>();

                foreach (var parametro in parametrosSql)
                    parametros.Add(new SqlParameter { ParameterName = parametro.Nome, Value = parametro.Valor });

                dbContext.Database.ExecuteSqlRawComTratamento(sql, parametros, log);
            }
            else
                dbContext.Database.ExecuteSqlRawComTratamento(sql, log);
            
            log?.Info($"Executado SQL #{hashScript}#\n");
        }

        /// <summary>
        /// Executa um script no banco de dados passado. Caso queira executar um SQL, use o Executar. Consegue passar parâmetros.
        /// </summary>
        /// <param name="dbContext">Contexto do banco baseado no EnterpriseDBContext</param>
        /// <param name="script"></param>
        /// <param name="parametrosSql">Passa uma lista do tipo Parametro informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        public static void ExecutarScript(EnterpriseDBContext dbContext, string script, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ExecutarScript") : null;
            var hashScript = log != null ? script.GetHashCode().ToString() : "";
            // The script is split into batches at every line whose first word, after optional
            // spaces or tabs, is GO in any case. The rest of that line is dropped along with it.
            // The \b boundaries keep words such as GOTO from matching. Blank batches are removed,
            // so "A\nGO\nB\nGO\n" yields two batches, "A" and "B", and a trailing GO runs nothing
            // extra.
            var strings = System.Text.RegularExpressions.Regex
                .Split(
                    script,
                    @"^[ \t]*\bGO\b.*$",
                    RegexOptions.Multiline | RegexOptions.IgnoreCase)
                .Where(b => !string.IsNullOrEmpty(b.Trim()))
                .ToList();

            string ultimoSql = "";
            int i = 0;
            // Batches run one by one, each in its own call, and no transaction is opened here. If
            // one batch throws, the earlier batches have already run and the later ones never run.
            foreach (var bloco in strings)
            {
                ultimoSql = bloco;
                i++;
                log?.Info($"Executando SQL {(strings.Count > 1 ? $"{i}/{strings.Count} " : "")}#{hashScript}# \n@@\n{ultimoSql}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                if (parametrosSql?.Count > 0)
                {
                    // New SqlParameter objects are built for each batch because a SqlParameter can
                    // belong to only one parameter collection at a time. Every batch receives the
                    // full parameter list.
                    List<SqlParameter> parametros = new List<SqlParameter>();

                    foreach (var parametro in parametrosSql)
                        parametros.Add(new SqlParameter { ParameterName = parametro.Nome, Value = parametro.Valor });

                    dbContext.Database.ExecuteSqlRawComTratamento(bloco, parametros, log);
                }
                else
                    dbContext.Database.ExecuteSqlRawComTratamento(bloco, log);
                
                log?.Info($"Executado SQL {(strings.Count > 1 ? $"{i}/{strings.Count} " : "")}#{hashScript}#\n");
            }
        }

        /// <summary>
        /// Processamento em cima do DataReader retornado pelo SQL passado como parametro
        /// </summary>
        /// <param name="query">SQL que será executado no banco de dados.</param>
        /// <param name="dbContext">Banco de dados que será executado o SQL. Utilize um EnterpriseDBContext como parametro</param>
        /// <param name="parametrosSql">Passa uma lista do tipo Parametros informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        /// <param name="usarConexaoTransacao">Retorna o resultado em cima do DataReader passando informações de transação. Ignora configurações de AutoCommit ou conexão de banco de dados.</param>
        public static DataReaderMU RetornarDataReaderMU(string query, EnterpriseDBContext dbContext, List<ParametroSQL> parametrosSql = null, bool usarConexaoTransacao = false)
        {
            // With usarConexaoTransacao the query runs on the context's connection and sees its
            // open transaction. Without it, the query runs on a separate connection that does not
            // see that transaction.
            return new DataReaderMU(usarConexaoTransacao ? RetornarDataReaderViaTransacao(query, dbContext, parametrosSql) : RetornarDataReader(query, dbContext, parametrosSql));
        }

        /// <summary>
        /// Processamento em cima do DataReader retornado pelo SQL passado como parametro
        /// </summary>
        /// <param name="query">SQL que será executado no banco de dados.</param>
        /// <param name="dBContext">Banco de dados que será executado o SQL. Utilize um EnterpriseDBContext como parametro</param>
        /// <param name="parametrosSql">Passa uma lista do tipo Parametro informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        public static SqlDataReader RetornarDataReader(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.RetornarDataReader") : null;
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";

            // The connection and command are not in using blocks because the reader is returned
            // still open. CloseConnection closes the connection once the caller disposes the
            // reader.
            SqlConnection conexao = new SqlConnection(dBContext.StringConexao);
            SqlCommand comando = new SqlCommand(query, conexao);
            comando.AdicionarParameters(parametrosSql);
            comando.Connection.Open();
            comando.CommandTimeout = 999999;

            log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
            var dataReader = comando.ExecuteReaderComTratamento(CommandBehavior.CloseConnection, log);
            log?.Info($"Executado SQL #{hashQuery}#\n");
            log?.Info($"Criado SqlDataReader. Colunas: {dataReader.FieldCount}");
            return dataReader;
        }

        /// <summary>
        /// Processamento em cima do DataReader retornado pelo SQL passado como parametro
        /// </summary>
        /// <param name="query">SQL que será executado no banco de dados.</param>
        /// <param name="dBContext">Banco de dados que será executado o SQL. Utilize um EnterpriseDBContext como parametro</param>
        /// <param name="parametrosSql">Passa uma lista do tipo Parametro informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        public static DbDataReader RetornarDataReaderViaTransacao(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.RetornarDataReaderViaTransacao") : null;
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";

            bool abriuConexao = false;
            var conexao = dBContext.Database.GetDbConnection();
            try
            {
                // Reading the current transaction lets the reader see rows written in it but not
                // yet committed.
                var transacao = dBContext.Database.CurrentTransaction?.GetDbTransaction();

                if (conexao.State != ConnectionState.Open)
                {
                    conexao.Open();
                    abriuConexao = true;
                }

                var cmd = conexao.CreateCommand();
                cmd.CommandText = query;
                // When the context has an open transaction, SqlClient refuses to run a command on
                // that connection unless Transaction is set to it. With no current transaction
                // this is null and the command runs outside one.
                cmd.Transaction = transacao;
                cmd.CommandTimeout = 999999;
                cmd.AdicionarParameters(parametrosSql);
                log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                try
                {
                    // CloseConnection is used only when this method opened the connection, so
                    // disposing the reader closes it. A connection that was already open belongs
                    // to the context and stays open after the reader is disposed.
                    var behavior = abriuConexao ? CommandBehavior.CloseConnection : CommandBehavior.Default;

                    var reader = cmd.ExecuteReaderComTratamento(behavior, log);

                    log?.Info($"Executado SQL #{hashQuery}#\n");
                    return reader;
                }
                catch (Exception e)
                {
                    // The command is disposed here, then the exception is rethrown to the outer
                    // handler, which closes the connection only if this method opened it.
                    cmd.Dispose();
                    throw;
                }
            }
            catch (Exception e)
            {
                // Only a connection opened in this call is closed. A connection the context
                // already had open is left as it was.
                if (abriuConexao && conexao.State == ConnectionState.Open)
                {
                    conexao.Close();
                }
                throw;
            }
        }

        /// <summary>
        /// Retorna o resultado do DataReader para uma lista do objeto passado.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="dBContext"></param>
        /// <param name="parametrosSql"></param>
        /// <param name="usarConexaoTransacao"></param>
        public static List<T> ReadAsObject<T>(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null, bool usarConexaoTransacao = false, 
            bool aplicarTrimEmStrings = false)
            where T : class, new()
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ReadAsObject") : null;
            return ExecutarQuery<T>(query, dBContext, log, parametrosSql, usarConexaoTransacao, aplicarTrimEmStrings, (reader, aplicarTrim) => reader.ToListaDeObjetos<T>(aplicarTrim));
        }

        /// <summary>
        /// Retorna o resultado do DataReader para uma lista de dynamic.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dBContext"></param>
        /// <param name="parametrosSql"></param>
        /// <param name="usarConexaoTransacao"></param>
        public static List<dynamic> ReadAsDynamic(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null, bool usarConexaoTransacao = false,
            bool aplicarTrimEmStrings = false)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ReadAsDynamic") : null;
            return ExecutarQuery<dynamic>(query, dBContext, log, parametrosSql, usarConexaoTransacao, aplicarTrimEmStrings, (reader, aplicarTrim) => reader.ToListaDinamica(aplicarTrim));
        }
 
        /// <summary>
        /// Lógica compartilhada entre ReadAsObject e ReadAsDynamic.
        /// Qualquer alteração de robustez aqui reflete nos dois.
        /// </summary>
        private static List<T> ExecutarQuery<T>(
            string query,
            EnterpriseDBContext dBContext,
            Log log,
            List<ParametroSQL> parametrosSql,
            bool usarConexaoTransacao,
            bool aplicarTrimEmStrings,
            Func<DbDataReader, bool, List<T>> conversor) // Função recebe o reader E o aplicarTrim
        {
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";
            var retorno = new List<T>();
    
            if (!usarConexaoTransacao)
            {
                using (SqlConnection conexaoSql = new SqlConnection(dBContext.StringConexao))
                using (SqlCommand comando = new SqlCommand(query, conexaoSql))
                {
                    comando.AdicionarParameters(parametrosSql);
                    log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                    comando.Connection.Open();
                    comando.CommandTimeout = 999999;
    
                    using (var reader = comando.ExecuteReaderComTratamento(CommandBehavior.CloseConnection, log))
                    {
                        log?.Info($"Executado SQL #{hashQuery}#\n");
                        log?.Info($"Iniciando varredura e conversão. Colunas: {reader.FieldCount}");
                        // The converter reads every row while the reader is open. The returned
                        // list is complete and stays usable after the connection closes.
                        retorno = conversor(reader, aplicarTrimEmStrings); // Chama a lambda passando o Trim
                        log?.Info($"Registros: {retorno.Count}");
                        log?.Info($"Finalizado varredura e conversão");
                    }
                }
                return retorno;
            }

            //Transação
            var conexao = dBContext.Database.GetDbConnection();
            // Using the context's current transaction lets this query see rows written in that
            // transaction but not yet committed.
            var transacao = dBContext.Database.CurrentTransaction?.GetDbTransaction();
            bool abriuConexao = false;
     
            try
            {
                // Only a connection opened here is closed again, either through CloseConnection on
                // the reader or in the catch. A connection that was already open stays with the
                // context.
                if (conexao.State != ConnectionState.Open) { conexao.Open(); abriuConexao = true; }
                using (DbCommand cmd = conexao.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.Transaction = transacao;
                    cmd.CommandTimeout = 999999;
                    cmd.AdicionarParameters(parametrosSql);
                    log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                    CommandBehavior behavior = abriuConexao ? CommandBehavior.CloseConnection : CommandBehavior.Default;
      
                    using (DbDataReader reader = cmd.ExecuteReaderComTratamento(behavior, log))
                    {
                        log?.Info($"Executado SQL #{hashQuery}#\n");
                        log?.Info($"Iniciando varredura e conversão. Colunas: {reader.FieldCount}");
                        retorno = conversor(reader, aplicarTrimEmStrings); // Chama a lambda passando o Trim
                        log?.Info($"Registros: {retorno.Count}");
                        log?.Info($"Finalizado varredura e conversão");
                    }
                }
            }
            catch (Exception e)
            {
                if (abriuConexao && conexao.State == ConnectionState.Open) conexao.Close();
                throw;
            }
            return retorno;
        }

        /// <summary>
        /// Executa um SQL no banco de dados passado como parametro e retorna o resultado do SqlDataReader na propriedade de indice passada. A primeira coluna é a 0 (zero).
        /// </summary>
        /// <param name="query">SQL que será executado no banco de dados.</param>
        /// <param name="dBContext">Banco de dados que será executado o SQL. Utilize um EnterpriseDBContext como parametro</param>
        /// <param name="parametrosSql">Passa uma lista do tipo Parametro informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        public static object RetornarEscalar(string query, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.RetornarEscalar") : null;
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";

            using (SqlConnection conexao = new SqlConnection(dBContext.StringConexao))
            using (SqlCommand comando = new SqlCommand(query, conexao))
            {
                comando.AdicionarParameters(parametrosSql);
                log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                comando.Connection.Open();
                comando.CommandTimeout = 999999;
                object retornoSql = comando.ExecuteScalarComTratamento(log);
                log?.Info($"Executado SQL #{hashQuery}#\n");
                // A SQL NULL is returned as null rather than DBNull.Value, so callers only need a
                // null check.
                return Convert.IsDBNull(retornoSql) ? null : retornoSql;
            }
        }

        /// <summary>
        /// Obtem o valor em uma coluna com base nos parâmetros passados.
        /// </summary>
        /// <typeparam name="T">Tipo do retorno da coluna (string, int, double, decimal, object)</typeparam>
        /// <param name="nomeColuna">Nome da coluna que será retornada</param>
        /// <param name="nomeTabela">Nome da tabela que será pesquisada</param>
        /// <param name="condicao">Condição de pesquisa</param>
        /// <param name="valorCondicao">Valor da condição da pesquisa</param>
        /// <param name="dbContext">Contexto do banco para executar SQL</param>
        public static T ObterColuna<T>(string nomeColuna, string nomeTabela, string condicao, object valorCondicao, EnterpriseDBContext dbContext)
        {
            T retorno = default;

            // Only valorCondicao is sent as a parameter; nomeColuna, nomeTabela and condicao
            // become SQL text exactly as given. A null value becomes IS NULL, because "= NULL"
            // matches no row. For example, ("NOME", "ITEM", "OID", 5) gives "SELECT TOP 1 NOME AS
            // CAMPO FROM ITEM WHERE OID = @VALOR". TOP 1 has no ORDER BY, so with several matches
            // any one of them may come back.
            var sql = $"SELECT TOP 1 {nomeColuna} AS CAMPO FROM {nomeTabela} WHERE {condicao} {(valorCondicao != null ? "= @VALOR" : "IS NULL")}";
            var parametrosSql = valorCondicao != null ? new List<ParametroSQL>().Add("@VALOR", valorCondicao) : null;
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ObterColuna") : null;
            var hashQuery = log != null ? sql.GetHashCode().ToString() : "";

            using (var dataReader = ExecutarSQL.RetornarDataReader(sql, dbContext, parametrosSql))
            {
                log?.Info($"Executado SQL #{hashQuery}#\n");
                if (dataReader != null && dataReader.Read())
                {
                    // For string, trailing spaces from fixed-width columns are cut, and a NULL
                    // comes back as "" because DBNull.ToString() is empty. For value types a NULL
                    // gives default(T), for example 0 for int. When no row is found, default(T) is
                    // returned as well.
                    if (typeof(T) == typeof(string))
                        retorno = (T)Convert.ChangeType(dataReader["CAMPO"]?.ToString()?.TrimEnd(), typeof(T));
                    else
                        retorno = Convert.IsDBNull(dataReader["CAMPO"]) && typeof(T).IsValueType ? default : (T)Convert.ChangeType(dataReader["CAMPO"], typeof(T));
                }
                log?.Info($"Finalizado ObterColuna");
                return retorno;
            }
        }

        /// <summary>
        /// Obtem o valor em uma coluna com base nos parâmetros passados.
        /// </summary>
        /// <typeparam name="T">Tipo do retorno da coluna (string, int, double, decimal, object)</typeparam>
        /// <param name="nomeColuna">Nome da coluna que será retornada</param>
        /// <param name="nomeTabela">Nome da tabela que será pesquisada</param>
        /// <param name="condicao">Condição de pesquisa</param>
        /// <param name="valorCondicao">Valor da condição da pesquisa</param>
        /// <param name="dbContext">Contexto do banco para executar SQL</param>
        /// <param name="orderBy">Ordenação da pesquisa. Caso não seja informado, a ordem padrão é aleatorio. Para adicionar mais de um, passe como string com vírgula. Ex.: "IDICAD,OITE desc, COD"</param>
        public static List<T> ObterColunaList<T>(string nomeColuna, string nomeTabela, string condicao, object valorCondicao, EnterpriseDBContext dbContext, string orderBy = "")
        {
            List<T> retorno = new();

            // nomeColuna, nomeTabela, condicao and orderBy become SQL text as given; only the
            // value is sent as @VALOR.
            var sql = $"SELECT {nomeColuna} AS CAMPO FROM {nomeTabela} WHERE {condicao} {(valorCondicao != null ? "= @VALOR" : "IS NULL")}";
            // ORDER BY is appended only when orderBy is not blank; without it, row order is left
            // to the server.
            if (string.IsNullOrWhiteSpace(orderBy) == false)
                sql += $" ORDER BY {orderBy}";

            var parametrosSql = valorCondicao != null ? new List<ParametroSQL>().Add("@VALOR", valorCondicao) : null;
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ObterColunaList") : null;
            var hashQuery = log != null ? sql.GetHashCode().ToString() : "";

            using (var dataReader = ExecutarSQL.RetornarDataReader(sql, dbContext, parametrosSql))
            {
                log?.Info($"Executado SQL #{hashQuery}#\n");
                log?.Info($"Iniciando lista.");
                if (dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        T value = default;
                        if (typeof(T) == typeof(string))
                            value = (T)Convert.ChangeType(dataReader["CAMPO"]?.ToString()?.TrimEnd(), typeof(T));
                        else
                            value = Convert.IsDBNull(dataReader["CAMPO"]) && typeof(T).IsValueType ? default : (T)Convert.ChangeType(dataReader["CAMPO"], typeof(T));

                        retorno.Add(value);
                    }
                }
                log?.Info($"Registros: {retorno.Count}");
                log?.Info($"Finalizado lista");
                return retorno;
            }
        }

        /// <summary>
        /// Retorna um IEnumerable contendo o primeiro campo da consulta
        /// </summary>
        /// <param name="query"></param>
        /// <param name="dBContext"></param>
        /// <param name="parametrosSql"></param>
        public static List<T> ObterColunaList<T>(string query, EnterpriseDBContext dbContext, List<ParametroSQL> parametrosSql = null)
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ObterColunaList(query)") : null;
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";
            using (SqlConnection conexao = new SqlConnection(dbContext.StringConexao))
            using (SqlCommand comando = new SqlCommand(query, conexao))
            {
                comando.AdicionarParameters(parametrosSql);
                log?.Info($"Executando SQL #{hashQuery}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                comando.Connection.Open();
                comando.CommandTimeout = 999999;
                using (SqlDataReader dataReader = comando.ExecuteReaderComTratamento(CommandBehavior.CloseConnection, log))
                {
                    var primeiroCampo = dataReader.FieldCount;
                    log?.Info($"Executado SQL #{hashQuery}#\n");
                    log?.Info($"Iniciando lista. Colunas: {primeiroCampo}");
                    List<T> retorno = new();
                    if (dataReader.HasRows)
                    {
                        // The first column is read by the name taken once from GetName(0); any
                        // other columns in the query are ignored.
                        var nomeCampoBase = dataReader.GetName(0);
                        while (dataReader.Read())
                        {
                            T value = default;
                            if (typeof(T) == typeof(string))
                                value = (T)Convert.ChangeType(dataReader[nomeCampoBase]?.ToString()?.TrimEnd(), typeof(T));
                            else
                                value = Convert.IsDBNull(dataReader[nomeCampoBase]) && typeof(T).IsValueType ? default : (T)Convert.ChangeType(dataReader[nomeCampoBase], typeof(T));

                            retorno.Add(value);
                        }
                    }
                    log?.Info($"Registros: {retorno.Count}");
                    log?.Info($"Finalizado lista do resultado");
                    return retorno;
                }
            }
        }

        /// <summary>
        /// Retira os campos passados de uma tabela e-turbo. Exemplo: O comando :> SELECT ABAS, PESO, VALOR, QUANT FROM COMPONENTE, pode ser substituido por :> <see cref="Enterprise.DB.ExecutarSQL.ObterColunas(String, String, String, Object, EnterpriseDBContext, Boolean)" colunasTabela:"ABAS, PESO, VALOR, QUANT", nomeTabela:"COMPONENTE", ...
        /// </summary>
        /// <param name="colunasTabela">Colunas que serão selecionadas. Ex.: "ABAS, PESO, VALOR, QUANT". Caso queira tudo, basta passar "*"</param>
        /// <param name="nomeTabela">Nome da tabela.</param>
        /// <param name="condicao">Campo que será utilizado para selecionar. Ex.: "OID". Para passar parametros via comando, basta passar o nome da variável @nomeVariavel.</param>
        /// <param name="valorCondicao">Valor da condição. Deve conter o mesmo tipo da coluna que queira obter esse valor.</param>
        /// <param name="dbContext">Contexto do banco. Basta usar o ObterDBContextBD().</param>
        public static dynamic ObterColunas(string colunasTabela, string nomeTabela, string condicao, object valorCondicao, EnterpriseDBContext dbContext, bool aplicarTrimEmStrings = false)
        {
            dynamic retorno = null;

            var sql = $"SELECT TOP 1 {colunasTabela} FROM {nomeTabela} WHERE {condicao} {(valorCondicao != null ? "= @VALOR" : "IS NULL")}";
            var parametrosSql = valorCondicao != null ? new List<ParametroSQL>().Add("@VALOR", valorCondicao) : null;
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ObterColunas") : null;
            var hashQuery = log != null ? sql.GetHashCode().ToString() : "";

            using (var reader = ExecutarSQL.RetornarDataReader(sql, dbContext, parametrosSql))
            {
                int fieldCount = reader.FieldCount;
                log?.Info($"Executado SQL #{hashQuery}#\n");
                log?.Info($"Iniciando leitura e conversão dynamic. Colunas: {fieldCount}");
                // Single cannot fail here, because TOP 1 returns at most one row and HasRows
                // guarantees there is one.
                if (reader.HasRows)
                    retorno = reader.ToListaDinamica(aplicarTrimEmStrings).Single();
                else
                {
                    string[] colunas = new string[fieldCount];
                    for (int i = 0; i < fieldCount; i++)
                        colunas[i] = reader.GetName(i);
                    // With no row, an object is still returned with every selected column set to
                    // null. This lets callers read a member such as retorno.NOME without a
                    // missing-member error. With "*", the names come from the table's columns. If
                    // the query yields duplicate column names, they collapse into one member.
                    var colunasVazias = new System.Dynamic.ExpandoObject() as IDictionary<string, object>;
                    for (int i = 0; i < fieldCount; ++i)
                        colunasVazias[colunas[i]] = null;
                    retorno = colunasVazias;
                }
                log?.Info($"Finalizado leitura e conversão dynamic ObterColunas");
                return retorno;
            }
        }

        /// <summary>
        /// Retira os campos passados de uma tabela e-turbo. Exemplo: O comando :> SELECT ABAS, PESO, VALOR, QUANT FROM COMPONENTE, pode ser substituido por :> <see cref="Enterprise.DB.ExecutarSQL.ObterColunas(String, String, String, Object, EnterpriseDBContext, Boolean)" colunasTabela:"ABAS, PESO, VALOR, QUANT", nomeTabela:"COMPONENTE", ...
        /// </summary>
        /// <param name="colunasTabela">Colunas que serão selecionadas. Ex.: "ABAS, PESO, VALOR, QUANT". Caso queira tudo, basta passar "*"</param>
        /// <param name="nomeTabela">Nome da tabela.</param>
        /// <param name="condicao">Campo que será utilizado para selecionar. Ex.: "OID". Para passar parametros via comando, basta passar o nome da variável @nomeVariavel.</param>
        /// <param name="valorCondicao">Valor da condição. Deve conter o mesmo tipo da coluna que queira obter esse valor.</param>
        /// <param name="dbContext">Contexto do banco. Basta usar o ObterDBContextBD().</param>
        public static List<dynamic> ObterColunasList(string colunasTabela, string nomeTabela, string condicao, object valorCondicao, EnterpriseDBContext dbContext, bool aplicarTrimEmStrings = false)
        {
            // This builds the same text as ObterColunas without TOP 1, so every matching row comes
            // back. It runs on a separate connection through ReadAsDynamic.
            var sql = $"SELECT {colunasTabela} FROM {nomeTabela} WHERE {condicao} {(valorCondicao != null ? "= @VALOR" : "IS NULL")}";
            var parametrosSql = valorCondicao != null ? new List<ParametroSQL>().Add("@VALOR", valorCondicao) : null;
            return ReadAsDynamic(sql, dbContext, parametrosSql, false, aplicarTrimEmStrings);
        }

        /// <summary>
        /// Obtem o nome de um item peo OID.
        /// </summary>
        /// <param name="oidItem">Oid do item que será obtido o nome.</param>
        /// <param name="dbContext">Contexto do banco.</param>
        public static string ObterNome(int oidItem, EnterpriseDBContext dbContext)
        {
            var retorno = "";

            // The result is "" both when no item has this OID and when NOME is NULL. Trailing
            // spaces are cut.
            var sql = $"SELECT NOME FROM ITEM WHERE OID = @OID";
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.ObterNome") : null;
            var hashQuery = log != null ? sql.GetHashCode().ToString() : "";

            using (var dataReader = ExecutarSQL.RetornarDataReader(sql, dbContext, parametrosSql: new List<ParametroSQL>().Add("@OID", oidItem)))
            {
                log?.Info($"Executado SQL #{hashQuery}#\n");
                if (dataReader != null && dataReader.Read())
                    retorno = dataReader["NOME"]?.ToString()?.TrimEnd();
                log?.Info($"Finalizado ObterNome");
                return retorno;
            }
        }

        /// <summary>
        /// Verifica se existe algum registro na query passada como parâmetro
        /// </summary>
        /// <param name="query">Query da verificação. Usa o "EXISTS({query})", com isso, pode ser feito join, where, group by, etc</param>
        /// <param name="dbContext">DataContext que será usado para verificar a SQL</param>
        /// <param name="parametrosSql">Passa uma lista do tipo Parametro informado no arquivo ParametrosSql, assim, passando parametros e valores para o código SQL passado.</param>
        public static bool VerificarExisteRegistro(string query, EnterpriseDBContext dbContext, List<ParametroSQL> parametrosSql = null)
        {
            int indexFrom = query.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase);
            // Precondition: the first " FROM " (any case, with one space on each side) must belong
            // to the outer query, because everything before it is replaced. For example, "SELECT
            // A.OID FROM ITEM A WHERE A.X = @X" becomes "SELECT TOP 1 1 EXISTE FROM ITEM A WHERE
            // A.X = @X". A FROM that follows a line break or tab is not found, so the query goes
            // to the EXISTS form instead. That form only returns a row when USUARIO has a row with
            // OID = 1.
            string sqlEndcapsulado = indexFrom > -1 ?
                $"SELECT TOP 1 1 EXISTE{query.Substring(indexFrom)}" : 
                $"SELECT 1 EXISTE FROM USUARIO U (NOLOCK) WHERE U.OID = 1 AND EXISTS({query})";
            using (var dataReader = ExecutarSQL.RetornarDataReader(sqlEndcapsulado, dbContext, parametrosSql))
            {
                // The result is true as soon as one row is read; the EXISTE value itself is never
                // inspected.
                var existe = dataReader != null && dataReader.Read();
                return existe;
            }
        }


        /// <summary>
        /// Executa uma query com paginação nativa (OFFSET/FETCH) no SQL Server.
        /// </summary>
        /// <typeparam name="T">Tipo do objeto que as linhas serão convertidas.</typeparam>
        /// <param name="query">Query do cliente</param>
        /// <param name="numeroPagina">Página atual (começa em 1).</param>
        /// <param name="tamanhoPagina">Registros por página.</param>
        /// <param name="dBContext">Contexto com a string de conexão.</param>
        /// <param name="parametrosSql">Parâmetros SQL opcionais.</param>
        /// <param name="usarConexaoTransacao">Indica se deve usar a conexão e a transação atual do contexto no lugar de uma conexão nova.</param>
        public static PagedResult<T> RetornarPaginado<T>(string query, int numeroPagina, int tamanhoPagina, EnterpriseDBContext dBContext, List<ParametroSQL> parametrosSql = null, bool usarConexaoTransacao = false, 
            bool aplicarTrimEmStrings = false)
            where T : class, new()
        {
            var log = Enterprise.Utils.Env._("LOG_SQL") == "S" ? new Enterprise.Logging.Log("ExecutarSQL.RetornarPaginado") : null;
            var hashQuery = log != null ? query.GetHashCode().ToString() : "";

            // A page below 1 becomes 1 and a size of 0 or less becomes 100, so a call with (0, -5)
            // reads page 1 with 100 rows.
            if (numeroPagina < 1) numeroPagina = 1;
            if (tamanhoPagina <= 0) tamanhoPagina = 100;

            // The paged text is what runs and gets logged, but the #hash# is still taken from the
            // original query.
            var queryPaginada  = SqlHelper.MontarQueryPaginada(query, numeroPagina, tamanhoPagina, null);

            // Caso não use a Transação (retorna na conexão) faz o processo padrão
            if (usarConexaoTransacao == false)
            {
                using (SqlConnection conexaoSql = new SqlConnection(dBContext.StringConexao))
                using (SqlCommand comando = new SqlCommand(queryPaginada, conexaoSql))
                {
                    comando.AdicionarParameters(parametrosSql);
                    log?.Info($"Executando SQL #{hashQuery}# \n@@\n{queryPaginada}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                    comando.Connection.Open();
                    comando.CommandTimeout = 999999;

                    using (var reader = comando.ExecuteReaderComTratamento(CommandBehavior.CloseConnection, log))
                    {
                        log?.Info($"Executado SQL #{hashQuery}#\n");
                        log?.Info($"Iniciando varredura e conversão. Colunas: {reader.FieldCount}");
                        // The page is fully converted while the reader is open, so the result
                        // outlives the connection.
                        var pagedResult = reader.ToPagedResult<T>(numeroPagina, tamanhoPagina, aplicarTrimEmStrings);
                        log?.Info($"Registros: {pagedResult.RowsCount}");
                        log?.Info($"Finalizado varredura e conversão");
                        return pagedResult;
                    }
                }
            }

            // Caso use a Transação (nos casos de ser usado dentro do endpoint) faz via a conexão do EntityFramework
            // Essa lógica ignora o AUTOCOMMIT (TrackTransactions) e a conexão e roda na transação EF.
            bool abriuConexao = false;
            DbConnection? conexao = dBContext.Database.GetDbConnection();
            try
            {
                var transacao = dBContext.Database.CurrentTransaction?.GetDbTransaction();

                // The connection is opened only when it is closed, and abriuConexao records that
                // so only this method closes it.
                if (conexao.State != ConnectionState.Open)
                {
                    conexao.Open();
                    abriuConexao = true;
                }

                using (var comando = conexao.CreateCommand())
                {
                    comando.CommandText = queryPaginada;
                    comando.Transaction = transacao;
                    comando.CommandTimeout = 999999;
                    comando.AdicionarParameters(parametrosSql);
                    log?.Info($"Executando SQL #{hashQuery}# \n@@\n{queryPaginada}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
                    CommandBehavior behavior = abriuConexao
                        ? CommandBehavior.CloseConnection
                        : CommandBehavior.Default;


                    using (DbDataReader reader = comando.ExecuteReaderComTratamento(behavior, log))
                    {
                        log?.Info($"Executado SQL #{hashQuery}#\n");
                        log?.Info($"Iniciando varredura e conversão. Colunas: {reader.FieldCount}");
                        var pagedResult = reader.ToPagedResult<T>(numeroPagina, tamanhoPagina, aplicarTrimEmStrings);
                        log?.Info($"Registros: {pagedResult.RowsCount}");
                        log?.Info($"Finalizado varredura e conversão");
                        return pagedResult;
                    }
                }
            }
            catch (Exception e)
            {
                // Only a connection opened in this call is closed; a connection owned by the
                // context stays open for it.
                if (abriuConexao && conexao.State == ConnectionState.Open)
                    conexao.Close();

                throw;
            }
        }
    }
}
