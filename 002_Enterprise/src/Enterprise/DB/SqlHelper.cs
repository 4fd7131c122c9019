using Enterprise.Datasets.Lib;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Enterprise.DB
{
    public static class SqlHelper
    {
        #region ToSqlWhere

        /// <summary>
        /// Returns "" when the filter is null or not filled. Without parametrosSql the filter
        /// writes its own SQL; with it, Operador and Valor are read through dynamic.
        /// </summary>
        public static string ToSqlWhere(string nomeColuna, IFiltro filtro, List<ParametroSQL> parametrosSql = null)
        {
            if (filtro != null && filtro.FiltroPreenchido())
            {
                if (parametrosSql != null)
                {
                    //Obs.: a versão default da operação abaixo não serve porque o C# não vai conseguir enxergar
                    //o método específico para FiltroPeriodo e o SQL gerado vai ser apenas o default.
                    if (filtro is FiltroPeriodo)
                        return _ToSqlWhereComParametroPeriodo(nomeColuna, (FiltroPeriodo)filtro, parametrosSql);
                    else
                        return _ToSqlWhereComParametro(nomeColuna, ((dynamic)filtro).Operador, ((dynamic)filtro).Valor, parametrosSql);
                }
                else
                    return filtro.ToSqlWhere(nomeColuna);
            }
            else
                return "";
        }

        /// <summary>
        /// Monta o SQL para um campo do tipo texto, ou em situações genéricas, deve ser usado principalmente nos "OBTER *" do negócio
        /// onde será usada a função MontarArrayFiltroDataTable para filtrar um array de objetos.
        /// </summary>
        /// <param name="nomeColuna">Nome do campo a ser comparado.</param>
        /// <param name="valor">Valor para comparar.</param>
        /// <param name="operador">Operador de comparação.</param>
        /// <param name="parametrosSql">Parâmetros que serão usados para fazer a consulta, se vazio retorna a consulta com apenas o campo no where.</param>
        /// <param name="inclusiveSemValor">Trata as seguintes situações para os comparadores "=" ou "!=", "<>".
        /// Quando o campo pode ser nulo na tabela.
        /// Ou quando o valor passado vai de 1 a 3 campos esperados pela view vPesqQuimico (CodigoRef, Nome e/ou CAS).</param>
        /// <returns>Condição do WHERE para usar no SQL.</returns>
        public static string ToSqlWhere(string nomeColuna, object valor, string operador = "=", List<ParametroSQL> parametrosSql = null, bool inclusiveSemValor = false)
        {
            // This is false for blank strings, numbers that are zero or negative,
            // DateTime.MinValue, null, and any array or list.
            bool hasValor = PossuiValorParaWhereSql(valor);

            // With inclusiveSemValor, empty scalars still produce a condition, for example "col =
            // 0" or "col = ''". Null is not matched by these type tests and falls to the IS NULL
            // branch below.
            if (hasValor || (inclusiveSemValor && (valor is int || valor is string || valor is decimal || valor is double || valor is byte || valor is float || valor is DateTime || valor is bool)))
            {
                if (operador.Contains("LIKE") && !(valor as string).Contains('%'))
                    valor = valor + "%";   //Inclui o "%" no final caso não tenha sido definido.

                // With parameters, a "<=" on a date is also widened to the next day, but inside
                // _ToSqlWhereComParametro.
                if (parametrosSql != null)
                    return _ToSqlWhereComParametro(nomeColuna, operador, valor, parametrosSql);
                else if (operador == "<=" && valor is DateTime)
                {
                    //Específico para datas ("<=") porque esse operador não vai ser chamado com parâmetros.
                    DateTime dataFinal = (DateTime)valor;
                    // A date without time becomes an exclusive bound on the next day, so
                    // 05/01/2021 gives "col < 06/01/2021".
                    return _ToSqlWhereDataFinalPeriodo(nomeColuna, dataFinal, parametrosSql, dataFinalSomarMaisUm: true);
                }
                else
                    return nomeColuna + " " + operador + " " + FormatarValorSql(valor);
            }
            else if (valor is Array)
                return _ToSqlWhereInNotIn(nomeColuna, operador, (Array)valor, parametrosSql);
            else if (valor is List<int>)
                return _ToSqlWhereInNotIn(nomeColuna, operador, (valor as List<int>).ToArray(), parametrosSql);
            else if (valor is List<string>)
                return _ToSqlWhereInNotIn(nomeColuna, operador, (valor as List<string>).ToArray(), parametrosSql);
            else if (inclusiveSemValor && valor == null)
            {
                // Operators other than "=", "!=" and "<>" are kept as they are, for example "col >
                // NULL".
                if (operador == "=") //Tentativa de corrigir um SQL com parametro "= NULL" que não funciona, com o "IS NULL" funciona.
                    operador = "IS";
                else if (operador == "!=" || operador == "<>")
                    operador = "IS NOT";

                return nomeColuna + " " + operador + " NULL";
            }
            else
                return "";
        }

        /// <summary>
        /// This is shorthand for "=" without inclusiveSemValor.
        /// </summary>
        public static string ToSqlWhere(string nomeColuna, object valor, List<ParametroSQL> parametrosSql)
        {
            return ToSqlWhere(nomeColuna, valor, "=", parametrosSql, false);
        }

        /// <summary>
        /// "&lt;=" always goes through _ToSqlWhereDataFinalPeriodo, with or without parameters, so
        /// dataFinalSomarMaisUm applies to it.
        /// </summary>
        public static string ToSqlWhere(string nomeColuna, DateTime? data, string operador = "=", List<ParametroSQL> parametrosSql = null, bool dataFinalSomarMaisUm = true)
        {
            if (data.PossuiValor())
            {
                if (operador == "<=")
                    return _ToSqlWhereDataFinalPeriodo(nomeColuna, data.Value, parametrosSql, dataFinalSomarMaisUm);
                else if (parametrosSql != null)
                    return _ToSqlWhereComParametro(nomeColuna, operador, data, parametrosSql);
                else
                    return nomeColuna + " " + operador + " " + FormatarDataSql(data);
            }
            else
                return "";
        }

        public static string ToSqlWherePeriodo(string nomeColuna, FiltroMaiorOuIgual<DateTime> inicio, FiltroMenorOuIgual<DateTime> fim, List<ParametroSQL> parametrosSql = null, bool dataFinalSomarMaisUm = true)
        {
            // A null filter passes a null date, and that bound is then left out.
            var sql = ToSqlWherePeriodo(nomeColuna, inicio?.Valor, fim?.Valor, parametrosSql, dataFinalSomarMaisUm);
            return sql;
        }

        /// <summary>
        /// Either bound is optional and DateTime.MinValue counts as missing. When both are missing
        /// the result is "". When both are present they are joined with AND.
        /// </summary>
        public static string ToSqlWherePeriodo(string nomeColuna, DateTime? dataInicial, DateTime? dataFinal, List<ParametroSQL> parametrosSql = null, bool dataFinalSomarMaisUm = true)
        {
            string sql = "";

            if (PossuiValorParaWhereSql(dataInicial))
            {
                if (parametrosSql == null)
                    sql += nomeColuna + " >= " + FormatarDataSql(dataInicial);
                else
                    sql += _ToSqlWhereComParametro(nomeColuna, ">=", dataInicial, parametrosSql);
            }

            if (PossuiValorParaWhereSql(dataFinal))
            {
                //Quando vem data final com hora (59) e somarMaisUm (true)
                //Notas: Essa condição faz o filtro ficar < (menor) - Exemplo: 05/01/2021 23:59:59 vai ficar: <= 06/01/2021 00:00:00 ou < 07/01/2021 00:00:00
                //A exceção é sem o somarMaisUm que fica <= 05/01/2021 23:59:59.
                sql += (string.IsNullOrWhiteSpace(sql) ? "" : " AND ") + _ToSqlWhereDataFinalPeriodo(nomeColuna, dataFinal.Value, parametrosSql, dataFinalSomarMaisUm);
            }

            return sql;
        }

        /// <summary>
        /// Zero and negative OIDs produce no condition either.
        /// </summary>
        public static string ToSqlWhereOID(string nomeColuna, int oid, List<ParametroSQL> parametrosSql = null)
        {
            //Obs.: 7 é igual a 00007, usado como {OID} em alguns filtros da tela - Quando não informado deve retornar o registro 00007.
            if (oid > 0 && oid != 7)
            {
                if (parametrosSql == null)
                    return nomeColuna + " = " + oid;
                else
                    return _ToSqlWhereComParametro(nomeColuna, "=", oid, parametrosSql);
            }
            else
                return "";
        }

        /// <summary>
        /// This behaves like ToSqlWhereOID but has no exception for 7.
        /// </summary>
        public static string ToSqlWhereID(string nomeColuna, int oid, List<ParametroSQL> parametrosSql = null)
        {
            if (oid > 0)
            {
                if (parametrosSql == null)
                    return nomeColuna + " = " + oid;
                else
                    return _ToSqlWhereComParametro(nomeColuna, "=", oid, parametrosSql);
            }
            else
                return "";
        }

        /// <summary>
        /// Verifica intersecção entre hierarquias, na ordem da (raiz até a folha, quanto mais específico na direção contrária mais folha), mesmo valor (igual) ou um inicio do maior (A => A.B ignorando o que tiver depois)
        /// </summary>
        public static string ToSqlWhereFaixaHierarquia(string nomeColuna, string hierarquiaInicio, string hierarquiaFim, List<ParametroSQL> parametrosSql = null)
        {
            // When both ends are equal it matches by prefix: "A.B" gives "col LIKE 'A.B%'".
            // Otherwise each non-blank end adds a bound, and the upper bound gets "Z" appended so
            // codes that start with hierarquiaFim stay below it. Two blank ends return "".
            if (parametrosSql == null)
            {
                if (!string.IsNullOrWhiteSpace(hierarquiaInicio) && hierarquiaInicio == hierarquiaFim)
                    return nomeColuna + " LIKE '" + TratarString(hierarquiaInicio) + "%'";
                else
                {
                    string sql = "";
                    if (!string.IsNullOrWhiteSpace(hierarquiaInicio))
                        sql += nomeColuna + " >= '" + TratarString(hierarquiaInicio) + "'";
                    if (!string.IsNullOrWhiteSpace(hierarquiaFim))
                        sql += (string.IsNullOrWhiteSpace(sql) ? "" : " AND ") + nomeColuna + " <= '" + TratarString(hierarquiaFim) + "Z'";   //O certo seria concatenar com chr (maior caracter unicode possível)
                    return sql;
                }
            }
            else
            {
                // This branch follows the same rules as the literal branch, but the bounds become
                // parameters suffixed INI and FIM.
                if (!string.IsNullOrWhiteSpace(hierarquiaInicio) && hierarquiaInicio == hierarquiaFim)
                    return _ToSqlWhereComParametro(nomeColuna, "LIKE", hierarquiaInicio + "%", parametrosSql);
                else
                {
                    string sql = "";
                    if (!string.IsNullOrWhiteSpace(hierarquiaInicio))
                        sql += _ToSqlWhereComParametro(nomeColuna, ">=", hierarquiaInicio, parametrosSql);
                    if (!string.IsNullOrWhiteSpace(hierarquiaFim))
                        sql += (string.IsNullOrWhiteSpace(sql) ? "" : " AND ") + _ToSqlWhereComParametro(nomeColuna, "<=", hierarquiaFim + "Z", parametrosSql);   //O certo seria concatenar com chr (maior caracter unicode possível)
                    return sql;
                }
            }
        }

        /// <summary>
        /// Monta o SQL para filtro de uma lista de valores, se a lista for vazia retorna vazio (obs.: retirar o IN quando tiver só 1 "=", hoje dá erro fazendo isso sem parametrizar).
        /// </summary>
        public static string ToSqlWhereIn(string nomeColuna, Array valores, List<ParametroSQL> parametrosSql = null)
        {
            return _ToSqlWhereInNotIn(nomeColuna, "IN", valores, parametrosSql);
        }

        /// <summary>
        /// Monta o SQL para filtro de uma lista de valores, se a lista for vazia retorna vazio (obs.: retirar o IN quando tiver só 1 "=", hoje dá erro fazendo isso sem parametrizar).
        /// </summary>
        public static string ToSqlWhereIn<T>(string nomeColuna, List<T> valores, List<ParametroSQL> parametrosSql = null)
        {
            return _ToSqlWhereInNotIn(nomeColuna, "IN", valores.ToArray(), parametrosSql);
        }

        /// <summary>
        /// Monta o SQL para filtro de uma lista de valores, se a lista for vazia retorna vazio (obs.: retirar o NOT IN quando tiver só 1 "!=", hoje dá erro fazendo isso sem parametrizar).
        /// </summary>
        public static string ToSqlWhereNotIn(string nomeColuna, Array valores, List<ParametroSQL> parametrosSql = null)
        {
            return _ToSqlWhereInNotIn(nomeColuna, "NOT IN", valores, parametrosSql);
        }

        /// <summary>
        /// Monta o SQL para filtro de uma lista de valores, se a lista for vazia retorna vazio (obs.: retirar o NOT IN quando tiver só 1 "!=", hoje dá erro fazendo isso sem parametrizar).
        /// </summary>
        public static string ToSqlWhereNotIn<T>(string nomeColuna, List<T> valores, List<ParametroSQL> parametrosSql = null)
        {
            return _ToSqlWhereInNotIn(nomeColuna, "NOT IN", valores.ToArray(), parametrosSql);
        }

        /// <summary>
        /// Returns "" for null or empty input. "=" is turned into IN, and other operators are used
        /// exactly as passed.
        /// </summary>
        private static string _ToSqlWhereInNotIn(string nomeColuna, string operador, Array valores, List<ParametroSQL> parametrosSql)
        {
            if (valores == null || valores.Length == 0)
                return "";

            if (operador == "=")     //Se enviar como "IGUAL" para "IN" troca para "IN".
                operador = "IN";

            string sql = "";

            // Only a single value with parametrosSql becomes a parameter, "col IN (@col)". With
            // more values the values are written as literals even when parametrosSql is given.
            if (parametrosSql != null && valores.Length == 1)
            {
                //Específico para 1 registro (temporário), porque não tem possibilidade q o valor tenha sido enviado como None.
                var nomeParametro = "@" + nomeColuna.Replace(".", "_");
                parametrosSql.Add(nomeParametro, valores.GetValue(0));
                sql = $"{nomeColuna} {operador} ({nomeParametro})";
            }
            else
            {
                string concatenarValor = "";
                bool concatenarParenteses = false;
                int contadorValor = 1;

                foreach (var valor in valores)
                {
                    // Every 1000 values a new "col IN (" group starts. Groups are joined with OR
                    // for IN and with AND for NOT IN, which keeps the meaning. For example, 2500
                    // values give "( col IN (1000 values) OR col IN (1000) OR col IN (500) )".
                    if (contadorValor > 1000)
                    {
                        concatenarValor += operador == "NOT IN" ? ") AND " : ") OR ";
                        contadorValor = 1;
                        concatenarParenteses = true;
                    }

                    concatenarValor += (contadorValor == 1 ? nomeColuna + " " + operador + " (" : ",") + FormatarValorSql(valor);
                    contadorValor++;
                }

                // The outer parentheses keep the OR groups from mixing with the ANDs of the
                // surrounding WHERE.
                if (concatenarValor != "")
                    sql = concatenarParenteses ? "( " + concatenarValor + ") )" : concatenarValor + ")";
            }

            return sql;
        }

        #endregion

        #region FormatarValorSql

        /// <summary>
        /// Numbers use the invariant culture, so 1234.5m is written as "1234.5" whatever the thread
        /// culture is. A bool becomes 1 or 0, and any other type falls back to ToString().
        /// </summary>
        public static string FormatarValorSql(object valor, bool paraExecuteSqlRaw = false)
        {
            if (valor == null)
                return "NULL";
            else if (valor is string)
                return "'" + TratarString(valor as string, paraExecuteSqlRaw) + "'";
            else if (valor is decimal)
                return ((decimal)valor).ToString(CultureInfo.InvariantCulture);
            else if (valor is float)
                return ((float)valor).ToString(CultureInfo.InvariantCulture);
            else if (valor is DateTime)
                return FormatarDataSql((DateTime)valor);
            else if (valor is double)
                return ((double)valor).ToString(CultureInfo.InvariantCulture);
            else if (valor is bool)
                return (bool)valor ? "1" : "0";
            else //Inteiro
                return valor.ToString();
        }

        /// <summary>
        /// Duplica as aspas simples do texto para uso no SQL.
        /// </summary>
        /// <param name="value">Valor que será formatado.</param>
        public static string TratarString(string value, bool paraExecuteSqlRaw = false)
        {
            // A null value throws here. For example, O'Brien becomes O''Brien.
            var tratado = value.Replace("'", "''");

            if (paraExecuteSqlRaw)
            {
                // Applied after the quotes are doubled: "{a}" becomes "{{a}}".
                tratado = tratado    //Essa regra foi colocada porque os caracteres "{" e "}" são reservados no ExecuteSqlRaw e quebram caso o SQL personalizado tenha os mesmo.
                    .Replace("{", "{{")
                    .Replace("}", "}}");
            }

            return tratado;
        }

        /// <summary>
        /// Style 121 reads the yyyy-MM-dd text regardless of the server's date language.
        /// Milliseconds are dropped and an exact midnight loses its time part, for example
        /// CONVERT(DATETIME,'2021-01-05',121).
        /// </summary>
        public static string FormatarDataSql(DateTime? data)
        {
            //Notas coletadas e/ou verificadas na data 01/07/2013:
            //01 Para Firebird, MsAccess, MySql: Poderá ser usado o formato: dd/mm/YYYY.
            //02 Para SQL Server: Tem que ser "CONVERT(DATETIME,'dd/mm/YYYY',103)".
            //   E em scripts do tipo "select", poderá ser usado também o formato YYYYMMdd sem aspas no novo SQL Server, porém nos antigos (2000) é preciso formatar como DATETIME como descrito acima.
            //03 Para Firebird tem que ser no formato YYYYMMdd e dentro de aspas simples.
            //04 Com DDMMYYYY ouve uma mensagem de que a conversão falhou - Na chamada do Delphi da classe.
            if (data != null)
                return $"CONVERT(DATETIME,'{data.Value:yyyy-MM-dd HH:mm:ss}',121)".Replace(" 00:00:00", "");
            else
                return "NULL";
        }

        public static string FormatarNumeroSql(decimal valor)
        {
            return valor.ToString(CultureInfo.InvariantCulture);
        }

        public static string FormatarNumeroSql(double valor)
        {
            return valor.ToString(CultureInfo.InvariantCulture);
        }

        public static string FormatarNumeroSql(float valor)
        {
            return valor.ToString(CultureInfo.InvariantCulture);
        }

        private static bool PossuiValorParaWhereSql(object valor)
        {
            // Only int, decimal, double, byte and float are counted as numbers, so long or short
            // values are never "filled". A bool always counts, even false.
            if (valor != null && (
                (valor is string && !string.IsNullOrWhiteSpace((string)valor)) ||
                (valor is int || valor is decimal || valor is double || valor is byte || valor is float) && EhMaiorQueZero(valor) ||
                valor is DateTime && (DateTime)valor != DateTime.MinValue ||
                valor is bool))
            {
                return true;
            }
            else
                return false;
        }

        #endregion

        #region MontarQueryPaginada

        /// <summary>
        /// Função criada para retirar identações e linhas vazias de strings no inicio e final de cada linha.
        /// </summary>
        /// <param name="textoSql">String com texto que será limpo das identações.</param>
        public static string RemoverIdentacao(string textoSql)
        {
            //Remove linhas vazias no início
            var textoAjustado = Regex.Replace(textoSql, @"^\s*[\r\n]+", "");

            //Remove linhas vazias no final (isso não pode ser feito com \s, pois remove todos os brancos/enter no final.
            textoAjustado = Regex.Replace(textoAjustado, @"\s+$", "");

            //Remove identações no início das linhas.
            return Regex.Replace(textoAjustado, @"^[^\S\r\n]+", "", RegexOptions.Multiline);
        }

        /// <summary>
        /// Remove linhas vazias e aplica indentação na string informada baseado na primeira linha não vazia até a segunda.
        /// </summary>
        /// <param name="texto">String com texto que será limpo das identações.</param>
        public static string AjustarIdentacao(this string texto)
        {
            // The prefix comes from the first indented non-blank line among the first two
            // non-blank lines. If neither is indented, the text is returned unchanged.
            if (string.IsNullOrWhiteSpace(texto))
                return texto;

            var linhas = Regex.Split(texto, @"\r\n|\r|\n");

            if (linhas.Length <= 1)
                return texto;

            string primeiraLinha = null;
            var contadorLinhas = 0;
            var prefixoParaRemover = "";

            foreach (var linha in linhas)
            {
                if (!string.IsNullOrWhiteSpace(linha))
                {
                    contadorLinhas++;
                    primeiraLinha = linha;

                    // Detecta o prefixo (espaços, tabs ou outros espaços invisíveis)
                    var match = Regex.Match(primeiraLinha, @"^[ \t]+");
                    prefixoParaRemover = match.Success ? match.Value : "";

                    //Para no primeiro resultado com indentação.
                    if (prefixoParaRemover != "")
                        break;
                }

                //Verifica até no máximo as duas primeiras linhas.
                if (contadorLinhas >= 2)
                    break;
            }

            if (prefixoParaRemover == "")
                return texto;

            // Exactly that prefix is removed, and only from lines that start with it. For example,
            // "SELECT" / "    a" / "    b" gives "SELECT" / "a" / "b".
            var textoFinal = linhas.Select(linha => linha.StartsWith(prefixoParaRemover) ? linha.Substring(prefixoParaRemover.Length) : linha);

            // Lines are rejoined with Environment.NewLine, so the original line breaks may change.
            return string.Join(Environment.NewLine, textoFinal);
        }

        public static string ObterTipoValorSqlServer(object valor)
        {
            // Null gives "?????". An empty string still gets VARCHAR(1). A bool gives "BYTE", and
            // every other type, decimal included, gives "FLOAT".
            var tipo = valor == null ? "?????" : (
                       valor is string ? $"VARCHAR({Math.Max((valor as string).Length, 1)})" :
                       valor is int ? "INT" :
                       valor is DateTime ? "DATETIME" :
                       valor is bool ? "BYTE" : "FLOAT"
                   );

            return tipo;
        }

        /// <summary>
        /// Monta o SQL para query paginando o resultado da busca.
        /// </summary>
        /// <returns>Query do SQL paginada pronta para execução.</returns>
        public static string MontarQueryPaginada(string query, int numeroPagina, int tamanhoPagina, SqlQueryBuilder queryFinalModificada = null)
        {
            // The last ORDER BY is used and copied into ROW_NUMBER() OVER, which needs an order.
            // Without an ORDER BY the method throws.
            int posicaoOrderBy = query.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            if (posicaoOrderBy < 0)
                throw new Exception("Não foi encontrada a cláusula ORDER BY do select");

            // Invalid paging falls back to page 1 and a page size of 100.
            if (numeroPagina < 1)
                numeroPagina = 1;

            if (tamanhoPagina <= 0)
                tamanhoPagina = 100;

            var sqlConstruido = new SqlTextBuilder();

            if (queryFinalModificada == null)
            {
                //1 - Copia o SQL antes do ORDER BY e, insere o campo com o total e o número da linha no início
                string queryAuxiliar = query.Substring(0, posicaoOrderBy).TrimEnd().TrimEnd(new char[] { '\r', '\n' });
                // COUNT(*) OVER() repeats the total before paging on every row. For example, 250
                // rows with a page size of 100 give _TotalPaginas 3, and page 3 reads OFFSET 200
                // with 50 rows.
                queryAuxiliar = InserirTextoAposSelect(queryAuxiliar, "COUNT(*) OVER() AS _TotalRegistros, ROW_NUMBER() OVER (" + query.Substring(posicaoOrderBy) + ") AS _Linha," + Environment.NewLine);

                //2 - Monta o SQL que retorna os dados paginados.
                sqlConstruido.Adicionar($"DECLARE @Pagina INT = {numeroPagina};");
                sqlConstruido.Adicionar($"DECLARE @TamanhoPagina INT = {tamanhoPagina};");

                sqlConstruido.Adicionar("WITH DadosPaginados AS (");
                sqlConstruido.Adicionar(queryAuxiliar);
                sqlConstruido.Adicionar(")");
                sqlConstruido.Adicionar("SELECT *, CEILING(CAST(_TotalRegistros AS FLOAT) / @TamanhoPagina) AS _TotalPaginas"); //Adiciona o total de paginas que também é usado na montagem da busca paginada.
                sqlConstruido.Adicionar("FROM DadosPaginados");
                sqlConstruido.Adicionar("ORDER BY _Linha");
                sqlConstruido.Adicionar("OFFSET (@Pagina - 1) * @TamanhoPagina ROWS");
                sqlConstruido.Adicionar("FETCH NEXT @TamanhoPagina ROWS ONLY;");    //Seria o TOP do SELECT acima
            }
            else
            {
                // Here the ORDER BY is kept because OFFSET/FETCH follow it inside the CTE, which
                // SQL Server accepts.
                var queryModificada = InserirTextoAposSelect(query, "COUNT(*) OVER() AS _TotalRegistros, ROW_NUMBER() OVER (" + query.Substring(posicaoOrderBy) + ") AS _Linha," + Environment.NewLine);

                // queryFinalModificada runs after the CTE and uses @TamanhoPagina, which is
                // declared earlier in the same batch.
                queryFinalModificada.AddSelect(", ", true).AddSelect("CEILING(CAST(_TotalRegistros AS FLOAT) / @TamanhoPagina) AS _TotalPaginas", true); //Adiciona o total de paginas que também é usado na montagem da busca paginada.

                //1 - Monta o SQL que retorna os dados paginados.
                sqlConstruido.Adicionar($"DECLARE @Pagina INT = {numeroPagina};");
                sqlConstruido.Adicionar($"DECLARE @TamanhoPagina INT = {tamanhoPagina};");
                sqlConstruido.Adicionar("WITH DadosPaginados AS (");
                sqlConstruido.Adicionar(queryModificada);
                sqlConstruido.Adicionar("OFFSET (@Pagina - 1) * @TamanhoPagina ROWS");
                sqlConstruido.Adicionar("FETCH NEXT @TamanhoPagina ROWS ONLY");
                sqlConstruido.Adicionar(")");
                sqlConstruido.Adicionar(queryFinalModificada.Texto);
            }

            return sqlConstruido.Texto;
        }

        private static string InserirTextoAposSelect(string sql, string colunas)
        {
            //Expressão regular ignorando caixa alta (Case INsensitive) que verifica o SELECT inicial que vem após uma quebra de linha caso contenha.
            Regex regex = new Regex(@"(SELECT\s+(?:TOP\s*(?:\(\s*\d+\s*\)|\d+)\s+)?(?:DISTINCT\s+)?)", RegexOptions.IgnoreCase);

            // Only the first match is changed. The columns go after any TOP n, TOP(n) or DISTINCT,
            // for example "SELECT TOP 10 a" becomes "SELECT TOP 10 COUNT(*)..., a".
            return regex.Replace(sql, "$1" + colunas, count: 1);
        }

        #endregion

        #region Métodos Internos

        private static string _ToSqlWhereComParametro(string nomeColuna, string operador, object valor, List<ParametroSQL> parametrosSql)
        {
            if (valor is Array)
                return _ToSqlWhereInNotIn(nomeColuna, operador, (Array)valor, parametrosSql);

            string sql;
            var nomeParametro = "@" + nomeColuna.Replace(".", "_");

            // The operator must be non-empty, or Substring throws.
            if (operador.Substring(0, 1).IsIn(new string[] { "<", ">" }))
            {
                //Exemplo resultado: " < @ICMSALIQUOTAFIM"
                nomeParametro += (operador.Substring(0, 1) == ">" ? "INI" : "FIM");
            }

            // A midnight date compared with CondicaoFiltro.MENOR_IGUAL becomes "< next day", so
            // 05/01/2021 still includes that whole day.
            if (operador == CondicaoFiltro.MENOR_IGUAL && valor is DateTime && DataSemHoras((DateTime)valor))
            {
                parametrosSql.Add(nomeParametro, valor.ToDateTime().AddDays(1));
                sql = nomeColuna + " < " + nomeParametro;   //Exceção para o caso de querer buscar o dia anterior menor que a data e sem hora (Quando dá problema com: <=)
            }
            else
            {
                parametrosSql.Add(nomeParametro, valor);
                sql = $"{nomeColuna} {operador} {nomeParametro}";
            }

            return sql;
        }

        private static string _ToSqlWhereComParametroPeriodo(string nomeColuna, FiltroPeriodo periodo, List<ParametroSQL> parametrosSql)
        {
            string sql = "";

            if (periodo.DataInicial.PossuiValor())
                sql += _ToSqlWhereComParametro(nomeColuna, ">=", periodo.DataInicial.Value, parametrosSql);

            if (periodo.DataFinal.PossuiValor())
                sql += (string.IsNullOrWhiteSpace(sql) ? "" : " AND ") + _ToSqlWhereDataFinalPeriodo(nomeColuna, periodo.DataFinal.Value, parametrosSql);  //dataFinalSomarMaisUm (true) (Nota: Essa condição faz o filtro ficar < (menor): Exemplo: 05/01/2021 23:59:59 vai ficar: <= 06/01/2021 00:00:00 ou < 07/01/2021 00:00:00)

            return sql;
        }

        private static string _ToSqlWhereDataFinalPeriodo(string nomeColuna, DateTime dataFinal, List<ParametroSQL> parametrosSql = null, bool dataFinalSomarMaisUm = true)
        {
            string sql;

            if (parametrosSql != null)
            {
                // This name matches the "<" names built in _ToSqlWhereComParametro, for example
                // @t_DataFIM.
                var nomeParametro = $"@{nomeColuna.Replace(".", "_")}FIM";

                if (dataFinalSomarMaisUm && DataSemHoras(dataFinal))
                {
                    parametrosSql.Add(nomeParametro, dataFinal.AddDays(1));
                    sql = nomeColuna + " < " + nomeParametro;
                }
                else
                {
                    parametrosSql.Add(nomeParametro, dataFinal);
                    sql = nomeColuna + " <= " + nomeParametro;
                }
            }
            else if (dataFinalSomarMaisUm && DataSemHoras(dataFinal))
                sql = nomeColuna + " < " + FormatarDataSql(dataFinal.AddDays(1));
            else
                sql = nomeColuna + " <= " + FormatarDataSql(dataFinal);

            return sql;
        }

        private static bool EhMaiorQueZero(object valor)
        {
            if (valor == null)
                return false;

            // Values that cannot be converted to decimal count as not greater than zero.
            try
            {
                decimal numero = Convert.ToDecimal(valor);
                return numero > 0m;
            }
            catch
            {
                return false;
            }
        }

        private static bool DataSemHoras(DateTime data)
        {
            // Milliseconds are ignored, so 00:00:00.500 counts as a date without time while
            // 23:59:59 does not.
            return data.Hour == 0 && data.Minute == 0 && data.Second == 0;
        }

        #endregion
    }
}
