/*
 * Downloads three Suvinil resources (formulas, colorants and articles) through SelfColorClient as
 * decrypted CSV files, then bulk-loads each file into its own SQL Server table. The public
 * Executar blocks on the async flow, which downloads all files first, then imports them one by one
 * and stops at the first failure. The outcome comes back through instance fields: the file list,
 * error code and error message are reset at the start of each call and read when the flow ends, so
 * overlapping calls on one instance would share them. Each import streams its file line by line
 * into a DataTable batch shaped by the destination schema. It sends the batch with SqlBulkCopy
 * every 1000 rows and runs the delete, the load and the timestamp update in one transaction.
 */
using Enterprise.Logging;
using Enterprise.Utils;
using System.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Enterprise.UseCases.Tintometrico.Suvinil;

public class SincronizarSuvinilAPI
{
   /// <summary>
   /// Number of rows held in the DataTable before each write; the same value is used as the
   /// SqlBulkCopy BatchSize.
   /// </summary>
   private const int TamanhoLoteImportacao = 1000;
   private readonly SelfColorClient _selfColorClient;

   public SincronizarSuvinilAPI(SelfColorClient selfColorClient)
   {
      _selfColorClient = selfColorClient;
   }

   /// <summary>
   /// Paths returned by the client, in download order. The import loop walks this list, and a list
   /// that is still empty after a run is reported as E000B.
   /// </summary>
   List<string> listaArquivosCSV = new List<string>();

   /// <summary>
   /// Set by the async flow on failure, together with errorCode below; a non-empty value after the
   /// run makes Executar return a failure with that code.
   /// </summary>
   string errorMsg = "";
   string errorCode = "E000A";

   /// <summary>
   /// Sincroniza os dados da API Suvinil com o banco de dados.
   /// </summary>
   /// <param name="path_saida">Caminho onde os arquivos serão salvos.</param>
   /// <returns>Retorna um resultado de operação.</returns>
   public ResultadoOperacao<Output> Executar(string path_saida, DB.EnterpriseDBContext dbContext)
   {
      // Without a token, neither the downloads nor the imports can be cancelled.
      return Executar(path_saida, dbContext, CancellationToken.None);
   }

   public ResultadoOperacao<Output> Executar(string path_saida, DB.EnterpriseDBContext dbContext, CancellationToken cancellationToken)
   {
      try
      {
         // Resetting the shared fields keeps files and errors from an earlier call on the same
         // instance out of this result.
         cancellationToken.ThrowIfCancellationRequested();
         listaArquivosCSV.Clear();
         errorMsg = "";
         errorCode = "E000A";

         // Blocks the calling thread until the async flow ends; cancellation surfaces here as
         // OperationCanceledException.
         Executar_Assincrono(path_saida, dbContext, cancellationToken).GetAwaiter().GetResult();
         if (!string.IsNullOrEmpty(errorMsg))
         {
            return ResultadoOperacao<Output>.Falha(new ErroSistema
            {
               CodigoErro = errorCode,
               Mensagem = errorMsg
            });
         }

         if (listaArquivosCSV.Count == 0)
         {
            return ResultadoOperacao<Output>.Falha(new ErroSistema
            {
               CodigoErro = "E000B",
               Mensagem = "Nenhum arquivo CSV foi baixado da API Suvinil."
            });
         }

         return new ResultadoOperacao<Output>
         {
            Status = StatusOperacao.SUCESSO,
            Resultado = new Output
            {
               Mensagem = "Sincronização com a API Suvinil concluída com sucesso.",
               concluiu = true
            }
         };
      }
      catch (OperationCanceledException)
      {
         // This catch covers cancellation from anywhere in the flow, because the async method and
         // the import rethrow OperationCanceledException instead of recording it.
         return ResultadoOperacao<Output>.Falha(new ErroSistema
         {
            CodigoErro = "E000T",
            Mensagem = "Sincronizacao com a API Suvinil cancelada por timeout ou cancelamento da requisicao."
         });
      }
      catch (Exception ex)
      {
         return ResultadoOperacao<Output>.Falha(new ErroSistema
         {
            CodigoErro = "E000A",
            Mensagem = $"Erro ao sincronizar dados com a API Suvinil: {ex.Message}"
         });
      }
   }

