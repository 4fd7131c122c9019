/*
 * Keeps one in-process copy of the WhatsApp session closing settings behind a single lock. Obter
 * loads it lazily from a fixed MongoDB document and falls back to the default settings. Salvar
 * replaces the copy first, then tries an upsert and records whether it reached the database. Read
 * and write errors are logged as warnings and swallowed. The MongoDB connection string and
 * database name come from the first non-blank of ordered environment or config variables.
 */
using Enterprise.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;

namespace Enterprise.UseCases.MuWhatsapp
{
    /// <summary>
    /// Guarda a configuração do encerramento de sessões WhatsApp (ociosidade e encerramento geral).
    /// Persiste no documento "whatsapp" da coleção "whatsapp_settings" do MongoDB (a mesma que
    /// MigrarMongoEnterprise cria com a configuração padrão); sem MongoDB configurado, ou se a
    /// gravação falhar, a configuração fica só na memória do processo.
    /// </summary>
    public static class ConfiguracaoEncerramentoWhatsappStore
    {
        private const string Colecao = "whatsapp_settings";
        private const string IdDocumento = "whatsapp";
        private static readonly Log Log = new("ConfiguracaoEncerramentoWhatsapp");
        private static readonly object Lock = new object();
        /// <summary>
        /// Once set, Obter never goes back to MongoDB, so changes made to the document by another
        /// process are not seen here.
        /// </summary>
        private static ConfiguracaoEncerramentoWhatsapp emMemoria;
        private static IMongoCollection<BsonDocument> colecao;

        /// <summary>Há MongoDB configurado para guardar a configuração.</summary>
        public static bool PersistenciaDisponivel => !string.IsNullOrWhiteSpace(ObterConnectionString());

        /// <summary>A última gravação chegou ao MongoDB (false quando ficou só na memória).</summary>
        public static bool UltimaGravacaoPersistida { get; private set; }

        public static ConfiguracaoEncerramentoWhatsapp Obter()
        {
            lock (Lock)
            {
                if (emMemoria == null)
                {
                    // The default is cached too, so if MongoDB was unreachable on the first call,
                    // later reads do not retry it.
                    emMemoria = Ler() ?? ConfiguracaoEncerramentoWhatsapp.Padrao();
                }
                return emMemoria;
            }
        }

        public static ConfiguracaoEncerramentoWhatsapp Salvar(ConfiguracaoEncerramentoWhatsapp dados)
        {
            lock (Lock)
            {
                // Memory is updated before the write, so Obter returns the new settings even when
                // persistence fails.
                emMemoria = dados;
                UltimaGravacaoPersistida = Gravar(dados);
                return emMemoria;
            }
        }

        private static ConfiguracaoEncerramentoWhatsapp Ler()
        {
            try
            {
                var documentos = ObterColecao();
                if (documentos == null)
                    return null;

                BsonDocument documento = documentos.Find(Builders<BsonDocument>.Filter.Eq("_id", IdDocumento)).FirstOrDefault();
                if (documento == null)
                    return null;

                // The _id is only the storage key, so it is removed before the document is mapped
                // onto the settings class.
                documento.Remove("_id");
                return BsonSerializer.Deserialize<ConfiguracaoEncerramentoWhatsapp>(documento);
            }
            catch (Exception ex)
            {
                Log.Warn($"Falha ao ler configuracao de encerramento WhatsApp: {ex.Message}");
                return null;
            }
        }

        private static bool Gravar(ConfiguracaoEncerramentoWhatsapp dados)
        {
            try
            {
                var documentos = ObterColecao();
                if (documentos == null)
                    return false;

                BsonDocument documento = dados.ToBsonDocument();
                documento["_id"] = IdDocumento;
                // Upsert creates the document when it is missing and otherwise replaces it whole,
                // dropping fields the settings object does not carry.
                documentos.ReplaceOne(
                    Builders<BsonDocument>.Filter.Eq("_id", IdDocumento),
                    documento,
                    new ReplaceOptions { IsUpsert = true });
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn($"Falha ao gravar configuracao de encerramento WhatsApp: {ex.Message}");
                return false;
            }
        }

        private static IMongoCollection<BsonDocument> ObterColecao()
        {
            // Cached after the first build; callers reach this only from inside the lock, through
            // Ler and Gravar.
            if (colecao != null)
                return colecao;

            string connectionString = ObterConnectionString();
            if (string.IsNullOrWhiteSpace(connectionString))
                return null;

            MongoClientSettings settings = MongoClientSettings.FromConnectionString(connectionString);
            // Two-second limits make an unreachable server fail fast, leaving the settings in
            // memory instead of blocking the caller.
            TimeSpan timeout = TimeSpan.FromSeconds(2);
            settings.ConnectTimeout = timeout;
            settings.ServerSelectionTimeout = timeout;
            settings.SocketTimeout = timeout;

            string database = ObterPrimeiraVariavel(
                "WHATSAPP_SETTINGS_MONGO_DATABASE",
                "WHATSAPP_TELEMETRIA_MONGO_DATABASE",
                "MU_DADOS_MONGO_DATABASE",
                "MONGO_DATABASE") ?? "enterprise";

            colecao = new MongoClient(settings).GetDatabase(database).GetCollection<BsonDocument>(Colecao);
            return colecao;
        }

        private static string ObterConnectionString()
            => ObterPrimeiraVariavel(
                "WHATSAPP_SETTINGS_MONGO_CONNECTION_STRING",
                "WHATSAPP_TELEMETRIA_MONGO_CONNECTION_STRING",
                "MU_DADOS_MONGO_CONNECTION_STRING",
                "MONGO_CONNECTION_STRING");

        private static string ObterPrimeiraVariavel(params string[] nomes)
        {
            foreach (string nome in nomes)
            {
                // The config lookup runs only when the environment variable is null; a
                // whitespace-only environment value skips straight to the next name.
                string valor = Utils.Env._(nome) ?? Utils.ConfigEnv.LerVariavelDoConfigEnv(nome);
                if (!string.IsNullOrWhiteSpace(valor))
                    return valor;
            }

            // Null here means no persistence: ObterColecao returns null and PersistenciaDisponivel
            // is false.
            return null;
        }
    }
}
