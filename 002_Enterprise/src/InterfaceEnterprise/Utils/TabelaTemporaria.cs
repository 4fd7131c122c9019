/*
 * Creates a SQL Server work table that lives as long as one object and is dropped on Dispose
 * unless ExcluirTabelaManualmente is set. A table can be built from a column list, from a list of
 * objects whose simple properties become its columns and rows, or from a SELECT by SELECT INTO.
 * Creation prefers a separate TmpEnter database and creates it when absent. It first clears its
 * own prefixed tables older than a day, and retries with a time and random suffix when the name is
 * taken. The created name and context are stored, used by ExcluirTabela, and then cleared.
 * TryOrGet runs a function and returns a fallback value if it throws.
 */
using Enterprise.DB;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Enterprise.Utils
{
    public class TabelaTemporaria : IDisposable
    {
        private EnterpriseDBContext _dbContext;

        public string Nome { get => _nomeTabela; }
        public bool ExcluirTabelaManualmente { get; set; } = false; // por padrão exclui a tabela temporária com dispose
        /// <summary>
        /// Holds the full name actually created, including any TmpEnter.. qualifier, _# prefix and
        /// suffix. Null or empty means this instance owns no table.
        /// </summary>
        private string _nomeTabela { get; set; }
        /// <summary>
        /// When true, CriarTabela skips TmpEnter and creates the table in the context's current
        /// database. CriarTabelaViaSelect does not read this flag.
        /// </summary>
        private bool _criarNoBancoDeProducao { get; set; } = false;
        /// <summary>
        /// When true, CriarTabela omits the _# prefix and skips the cleanup of old tables, since
        /// that cleanup matches only names starting with _#.
        /// </summary>
        private bool _nomeSemPrefixo { get; set; } = false;

        public TabelaTemporaria() { }
        public TabelaTemporaria(bool criarNoBancoDeProducao, bool nomeSemPrefixo = false)
        {
            this._criarNoBancoDeProducao = criarNoBancoDeProducao;
            this._nomeSemPrefixo = nomeSemPrefixo;
        }
        public bool CriarTabela(string nomeDesejado, string corpoCreate, string chavePrimaria, EnterpriseDBContext dbContext)
        {
            return _CriarTabela(nomeDesejado, corpoCreate, chavePrimaria, dbContext);
        }
        public bool CriarTabela(string nomeDesejado, string corpoCreate, EnterpriseDBContext dbContext)
        {
            return _CriarTabela(nomeDesejado, corpoCreate, null, dbContext);
        }
        /// <summary>
        /// Once a table is dropped, the name is cleared, so calling this again does nothing. It
        /// always returns true. A failing DROP propagates and leaves the name and context set.
        /// </summary>
        public bool ExcluirTabela()
        {
            if (!string.IsNullOrEmpty(this._nomeTabela))
            {
                ExecutarSQL.Executar(this._dbContext, "DROP TABLE " + this._nomeTabela);

                this._nomeTabela = null;
                this._dbContext = null;
            }
            return true;
        }
        /// <summary>
        /// With ExcluirTabelaManualmente true the table outlives the object, and the caller must
        /// call ExcluirTabela.
        /// </summary>
        public void Dispose()
        {
            if (!ExcluirTabelaManualmente)
                ExcluirTabela();
        }
        /// <summary>
        /// Calling this again on the same instance first drops the table it already owns.
        /// </summary>
        private bool _CriarTabela(string nomeDesejado, string corpoCreate, string chavePrimaria, EnterpriseDBContext dbContext)
        {
            bool ret = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(this._nomeTabela))
                {
                    this.ExcluirTabela();
                    ret = false;
                }
                // TmpEnter is used unless production was requested. If TmpEnter is missing and
                // cannot be created, the table goes into the current database instead.
                bool usarTabelaDoBancoTmpEnter = !this._criarNoBancoDeProducao && this.UsarBancoTmpEnter(dbContext);
                if (!this._nomeSemPrefixo)
                    TabelaTemporaria.ExcluirTabelasAntigas(usarTabelaDoBancoTmpEnter, dbContext); // exclui antigas tabelas temporárias (antes de criar nova, assim deixa espaço rápido no tempdb)

                corpoCreate = ColocarCollationNasColunas(corpoCreate, dbContext);

                int cont = 1;
                do
                {
                    // Example: nomeDesejado 'Itens' with TmpEnter and the default prefix gives
                    // 'TmpEnter.._#Itens'. If that name exists, or on any retry, the code appends
                    // '_' plus seven digits of minutes, seconds and milliseconds, then a random
                    // number from 1 to 998.
                    string nomeDesejadoAuxiliar = (usarTabelaDoBancoTmpEnter ? "TmpEnter.." : "") + (!this._nomeSemPrefixo ? "_#" : "") + nomeDesejado;
                    if (cont > 1 || VerificarTabelaExiste(nomeDesejadoAuxiliar, dbContext))
                        nomeDesejadoAuxiliar += "_" + DateTime.Now.ToString("mmssfff") + new Random().Next(1, 999).ToString();
                    string scriptSql = "CREATE TABLE " + (nomeDesejadoAuxiliar) + " (" + corpoCreate + (!string.IsNullOrWhiteSpace(chavePrimaria) ? ", PRIMARY KEY (" + chavePrimaria + ")" : "") + ")";
                    try
                    {
                        ExecutarSQL.Executar(dbContext, scriptSql);
                        ret = true;
                        this._nomeTabela = nomeDesejadoAuxiliar; // usado como indicador de que não houve exceção
                        this._dbContext = dbContext;
                    }
                    catch (Exception ex)
                    {
                        // Only the name-collision error, matched on its English or Portuguese
                        // message text, leads to another attempt; any other failure propagates.
                        if (ex.Message.Contains("already an object named") || ex.Message.Contains("existe um objeto chamado"))
                        {
                            // segue o jogo
                        }
                        else
                        {
                            throw;
                        }
                    }
                    cont++;
                }
                while (string.IsNullOrWhiteSpace(this._nomeTabela) && cont < 10); // sai depois de criar o arquivo ou 10 tentativas com erro de "already an object"

                // At most nine attempts run: cont starts at 1 and the loop stops once it reaches
                // 10.
                if (string.IsNullOrWhiteSpace(this._nomeTabela) && cont >= 10)
                    throw new Exception("Não foi possível criar tabela temporária [" + nomeDesejado + "]");
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }
        private bool VerificarTabelaExiste(string nomeTabela, EnterpriseDBContext dbContext)
        {
            // OBJECT_ID also resolves a name qualified with TmpEnter.., so the check looks in the
            // same database the CREATE will target. A positive id means the table exists.
            var arrDict = ExecutarSQL.Dict("SELECT OBJECT_ID('" + nomeTabela?.Replace("'", "''") + "') AS IDTABELA", dbContext);
            var idTabela = Convert.ToInt32(arrDict[0]["IDTABELA"]);

            return idTabela > 0;
        }
        private bool UsarBancoTmpEnter(EnterpriseDBContext dbContext)
        {
            string collation = "";
            string recovery = "";
            // Looks TmpEnter up in the server's database list and tries to create it if absent.
            // The result decides whether table names are qualified with TmpEnter..
            bool usarTabelaDoBancoTmpEnter = BuscarBancoTmpEnter(out collation, out recovery, dbContext);
            if (!usarTabelaDoBancoTmpEnter)
                usarTabelaDoBancoTmpEnter = CriarBancoTmpEnter(dbContext);
            return usarTabelaDoBancoTmpEnter;
        }
        private bool BuscarBancoTmpEnter(out string collation_RET, out string recovery_RET, EnterpriseDBContext dbContext)
        {
            string sql = @"SELECT DATABASEPROPERTYEX(D.NAME,'Collation') AS COLLATION, DATABASEPROPERTYEX(D.NAME,'Recovery') AS RECOVERY
                         FROM SYS.SYSDATABASES D WHERE NAME = 'TmpEnter'";
            var arrDict = ExecutarSQL.Dict(sql, dbContext);
            if (arrDict.Count > 0)
            {
                collation_RET = arrDict[0]["COLLATION"]?.ToString();
                recovery_RET = arrDict[0]["RECOVERY"]?.ToString();
                return true;
            }
            else
            {
                collation_RET = "";
                recovery_RET = "";
                return false;
            }
        }
        private string ObterCollationBD(EnterpriseDBContext dbContext)
        {
            var arrDict = ExecutarSQL.Dict("SELECT DATABASEPROPERTYEX(DB_NAME(),'Collation') AS COLLATION", dbContext);
            return arrDict[0]["COLLATION"]?.ToString();
        }
        /// <summary>
        /// Gives TmpEnter the current database's collation and sets its recovery model to simple.
        /// Any failure, such as lacking permission to create a database, returns false instead of
        /// throwing.
        /// </summary>
        private bool CriarBancoTmpEnter(EnterpriseDBContext dbContext)
        {
            bool ret = false;
            string collation = ObterCollationBD(dbContext);

            try
            {
                string scriptSql = "CREATE DATABASE TmpEnter" + (!string.IsNullOrWhiteSpace(collation) ? " COLLATE " + collation : "");
                scriptSql += ";" + Environment.NewLine + "ALTER DATABASE TmpEnter SET RECOVERY SIMPLE;"; // sempre manter em recovery simple
                ExecutarSQL.Executar(dbContext, scriptSql);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Adds a COLLATE clause with the current database's collation after each CHAR(, VARCHAR(
        /// or NCHAR( type that lacks one. This keeps text columns built in TmpEnter comparing like
        /// the caller's database. The collation is queried once, on the first match; if it comes
        /// back empty, the loop stops and the text is left as is.
        /// </summary>
        private string ColocarCollationNasColunas(string corpoCreate, EnterpriseDBContext dbContext)
        {
            string collation = "";
            int indiceQuebraColuna = corpoCreate.IndexOf("CHAR(", 0, StringComparison.OrdinalIgnoreCase);
            while (indiceQuebraColuna >= 0)
            {
                var indiceInicioTipoVarchar = indiceQuebraColuna + "CHAR(".Length;
                var indiceFinalColuna = indiceInicioTipoVarchar + corpoCreate.Substring(indiceInicioTipoVarchar).IndexOf(")");
                // Only a length text shorter than five characters qualifies: 'VARCHAR(1000)' and
                // 'VARCHAR(MAX)' get COLLATE, 'VARCHAR(10000)' does not. A type already followed
                // by COLLATE is left alone.
                if (indiceFinalColuna >= 0 && indiceFinalColuna - indiceInicioTipoVarchar < 5 && !corpoCreate.Substring(indiceFinalColuna + 1).TrimStart().StartsWith("COLLATE ", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(collation))
                        collation = ObterCollationBD(dbContext);
                    if (string.IsNullOrWhiteSpace(collation))
                        break;
                    corpoCreate = corpoCreate.Substring(0, indiceFinalColuna + 1) + " COLLATE " + collation + corpoCreate.Substring(indiceFinalColuna + 1);
                }
                // The search resumes inside the current type's parentheses, so each type is
                // visited once and the inserted clause is never matched again.
                indiceQuebraColuna = corpoCreate.IndexOf("CHAR(", indiceInicioTipoVarchar, StringComparison.OrdinalIgnoreCase);
            }

            return corpoCreate;
        }
        /// <summary>
        /// Drops user tables whose names start with _# and that were created more than a day ago,
        /// in TmpEnter or the current database. The brackets make the underscore literal in LIKE.
        /// Tables made with nomeSemPrefixo never match.
        /// </summary>
        public static void ExcluirTabelasAntigas(bool usarTmpEnter, EnterpriseDBContext dbContext)
        {
            string banco = usarTmpEnter ? "TmpEnter.." : "";
            string sql = $@"SELECT T.NAME, T.CRDATE FROM {banco}SYSOBJECTS T 
                         WHERE TYPE = 'U' AND NAME LIKE '[_]#%' AND CRDATE < (GETDATE() - 1)";
            var arrDict = ExecutarSQL.Dict(sql, dbContext);
            if (arrDict.Count > 0)
            {
                foreach (var row in arrDict)
                {
                    ExecutarSQL.Executar(dbContext, "DROP TABLE " + banco + row["NAME"]?.ToString());
                }
            }
        }
        private string ObterNomeBD(EnterpriseDBContext dbContext)
        {
            var arrDict = ExecutarSQL.Dict("SELECT DB_NAME() AS BANCO", dbContext);
            return arrDict[0]["BANCO"]?.ToString();
        }
        /// <summary>
        /// Properties of other types are ignored. The same properties list, in the order
        /// GetProperties returns it, drives both the column list and each VALUES tuple, so columns
        /// and values line up.
        /// </summary>
        public bool CriarTabelaViaList<T>(string nomeDesejado, List<T> lista, EnterpriseDBContext dbContext)
        {
            var type = typeof(T);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(x =>
                x.PropertyType == typeof(string) ||
                x.PropertyType == typeof(int) ||
                x.PropertyType == typeof(decimal) ||
                x.PropertyType == typeof(DateTime) ||
                x.PropertyType == typeof(bool) ||
                x.PropertyType == typeof(double) ||
                x.PropertyType == typeof(int?) ||
                x.PropertyType == typeof(decimal?) ||
                x.PropertyType == typeof(DateTime?) ||
                x.PropertyType == typeof(bool?) ||
                x.PropertyType == typeof(double?)
            ).ToList();
            var corpoCreate = "";
            var listaNomesColunas = new List<string>();
            foreach (var prop in properties)
            {
                corpoCreate += corpoCreate != "" ? ", " : "";
                // Strings become VARCHAR(1000), which then receives a COLLATE clause; bools become
                // TINYINT.
                if (prop.PropertyType == typeof(string))
                    corpoCreate += prop.Name + " " + $"VARCHAR(1000)";
                else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
                    corpoCreate += prop.Name + " " + $"INT";
                else if (prop.PropertyType == typeof(decimal) || prop.PropertyType == typeof(decimal?))
                    corpoCreate += prop.Name + " " + $"DECIMAL(18,5)";
                else if (prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
                    corpoCreate += prop.Name + " " + $"DATETIME";
                else if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
                    corpoCreate += prop.Name + " " + $"TINYINT";
                else if (prop.PropertyType == typeof(double) || prop.PropertyType == typeof(double?))
                    corpoCreate += prop.Name + " " + $"FLOAT";
            }

            bool ret = this.CriarTabela(nomeDesejado, corpoCreate, dbContext);

            string dados = "";
            int cont = 1;
            // Rows are inserted only when the table was created. An empty list leaves an empty
            // table.
            for (int i = 0; i <= lista.Count - 1 && ret; i++)
            {
                string obj = "";

                foreach (var prop in properties)
                {
                    obj += obj != "" ? ", " : "";
                    var valor = prop.GetValue(lista[i]);
                    // A null value is written as the SQL keyword null; any other value is
                    // formatted by SqlHelper.FormatarValorSql.
                    if (valor != null)
                        obj += SqlHelper.FormatarValorSql(valor, true);
                    else
                        obj += "null";
                }

                dados += (string.IsNullOrWhiteSpace(dados) ? "" : "," + Environment.NewLine) + "(" + obj + ")";
                // Rows are sent in batches of 1000 per INSERT, which is SQL Server's limit for one
                // VALUES list. Example: 2500 items give inserts of 1000, 1000 and 500 rows.
                if (cont == 1000 || i == lista.Count - 1)
                {
                    ExecutarSQL.Executar(dbContext, "INSERT INTO " + this.Nome + " " + Environment.NewLine + "VALUES " + dados);
                    cont = 1;
                    dados = "";
                }
                else
                {
                    cont++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the table with SELECT * INTO from the query wrapped as a derived table. Unlike
        /// CriarTabela, it uses TmpEnter whenever available and always adds the _# prefix.
        /// </summary>
        public bool CriarTabelaViaSelect(string nomeDesejado, string select, EnterpriseDBContext dbContext, List<ParametroSQL> parametrosSql = null)
        {
            string selectBase = select.Trim().ReplaceLineEndings(" ").RemoverEspacosDuplicados();

            bool selectComOrderByInseridoViaInsert = false;
            // SQL Server rejects ORDER BY in a derived table unless TOP is present. So when the
            // outer query ends with ORDER BY, the table is first created from a TOP 0 copy that
            // only defines the columns, and the original query is inserted afterwards. A query
            // starting with SELECT TOP is used unchanged.
            if (!selectBase.StartsWith("SELECT TOP ", StringComparison.OrdinalIgnoreCase))
            {
                int indiceOrderBy = selectBase.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
                // A FROM after the last ORDER BY means that ORDER BY belongs to a subquery, so the
                // query is used unchanged.
                if (indiceOrderBy > 0 && selectBase.Substring(indiceOrderBy).Contains("FROM", StringComparison.OrdinalIgnoreCase))
                    indiceOrderBy = 0; // ignora ORDER BY se estiver apenas dentro de uma subquery

                if (indiceOrderBy > 0)
                {
                    // se tem ORDER BY na query principal, cria a tabela temporária sem o ORDER BY
                    selectComOrderByInseridoViaInsert = true;
                    // Substring(6) removes the leading 'SELECT'. With DISTINCT, the rest is
                    // trimmed and its first 8 characters are dropped. Example: 'SELECT a FROM t
                    // ORDER BY a' becomes 'SELECT TOP 0 a FROM t ORDER BY a'.
                    string restoSelect = select.Trim().Substring(6);
                    if (selectBase.StartsWith("SELECT DISTINCT ", StringComparison.OrdinalIgnoreCase))
                        selectBase = "SELECT DISTINCT TOP 0" + restoSelect.TrimStart().Substring(8);
                    else
                        selectBase = "SELECT TOP 0" + restoSelect;
                }
            }

            bool ret = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(this._nomeTabela))
                {
                    this.ExcluirTabela();
                    ret = false;
                }
                bool usarTabelaDoBancoTmpEnter = this.UsarBancoTmpEnter(dbContext);
                TabelaTemporaria.ExcluirTabelasAntigas(usarTabelaDoBancoTmpEnter, dbContext); // exclui antigas tabelas temporárias (antes de criar nova, assim deixa espaço rápido no tempdb)

                int cont = 1;
                do
                {
                    string nomeDesejadoAuxiliar = (usarTabelaDoBancoTmpEnter ? "TmpEnter.." : "") + "_#" + nomeDesejado;
                    if (cont > 1 || this.VerificarTabelaExiste(nomeDesejadoAuxiliar, dbContext))
                        nomeDesejadoAuxiliar += "_" + DateTime.Now.ToString("mmssfff") + new Random().Next(1, 999).ToString();
                    // SQL Server requires the alias V on a derived table. The same parameters go
                    // to this statement and to the later INSERT.
                    var scriptSql = $"SELECT * INTO { nomeDesejadoAuxiliar } FROM ({ (selectComOrderByInseridoViaInsert ? selectBase : select) }) V";
                    try
                    {
                        ExecutarSQL.Executar(dbContext, scriptSql, parametrosSql);
                        ret = true;
                        this._nomeTabela = nomeDesejadoAuxiliar; // usado como indicador de que não houve exceção
                        this._dbContext = dbContext;
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.Contains("already an object named") || ex.Message.Contains("existe um objeto chamado"))
                        {
                            // segue o jogo
                        }
                        else
                        {
                            throw;
                        }
                    }
                    cont++;
                }
                while (string.IsNullOrWhiteSpace(this._nomeTabela) && cont < 10); // sai depois de criar o arquivo ou 10 tentativas com erro de "already an object"

                if (string.IsNullOrWhiteSpace(this._nomeTabela) && cont >= 10)
                    throw new Exception("Não foi possível criar tabela temporária [" + nomeDesejado + "]");

                if (selectComOrderByInseridoViaInsert)
                {
                    // INSERT with no column list fills the empty table from the original query, so
                    // it depends on the TOP 0 copy producing the same columns in the same order.
                    ExecutarSQL.Executar(dbContext, "INSERT INTO " + this._nomeTabela + " " + select, parametrosSql);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }
    }
    public class TryOrGet
    {
        /// <summary>
        /// Any exception from fn is caught and the fallback returned. Example: _(() =&gt;
        /// int.Parse("x"), -1) returns -1.
        /// </summary>
        public static T _<T>(Func<T> fn, T valorCasoExcecao)
        {
            try
            {
                return fn();
            }
            catch (Exception)
            {
                return valorCasoExcecao;
            }
        }
    }
}
