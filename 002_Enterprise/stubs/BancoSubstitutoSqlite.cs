// SUBSTITUTO (stand-in): o SQLite faz as vezes do SQL Server para experimentar e testar o servidor
// onde não há SQL Server. Só age com DB_PROVIDER=sqlite (DB_NAME = caminho do arquivo); sem essa
// configuração tudo continua em UseSqlServer, como no código original.
// Um arquivo novo recebe o esquema do modelo do EF (EnsureCreated). O que o SQLite não tem do SQL Server
// e o modelo/código usa é suprido aqui: GETDATE() (também "SET @p = GETDATE()" com SqlParameter de saída),
// dbo.valida_ean e o procedimento dbo.atualoid; e o modelo
// é ajustado só para o SQLite (AjustadorDeModeloSqlite): sem esquemas msg/rel/web, sem tipos de coluna do
// SQL Server (varchar(max)...) e com o padrão GETDATE() traduzido.
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using Enterprise.Utils;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Enterprise.DB;

public static class BancoSubstitutoSqlite
{
    // Lazy: o esquema de um arquivo novo é criado uma só vez, mesmo que várias threads o abram juntas.
    private static readonly ConcurrentDictionary<string, Lazy<bool>> _esquemasCriados = new();

    public static bool Ativo => string.Equals(Env._("DB_PROVIDER"), "sqlite", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Usa o SQL Server como o código original, ou o SQLite quando DB_PROVIDER=sqlite.
    /// </summary>
    public static T UsarBancoConfigurado<T>(this T builder, string stringConexao,
        Action<Microsoft.EntityFrameworkCore.Infrastructure.SqlServerDbContextOptionsBuilder> opcoesSqlServer = null)
        where T : DbContextOptionsBuilder
    {
        if (!Ativo)
        {
            return (T)builder.UseSqlServer(stringConexao, opcoesSqlServer);
        }

        string arquivo = Env._("DB_NAME");
        // As relações do modelo servem à navegação do EF; as tabelas legadas não impõem chaves estrangeiras.
        string conexao = $"Data Source={arquivo};Foreign Keys=False";
        ConfigurarSqlite(builder, conexao);

        _ = _esquemasCriados.GetOrAdd(arquivo, _ => new Lazy<bool>(() =>
        {
            using var dbContext = new EnterpriseDBContext(ConfigurarSqlite(new DbContextOptionsBuilder<EnterpriseDBContext>(), conexao).Options);
            if (dbContext.Database.EnsureCreated())
            {
                // Tabela de controle de OIDs (fora do modelo do EF), usada por ReservarFaixaDeOids e dbo.atualoid.
                dbContext.Database.ExecuteSqlRaw(
                    "CREATE TABLE IF NOT EXISTS CONTROLAOID (ULTIMOOID INTEGER NOT NULL, DELTA INTEGER NOT NULL);" +
                    "INSERT INTO CONTROLAOID (ULTIMOOID, DELTA) VALUES (0, 1);");
            }
            return true;
        })).Value;

        return builder;
    }

    /// <summary>
    /// Depois do OnModelCreating do contexto, adapta o modelo ao SQLite (só com DB_PROVIDER=sqlite; o SQL Server
    /// continua com o modelo como está).
    /// </summary>
    private class AjustadorDeModeloSqlite : ModelCustomizer
    {
        public AjustadorDeModeloSqlite(ModelCustomizerDependencies dependencies) : base(dependencies) { }

        public override void Customize(ModelBuilder modelBuilder, DbContext context)
        {
            base.Customize(modelBuilder, context);

            var entidades = modelBuilder.Model.GetEntityTypes().Where(e => e.GetTableName() != null).ToList();

            // O SQLite não tem esquemas: msg/rel/web caem no banco principal; um nome de tabela que já existe
            // em outro esquema ganha o esquema como prefixo (ex.: web_Modulo).
            var nomesNoDbo = entidades.Where(e => e.GetSchema() is null or "dbo")
                .Select(e => e.GetTableName()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var entidade in entidades)
            {
                string esquema = entidade.GetSchema();
                if (esquema != null && esquema != "dbo" && nomesNoDbo.Contains(entidade.GetTableName()))
                {
                    entidade.SetTableName($"{esquema}_{entidade.GetTableName()}");
                }
                entidade.SetSchema(null);
            }

            // O SQLite não distingue maiúsculas em nomes. Tabela mapeada com outra grafia por uma segunda entidade
            // (SENHVENCAD e senhvencad): a de mais colunas é criada e as outras a leem, se só usam colunas dela.
            foreach (var grupo in entidades.GroupBy(e => e.GetTableName(), StringComparer.OrdinalIgnoreCase))
            {
                var grafias = grupo.GroupBy(e => e.GetTableName()).ToList();
                if (grafias.Count < 2)
                {
                    continue;
                }

                var principal = grafias.OrderByDescending(g => g.Sum(e => ColunasDaTabela(e).Count)).First();
                var colunasDaPrincipal = principal.SelectMany(ColunasDaTabela).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var outra in grafias.Where(g => g != principal))
                {
                    if (!outra.SelectMany(ColunasDaTabela).All(colunasDaPrincipal.Contains))
                    {
                        throw new InvalidOperationException($"SQLite: a tabela {outra.Key} repete {principal.Key} com outras colunas.");
                    }
                    foreach (var entidade in outra)
                    {
                        entidade.SetIsTableExcludedFromMigrations(true);
                    }
                }
            }

            // Colunas da mesma tabela com grafias diferentes (VICMSMONORET e vICMSMonoRet) são uma só no SQL Server.
            // Entre entidades que dividem a tabela, passam a usar a mesma grafia; na mesma entidade o EF não aceita
            // duas propriedades numa coluna, e a segunda ganha coluna própria (vICMSMonoRet_ValorICMSMonofasicoRetencao).
            foreach (var tabela in entidades.GroupBy(e => e.GetTableName()))
            {
                var colunas = tabela.SelectMany(e => e.GetDeclaredProperties())
                    .Select(p => (Propriedade: p, Nome: p.GetColumnName()))
                    .Where(c => c.Nome != null)
                    .ToList();
                foreach (var mesmaColuna in colunas.GroupBy(c => c.Nome, StringComparer.OrdinalIgnoreCase))
                {
                    var primeira = mesmaColuna.First();
                    foreach (var coluna in mesmaColuna.Skip(1).Where(c => c.Nome != primeira.Nome))
                    {
                        bool mesmaEntidade = coluna.Propriedade.DeclaringType.ContainingEntityType.GetRootType()
                            == primeira.Propriedade.DeclaringType.ContainingEntityType.GetRootType();
                        coluna.Propriedade.SetColumnName(mesmaEntidade ? $"{coluna.Nome}_{coluna.Propriedade.Name}" : primeira.Nome);
                    }
                }
            }

            foreach (var propriedade in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetDeclaredProperties()))
            {
                // Tipos do SQL Server (varchar(max), numeric(15, 2)...): o SQLite usa o tipo que o provedor escolhe.
                propriedade.SetColumnType(null);

                string padrao = propriedade.GetDefaultValueSql();
                if (padrao != null && padrao.Contains("GETDATE()", StringComparison.OrdinalIgnoreCase))
                {
                    propriedade.SetDefaultValueSql(padrao.Replace("GETDATE()", "datetime('now', 'localtime')", StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        private static List<string> ColunasDaTabela(IMutableEntityType entidade) =>
            entidade.GetProperties().Select(p => p.GetColumnName()).Where(c => c != null).ToList();
    }

    private static DbContextOptionsBuilder ConfigurarSqlite(DbContextOptionsBuilder builder, string conexao) =>
        builder.UseSqlite(conexao)
            .ReplaceService<IModelCustomizer, AjustadorDeModeloSqlite>()
            .AddInterceptors(new InterceptadorSqlite())
            .ConfigureWarnings(w => w.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.SqliteEventId.SchemaConfiguredWarning));

    /// <summary>
    /// Registra em cada conexão as funções do SQL Server que o modelo e o código usam e traduz os comandos
    /// T-SQL que o SQLite não entende.
    /// </summary>
    private class InterceptadorSqlite : DbCommandInterceptor, IDbConnectionInterceptor
    {
        public void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData) => RegistrarFuncoes(connection);

        public Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        {
            RegistrarFuncoes(connection);
            return Task.CompletedTask;
        }

        private static void RegistrarFuncoes(DbConnection connection)
        {
            var sqlite = (SqliteConnection)connection;
            sqlite.CreateFunction("GETDATE", () => DateTime.Now);
            sqlite.CreateFunction("valida_ean", (string codigo) => EanValido(codigo) ? 1 : 0);
        }

        // Comandos aceitam parâmetros do SQL Server (SqlParameter) passados ao ExecuteSqlRaw.
        public override DbCommand CommandCreated(CommandEndEventData eventData, DbCommand result)
            => result is SqliteCommand original and not ComandoSqlite
                ? new ComandoSqlite { Connection = original.Connection, Transaction = original.Transaction, CommandTimeout = original.CommandTimeout }
                : result;

        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            // "SET @dataHora = GETDATE()" (ObterDataHoraBD): devolve a hora no parâmetro de saída.
            var setGetDate = System.Text.RegularExpressions.Regex.Match(command.CommandText, @"^\s*SET\s+(@\w+)\s*=\s*GETDATE\(\)\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (setGetDate.Success)
            {
                command.Parameters[setGetDate.Groups[1].Value].Value = DateTime.Now;
                return InterceptionResult<int>.SuppressWithResult(1);
            }

            if (!command.CommandText.TrimStart().StartsWith("EXEC dbo.atualoid", StringComparison.OrdinalIgnoreCase))
            {
                command.CommandText = Traduzir(command.CommandText);
                return result;
            }

            // dbo.atualoid: incrementa o contador de OIDs e devolve o novo valor no parâmetro de saída.
            using var comando = command.Connection.CreateCommand();
            comando.Transaction = command.Transaction;
            comando.CommandText =
                "UPDATE CONTROLAOID SET ULTIMOOID = ULTIMOOID + 1;" +
                "SELECT ULTIMOOID FROM CONTROLAOID;";
            command.Parameters["@novooid"].Value = Convert.ToInt32(comando.ExecuteScalar());
            return InterceptionResult<int>.SuppressWithResult(1);
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            command.CommandText = Traduzir(command.CommandText);
            return result;
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            command.CommandText = Traduzir(command.CommandText);
            return result;
        }

        private static string Traduzir(string sql) => sql.Replace("dbo.valida_ean(", "valida_ean(", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Comando do SQLite que aceita parâmetros de outro provedor (o SqlParameter que o código passa ao
    /// ExecuteSqlRaw): cada um entra no comando como SqliteParameter, e a busca por nome devolve o original,
    /// para que o interceptador preencha os parâmetros de saída que o código lê depois.
    /// </summary>
    private sealed class ComandoSqlite : SqliteCommand
    {
        private ParametrosTolerantes _parametros;

        protected override DbParameterCollection DbParameterCollection => _parametros ??= new ParametrosTolerantes(Parameters);
    }

    private sealed class ParametrosTolerantes : DbParameterCollection
    {
        private readonly SqliteParameterCollection _sqlite;
        private readonly Dictionary<string, DbParameter> _originais = new(StringComparer.OrdinalIgnoreCase);

        public ParametrosTolerantes(SqliteParameterCollection sqlite) => _sqlite = sqlite;

        public override int Add(object value)
        {
            if (value is DbParameter parametro and not SqliteParameter)
            {
                _originais[parametro.ParameterName] = parametro;
                value = new SqliteParameter(parametro.ParameterName, parametro.Direction == ParameterDirection.Output ? DBNull.Value : parametro.Value ?? DBNull.Value);
            }
            return _sqlite.Add(value);
        }

        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { _originais.Clear(); _sqlite.Clear(); }
        public override bool Contains(object value) => _sqlite.Contains(value);
        public override bool Contains(string value) => _sqlite.Contains(value);
        public override void CopyTo(Array array, int index) => _sqlite.CopyTo(array, index);
        public override int Count => _sqlite.Count;
        public override System.Collections.IEnumerator GetEnumerator() => _sqlite.GetEnumerator();
        public override int IndexOf(object value) => _sqlite.IndexOf(value);
        public override int IndexOf(string parameterName) => _sqlite.IndexOf(parameterName);
        public override void Insert(int index, object value) => _sqlite.Insert(index, value);
        public override void Remove(object value) => _sqlite.Remove(value);
        public override void RemoveAt(int index) => _sqlite.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _sqlite.RemoveAt(parameterName);
        public override object SyncRoot => _sqlite.SyncRoot;
        protected override DbParameter GetParameter(int index) => _sqlite[index];
        protected override DbParameter GetParameter(string parameterName)
            => _originais.TryGetValue(parameterName, out var original) ? original : _sqlite[parameterName];
        protected override void SetParameter(int index, DbParameter value) => _sqlite[index] = (SqliteParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _sqlite[parameterName] = (SqliteParameter)value;
    }

    /// <summary>
    /// Dígito verificador GTIN/EAN (8, 12, 13 ou 14 dígitos), como a função dbo.valida_ean do banco.
    /// </summary>
    public static bool EanValido(string codigo)
    {
        codigo = codigo?.Trim();
        if (string.IsNullOrEmpty(codigo) || !codigo.All(char.IsDigit) || !new[] { 8, 12, 13, 14 }.Contains(codigo.Length))
        {
            return false;
        }

        int soma = 0;
        for (int i = codigo.Length - 2, peso = 3; i >= 0; i--, peso = peso == 3 ? 1 : 3)
        {
            soma += (codigo[i] - '0') * peso;
        }

        return (10 - soma % 10) % 10 == codigo[^1] - '0';
    }
}
