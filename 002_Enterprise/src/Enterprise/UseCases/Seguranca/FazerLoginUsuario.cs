/*
 * Logs a user in against the local database inside one transaction. Executar first derives the
 * station from the licensing data, then normalizes the input and runs an ordered validation
 * pipeline covering credentials, application licence, validity and session limit. Only when
 * validation passes does it open or reuse a usage session, add an application session and issue a
 * token. The user and application are loaded through the memoized lookups declared at the end, and
 * the station string written into dados.Estacao is read by several later steps.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Enterprise.Utils;
using System.Collections.Concurrent;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Seguranca.Common;
using Enterprise.Validacoes;
using static Enterprise.Utils.Parametros.NucleoComum;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Erros;
using Enterprise.Comportamento;
using Enterprise.Utils.Licenciamento;

namespace Enterprise.UseCases.Seguranca;

public partial class FazerLoginUsuario : IFazerLoginUsuario
{
    private static int? ultimoVersionInfoOrcamentoEncontrado;

    public ResultadoOperacao<FazerLoginUsuarioOutput> Executar(FazerLoginUsuarioInput dados, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext, string ipCliente)
    {
        try
        {
            // The transaction is opened before any query, so the sessions inserted later commit or
            // roll back together.
            transactionContext.BeginTransaction(dbContext);

            // The station is set here, before validation. _TratarEstacaoSistema then keeps it as
            // is whenever it is non-empty.
            dados.Estacao = _ValidarDadosLicenciamento(dados, ipCliente);
            var validacao = _ExecutarValidacoes(dados, dbContext);
            var resultado = validacao.DadosValidos
                ? _ContinuarAposValidacoes(dados, ipCliente, dbContext)
                : new ResultadoOperacao<FazerLoginUsuarioOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = Constantes.CodigoErroSistemaApi,
                        Mensagem = new ObterMensagemErro().Executar(Constantes.CodigoErroSistemaApi, new Dictionary<string, string>{ {"%mensagem", validacao.Mensagem} })
                    }
                };

            // Commits even when validation failed. In that case nothing has been written.
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception e)
        {
            // Any exception, from validation or from session and token creation, discards the
            // inserted sessions and becomes an error result.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<FazerLoginUsuarioOutput>.Obter(e);
        }
    }

    private ResultadoOperacao<FazerLoginUsuarioOutput> _ContinuarAposValidacoes(FazerLoginUsuarioInput dados, string ipCliente, DB.EnterpriseDBContext dbContext)
    {
        // A null token means no session was created, and it is reported with a generic
        // authentication failure message.
        var tokenUsuario = _Autenticar(dados, ipCliente, dbContext);

        return new ResultadoOperacao<FazerLoginUsuarioOutput>
        {
            Status = tokenUsuario is null ? StatusOperacao.ERRO : StatusOperacao.SUCESSO,
            Resultado = tokenUsuario is null ? null : new FazerLoginUsuarioOutput() { Token = tokenUsuario.Hash },
            Erro = tokenUsuario is not null ? null : new ErroSistema()
            {
                CodigoErro = Constantes.CodigoErroSistemaApi,
                Mensagem = new ObterMensagemErro().Executar(Constantes.CodigoErroSistemaApi, new Dictionary<string, string> { { "%mensagem", "Falha na autenticação do usuário." } })
            }
        };
    }

    public Enterprise.Validacoes.ResultadoValidacao<FazerLoginUsuarioInput> _ExecutarValidacoes(FazerLoginUsuarioInput dados, DB.EnterpriseDBContext dbContext)
    {
        // Empty or literally "string" becomes "API_ENTERPRISE". Any other value is upper-cased, so
        // "erp" becomes "ERP".
        dados.Sistema = string.IsNullOrEmpty(dados.Sistema) || dados.Sistema is "string" ? "API_ENTERPRISE" : dados.Sistema.ToUpper();
        dados.Estacao = _TratarEstacaoSistema(dados);
        // Application oids of 7 or less are replaced by the fixed default.
        dados.OidAplicativo = dados.OidAplicativo > 7 ? dados.OidAplicativo : 15892;

        var pipeline = new Enterprise.Validacoes.PipelineValidacoes<FazerLoginUsuarioInput>(dados);
        var usuario = string.IsNullOrEmpty(dados.Usuario) ? null : _CarregarUsuario((dados.Usuario, dbContext));
        var aplicativo = CarregarAplicativo((dados.OidAplicativo, dbContext));
        // Builds the plain licence text: Licenciado, then LimiteDeSessoes, then Validade as
        // yyyy-MM-dd, then a fixed time suffix. For example, "S" with limit 5 gives "S5" followed
        // by the date and "-00.00.00.000000".
        var dadosLicenciamentoApp = $"{aplicativo?.Licenciado}{aplicativo?.LimiteDeSessoes}{aplicativo?.Validade:yyyy-MM-dd}-00.00.00.000000";
        // The placeholder stays in place when the user is not found. In that case the key
        // comparison below cannot match a real key.
        var chaveCriptografada = "ainda nao foi criptografada";
        if(usuario is not null)
        {
            chaveCriptografada = Criptografia.Criptografar(dadosLicenciamentoApp, Constantes.TipoCriptografia.APLICATIVO);
        }
        // Days left plus one must be positive, so the application is still valid on its validity
        // date. If Validade is today, 0+1=1 passes. If it was yesterday, -1+1=0 fails.
        Func<bool> ehValido = () => aplicativo is not null && ((aplicativo!.Validade.Date - DateTime.Now.Date).Days + 1 > 0);

        // The rules are registered in order, and the messages for an unknown user and a wrong
        // password are the same.
        pipeline
            .Adicionar(_ => !string.IsNullOrEmpty(dados.Usuario), "Nome do usuário não foi informado.")
            .Adicionar(_ => !string.IsNullOrEmpty(dados.Senha), "Senha do usuário não foi informada.")
            .Adicionar(_ => usuario is not null, "Usuário ou senha inválidos.")
            .Adicionar(_ => Criptografia.Criptografar(dados.Usuario.ToUpper().TrimEnd() + dados.Senha.TrimEnd(), Constantes.TipoCriptografia.USUARIO) == _CarregarUsuario((dados.Usuario, dbContext)).Senha, "Usuário ou senha inválidos.")
            .Adicionar(_ => aplicativo is not null, "Aplicativo sem autorização de uso.")
            .Adicionar(_ => ehValido(), "Validade do aplicativo está vencida.")
            .Adicionar(_ => chaveCriptografada == aplicativo!.Chave, "Instalação danificada, verifique o licenciamento.")
            .Adicionar(_ => VerificarNumeroMaximoDeUsuarios(dados, aplicativo, dbContext), "Número máximo de usuários atingido.");

        return pipeline.Executar();
    }

    private Models.TokenUsuario _Autenticar(FazerLoginUsuarioInput input, string ipCliente, DB.EnterpriseDBContext dbContext)
    {
        // A null session makes authentication fail without a token.
        var sessao = _FazerLoginUsuario(input, dbContext);
        if (sessao is null)
            return null;

        var usuario = _CarregarUsuario((input.Usuario, dbContext));
        return new CriarTokenUsuario().Executar(input, usuario, ipCliente, sessao.Oid, dbContext);
    }

    private bool VerificarNumeroMaximoDeUsuarios(FazerLoginUsuarioInput dados, Aplicativo aplicativo, DB.EnterpriseDBContext dbContext)
    {
        // API logins skip the session limit.
        if (_EhSistemaApiEnterprise(dados)) {
            return true;
        };
        var sessaoUsuarioCorrente = _ObterSessaoUsoCorrente(dados.Estacao, dbContext);
        var quantidadeSessoesAtivas = _ObterQuantidadeSessoesAtivas(dbContext);
        // The limit applies only to a station with no open session (a result of 7 or less,
        // including 0 when none is found) and only when a limit is set. With a limit of 3 and 3
        // active sessions, a new station is refused, while a station that already has a session
        // still passes.
        if (sessaoUsuarioCorrente <= 7 && aplicativo.LimiteDeSessoes is not null && quantidadeSessoesAtivas >= aplicativo.LimiteDeSessoes) {
            return false;
        }
        return true;
    }

    private string _ValidarDadosLicenciamento(FazerLoginUsuarioInput dados, string ipCliente)
    {
        var estacaoSistema = string.Empty;
        // Decoded licensing data takes priority. Its station is "remote-or-local machine[user]".
        var dadosLicenciamentoDescriptografado = DecodificarDadosLicenciamento.@_(dados.DadosLicenciamento);

        if (dadosLicenciamentoDescriptografado is not null)
        {
            var maquina = dadosLicenciamentoDescriptografado.MaquinaRemota ?? dadosLicenciamentoDescriptografado.Maquina;
            var usuario = dadosLicenciamentoDescriptografado.Usuario;
            estacaoSistema =$"{maquina}[{usuario}]";
        }
        else if (string.IsNullOrEmpty(dados.Estacao) || dados.Estacao.ToLower().Contains("desktop"))
        {
            estacaoSistema = _ObterEstacaoServidorLocal();

            if (!estacaoSistema.Contains("["))
            {
                estacaoSistema += ":" + ipCliente;
            }
        }
        else
        {
            // Any other explicit station is replaced by the client IP.
            estacaoSistema = ipCliente;
        }

        return estacaoSistema;
    }
    
    private string _ObterEstacaoServidorLocal()
    {
        try
        {
            string nomeMaquina = Dns.GetHostName();

            // If the host name is empty, it falls back to the last IPv4 address of the host entry.
            if (string.IsNullOrEmpty(nomeMaquina))
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        nomeMaquina = ip.ToString();
                    }
                }
            }
            
            string ipServidor = _ObterIpServidorLocal();
            
            return nomeMaquina ?? "";
        }
        catch{}

        return string.Empty;
    }
    
    private string _ObterIpServidorLocal()
    {
        // Retorna o IP do servidor Linux no ambiente Docker
        if (ObterAmbienteDeExecucao.EstaEmContainer())
        {
            // Inside a container the host address comes from the environment, and the loopback
            // address is used when the variable is unset.
            var ipLinux = Environment.GetEnvironmentVariable("IP_SERVIDOR_LINUX");
            return ipLinux ?? "127.0.0.1";
        }
    
        try
        {
            // Outside a container, it returns the first IPv4 address of this host, or empty if
            // there is none or resolution fails.
            return Dns.GetHostEntry(Dns.GetHostName())
                .AddressList
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                ?.ToString() ?? string.Empty;
        }
        catch { return string.Empty; }
    }
    
    private string _TratarEstacaoSistema(FazerLoginUsuarioInput dados)
    {
        // A station set earlier, for example by _ValidarDadosLicenciamento, is returned unchanged.
        if (!string.IsNullOrEmpty(dados.Estacao)) return dados.Estacao; 
    
        var estacaoSistema = string.IsNullOrEmpty(dados.Estacao) || dados.Estacao is "string"
            ? _ObterEstacaoServidorLocal()
            : "API_ENTERPRISE";

        // API logins get ":server-ip" appended when an address is available.
        if (_EhSistemaApiEnterprise(dados))
        {
            string ipServidor = _ObterIpServidorLocal();
            if (!string.IsNullOrWhiteSpace(ipServidor))
            {
                estacaoSistema += ":" + ipServidor;
            }
        }

        return estacaoSistema;
    }

    private string ObterParametro(DB.EnterpriseDBContext dbContext, string nome, int oid)
    {
        var input = new ObterParametroInput
        {
            NomeInterno = nome,
            OidItem = oid
        };

       // Returns only the Valor of the parameter found for the given internal name and item oid.
       return new ObterParametros().Executar(input, dbContext, true).Resultado.Valor;
    }

    private int _ObterSessaoUsoCorrente(string nomeEstacao, EnterpriseDBContext dbContext)
    {
        var dataAtual = DateTime.Now.Date;
        // Finds open usage sessions (Oid above 7, Situacao 1, no Termino) that have an application
        // session at this station.
        var consulta = dbContext.SessoesDeUso.AsNoTracking()
            .Where(s =>
                s.Oid > 7 &&
                s.Situacao == 1 &&
                s.Termino == null &&
                s.SessoesAplicativo.Any(sa => sa.Estacao == nomeEstacao));

        string excluirSessoesAntigas = ObterParametro(dbContext, Geral.EXCLUIR_SESSAO_USO_DIA_ANTERIOR, 1); 

        // When the parameter is "S", only application sessions started today count, so sessions
        // left open from earlier days are ignored.
        if ("S" == excluirSessoesAntigas)
        {
            consulta = consulta.Where(s =>
                s.SessoesAplicativo.Any(sa => 
                    sa.Estacao == nomeEstacao &&
                    sa.Inicio >= dataAtual));
        }

        // Returns the first matching oid, or 0 when none exists. Callers treat any value of 7 or
        // less as no session.
        var oidSessaoDeUso = consulta
           .Select(s => s.Oid)
           .Take(1)
           .SingleOrDefault();

        return oidSessaoDeUso;
    }
    
    private int _ObterQuantidadeSessoesAtivas(EnterpriseDBContext dbContext)
    {
        // Because && binds tighter than ||, this counts sessions with Oid above 7 and Situacao 1,
        // plus any with Situacao 4 and no Termino.
        var quantidadeSessoesAtivas = dbContext.SessoesDeUso
            .Where(x => x.Oid > 7 && x.Situacao == 1 || (x.Situacao == 4 && x.Termino == null))
            .Count();

        return quantidadeSessoesAtivas;
    }

    private SessaoAplicativo _FazerLoginUsuario(FazerLoginUsuarioInput input, EnterpriseDBContext dbContext)
    {
        // API logins use the fixed value 7 instead of looking up a station session.
        var oidSessaoDeUsoCorrente = ((input.Sistema.ToUpper() == "API_ENTERPRISE") ? 7 : _ObterSessaoUsoCorrente(input.Estacao, dbContext));
        var usuario = _CarregarUsuario((input.Usuario, dbContext));

        var ehApiEnterprise = input.Sistema.ToUpper() == "API_ENTERPRISE";
        // A non-API station without an open session gets a new usage session. Its oid and start
        // time come from the database helpers.
        if (oidSessaoDeUsoCorrente <= 7 && !ehApiEnterprise)
        {
            var sessao = new SessaoDeUso()
            {
                Oid = new GerarOid().Executar<SessaoAplicativo>(dbContext),
                Situacao = 1,
                Termino = null,
                Inicio = new ObterDataHoraBD().Executar(dbContext)
            };

            dbContext.SessoesDeUso.Add(sessao);
            dbContext.SaveChanges();

            oidSessaoDeUsoCorrente = sessao.Oid;
        }

        if (oidSessaoDeUsoCorrente > 7 || ehApiEnterprise)
        {
            if (input.OidAplicativo == 40635)
            {
                // Only for this one application, earlier sessions of the same application at the
                // same station are ended before the new one is added.
                _EncerrarSessaoAplicativoMesmoAppEstacao(input.OidAplicativo, input.Estacao, dbContext);
            }

            var sessaoApp = new SessaoAplicativo()
            {
                SessaoDeUsoOid = oidSessaoDeUsoCorrente,
                OidUsuario = usuario.Oid,
                Estacao = input.Estacao,
                OidAplicativo = input.OidAplicativo,
                Executavel = $"{input.Sistema}-Versão:{ObterVersao._()}"
            };
            sessaoApp.Oid = new GerarOid().Executar<SessaoAplicativo>(dbContext);
            sessaoApp.Inicio = new ObterDataHoraBD().Executar(dbContext);

            dbContext.SessoesAplicativo.Add(sessaoApp);
            dbContext.SaveChanges();

            return sessaoApp;
        }

        // A null result here makes _Autenticar return no token.
        return null;
    }

    private bool _EhSistemaApiEnterprise(FazerLoginUsuarioInput input)
    {
        return (input.Sistema.ToUpper() == "API_ENTERPRISE");
    }


    /*
     * Verifica se determinado ID do versionInfo existe no banco de dados
     */
    public bool VerificarVersionInfoExiste(DB.EnterpriseDBContext dbContext, long version)
    {
        var sql = "SELECT v.Version FROM VersionInfo v WITH (NOLOCK) WHERE v.Version = {0}";
        // FormattableStringFactory turns {0} into a query parameter. FirstOrDefault yields 0 when
        // no row matches.
        var variavelBanco = dbContext.Database.SqlQuery<long>(FormattableStringFactory
            .Create(sql, version)).AsEnumerable().FirstOrDefault();

        return variavelBanco == version;
    }


    #region MEMOIZE

    /// <summary>
    /// Loads the one user whose Nome equals the name in the given context. SingleOrDefault gives
    /// null if there is none and throws if there are several.
    /// </summary>
    private Func<(string, DB.EnterpriseDBContext), Models.Usuario> _CarregarUsuario = new MemoizeOneArgument<(string, DB.EnterpriseDBContext), Models.Usuario>(input => input.Item2.Usuarios.Where(u => u.Nome == input.Item1).SingleOrDefault()).Memoize();


    /// <summary>
    /// Oids of 7 or less are filtered out inside the query, so they load no application.
    /// </summary>
    private Func<(int, Enterprise.DB.EnterpriseDBContext), Models.Aplicativo> CarregarAplicativo = new MemoizeOneArgument<(int, Enterprise.DB.EnterpriseDBContext), Models.Aplicativo>(input => input.Item2.Aplicativos.Where(u => u.Oid == input.Item1 && input.Item1 > 7).SingleOrDefault()).Memoize();


    #endregion

}

public record FazerLoginUsuarioOutput
{
    public string Token { get; set; }
}

public record FazerLoginUsuarioInput
{
    public string Usuario { get; set; }

    public string Senha { get; set; }

    public string Sistema { get; set; }

    public string DadosLicenciamento { get; set; } = null;

    public int OidAplicativo { get; set; }

    /// <summary>
    /// Excluded from JSON, so clients cannot supply it.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public DateTime Validade { get; set; } = default;
    public string Estacao { get; set; }
}