   /// <summary>
   /// Because every download finishes before any import starts, a download failure leaves all
   /// tables untouched. An import failure, by contrast, leaves the tables imported before it
   /// already committed, since each file commits its own transaction.
   /// </summary>
   private async Task Executar_Assincrono(string path_saida, DB.EnterpriseDBContext dbContext, CancellationToken cancellationToken)
   {
      var log = new Log("SincronizarSuvinilAPI");
      try
      {
         log.Info("Iniciando sincronização com a API Suvinil...");

         // Define o diretório de saída
         var outputDirectory = string.IsNullOrEmpty(path_saida)
             ? Path.Combine(Path.GetTempPath(), "SuvinilData")
             : path_saida;

         // Garante que o diretório exista
         if (!Directory.Exists(outputDirectory))
         {
            Directory.CreateDirectory(outputDirectory);
         }

         // Downloads das 3 queries
         var recursos = new[] { "formulas", "colorants", "articles" };
         // The order of this array sets the import order: formulas, then colorants, then articles.
         foreach (var recurso in recursos)
         {
            cancellationToken.ThrowIfCancellationRequested();
            log.Info($"Baixando recurso {recurso}...");
            // The returned path is the one that gets imported, and its file name must be
            // decrypted_ plus the resource name, or the table mapping throws.
            var arquivoCsv = await _selfColorClient.DownloadAndDecryptAsync(recurso, Path.Combine(outputDirectory, "decrypted_" + recurso + ".csv"), true, true, cancellationToken);
            listaArquivosCSV.Add(arquivoCsv);
            LiberarMemoriaEntreArquivos();
         }

         foreach (var arquivoCsv in listaArquivosCSV)
         {
            cancellationToken.ThrowIfCancellationRequested();
            // A missing file stops the loop with E000C, so the files after it are not imported.
            if (!File.Exists(arquivoCsv))
            {
               errorCode = "E000C";
               errorMsg = $"O arquivo esperado nao foi encontrado: {arquivoCsv}";
               return;
            }

            var importResult = await ImportarArquivosCSVComLeituraSequencial(arquivoCsv, dbContext, cancellationToken);
            // A non-empty string comes back only for an empty or header-only file and is reported
            // as E000D; exceptions thrown by the import end up in the catch below as E000A
            // instead.
            if (!string.IsNullOrEmpty(importResult))
            {
               errorCode = "E000D";
               errorMsg = $"Erro ao importar o arquivo {arquivoCsv}: {importResult}";
               return;
            }
            LiberarMemoriaEntreArquivos();
         }
         log.Info("Todos os recursos foram baixados e importados com sucesso.");
         errorMsg = "";
      }
      catch (OperationCanceledException)
      {
         // Rethrown so that Executar reports cancellation as E000T rather than as a generic error.
         throw;
      }
      catch (Exception ex)
      {
         // Recording the error instead of throwing lets Executar build the failure from errorCode
         // and errorMsg.
         errorCode = "E000A";
         errorMsg = $"Erro ao sincronizar dados com a API Suvinil: {ex.Message}";
         log.Info($"Erro ao sincronizar dados com a API Suvinil: {ex.Message}");
      }
   }

   /// <summary>
   /// Requests a one-time large object heap compaction, then runs a full collection. It waits for
   /// finalizers and collects again, so objects released by those finalizers are reclaimed as well.
   /// </summary>
   private static void LiberarMemoriaEntreArquivos()
   {
      System.Runtime.GCSettings.LargeObjectHeapCompactionMode =
          System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;

      System.GC.Collect();
      System.GC.WaitForPendingFinalizers();
      System.GC.Collect();
   }

   private string ObteNomeTabelaFromArquivo(string caminhoArquivo)
   {
      // The name is lowercased before matching, so Decrypted_Formulas.csv also maps to
      // Suvinil_Formulas; any other name throws ArgumentException.
      var nomeArquivo = Path.GetFileNameWithoutExtension(caminhoArquivo).ToLower();
      switch (nomeArquivo)
      {
         case "decrypted_formulas":
            return "Suvinil_Formulas";
         case "decrypted_colorants":
            return "Suvinil_Colorants";
         case "decrypted_articles":
            return "Suvinil_Articles";
         default:
            throw new ArgumentException("Nome de arquivo desconhecido para mapeamento de tabela: " + nomeArquivo);
      }
   }

