/*
 * Records runs of the WhatsApp shutdown job in the MongoDB collection "whatsapp_job_runs" and
 * reads them back, newest first. The connection string and database name come from the first
 * non-blank of several variables. The client and collection are created lazily by the first public
 * call that finds a connection string. Each public method catches every exception, logs a warning
 * and returns nothing, null or an empty list, so callers never see a database failure. Reads sort
 * by "terminadoEm" descending and strip the two fields Salvar adds before deserializing.
 */
using Enterprise.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace Enterprise.UseCases.MuWhatsapp;

public class HistoricoExecucaoEncerramentoWhatsappMongo
{
    private const string Colecao = "whatsapp_job_runs";
    private static readonly Log Log = new("HistoricoEncerramentoWhatsapp");
    /// <summary>
    /// Stays null until Inicializar completes; every public method checks it again after calling
    /// Inicializar.
    /// </summary>
    private IMongoCollection<BsonDocument>? colecao;
    /// <summary>
    /// Set only at the end of a successful Inicializar, so a missing connection string or a failure
    /// part-way through leaves it false and the next call tries again.
    /// </summary>
    private bool inicializado;

    /// <summary>
    /// Reads the variables again on every access; nothing is cached, so configuration that appears
    /// later is picked up.
    /// </summary>
    public bool Configurada => !string.IsNullOrWhiteSpace(ObterConnectionString());

    public void Salvar(ExecutarJobEncerramentoWhatsappOutput? dados)
    {
        // A null input or missing configuration is ignored silently, with no log entry.
        if (!Configurada || dados is null)
            return;

        try
        {
            Inicializar();
            if (colecao is null)
                return;

            BsonDocument documento = dados.ToBsonDocument();
            // A new ObjectId per call means equal data saved twice produces two documents;
            // "registradoEm" records the insert time in UTC.
            documento["_id"] = ObjectId.GenerateNewId();
            documento["registradoEm"] = DateTime.UtcNow;
            colecao.InsertOne(documento);
        }
        catch (Exception ex)
        {
            Log.Warn($"Falha ao persistir execucao do job WhatsApp: {ex.Message}");
        }
    }

    public ExecutarJobEncerramentoWhatsappOutput? ObterUltima()
    {
        if (!Configurada)
            return null;

        try
        {
            Inicializar();
            if (colecao is null)
                return null;

            // Takes the single document with the greatest "terminadoEm", matching the descending
            // index that MigrarMongoEnterprise creates on this collection.
            BsonDocument? documento = colecao.Find(FilterDefinition<BsonDocument>.Empty)
                .Sort(Builders<BsonDocument>.Sort.Descending("terminadoEm"))
                .FirstOrDefault();

            if (documento is null)
                return null;

            // Removes the fields added by Salvar so that only the serialized output fields remain
            // for deserialization.
            documento.Remove("_id");
            documento.Remove("registradoEm");
            return BsonSerializer.Deserialize<ExecutarJobEncerramentoWhatsappOutput>(documento);
        }
        catch (Exception ex)
        {
            Log.Warn($"Falha ao ler historico do job WhatsApp: {ex.Message}");
            return null;
        }
    }

    public List<ExecutarJobEncerramentoWhatsappOutput> ObterUltimos(int limite)
    {
        List<ExecutarJobEncerramentoWhatsappOutput> resultados = [];

        if (!Configurada)
            return resultados;

        try
        {
            Inicializar();

            if (colecao is null)
                return resultados;

            var documentos = colecao.Find(FilterDefinition<BsonDocument>.Empty)
                .Sort(Builders<BsonDocument>.Sort.Descending("terminadoEm"))
                .Limit(Math.Clamp(limite, 1, 100))
                .ToList();

            foreach (BsonDocument documento in documentos)
            {
                documento.Remove("_id");
                documento.Remove("registradoEm");
                resultados.Add(BsonSerializer.Deserialize<ExecutarJobEncerramentoWhatsappOutput>(documento));
            }

            return resultados;
        }
        catch (Exception ex)
        {
            Log.Warn($"Falha ao ler historico das execucoes do job WhatsApp: {ex.Message}");
            // If deserialization fails part-way through the loop, the entries already added are
            // still returned.
            return resultados;
        }
    }

    private void Inicializar()
    {
        if (inicializado)
            return;

        string? connectionString = ObterConnectionString();
        if (string.IsNullOrWhiteSpace(connectionString))
            return;

        // A missing, non-numeric or below-1 value falls back to 2 seconds; for example "5" gives 5
        // seconds and "0" gives 2.
        TimeSpan timeout = TimeSpan.FromSeconds(
            ObterInt("WHATSAPP_SETTINGS_MONGO_TIMEOUT_SEGUNDOS", 2, 1));

        MongoClientSettings settings = MongoClientSettings.FromConnectionString(connectionString);
        settings.ConnectTimeout = timeout;
        settings.ServerSelectionTimeout = timeout;
        // The same short timeout on connect, server selection and socket makes an unreachable
        // server fail fast; the catch blocks then absorb the failure.
        settings.SocketTimeout = timeout;

        MongoClient client = new(settings);
        IMongoDatabase database = client.GetDatabase(ObterDatabaseName());
        colecao = database.GetCollection<BsonDocument>(Colecao);
        inicializado = true;
    }

    private static string? ObterConnectionString()
        => ObterPrimeiraVariavel(
            "WHATSAPP_SETTINGS_MONGO_CONNECTION_STRING",
            "WHATSAPP_TELEMETRIA_MONGO_CONNECTION_STRING",
            "MU_DADOS_MONGO_CONNECTION_STRING",
            "MONGO_CONNECTION_STRING");

    private static string ObterDatabaseName()
        => ObterPrimeiraVariavel(
            "WHATSAPP_SETTINGS_MONGO_DATABASE",
            "WHATSAPP_TELEMETRIA_MONGO_DATABASE",
            "MU_DADOS_MONGO_DATABASE",
            "MONGO_DATABASE") ?? "enterprise";

    /// <summary>
    /// Names are tried in order, and for each name the process environment is checked before the
    /// config file; the first non-blank value wins.
    /// </summary>
    private static string? ObterPrimeiraVariavel(params string[] nomes)
    {
        foreach (string nome in nomes)
        {
            string? valor = Utils.Env._(nome) ?? Utils.ConfigEnv.LerVariavelDoConfigEnv(nome);
            if (!string.IsNullOrWhiteSpace(valor))
                return valor;
        }

        return null;
    }

    private static int ObterInt(string nome, int padrao, int minimo)
    {
        string? valor = Utils.Env._(nome) ?? Utils.ConfigEnv.LerVariavelDoConfigEnv(nome);
        return int.TryParse(valor, out int resultado) && resultado >= minimo ? resultado : padrao;
    }
}
