/*
 * Creates EnterpriseDBContext instances from several connection sources. These are the environment
 * of the running process (container variables or bank data read as a DLL), an explicit connection
 * string, explicit server data, or a CTI code. Every path builds a connection string, configures
 * the options through UsarBancoConfigurado and then records the string with SetarStringConexao.
 * The CTI path reads each variable with a _CTI suffix first and falls back to the base name. It
 * also attaches a UsuarioLogado that is kept in a static cache keyed by connection string and user
 * oid.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DocumentFormat.OpenXml.Vml.Office;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Web;
using Enterprise.Fox.UseCases;
using Enterprise.DB.Utils;
using Enterprise.Fox;
using Enterprise.Services;
using Microsoft.Data.SqlClient;


namespace Enterprise.DB;

/// <summary>
/// Classe utilitária para obter referencias aos _db.
/// </summary>
public class ObterDBContext
{
    public EnterpriseDBContext Obter()
    {
        Ambiente ambiente = ObterAmbienteDeExecucao._();

        // Any environment other than the three container values, including any added later to
        // Ambiente, takes the DLL path.
        if (ambiente != Ambiente.CONTAINER_LINUX &&
            ambiente != Ambiente.CONTAINER_WINDOWS_10_2019 &&
            ambiente != Ambiente.CONTAINER_WINDOWS_2016)
        {
            return _ObterExecutandoComoDll();
        }

        return _ObterExecutandoEmContainer();
    }

    public EnterpriseDBContext ObterDaStringDeConexao(string stringConexao)
    {
        var dbContext =
            new EnterpriseDBContext(
                new DbContextOptionsBuilder<EnterpriseDBContext>()
                    .UsarBancoConfigurado(stringConexao).EnableDetailedErrors().EnableSensitiveDataLogging().Options)
                    .SetarStringConexao(stringConexao);
        return dbContext;
    }

    public EnterpriseDBContext ObterBancoEspecifico(string nomeBanco, string host, string usuario, string senha, string porta = "1433", string instancia = null)
    {
        // The default port "1433" is the one that _ObterEnderecoServidor leaves out of the server
        // address.
        string stringConexao = ObterStringConexao.Obter(host, usuario, senha, porta, nomeBanco, instancia);
        var dbContext =
            new EnterpriseDBContext(
                new DbContextOptionsBuilder<EnterpriseDBContext>().UsarBancoConfigurado(stringConexao).EnableDetailedErrors()
                    .EnableSensitiveDataLogging().Options).SetarStringConexao(stringConexao);
        return dbContext;
    }

    private static string ObterVariavelComFallbackCTI(Func<string, string> leitor, string nomeVariavelBase)
    {
        string valorCTI = leitor($"{nomeVariavelBase}_CTI");
        // The _CTI value wins unless it is null or empty, e.g. an empty DB_HOST_CTI falls back to
        // DB_HOST.
        return string.IsNullOrEmpty(valorCTI) ? leitor(nomeVariavelBase) : valorCTI;
    }

    private static string ObterVariavelComFallbackCTI(Dictionary<string, string> variaveis, string nomeVariavelBase)
    {
        // The Dictionary indexer throws KeyNotFoundException if either key is absent, so both
        // names must appear in the list passed to LerVariaveisDoConfigEnv.
        string valorCTI = variaveis[$"{nomeVariavelBase}_CTI"];
        return string.IsNullOrEmpty(valorCTI) ? variaveis[nomeVariavelBase] : valorCTI;
    }

    public void ObterDadosConexaoParaCTI(out string nomeServidor, out string nomeUsuario, out string senha, out string porta)
    {
        if (ObterAmbienteDeExecucao.EstaEmContainer())
        {
            nomeServidor = ObterVariavelComFallbackCTI(Env._, "DB_HOST");
            nomeUsuario = ObterVariavelComFallbackCTI(Env._, "DB_USER");
            senha = ObterVariavelComFallbackCTI(Env._, "DB_PASSWORD");
            // In containers the port is returned as read, with no "1433" default as on the
            // config-file path.
            porta = ObterVariavelComFallbackCTI(Env._, "DB_PORT");
            // Passing "1433" keeps the port out of nomeServidor, so only the instance is merged
            // into the address and the port travels separately.
            nomeServidor = ObterStringConexao._ObterEnderecoServidor(nomeServidor, "1433", ObterInstanciaBancoParaCTI());
            return;
        }

        var variaveisConfigEnv = ConfigEnv.LerVariaveisDoConfigEnv(new[]
        {
            "DB_HOST",
            "DB_USER",
            "DB_PASSWORD",
            "DB_PORT",
            "DB_HOST_CTI",
            "DB_USER_CTI",
            "DB_PASSWORD_CTI",
            "DB_PORT_CTI"
        });

        nomeServidor = ObterVariavelComFallbackCTI(variaveisConfigEnv, "DB_HOST");
        nomeUsuario = ObterVariavelComFallbackCTI(variaveisConfigEnv, "DB_USER");
        senha = ObterVariavelComFallbackCTI(variaveisConfigEnv, "DB_PASSWORD");

        string portaConfigEnv = ObterVariavelComFallbackCTI(variaveisConfigEnv, "DB_PORT");
        // An empty configured port falls back to "1433".
        porta = string.IsNullOrEmpty(portaConfigEnv) ? "1433" : portaConfigEnv;

        nomeServidor = ObterStringConexao._ObterEnderecoServidor(nomeServidor, "1433", ObterInstanciaBancoParaCTI());
    }
    /// <summary>
    /// Obtém um EnterpriseDBContext para uma Carga de Trabalho (CTI) específica.
    /// </summary>
    /// <param name="codigoCTI">Código da Carga de Trabalho (CTI) que será utilizado para definir o banco de dados.</param>
    /// <param name="oidUsuario">OID do usuário a ser utilizado no contexto. Padrão = 1.</param>
    /// <returns>EnterpriseDBContext configurado para o banco correspondente.</returns>
    // Cache do UsuarioLogado por (stringConexao, oidUsuario), estático para sobreviver entre instâncias de DbContext.
    // usarCacheDeUsuario: quando false, monta o UsuarioLogado ao vivo para esta execução, sem ler nem
    // gravar no cache.
    private static readonly ConcurrentDictionary<(string, int), UsuarioLogado> _cacheUsuarioLogadoCTI = new();

    public EnterpriseDBContext ObterParaCTI(string codigoCTI, int oidUsuario = 1, bool usarCacheDeUsuario = true)
    {
        string sufixoBancoCTI = ConfigEnv.LerVariavelDoConfigEnv("SUFIXO_BANCO_CTI");
        // A suffix is appended only when codigoCTI doesn't already contain it, e.g. suffix "X"
        // turns "ABC" into "ABC_X" but leaves "ABC_X" as is.
        string nomeBanco = !string.IsNullOrEmpty(sufixoBancoCTI) && !codigoCTI.Contains(sufixoBancoCTI)
            ? $"{codigoCTI}_{sufixoBancoCTI}"
            : codigoCTI;
        ObterDadosConexaoParaCTI(out string nomeServidor, out string nomeUsuario, out string senha, out string porta);
        string instanciaBanco = ObterInstanciaBancoParaCTI();
        // nomeServidor already carries the instance, and passing it again doesn't double it: host
        // "srv\INST" with instance "INST" is stripped to "srv" and rebuilt as "srv\INST".
        string stringConexao = ObterStringConexao.Obter(nomeServidor, nomeUsuario, senha, porta, nomeBanco, instanciaBanco);
        var dbContext = new EnterpriseDBContext(
            new DbContextOptionsBuilder<EnterpriseDBContext>()
                .UsarBancoConfigurado(stringConexao)
                .EnableDetailedErrors()
                .EnableSensitiveDataLogging()
                .Options
            ).SetarStringConexao(stringConexao);

        UsuarioLogado usuarioLogado = usarCacheDeUsuario
            ? _cacheUsuarioLogadoCTI.GetOrAdd((stringConexao, oidUsuario), _ => new GerarUsuarioLogado().Executar(oidUsuario, dbContext))
            : new GerarUsuarioLogado().Executar(oidUsuario, dbContext);
        // The user is fixed on the context through a fixed accessor.
        dbContext.SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(usuarioLogado));
        return dbContext;
    }

    /// <summary>
    /// Uso restrito a ambientes de teste: o cache é estático (persiste entre testes no mesmo processo) e não
    /// existe fluxo de produção que saiba a hora de descartá-lo.
    /// </summary>
    public static void LimparCacheDeUsuarioParaTeste() => _cacheUsuarioLogadoCTI.Clear();

    /// <summary>
    /// Called once directly in ObterParaCTI and once more through ObterDadosConexaoParaCTI, so the
    /// variables are read twice per call.
    /// </summary>
    private static string ObterInstanciaBancoParaCTI()
    {
        if (ObterAmbienteDeExecucao.EstaEmContainer())
        {
            return ObterVariavelComFallbackCTI(Env._, "DB_INSTANCE");
        }

        var variaveisConfigEnv = ConfigEnv.LerVariaveisDoConfigEnv(new[]
        {
            "DB_INSTANCE",
            "DB_INSTANCE_CTI"
        });

        return ObterVariavelComFallbackCTI(variaveisConfigEnv, "DB_INSTANCE");
    }

    public EnterpriseDBContext _ObterExecutandoEmContainer()
    {
        // Only the base variables are read here, with no _CTI fallback.
        string stringConexao = ObterStringConexao.Obter(Env._("DB_HOST"), Env._("DB_USER"), Env._("DB_PASSWORD"),
            Env._("DB_PORT"), Env._("DB_NAME"), Env._("DB_INSTANCE"));
        var contextBuilder = new DbContextOptionsBuilder<EnterpriseDBContext>()
            .UsarBancoConfigurado(stringConexao).EnableDetailedErrors()
            .EnableSensitiveDataLogging();

        // The ?. makes a missing variable count as false, and ToLower makes the match
        // case-insensitive.
        if (Env._("USANDO_SQLSERVER_2008")?.ToLower() == "true")
        {
            // Swaps EF Core's query translation postprocessor for the SQL Server 2008 variant so
            // the generated SQL suits that server version.
            contextBuilder.ReplaceService<Microsoft.EntityFrameworkCore.Query.IQueryTranslationPostprocessorFactory,
                Microsoft.EntityFrameworkCore.SqlServer.Query.Internal
                    .SqlServer2008QueryTranslationPostprocessorFactory>();
        }

        var dbContext = new EnterpriseDBContext(contextBuilder.Options).SetarStringConexao(stringConexao);
        
        return dbContext;
    }

    /// <summary>
    /// Para uso na UniPlus via DLL
    /// </summary>
    /// <returns></returns>
    public EnterpriseDBContext _ObterExecutandoComoDll()
    {
        DadosBanco dadosBanco = LerDadosBancoDoRenretraIni._();

        // Port is fixed at "1433" and no instance is passed, so the address is just the host read
        // from the file.
        string stringConexao = ObterStringConexao.Obter(dadosBanco.Host, dadosBanco.Usuario,
            dadosBanco.Senha, "1433", dadosBanco.Banco);
        var dbContext =
            new EnterpriseDBContext(
                new DbContextOptionsBuilder<EnterpriseDBContext>().UsarBancoConfigurado(stringConexao).EnableDetailedErrors()
                    .EnableSensitiveDataLogging().Options).SetarStringConexao(stringConexao)
                    .SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(new ControleDadosFox().ObterUsuarioLogado()));

        // Raises this context's command timeout to one hour.
        dbContext.Database.SetCommandTimeout(TimeSpan.FromHours(1));
        return dbContext;
    }
}