   private async Task<string> ImportarArquivosCSVComLeituraSequencial(string caminhoArquivo, DB.EnterpriseDBContext dbContext, CancellationToken cancellationToken)
   {
      var retorno = "";
      // Resolved before the try, so an unknown file name throws without reaching the error log
      // below.
      var nomeTabela = ObteNomeTabelaFromArquivo(caminhoArquivo);

      var log = new Log("ImportarArquivosCSV");
      log.Info("Iniciando importação do arquivo CSV: " + caminhoArquivo + " para a tabela " + nomeTabela);

      try
      {
         cancellationToken.ThrowIfCancellationRequested();
         var delimitador = ";";

         // Abre o arquivo como stream para reduzir a memoria usada durante a importacao.
         using var stream = new FileStream(caminhoArquivo, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.SequentialScan);
         using var leitor = new StreamReader(stream);

         // Le o cabecalho e a primeira linha de dados antes de abrir a conexao de escrita.
         var linhaCabecalho = leitor.ReadLine();
         var primeiraLinhaDados = leitor.ReadLine();
         // A header with no data line counts as empty: the message is returned and the table is
         // never opened or cleared.
         if (string.IsNullOrWhiteSpace(linhaCabecalho) || primeiraLinhaDados == null)
         {
            retorno = "O arquivo está vazio ou não contém dados suficientes.";
            log.Warn(retorno);
            return retorno;
         }

         // Os nomes do cabecalho sao usados como mapeamento de colunas no SqlBulkCopy.
         var cabecalhos = linhaCabecalho.Split(delimitador);
         // The EF context supplies only the connection string; the import opens and owns its own
         // SqlConnection.
         var connString = dbContext.Database.GetDbConnection().ConnectionString;

         using var conexao = new SqlConnection(connString);
         await conexao.OpenAsync(cancellationToken);
         // Limpeza e carga ocorrem na mesma transacao; sem Commit a tabela volta ao estado anterior.
         using var transacao = conexao.BeginTransaction();

         // No fluxo de atualizacao completa, o conteudo da tabela e limpo antes da carga.
         var clearSql = $"DELETE FROM {nomeTabela} WHERE ID > 0";
         using var comandoLimpar = new SqlCommand(clearSql, conexao, transacao);
         await comandoLimpar.ExecuteNonQueryAsync(cancellationToken);

         // A DataTable representa o lote atual antes de ser enviada ao SQL Server.
         using var tabelaLote = await CriarTabelaLote(conexao, transacao, nomeTabela, cabecalhos, cancellationToken);
         using var bulkCopy = CriarBulkCopy(conexao, transacao, nomeTabela, tabelaLote);
         var numeroLinha = 2;
         // Guarda o intervalo aproximado das linhas agrupadas no lote atual.
         var primeiraLinhaLote = numeroLinha;

         // The first data line, already read for the emptiness check, is added here so that it is
         // not lost.
         AdicionarLinhaAoLote(primeiraLinhaDados, caminhoArquivo, cabecalhos, delimitador, tabelaLote, log, numeroLinha);

         string? linha;
         while ((linha = leitor.ReadLine()) != null)
         {
            cancellationToken.ThrowIfCancellationRequested();
            numeroLinha++;
            AdicionarLinhaAoLote(linha, caminhoArquivo, cabecalhos, delimitador, tabelaLote, log, numeroLinha);

            // Ao atingir o tamanho configurado, envia os registros e limpa o lote para a proxima carga.
            if (tabelaLote.Rows.Count >= TamanhoLoteImportacao)
            {
               await GravarLote(bulkCopy, tabelaLote, caminhoArquivo, primeiraLinhaLote, numeroLinha, cancellationToken);
               primeiraLinhaLote = numeroLinha + 1;
            }
         }

         // Envia o ultimo lote, mesmo quando ele nao atingiu o tamanho padrao.
         if (tabelaLote.Rows.Count > 0)
         {
            await GravarLote(bulkCopy, tabelaLote, caminhoArquivo, primeiraLinhaLote, numeroLinha, cancellationToken);
         }

         // Tabelas sem auditoria de atualizacao nao bloqueiam a importacao dos dados.
         var existsSql = @"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_NAME = @nomeTabela AND COLUMN_NAME = 'AtualizadoEm'";
         using var comandoVerificarColuna = new SqlCommand(existsSql, conexao, transacao);
         comandoVerificarColuna.Parameters.AddWithValue("@nomeTabela", nomeTabela);
         // ExecuteScalar returns null when no row matches, so a non-null result means the column
         // exists.
         var existeColuna = await comandoVerificarColuna.ExecuteScalarAsync(cancellationToken) != null;

         if (existeColuna)
         {
            // Stamps every row with ID above 0 with the server's current time inside the same
            // transaction, so the stamp is committed together with the data.
            var updateSql = $"UPDATE {nomeTabela} SET AtualizadoEm = GETDATE() WHERE Id > 0";
            using var comandoAtualizar = new SqlCommand(updateSql, conexao, transacao);
            await comandoAtualizar.ExecuteNonQueryAsync(cancellationToken);
         }

         transacao.Commit();
         log.Info("Importação do arquivo CSV concluída com sucesso: " + caminhoArquivo);
         return retorno;
      }
      catch (OperationCanceledException)
      {
         throw;
      }
      catch (Exception ex)
      {
         // Logged and rethrown; the caller's generic catch records it as E000A.
         log.Error($"Erro ao importar o arquivo {caminhoArquivo} para a tabela {nomeTabela}: {ex.Message}");
         throw;
      }
   }

