/*
 * Prepares the MongoDB database at startup. It creates the WhatsApp and resource collections,
 * their TTL and query indexes, and a default settings document. Connection string and database
 * name are resolved from the same variable chain the history class uses. The whole migration is
 * retried up to 30 times, two seconds apart; if every attempt fails it logs a warning and returns
 * without throwing, so startup continues. Each step tolerates an earlier run: existing collections
 * are accepted, TTL indexes are created or adjusted, and the settings document is only inserted
 * when absent.
 */
using System.Collections.Concurrent;
using Enterprise.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace Enterprise.UseCases.MuWhatsapp;

public static class MigrarMongoEnterprise
{
    private static readonly Log Log = new("MigrarMongoEnterprise");

    public static void Executar()
    {
        string? connectionString = ObterVariavel(
            "WHATSAPP_SETTINGS_MONGO_CONNECTION_STRING",
            "WHATSAPP_TELEMETRIA_MONGO_CONNECTION_STRING",
            "MU_DADOS_MONGO_CONNECTION_STRING",
            "MONGO_CONNECTION_STRING");

        // Without a connection string no database work is attempted and only an info line is
        // logged.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            Log.Info("MongoDB nao configurado; migracoes Mongo do Enterprise ignoradas.");
            return;
        }

        string databaseName = ObterVariavel(
                "WHATSAPP_SETTINGS_MONGO_DATABASE",
                "WHATSAPP_TELEMETRIA_MONGO_DATABASE",
                "MU_DADOS_MONGO_DATABASE",
                "MONGO_DATABASE")
            ?? "enterprise";

        MongoClientSettings settings = MongoClientSettings.FromConnectionString(connectionString);
        // Fixed 2-second timeouts here, unlike the history class, which reads its timeout from a
        // variable.
        settings.ConnectTimeout = TimeSpan.FromSeconds(2);
        settings.ServerSelectionTimeout = TimeSpan.FromSeconds(2);
        settings.SocketTimeout = TimeSpan.FromSeconds(2);

        MongoClient client = new(settings);
        IMongoDatabase database = client.GetDatabase(databaseName);
        Exception? ultimaFalha = null;

        // Blocks the calling thread; the worst case is 30 attempts plus 29 sleeps of 2 seconds (58
        // seconds), plus each attempt's own timeouts.
        for (int tentativa = 1; tentativa <= 30; tentativa++)
        {
            try
            {
                Aplicar(database);
                Log.Info($"Migracoes Mongo do Enterprise aplicadas no banco {databaseName}.");
                return;
            }
            catch (Exception ex)
            {
                ultimaFalha = ex;
                // No sleep after the last attempt, so the warning is logged right away.
                if (tentativa < 30)
                    Thread.Sleep(TimeSpan.FromSeconds(2));
            }
        }

