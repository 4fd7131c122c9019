/*
 * Sets up the web host. ConfigureServices registers controllers and Razor views, SignalR,
 * sessions, Swagger, CORS and the database context. It also registers the user and login services,
 * chosen by the AUTENTICACAO_USUARIO setting, and the per-request user and access objects.
 * Configure then builds the request pipeline in a fixed order. The Swagger document name built in
 * ConfigureServices must match the endpoint path registered in Configure.
 */
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.ETL;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Utils.Licenciamento;
using Enterprise.Web.Middleware;
using Enterprise.Web.Seguranca;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc.Razor;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DI;
using Enterprise.Web;
using Enterprise.Web.SSR.Sessao;
using Microsoft.OpenApi.Models;

namespace Enterprise
{
  public class Startup
  {
    public Startup(IConfiguration configuration)
    {
      Configuration = configuration;
    }

    public IConfiguration Configuration { get; }

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
      services.AddControllers();

      // Clearing KnownNetworks and KnownProxies removes the loopback-only default, so
      // X-Forwarded-For and X-Forwarded-Proto are accepted from any sender and client IP and
      // scheme reflect the original request behind a proxy.
      services.Configure<ForwardedHeadersOptions>(options =>
      {
        options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
        options.KnownNetworks.Clear(); // Limpa os endereços conhecidos
        options.KnownProxies.Clear(); // Limpa os proxies conhecidos
      });

      services.AddSignalR();
      // The tracker is built on first resolution, so a bad timeout throws at that point, not at
      // host start. "30" gives a 30-second tracker, while "", "abc" or "0" all throw.
      services.AddSingleton<ISessaoAplicativoConexaoTracker>(sp =>
      {
        string? timeoutEnv = Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS");
        if (
          string.IsNullOrWhiteSpace(timeoutEnv)
          || !int.TryParse(timeoutEnv, out int timeoutSegundos)
          || timeoutSegundos <= 0
        )
        {
          throw new Exception(
            "A variável de ambiente 'LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS' é obrigatória e deve ser um inteiro maior que zero."
          );
        }

        return new SessaoAplicativoConexaoTracker(timeoutSegundos);
      });
      services.AddScoped<EncerrarSessoesAplicativoZumbis>();

      services.AddSingleton<GerenciadorSessaoETL>();

      services.Configure<RouteOptions>(options =>
      {
        options.LowercaseUrls = true;
        options.LowercaseQueryStrings = true;
      });

      // Sessions expire after 30 idle minutes. The cookie is HttpOnly and marked essential, so
      // consent-based cookie policies do not withhold it.
      services.AddSession(options =>
      {
        options.IdleTimeout = TimeSpan.FromMinutes(30);
        options.Cookie.HttpOnly = true;
        options.Cookie.IsEssential = true;
      });
      services
        .AddControllersWithViews(options => { })
        .AddRazorOptions(options =>
        {
          // Replaces the default /Views lookup. For controller Home and view Index, Razor tries
          // /Web/SSR/Views/Home/Index.cshtml and then /Web/SSR/Views/Shared/Index.cshtml.
          options.ViewLocationFormats.Clear();
          options.ViewLocationFormats.Add("/Web/SSR/Views/{1}/{0}" + RazorViewEngine.ViewExtension);
          options.ViewLocationFormats.Add("/Web/SSR/Views/Shared/{0}" + RazorViewEngine.ViewExtension);
        });

