/*
 * Entry point that picks what to run from command-line flags: background event handlers, the web
 * API, or a C# script file. Either of the first two triggers MigrarMongoEnterprise.Executar first.
 * Event-handler mode builds its own service container with the database context, a user-token
 * lookup and a transaction context, then runs four handler threads and waits for all of them. API
 * mode builds the web host with Startup, and script mode compiles and runs the file whose path is
 * the second argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Mensageria;
using Enterprise.UseCases;
using Enterprise.UseCases.MuWhatsapp;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Microsoft.AspNetCore.Hosting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.SqlServer.Query.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Enterprise
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var log = new Log("Main", null);

            // The migration runs once even when both flags are present, and it runs before either
            // mode starts.
            if (ExecutarEventHandlers(args) || ExecutarApi(args))
            {
                MigrarMongoEnterprise.Executar();
            }

            // Executa Event Handlers
            if (ExecutarEventHandlers(args))
            {
                var startup = new Startup(null);

                var services = new ServiceCollection();
                services.AddDbContext<EnterpriseDBContext>(options =>
                {
                    var connectionString = ObterStringConexao.Obter(
                        Env.@_("DB_HOST"),
                        Env.@_("DB_USER"),
                        Env.@_("DB_PASSWORD"),
                        Env.@_("DB_PORT"),
                        Env.@_("DB_NAME"),
                        Env.@_("DB_INSTANCE"));
                        
                    // A blank connection string fails when the context options are built, which
                    // happens when EnterpriseDBContext is first resolved and not at startup.
                    if (string.IsNullOrWhiteSpace(connectionString))
                    {
                        throw new Exception("1 - String de conexão vazia. Confira variáveis DB_HOST/DB_USER/DB_PASSWORD/DB_PORT/DB_NAME.");
                    }

                    var sqlOptions = options.UsarBancoConfigurado(connectionString);
                    // Only a value equal to "true", ignoring case, swaps in
                    // SqlServer2008QueryTranslationPostprocessorFactory for query translation.
                    if (Env.@_("USANDO_SQLSERVER_2008")?.ToLower() == "true")
                    {
                        sqlOptions.ReplaceService<IQueryTranslationPostprocessorFactory, SqlServer2008QueryTranslationPostprocessorFactory>();
                    }

                }, ServiceLifetime.Scoped);

                // AUTENTICACAO_USUARIO picks the implementation: "REST_LEGADO", "ENTERPRISE" and
                // "NENHUM" map to ObterDadosUsuarioPorTokenRestLegado, ObterDadosUsuarioPorToken
                // and ObterDadosUsuarioPorTokenImplementacaoDesativada.
                services.AddScoped(typeof(IObterDadosUsuarioPorToken), Env.@_("AUTENTICACAO_USUARIO") == "REST_LEGADO" ? typeof(ObterDadosUsuarioPorTokenRestLegado) : Env.@_("AUTENTICACAO_USUARIO") == "ENTERPRISE" ? typeof(ObterDadosUsuarioPorToken) : Env.@_("AUTENTICACAO_USUARIO") == "NENHUM" ? typeof(ObterDadosUsuarioPorTokenImplementacaoDesativada) : null);

                services.AddScoped(typeof(ITransactionContext), typeof(TransactionContext));

                var serviceProvider = services.BuildServiceProvider();

                // Scoped services are resolved from scopes created by this factory; each thread
                // either opens its own scope or receives the factory itself.
                var scopeFactory = serviceProvider.GetRequiredService<IServiceScopeFactory>();

                Thread threadEventHandlerNotaFiscalVendaEmitida = new Thread(() =>
                {
                    // The scope lasts as long as the handler call, so contexts resolved through
                    // the passed factories stay valid while the handler runs and are disposed when
                    // the call returns.
                    using (var scope = scopeFactory.CreateScope())
                    {
                        new IniciarEventHandlers()
                            .IniciarEventHandlerNotaFiscalVendaEmitida(() => scope.ServiceProvider.GetRequiredService<EnterpriseDBContext>());
                    }
                });

                Thread threadEventHandlerEnvioEmail = new Thread(() =>
                {
                    // This handler and the Pix handler receive the factory and manage their own
                    // scopes.
                    new IniciarEventHandlers().IniciarEventHandlerEnvioEmail(scopeFactory);
                });

                    Thread threadEventHandlerProcessarAgendamentoIntercompany = new Thread(() =>
                {
                    using (var scope = scopeFactory.CreateScope())
                    {
                        new IniciarEventHandlers()
                            .IniciarEventHandlerProcessarAgendamentoIntercompany(() => scope.ServiceProvider.GetRequiredService<EnterpriseDBContext>(), () => scope.ServiceProvider.GetRequiredService<ITransactionContext>(), () => scope.ServiceProvider.GetRequiredService<IObterDadosUsuarioPorToken>());
                    }
                });

                Thread threadCobrancaPixAPrazoEventHandler = new Thread(() =>
                {
                    using (var scope = scopeFactory.CreateScope())
                    {
                        var edbContext = scope.ServiceProvider.GetRequiredService<EnterpriseDBContext>();
                        var cmndbContext = scope.ServiceProvider.GetRequiredService<ITransactionContext>();
                        new IniciarEventHandlers().IniciarCobrancaPixAPrazoEventHandler(scopeFactory);
                    }
                });

                threadEventHandlerNotaFiscalVendaEmitida.Start();
                threadEventHandlerEnvioEmail.Start();
                threadEventHandlerProcessarAgendamentoIntercompany.Start();
                threadCobrancaPixAPrazoEventHandler.Start();

                // Join blocks Main until every handler thread returns, so with both flags set the
                // API host starts only after all handlers finish.
                threadEventHandlerNotaFiscalVendaEmitida.Join();
                threadEventHandlerEnvioEmail.Join();
                threadEventHandlerProcessarAgendamentoIntercompany.Join();
                threadCobrancaPixAPrazoEventHandler.Join();
            }

            // Executa API
            if (ExecutarApi(args))
            {
                // Run blocks until the host shuts down, so a script flag given at the same time is
                // reached only afterwards.
                CreateHostBuilder(args).Build().Run();
            }

            // Executar Script a partir de arquivo
            if (EhParaExecutarScript(args))
            {
                // The script path must be the second argument, whatever the position of
                // --executarScript.
                var enderecoScript = args[1];
                await ExecutarScript(enderecoScript);
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Limits Kestrel's response buffer to 1024 bytes.
                    webBuilder
                    .UseStartup<Startup>()
                    .ConfigureKestrel((options) => options.Limits.MaxResponseBufferSize = 1024L);
                });

        private static bool ExecutarEventHandlers(string[] args) => args.Contains("--executarEventHandlers");

        private static bool ExecutarApi(string[] args) => args.Contains("--executarApi");

        private static bool EhParaExecutarScript(string[] args) => args.Contains("--executarScript");

        /// <summary>
        /// Executa um script que deverá conter o método que ele implementar
        /// </summary>
        public static async Task ExecutarScript(string enderecoScript)
        {
            // Reads the whole file as script source; the same text is also scanned for reference
            // directives before evaluation.
            var codigoScript = File.ReadAllText(enderecoScript);

            Func<List<string>> obterNomesDllsNecessarias = () =>
            {
                var nomesDlls = new List<string>();

                // Matches lines such as "// dll Exemplo.dll", with optional leading spaces or
                // tabs; each captured name, trimmed, becomes one reference.
                var padrao = "^[ \\t]*\\/\\/[ \\t]*dll[ \\t]+(.*)$";

                var regex = new Regex(padrao, RegexOptions.Multiline);

                var matches = regex.Matches(codigoScript);

                foreach (Match match in matches)
                {
                    var group = match.Groups[1].Value;
                    nomesDlls.Add(group.Trim());
                }

                return nomesDlls;
            };

            Func<string, string> obterEnderecoCompletoDll = (string nomeDll) =>
            {
                // Names are resolved against the entry assembly's directory; a name that is an
                // absolute path replaces that directory, as Path.Combine does.
                return Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    nomeDll
                );
            };

            Func<ScriptOptions> obterOptions = () =>
            {
                var options = ScriptOptions.Default;

                foreach (var nomeDll in obterNomesDllsNecessarias())
                {
                    var enderecoCompletoDll = obterEnderecoCompletoDll(nomeDll);
                    Console.WriteLine($"carregando DLL {nomeDll} a partir do arquivo {enderecoCompletoDll}");
                    // Each listed DLL is loaded into the process and added as a script reference,
                    // and a missing file throws before evaluation begins.
                    options = options.AddReferences(Assembly.LoadFrom(enderecoCompletoDll));
                }

                return options;
            };

            try
            {
                // The script's return value is discarded.
                await CSharpScript.EvaluateAsync(codigoScript, obterOptions());
            }
            finally
            {
                // Log.AguardarFilaZerarESair runs whether evaluation completes or throws.
                Log.AguardarFilaZerarESair();
            }
        }
    }
}
