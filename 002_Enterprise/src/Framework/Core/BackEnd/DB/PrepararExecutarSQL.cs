using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Enterprise.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Enterprise.Utils;

namespace Enterprise.DB;

/// <summary>
/// Executa um mesmo SQL repetidas vezes com diferentes parâmetros reutilizando o comando e conexão já preparados.
/// Descartar deste objeto ao terminar as execuções.
/// </summary>
public sealed class PrepararExecutarSQL : IDisposable
{
    private readonly DbConnection conexao;
    private readonly DbCommand comando;
    /// <summary>
    /// True only when this instance opened the connection. Dispose and the constructor's catch
    /// close only such a connection and leave one opened by the caller or by EF Core open.
    /// </summary>
    private readonly bool abriuConexao;
    private readonly Log log;
    private string hash;
    private bool descartado;

    public PrepararExecutarSQL(string query, EnterpriseDBContext dbContext, List<ParametroSQL> parametrosSql = null)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            throw new ArgumentException("O comando SQL deve ser informado.", nameof(query));
        }

        if (dbContext == null)
        {
            throw new ArgumentNullException(nameof(dbContext));
        }

        // The connection belongs to the DbContext. This class never disposes it.
        conexao = dbContext.Database.GetDbConnection();

        if (conexao == null)
        {
            throw new InvalidOperationException("Não foi possível obter a conexão do DbContext.");
        }

        try
        {
            if (conexao.State != ConnectionState.Open)
            {
                conexao.Open();
                abriuConexao = true;
            }

            comando = conexao.CreateCommand();
            comando.CommandText = query;
            // The timeout is in seconds.
            comando.CommandTimeout = 999999;
            // The command joins the transaction that is current at construction time. A
            // transaction started later is not picked up, because Transaction is set only here.
            comando.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();

            // Only parameters added here can later be changed by DefinirParametro. Prepare runs
            // after them so the parameter set is in place.
            comando.AdicionarParameters(parametrosSql);
            log = Env._("LOG_SQL") == "S" ? new Log("ExecutarSQLPreparado") : null;
            // string.GetHashCode is randomized per process in .NET, so the "#hash#" tags only
            // correlate log lines within one run. hash is "" when logging is off.
            hash = log != null ? query.GetHashCode().ToString() : "";
            log?.Info($"Preparando SQL #{query.GetHashCode()}# \n@@\n{query}{(parametrosSql != null ? parametrosSql.MontarParametrosLog() : "")}\n@@\n");
            comando.Prepare();
        }
        catch
        {
            // comando is null if CreateCommand itself failed. The original exception is rethrown
            // unchanged.
            comando?.Dispose();

            if (abriuConexao && conexao.State == ConnectionState.Open)
            {
                conexao.Close();
            }

            throw;
        }
    }

    public PrepararExecutarSQL(SqlTextBuilder sql, EnterpriseDBContext dbContext)
        : this(sql.Texto, dbContext, sql.ParametrosSql)
    {
    }

    public PrepararExecutarSQL(SqlQueryBuilder sql, EnterpriseDBContext dbContext)
        : this(sql.Texto, dbContext, sql.ParametrosSql)
    {
    }

    /// <summary>
    /// Troca o valor de um parâmetro já definido no comando.
    /// Os parâmetros devem ter sido definidos na construção usando o método <see cref="AdicionarParameters" />.
    /// </summary>
    public void DefinirParametro(string nomeParametro, object valorParametro)
    {
        VerificarNaoDescartado();

        // The name must match exactly, including the '@' prefix, and the match is case-sensitive.
        // SingleOrDefault throws if two parameters share the name.
        var parametro = comando.Parameters.Cast<DbParameter>().SingleOrDefault(x => x.ParameterName == nomeParametro);

        if (parametro == null)
        {
            throw new ArgumentException($"O parâmetro '{nomeParametro}' não foi definido no comando.", nameof(nomeParametro));
        }

        // A null value is sent as DBNull.
        parametro.Value = valorParametro ?? DBNull.Value;
    }

    /// <summary>
    /// Troca o valor de vários parâmetros já definidos no comando.
    /// Os parâmetros devem ter sido definidos na construção usando o método <see cref="AdicionarParameters" />.
    /// </summary>
    public void DefinirParametros(IEnumerable<ParametroSQL> parametrosSql)
    {
        if (parametrosSql == null)
        {
            return;
        }

        // Stops at the first unknown name. Values already set before it stay changed.
        foreach (var parametro in parametrosSql)
        {
            DefinirParametro(parametro.Nome, parametro.Valor);
        }
    }

    /// <summary>
    /// Executar comando SQL de insert/update/delete/create/alter/procedure.
    /// Retorna o Nº de registros que foram manipulados
    /// </summary>
    public int Executar()
    {
        VerificarNaoDescartado();

        try
        {
            var _numRegistrosAfetados = comando.ExecuteNonQuery();
            log?.Info($"Executado SQL #{comando.CommandText.GetHashCode()}#. Registros: {_numRegistrosAfetados}");
            return _numRegistrosAfetados;
        }
        catch (Exception err)
        {
            // The message includes the command text but not the parameter values.
            throw new SqlExecutionException("Erro ao executar SQL: " + err.Message + "\nComando SQL: " + comando.CommandText, err);
        }
    }

    /// <summary>
    /// Executa comando SQL que retorna um único valor (ex: SELECT COUNT(*) ...)
    /// </summary>
    public object ExecutarEscalar()
    {
        VerificarNaoDescartado();

        return comando.ExecuteScalarComTratamento(log);
    }

    /// <summary>
    /// Executa comando SQL e retorna um DbDataReader.
    /// E obrigatório chamar o comando Close do DataReader após finalizar seu uso
    /// </summary>
    public DbDataReader ExecutarReader(CommandBehavior comportamento = CommandBehavior.Default)
    {
        VerificarNaoDescartado();

        return comando.ExecuteReaderComTratamento(comportamento, log);
    }

    /// <summary>
    /// Executa comando SQL que insere os valores do DataReader no DataReaderMU e retorna o DataReaderMU
    /// E automaticamente chamado o comando Close do DataReader
    /// </summary>
    public DataReaderMU ExecutarReaderMU(CommandBehavior comportamento = CommandBehavior.Default)
    {
        VerificarNaoDescartado();

        // DataReaderMU receives the open reader. Closing it is left to DataReaderMU.
        return new DataReaderMU(comando.ExecuteReaderComTratamento(comportamento, log));
    }

    /// <summary>
    /// Executa o comando SQL e retorna uma lista de objetos forte tipado que está dentro do SQL
    /// </summary>
    public List<T> ExecutarRetornarObject<T>(bool usarConexaoTransacao = false,
        bool aplicarTrimEmStrings = false)
        where T : class, new()
    {
        return ExecutarQuery<T>(usarConexaoTransacao,
            aplicarTrimEmStrings,
            (reader, aplicarTrim) => reader.ToListaDeObjetos<T>(aplicarTrim));
    }

    /// <summary>
    /// Executa o comando SQL e retorna uma lista de objetos dinamico que está dentro do SQL
    /// </summary>
    public List<object> ExecutarRetornarDynamic<T>(bool usarConexaoTransacao = false,
        bool aplicarTrimEmStrings = false)
    {
        return ExecutarQuery<object>(usarConexaoTransacao,
            aplicarTrimEmStrings,
            (reader, aplicarTrim) => DBObjectsExtensions.ToListaDinamica(reader, aplicarTrim));
    }

    /// <summary>
    /// Método auxiliar para evitar duplicidade de código nos métodos ExecutarRetornarObject e
    /// ExecutarRetornarDynamic
    /// </summary>
    private List<T> ExecutarQuery<T>(
        bool usarConexaoTransacao,
        bool aplicarTrimEmStrings,
        Func<DbDataReader, bool, List<T>> conversor)
        where T : class, new()
    {
        List<T> _lista = new List<T>();

        using DbDataReader _dataReader = comando.ExecuteReaderComTratamento(CommandBehavior.Default, log);

        log?.Info("Executado SQL #" + hash + "#\n");

        log?.Info($"Iniciando varredura e conversão. Colunas: {_dataReader.FieldCount}");

        _lista = conversor(_dataReader, aplicarTrimEmStrings);

        log?.Info($"Registros: {_lista.Count}");

        log?.Info("Finalizado varredura e conversão");

        return _lista;
    }

    /// <summary>
    /// Repeated calls are no-ops. After disposal, the methods that check for it throw
    /// ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        if (descartado)
        {
            return;
        }

        descartado = true;

        comando.Dispose();

        if (abriuConexao && conexao.State == ConnectionState.Open)
        {
            conexao.Close();
        }
    }

    private void VerificarNaoDescartado()
    {
        if (descartado)
        {
            throw new ObjectDisposedException(nameof(PrepararExecutarSQL));
        }
    }
}

/// <summary>
/// Derives from InvalidOperationException so existing catches of that type still handle it.
/// </summary>
public class SqlExecutionException : InvalidOperationException
{
    public SqlExecutionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