   /// <summary>
   /// Builds an empty DataTable whose columns are exactly the CSV header columns, in header order
   /// and typed by the SQL Server columns; a header name missing from the table makes this SELECT
   /// fail.
   /// </summary>
   private static async Task<DataTable> CriarTabelaLote(SqlConnection conexao, SqlTransaction transacao, string nomeTabela, string[] cabecalhos, CancellationToken cancellationToken)
   {
      // Each header name is bracket-escaped before it goes into the SELECT list.
      var colunasEscape = string.Join(", ", cabecalhos.Select(EscaparIdentificadorSql));
      // SELECT TOP 0 preserva o schema real (tipos e limites) para criar um buffer compativel com SqlBulkCopy.
      using var comandoSchema = new SqlCommand($"SELECT TOP 0 {colunasEscape} FROM {EscaparIdentificadorSql(nomeTabela)}", conexao, transacao);
      using var reader = await comandoSchema.ExecuteReaderAsync(cancellationToken);
      var tabela = new DataTable() { Locale = CultureInfo.InvariantCulture };
      // Load consumes the reader, and disposing it on return frees the connection for the next
      // command, since a SqlConnection allows only one open reader unless MARS is enabled.
      tabela.Load(reader);
      return tabela;
   }

   /// <summary>
   /// Maps each DataTable column to the destination column found case-insensitively, so a header
   /// written in a different case still maps to the table's real column name.
   /// </summary>
   private static SqlBulkCopy CriarBulkCopy(SqlConnection conexao, SqlTransaction transacao, string nomeTabela, DataTable tabelaLote)
   {
      // Carrega o schema da tabela destino para mapear cada coluna da CSV pelo nome real.
      const string schemaSql = @"SELECT COLUMN_NAME
            FROM INFORMATION_SCHEMA.COLUMNS
            WHERE TABLE_NAME = @nomeTabela";

      var colunasDestino = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      // This block disposes the reader before SqlBulkCopy starts using the same connection.
      using (var comandoSchema = new SqlCommand(schemaSql, conexao, transacao))
      {
         // The filter is by table name only, so a table with the same name in another schema would
         // add its columns as well.
         comandoSchema.Parameters.AddWithValue("@nomeTabela", nomeTabela);
         using var reader = comandoSchema.ExecuteReader();
         while (reader.Read())
         {
            var nomeColuna = reader.GetString(0);
            colunasDestino[nomeColuna] = nomeColuna;
         }
      }

      // BulkCopyTimeout amplia o limite padrao de 30s para dar tempo de concluir cada lote.
      var bulkCopy = new SqlBulkCopy(conexao, SqlBulkCopyOptions.Default, transacao)
      {
         DestinationTableName = EscaparIdentificadorSql(nomeTabela),
         BatchSize = TamanhoLoteImportacao,
         BulkCopyTimeout = 120,
         EnableStreaming = true
      };

      foreach (DataColumn coluna in tabelaLote.Columns)
      {
         // Throws InvalidOperationException for a CSV column the table lacks, before any row is
         // sent.
         if (!colunasDestino.TryGetValue(coluna.ColumnName, out var colunaDestino))
         {
            throw new InvalidOperationException($"A coluna {coluna.ColumnName} nao existe na tabela {nomeTabela}.");
         }

         bulkCopy.ColumnMappings.Add(coluna.ColumnName, colunaDestino);
      }

      return bulkCopy;
   }