      services.AddSwaggerGen(c =>
      {
        c.EnableAnnotations();
        // The document name "v" plus ObterVersao._() must equal the segment in Configure's
        // SwaggerEndpoint path, or the UI cannot find swagger.json.
        c.SwaggerDoc(
          "v" + ObterVersao._(),
          new OpenApiInfo { Title = "Enterprise", Version = "v" + ObterVersao._() }
        );

        // The XML documentation file is named after the executing assembly and read from the app's
        // base directory. The true flag also includes controller-level summaries.
        var xmlFile = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}.xml";
        var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
        c.IncludeXmlComments(xmlPath, true);

        c.AddSecurityDefinition(
          "ApiKey",
          new OpenApiSecurityScheme
          {
            Type = SecuritySchemeType.ApiKey,
            In = ParameterLocation.Header,
            Name = "Authorization",
            Description = "Authorization Token",
          }
        );
        // Applies the ApiKey scheme to every operation, so once a key is entered the Swagger UI
        // sends the Authorization header on all calls.
        c.AddSecurityRequirement(
          new OpenApiSecurityRequirement
          {
            {
              new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "ApiKey" } },
              new string[] { }
            },
          }
        );
      });

      services.AddScoped<IUsuarioLogadoAccessor, UsuarioLogadoAccessor>();
      // Each request scope gets its own database context, given that scope's
      // IUsuarioLogadoAccessor.
      services.AddScoped(_serviceProvider =>
      {
        return new ObterDBContext().Obter().SetarUsuarioLogadoAccessor(_serviceProvider.GetService<IUsuarioLogadoAccessor>());
      });
      services.AddScoped(typeof(ITransactionContext), typeof(TransactionContext));
      // Singleton, so all requests share one in-memory token store.
      services.AddSingleton(typeof(IControleTokenSessaoParaLogs), typeof(ControleTokenSessaoParaLogsEmMemoria));

      // The implementation is picked once, at registration. REST_LEGADO selects the legacy REST
      // class, ENTERPRISE the regular one and NENHUM the disabled one. IFazerLoginUsuario below
      // follows the same rule.
      services.AddScoped(
        typeof(IObterDadosUsuarioPorToken),
        Env._("AUTENTICACAO_USUARIO") == "REST_LEGADO"
          ? typeof(ObterDadosUsuarioPorTokenRestLegado)
          : Env._("AUTENTICACAO_USUARIO") == "ENTERPRISE"
            ? typeof(ObterDadosUsuarioPorToken)
            : Env._("AUTENTICACAO_USUARIO") == "NENHUM"
              ? typeof(ObterDadosUsuarioPorTokenImplementacaoDesativada)
              : null
      );
      services.AddScoped(
        typeof(IFazerLoginUsuario),
        Env._("AUTENTICACAO_USUARIO") == "REST_LEGADO"
          ? typeof(FazerLoginUsuarioRestLegado)
          : Env._("AUTENTICACAO_USUARIO") == "ENTERPRISE"
            ? typeof(FazerLoginUsuario)
            : Env._("AUTENTICACAO_USUARIO") == "NENHUM"
              ? typeof(FazerLoginUsuarioImplementacaoDesativada)
              : null
      );
      services.AddScoped(typeof(IObterDadosUsuario), typeof(ObterDadosUsuario));
      services.AddSingleton(typeof(IObterContratoEntradaETL), typeof(ObterContratoEntradaETL));
      services.AddScoped(typeof(IValidarToken), typeof(ValidarToken));

      services.AddHttpContextAccessor();
      services.AddScoped<UsuarioLogado>(ObterUsuarioLogado._);
      services.AddScoped<IRoles>(ObterRoles._);
      services.AddScoped<RegrasAcesso>(ObterRegrasAcesso._);

      services
        .AddControllersWithViews()
        .AddNewtonsoftJson(options =>
        {
          // Reference cycles are skipped instead of failing serialization, and null properties are
          // still written.
          options.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
          options.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Include;
        });

      services.AddCors(options =>
      {
        // Any origin, header and method is allowed, and Configure applies this policy to every
        // request.
        options.AddPolicy(
          "AllowFrontendDevelopmentOrigin",
          builder => builder.AllowAnyHeader().AllowAnyMethod().AllowAnyOrigin()
        );
      });
      services.Configure<ForwardedHeadersOptions>(options =>
      {
        options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
        options.KnownNetworks.Clear(); // Limpa os endereços conhecidos
        options.KnownProxies.Clear(); // Limpa os proxies conhecidos
      });
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
      // Runs first so that every later step, including HTTPS redirection, sees the forwarded
      // address and scheme.
      app.UseForwardedHeaders();

      // Only the exact string "true" turns these on. "True" or "1" leaves the exception page and
      // Swagger off.
      if (System.Environment.GetEnvironmentVariable("ATIVAR_SWAGGER") == "true")
      {
        app.UseDeveloperExceptionPage();
        app.UseSwagger();
        app.UseSwaggerUI(c =>
        {
          c.SwaggerEndpoint("/swagger/v" + ObterVersao._() + "/swagger.json", "Enterprise v" + ObterVersao._());
        });
      }

      if (System.Environment.GetEnvironmentVariable("ATIVAR_REDIRECIONAMENTO_HTTPS") == "true")
      {
        app.UseHttpsRedirection();
      }

      app.UseCors("AllowFrontendDevelopmentOrigin");
      app.UseRouting();
      // Session is enabled before the custom middlewares, so they and the controllers can read
      // HttpContext.Session.
      app.UseSession();
      app.UseMiddleware<AuthMiddleware>();
      app.UseLogErrorRequestsMiddleware();
      app.UseEtlAssinaturaMiddleware();

      // Must sit between UseRouting and UseEndpoints to see the matched endpoint's authorization
      // metadata.
      app.UseAuthorization();

      app.UseEndpoints(endpoints =>
      {
        endpoints.MapControllers();
        endpoints.MapHub<ControleLicenciamentoHub>("/hubs/licenciamento");
      });
    }
  }
}
