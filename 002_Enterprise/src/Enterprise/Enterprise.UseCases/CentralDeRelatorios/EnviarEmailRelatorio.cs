/*
 * Sends a report by e-mail for the logged-in user. Executar first runs _ExecutarValidacoes, which
 * checks the user oid, five SMTP parameters for the user's company, and each attachment's name and
 * Base64 content. Only when all of these pass does _ContinuarAposValidacao read the same
 * parameters, build an EventoEmailInput and hand it to EnviarEmail. Both steps fetch parameters
 * through the _ObterParametro wrapper with the same key tuples. An exception from validation,
 * lookup or sending is returned as an error result and does not propagate.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets;
using Enterprise.UseCases.Email;

namespace Enterprise.UseCases.CentralDeRelatorios;

/// <summary>
/// Recipients, subject and body are passed on unchecked; only the attachments are validated here.
/// </summary>
public record EnviarEmailRelatorioInput
{
    public List<string> Destinatarios { get; set; }
    public string Assunto { get; set; }
    public string CorpoMensagem { get; set; }
    public List<AnexoEmailInput> Anexos { get; set; }
    public bool SSLTLS { get; set; }
    public bool Autenticar { get; set; }
}

public class EnviarEmailRelatorio
{
    /// <summary>
    /// Looks up a parameter through ObterParametros by internal name and item oid, and returns only
    /// its Resultado. The lookup is wrapped in MemoizeOneArgument, and the whole tuple (name,
    /// company oid and context instance) is the argument it receives.
    /// </summary>
    private Func<(string NomeInterno, int OidItem, EnterpriseDBContext dbContext), ObterParametroOutput> _ObterParametro = new MemoizeOneArgument<(string NomeInterno, int OidItem, EnterpriseDBContext dbContext), ObterParametroOutput>((input) =>
    {
        var objeto = new ObterParametros().Executar(new ObterParametroInput { NomeInterno = input.NomeInterno, OidItem = input.OidItem }, input.dbContext, true);
        return objeto.Resultado;
    }).Memoize();

    public ResultadoOperacao<bool> Executar(EnviarEmailRelatorioInput dados, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
    {
        try
        {
            // On a failed validation, Resultado is false and a single E000A error carries the
            // pipeline's message in %mensagem.
            var validacoes = _ExecutarValidacoes(dados, usuarioLogado, dbContext);

            if (!validacoes.DadosValidos)
            {
                return new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                    }
                };
            }

            var continuarAposValidacao = _ContinuarAposValidacao(dados, usuarioLogado, dbContext);

            return continuarAposValidacao;
        }
        catch (Exception e)
        {
            // Also catches a failure in port conversion or in sending, so these reach the caller
            // as a ResultadoOperacao.
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
        }
    }

    public Models.Usuario ObterUsuarioPorOid(int oid, EnterpriseDBContext dbContext)
    {
        // Returns null when no user has that oid.
        var usuario = dbContext.Usuarios.FirstOrDefault(x => x.Oid == oid);
        return usuario;
    }

    public ResultadoValidacao<EnviarEmailRelatorioInput> _ExecutarValidacoes(EnviarEmailRelatorioInput dados, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
    {
        // A null OidUsuario fails the first rule, because the lifted comparison null > 0 is false.
        // A null OidEmpresa falls back to 1, so the key becomes, for example,
        // ("EMAIL_RELATORIO_SERVIDOR_SMTP", 1, dbContext). The parameter rules test ValorTexto for
        // non-blank text.
        var pipeline = new PipelineValidacoes<EnviarEmailRelatorioInput>(dados)
            .Adicionar(_ => usuarioLogado.OidUsuario > 0, _ => $"Não foi possível obter o {nameof(usuarioLogado.OidUsuario)} através do Token.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterParametro.Invoke(("EMAIL_RELATORIO_USUARIO_SMTP", usuarioLogado.OidEmpresa ?? 1, dbContext)).ValorTexto), _ => $"Não foi possível obter o parâmetro EMAIL_RELATORIO_USUARIO_SMTP.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterParametro.Invoke(("EMAIL_RELATORIO_ENDERECO_REMETENTE", usuarioLogado.OidEmpresa ?? 1, dbContext)).ValorTexto), _ => $"Não foi possível obter o parâmetro EMAIL_RELATORIO_ENDERECO_REMETENTE.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterParametro.Invoke(("EMAIL_RELATORIO_SENHA_REMETENTE", usuarioLogado.OidEmpresa ?? 1, dbContext)).ValorTexto), _ => $"Não foi possível obter o parâmetro EMAIL_RELATORIO_SENHA_REMETENTE.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterParametro.Invoke(("EMAIL_RELATORIO_SERVIDOR_SMTP", usuarioLogado.OidEmpresa ?? 1, dbContext)).ValorTexto), _ => $"Não foi possível obter o parâmetro EMAIL_RELATORIO_SERVIDOR_SMTP.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterParametro.Invoke(("EMAIL_RELATORIO_PORTA_COMUNICACAO_ENVIO_EMAIL", usuarioLogado.OidEmpresa ?? 1, dbContext)).ValorTexto), _ => $"Não foi possível obter o parâmetro EMAIL_RELATORIO_PORTA_COMUNICACAO_ENVIO_EMAIL.");

        // When Anexos is null, no attachment rules are added. Because there are two loops, the
        // name rules for all attachments come before all the Base64 rules.
        dados.Anexos?.ForEach(anexo =>
        {
            pipeline.Adicionar(_ => anexo is not null && !string.IsNullOrWhiteSpace(anexo.NomeArquivo), _ => $"Não é permitido informar anexos sem o nome do arquivo.");
        });

        dados.Anexos?.ForEach(anexo =>
        {
            pipeline.Adicionar(_ => anexo is not null && Validadores.IsBase64String(anexo.Anexo), _ => $"Anexo [{anexo.NomeArquivo}] não está em um formato válido (Base64).");
        });

        return pipeline.Executar();
    }

    public ResultadoOperacao<bool> _ContinuarAposValidacao(EnviarEmailRelatorioInput dados, UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext)
    {
        // Reads Valor, not the ValorTexto that validation checked, with the same keys and the same
        // ?? 1 fallback.
        var usuarioSMTP = _ObterParametro.Invoke(("EMAIL_RELATORIO_USUARIO_SMTP", usuarioLogado.OidEmpresa ?? 1, dbContext)).Valor;
        var senha = _ObterParametro.Invoke(("EMAIL_RELATORIO_SENHA_REMETENTE", usuarioLogado.OidEmpresa ?? 1, dbContext)).Valor;
        var servidor = _ObterParametro.Invoke(("EMAIL_RELATORIO_SERVIDOR_SMTP", usuarioLogado.OidEmpresa ?? 1, dbContext)).Valor;
        // Text such as "587" becomes 587. Non-numeric text throws, and the catch in Executar
        // reports it.
        var porta = Convert.ToInt32(_ObterParametro.Invoke(("EMAIL_RELATORIO_PORTA_COMUNICACAO_ENVIO_EMAIL", usuarioLogado.OidEmpresa ?? 1, dbContext)).Valor);
        var enderecoRemetente = _ObterParametro.Invoke(("EMAIL_RELATORIO_ENDERECO_REMETENTE", usuarioLogado.OidEmpresa ?? 1, dbContext)).Valor;

        // The copy and blind-copy lists stay null and IdentificadorTipoEmail is 0. A missing
        // company oid becomes 0 here, although the parameter lookups used 1.
        var dadosParaEnvioEmail = new EventoEmailInput
        {
            Remetente = enderecoRemetente,
            Destinatarios = dados.Destinatarios,
            DestinatariosEmCopia = null,
            DestinatariosEmCopiaOculta = null,
            Assunto = dados.Assunto,
            CorpoMensagem = dados.CorpoMensagem,
            Anexos = dados.Anexos,
            ServidorSMTP = servidor,
            PortaSMTP = porta,
            Usuario = usuarioSMTP,
            Senha = senha,
            SSLTLS = dados.SSLTLS,
            Autenticar = dados.Autenticar,
            TipoEmail = TipoEmail.RELATORIO.ToString(),
            IdentificadorTipoEmail = 0,
            OidUsuario = usuarioLogado.OidUsuario ?? default,
            OidEmpresa = usuarioLogado.OidEmpresa ?? default,
        };

        return new EnviarEmail()._(dadosParaEnvioEmail);
    }
}