   /// <summary>
   /// Rows still too short after padding are logged at debug level and skipped, and values beyond
   /// the header count are ignored.
   /// </summary>
   private static void AdicionarLinhaAoLote(string linha, string caminhoArquivo, string[] cabecalhos, string delimitador, DataTable tabelaLote, Log log, int numeroLinha)
   {
      // Acrescenta colunas vazias para preservar quantidade de colunas em linhas que vieram incompletas.
      linha += ";;;;;;;;;;;;;;;;";
      var valores = linha.Split(delimitador);

      if (valores.Length < cabecalhos.Length)
      {
         log.Debug($"Linha {numeroLinha} do arquivo {caminhoArquivo} |{cabecalhos.Length} | {valores.Length}");
         return;
      }

      var linhaDados = tabelaLote.NewRow();
      for (var indice = 0; indice < cabecalhos.Length; indice++)
      {
         // Columns are looked up by header name, the same names CriarTabelaLote gave the buffer.
         var coluna = tabelaLote.Columns[cabecalhos[indice]];
         // Cada coluna usa o tipo esperado pelo buffer derivado do schema real do SQL Server.
         linhaDados[coluna] = ConverterValorCSV(valores[indice], coluna.DataType);
      }

      tabelaLote.Rows.Add(linhaDados);
   }

   private static async Task GravarLote(SqlBulkCopy bulkCopy, DataTable tabelaLote, string caminhoArquivo, int primeiraLinha, int ultimaLinha, CancellationToken cancellationToken)
   {
      try
      {
         // Apos o envio por WriteToServerAsync, limpar o lote evita reenviar registros ja importados.
         await bulkCopy.WriteToServerAsync(tabelaLote, cancellationToken);
         // Clear runs only after a successful write; on failure the exception propagates and the
         // transaction is never committed.
         tabelaLote.Clear();
      }
      catch (OperationCanceledException)
      {
         throw;
      }
      catch (Exception ex)
      {
         // Wraps the original exception, kept as InnerException, with the approximate range of
         // file lines in the batch.
         throw new InvalidOperationException($"Falha ao importar o lote das linhas {primeiraLinha} a {ultimaLinha} do arquivo {caminhoArquivo}: {ex.Message}", ex);
      }
   }

   /// <summary>
   /// Picks a parser from the buffer column's type, using the invariant culture wherever a culture
   /// applies.
   /// </summary>
   private static object ConverterValorCSV(string valor, Type tipoDestino)
   {
      // Vazios assumem DBNull para respeitar colunas nulas no SQL Server.
      if (string.IsNullOrWhiteSpace(valor))
      {
         return DBNull.Value;
      }

      if (tipoDestino == typeof(string))
      {
         return valor;
      }

      if (tipoDestino == typeof(decimal))
      {
         // Float style accepts a dot decimal and an exponent, such as 1.5 or 1e3, but no thousands
         // separator. So 1,5 throws FormatException, which propagates and fails the whole file
         // import.
         return decimal.Parse(valor, NumberStyles.Float, CultureInfo.InvariantCulture);
      }

      if (tipoDestino == typeof(byte))
      {
         // Values out of range, such as 300 for a byte column, throw OverflowException.
         return byte.Parse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture);
      }

      if (tipoDestino == typeof(short))
      {
         return short.Parse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture);
      }

      if (tipoDestino == typeof(int))
      {
         return int.Parse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture);
      }

      if (tipoDestino == typeof(long))
      {
         return long.Parse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture);
      }

      if (tipoDestino == typeof(DateTime))
      {
         // With the invariant culture, numeric dates are read month first.
         return DateTime.Parse(valor, CultureInfo.InvariantCulture);
      }

      if (tipoDestino == typeof(Guid))
      {
         return Guid.Parse(valor);
      }

      // Any other type, such as bool or double, goes through Convert.ChangeType with the invariant
      // culture.
      return Convert.ChangeType(valor, tipoDestino, CultureInfo.InvariantCulture);
   }

   /// <summary>
   /// Wraps the name in brackets and doubles each closing bracket, so a]b becomes [a]]b].
   /// </summary>
   private static string EscaparIdentificadorSql(string identificador)
   {
      // Permite usar com seguranca nomes de tabela e coluna recebidos do cabecalho CSV.
      return "[" + identificador.Replace("]", "]]", StringComparison.Ordinal) + "]";
   }

   /// <summary>
   /// Estrutura de saída do caso de uso.
   /// </summary>
   public record Output
   {
      /// <summary>
      /// Mensagem de retorno.
      /// </summary>
      public string Mensagem { get; set; }

      /// <summary>
      /// Indica se a execução foi concluída.
      /// </summary>
      public bool concluiu { get; set; }
   }
}