        Log.Warn($"Mongo indisponivel; API iniciara sem concluir as migracoes Mongo. A proxima inicializacao tentara novamente. Detalhe: {ultimaFalha?.Message}");
    }

    /// <summary>
    /// Collections are created before their indexes. Any exception aborts this attempt, and the
    /// next attempt reruns every step from the start.
    /// </summary>
    private static void Aplicar(IMongoDatabase banco)
    {
        CriarColecaoSeNecessario(banco, "whatsapp_messages");
        CriarColecaoSeNecessario(banco, "whatsapp_settings");
        CriarColecaoSeNecessario(banco, "whatsapp_session_events");
        CriarColecaoSeNecessario(banco, "whatsapp_job_runs");
        CriarColecaoSeNecessario(banco, "resource_snapshots");
        // TTL on "criadoEm" defaults to 90 days; a missing, non-numeric or below-1 value falls
        // back to 90.
        GarantirIndiceTtl(
            banco,
            "whatsapp_messages",
            "ttl_whatsapp_messages_criadoEm",
            "criadoEm",
            ObterInt("WHATSAPP_TELEMETRIA_TTL_DIAS", 90, 1));

        // Compound index for queries by session and result, newest first by "criadoEm".
        CreateIndexModel<BsonDocument> mensagensSessaoResultadoModel = new(
            Builders<BsonDocument>.IndexKeys
                .Ascending("sessao")
                .Ascending("resultado")
                .Descending("criadoEm"),
            new CreateIndexOptions { Name = "sessao_resultado_criadoEm" });

        banco.GetCollection<BsonDocument>("whatsapp_messages")
            .Indexes.CreateOne(mensagensSessaoResultadoModel);

        GarantirIndiceTtl(
            banco,
            "resource_snapshots",
            "ttl_resource_snapshots_coletadoEm",
            "coletadoEm",
            ObterInt("MONGO_ENTERPRISE_TTL_RESOURCE_SNAPSHOTS_DIAS", 30, 1));

        CreateIndexModel<BsonDocument> eventosSessaoModel = new(
            Builders<BsonDocument>.IndexKeys
                .Ascending("sessao")
                .Descending("ocorridoEm"),
            new CreateIndexOptions { Name = "sessao_ocorridoEm" });

        banco.GetCollection<BsonDocument>("whatsapp_session_events")
            .Indexes.CreateOne(eventosSessaoModel);

        // Descending "terminadoEm" index backs the newest-first sort used when reading job runs.
        CreateIndexModel<BsonDocument> execucoesModel = new(
            Builders<BsonDocument>.IndexKeys.Descending("terminadoEm"),
            new CreateIndexOptions { Name = "terminadoEm" });

        banco.GetCollection<BsonDocument>("whatsapp_job_runs")
            .Indexes.CreateOne(execucoesModel);

        // The defaults are serialized to BSON so their "ociosidade" and "encerramentoGeral" values
        // can be copied into the upsert below.
        BsonDocument configuracaoInicial = ConfiguracaoEncerramentoWhatsapp
            .Padrao()
            .ToBsonDocument();
        configuracaoInicial["_id"] = "whatsapp";

        // Every field uses SetOnInsert, so an existing "whatsapp" document is left untouched and
        // saved edits survive restarts. Only when it is missing is it inserted with the defaults
        // and a null "atualizadoPor".
        banco.GetCollection<BsonDocument>("whatsapp_settings")
            .UpdateOne(
                Builders<BsonDocument>.Filter.Eq("_id", "whatsapp"),
                new UpdateDefinitionBuilder<BsonDocument>()
                    .SetOnInsert("_id", "whatsapp")
                    .SetOnInsert("ociosidade", configuracaoInicial["ociosidade"])
                    .SetOnInsert("encerramentoGeral", configuracaoInicial["encerramentoGeral"])
                    .SetOnInsert("atualizadoEm", DateTime.UtcNow)
                    .SetOnInsert("atualizadoPor", BsonNull.Value),
                new UpdateOptions { IsUpsert = true });
    }

    private static void CriarColecaoSeNecessario(IMongoDatabase banco, string nome)
    {
        try
        {
            banco.CreateCollection(nome);
        }
        catch (MongoCommandException ex) when (ex.Code == 48 || ex.CodeName == "NamespaceExists")
        {
            // A coleção já existe e pode ser configurada/indexada normalmente.
        }
    }

    private static void GarantirIndiceTtl(IMongoDatabase banco, string nomeColecao, string nomeIndice, string campo, int dias)
    {
        IMongoCollection<BsonDocument> colecao = banco.GetCollection<BsonDocument>(nomeColecao);
        // Converts days to seconds, for example 90 days gives 7,776,000 and 30 days gives
        // 2,592,000.
        long segundos = checked((long)TimeSpan.FromDays(dias).TotalSeconds);
        // Looks up the index by name only; its keys are not compared.
        BsonDocument? existente = colecao.Indexes.List().ToList()
            .FirstOrDefault(item => item.TryGetValue("name", out BsonValue? name) && name.AsString == nomeIndice);

        if (existente is null)
        {
            CreateIndexModel<BsonDocument> index = new(
                Builders<BsonDocument>.IndexKeys.Ascending(campo),
                new CreateIndexOptions
                {
                    Name = nomeIndice,
                    ExpireAfter = TimeSpan.FromSeconds(segundos)
                });
            colecao.Indexes.CreateOne(index);
            return;
        }

        // An unchanged TTL needs no work; an index with this name but no "expireAfterSeconds"
        // falls through to collMod.
        if (existente.TryGetValue("expireAfterSeconds", out BsonValue? expiraEm)
            && expiraEm.ToInt64() == segundos)
        {
            return;
        }

        // collMod changes the expiry of the existing index in place instead of dropping and
        // recreating it.
        banco.RunCommand<BsonDocument>(new BsonDocument
        {
            ["collMod"] = nomeColecao,
            ["index"] = new BsonDocument
            {
                ["name"] = nomeIndice,
                ["expireAfterSeconds"] = segundos
            }
        });
    }

    /// <summary>
    /// Example: "0" or "abc" gives the default, "45" gives 45.
    /// </summary>
    private static int ObterInt(string nome, int padrao, int minimo)
    {
        return int.TryParse(ObterVariavel(nome), out int valor) && valor >= minimo
            ? valor
            : padrao;
    }

    /// <summary>
    /// Precedence: names in the order given, and for each name the process environment before the
    /// config file.
    /// </summary>
    private static string? ObterVariavel(params string[] nomes)
    {
        foreach (string nome in nomes)
        {
            string? valor = Utils.Env._(nome) ?? Utils.ConfigEnv.LerVariavelDoConfigEnv(nome);
            if (!string.IsNullOrWhiteSpace(valor))
                return valor;
        }

        return null;
    }
}
