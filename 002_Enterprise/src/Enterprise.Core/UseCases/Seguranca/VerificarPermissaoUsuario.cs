/*
 * Decides whether a user may use a functionality of a module, optionally for one action. Executar
 * replaces a null input, runs the validation pipeline and, on success, hands over to
 * _VerificarPermissao. That method first looks for the user's own UsuarioFuncionalidadeAcao row
 * and, failing that, for rows of the users reached by following EscopoOid upward, nearest first.
 * Module, functionality and action records are read through the three lookup delegates at the end
 * of the class, which carry the dbContext inside their argument tuple, so every call needs a live
 * context.
 */
using System.Linq.Expressions;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Seguranca;

public class VerificarPermissaoUsuario
{
    /*
     * Esse metodo retorna uma lista com todos os oids
     * dos usuarios da estrutura acima na hierarquia.
     */
    public List<int> _ObterDescendenciaUsuario(int oidUsuario, List<int> listaAtual, EnterpriseDBContext dbContext)
    {
        // A user that is absent or has Oid 7 gives null here and ends the walk with the list
        // unchanged.
        var usuario = dbContext
            .Usuarios
            .Where(x => x.Oid == oidUsuario && x.Oid != 7)
            .SingleOrDefault();  
        
        if (usuario is null) {
            return listaAtual;
        }

        dbContext.DisposeEntity(usuario);
        listaAtual.Add(usuario.EscopoOid ?? 1); // Em caso do usuario nao ter nenhum pai insere o oid 1 na lista de descendentes.
        
        // The walk stops once the parent is 1 or less. For example, user 10 with EscopoOid 5, and
        // user 5 with EscopoOid 1, yields [5, 1]. A null EscopoOid also stops it, since null > 1
        // is false. The list is mutated in place and returned.
        if(usuario.EscopoOid > 1) {
            return _ObterDescendenciaUsuario(usuario.EscopoOid.Value, listaAtual, dbContext);
        }  

        return listaAtual;
    }
	
    public ResultadoOperacao<bool> Executar(VerificarPermissaoUsuarioInput dados, EnterpriseDBContext dbContext)
    {
        try
        {
            // A null input becomes an empty one, which then fails the OidUsuario check instead of
            // throwing.
            dados = dados ?? new VerificarPermissaoUsuarioInput();
            var validacoes = _ExecutarValidacoes(dados, dbContext);
			
            if (!validacoes.DadosValidos)
            {
                // A failed validation is reported as ERRO with code E000A, with the pipeline's
                // message substituted for %mensagem. Resultado is false in that case.
                return new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            {"%mensagem", validacoes.Mensagem}
                        })
                    }
                };
            }
			
            return _VerificarPermissao(dados, dbContext);
        }
        catch (Exception ex)
        {
            // Any exception, database errors included, is turned into an operation result rather
            // than propagated.
            return Utils.ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }
    public ResultadoValidacao<VerificarPermissaoUsuarioInput> _ExecutarValidacoes(VerificarPermissaoUsuarioInput dados, EnterpriseDBContext dbContext)
    {
        // The checks are listed in this order: ids present, module exists, functionality exists
        // and belongs to that module, action resolvable. A blank SiglaAcao, or one of CONSULTAR,
        // INCLUIR, ALTERAR and EXCLUIR, passes the last check without a lookup. Any other sigla
        // must match an Acao of the functionality.
        return new PipelineValidacoes<VerificarPermissaoUsuarioInput>(dados)
            .Adicionar
            (
                _ => dados.OidUsuario > 0,
                _ => $"OidUsuario é obrigatório."
            )
            .Adicionar
            (
                _ => dados.CodigoModulo > 0,
                _ => "CodigoModulo é obrigatório."
            )
            .Adicionar
            (
                _ => _ObterModulo((dados.CodigoModulo, dbContext)) is not null,
                _ => "Módulo não encontrado para o CodigoModulo informado."
            )

            .Adicionar
            (
                _ => !string.IsNullOrWhiteSpace(dados.SiglaFuncionalidade),
                _ => "SiglaFuncionalidade é obrigatória."
            )
            .Adicionar
            (
                _ => _ObterFuncionalidade((dados.SiglaFuncionalidade, dbContext)) is not null,
                _ => "Funcionalidade não encontrada para a SiglaFuncionalidade informada."
            )
            .Adicionar
            (
                _ => _ObterFuncionalidade((dados.SiglaFuncionalidade, dbContext)).CodigoModulo == _ObterModulo((dados.CodigoModulo, dbContext)).Codigo,
                _ => $"A Funcionalidade [{dados.SiglaFuncionalidade}] não está vinculada ao modulo [{dados.CodigoModulo}] informado."
            )
            .Adicionar
            (
                _ => !string.IsNullOrWhiteSpace(dados.SiglaAcao) && dados.SiglaAcao != "CONSULTAR" && dados.SiglaAcao != "INCLUIR" && dados.SiglaAcao != "ALTERAR" && dados.SiglaAcao != "EXCLUIR" ? _ObterAcao((dados.SiglaAcao, _ObterFuncionalidade((dados.SiglaFuncionalidade, dbContext)).Codigo, dbContext)) is not null : true,
                _ => $"Ação não encontrada para a SiglaAcao [{dados.SiglaAcao}] e SiglaFuncionalidade [{dados.SiglaFuncionalidade}] informados."
            )
            .Executar();
    }

    private ResultadoOperacao<bool> _VerificarPermissao(VerificarPermissaoUsuarioInput dados, EnterpriseDBContext dbContext)
    {
        // The user's own row is tried first. Only when none exists and OidUsuario is above 1 are
        // the EscopoOid ancestors searched.
        var acao = _ObterUsuarioFuncionalidadeAcao(dados.OidUsuario, dados.SiglaFuncionalidade, dados.SiglaAcao, dbContext);
        acao = acao is null && dados.OidUsuario > 1 
            ? _ObterPermissaoUsuarioPai(dados, _ObterDescendenciaUsuario(dados.OidUsuario, new List<int>(), dbContext), dbContext) 
            : acao;
	
        return new ResultadoOperacao<bool>()
        {
            Resultado = acao is not null ? !string.IsNullOrWhiteSpace(dados.SiglaAcao) ? acao.Permitido ?? default : true : false,
            Status = StatusOperacao.SUCESSO,
            Erro = null
        };
    }

    public UsuarioFuncionalidadeAcao _ObterPermissaoUsuarioPai(
        VerificarPermissaoUsuarioInput dados,
        List<int> listaUsuariosPai,
        EnterpriseDBContext dbContext
    )
    {
        // An empty ancestor list, as returned for a user without a stored record, yields no
        // permission row.
        if (listaUsuariosPai.Count == 0) {
            return null;
        }

        var acao = _ObterUsuarioFuncionalidadeAcao(listaUsuariosPai.First(), dados.SiglaFuncionalidade, dados.SiglaAcao, dbContext);
        // The first match wins. The head is queried, and on a miss the tail from index 1 is
        // searched recursively, so [5, 1] queries user 5 and then user 1.
        acao = acao is null && listaUsuariosPai.Count != 1 ? _ObterPermissaoUsuarioPai(dados, listaUsuariosPai.GetRange(1, listaUsuariosPai.Count - 1), dbContext) : acao;
        return acao;
    }
	
    public UsuarioFuncionalidadeAcao _ObterUsuarioFuncionalidadeAcao(int oidUsuario, string siglaFuncionalidade, string siglaAcao, EnterpriseDBContext dbContext)
    {
        // The CRUD siglas map to the fixed action codes 1 to 4 without reading Acoes. Any other
        // sigla takes the Codigo of the Acao stored for the functionality.
        Func<int> ObterCodigoAcao = () =>
            siglaAcao is "CONSULTAR" ? 1 :
            siglaAcao is "INCLUIR" ? 2 :
            siglaAcao is "ALTERAR" ? 3 :
            siglaAcao is "EXCLUIR" ? 4 :
            _ObterAcao((siglaAcao, _ObterFuncionalidade((siglaFuncionalidade, dbContext)).Codigo, dbContext)).Codigo;

        // Árvore de expressão não aceita tupla: o código da funcionalidade é obtido antes da consulta
        var codigoFuncionalidade = _ObterFuncionalidade((siglaFuncionalidade, dbContext)).Codigo;
        var resultado = dbContext.UsuariosFuncionalidadesAcoes
            .Where(
                x =>
                    x.CodigoUsuario == oidUsuario &&
                    x.CodigoFuncionalidade ==
                    codigoFuncionalidade
            );
		
        // A blank SiglaAcao keeps only the user and functionality filter, so a row for any action
        // matches.
        resultado = string.IsNullOrWhiteSpace(siglaAcao)
            ? resultado
            : resultado.Where
            (
                x => x.CodigoAcao == ObterCodigoAcao()
            );
		
        // Returns null when the user has no matching row, which _VerificarPermissao and
        // _ObterPermissaoUsuarioPai treat as a reason to try the next ancestor.
        return resultado.FirstOrDefault();
    }
	
    /// <summary>
    /// Looks a module up by Codigo. The context travels inside the tuple because the wrapper's
    /// function takes a single argument.
    /// </summary>
    private readonly Func<(int Codigo, EnterpriseDBContext dbContext), Modulo?> _ObterModulo =
        new MemoizeOneArgument<(int Codigo, EnterpriseDBContext dbContext), Modulo?>(input =>
            input.dbContext.Modulos.Where(x => x.Codigo == input.Codigo).SingleOrDefault()
        )
        .Memoize();
	
    /// <summary>
    /// Looks a functionality up by Sigla. SingleOrDefault returns null when none matches and throws
    /// when two share the sigla.
    /// </summary>
    private readonly Func<(string SiglaFuncionalidade, EnterpriseDBContext dbContext), Funcionalidade?> _ObterFuncionalidade =
        new MemoizeOneArgument<(string Sigla, EnterpriseDBContext dbContext), Funcionalidade?>(input =>
            input.dbContext.Funcionalidades.Where(x => x.Sigla == input.Sigla).SingleOrDefault()
        )
        .Memoize();

    /// <summary>
    /// Looks an action up by Sigla within one functionality code, so the same sigla can exist under
    /// different functionalities.
    /// </summary>
    private readonly Func<(string SiglaAcao, int Funcionalidade, EnterpriseDBContext dbContext), Acao?> _ObterAcao =
        new MemoizeOneArgument<(string Sigla, int CodigoFuncionalidade, EnterpriseDBContext dbContext), Acao?>(input =>
            input.dbContext.Acoes.Where(
                x => x.Sigla == input.Sigla && x.CodigoFuncionalidade == input.CodigoFuncionalidade
            ).SingleOrDefault()
        )
        .Memoize();
}

// Input
#nullable disable
public record VerificarPermissaoUsuarioInput()
{
    /// <summary>
    /// Must be positive. Values above 1 also enable the ancestor fallback.
    /// </summary>
    public int OidUsuario { get; set; }
    public int CodigoModulo { get; set; }
    public string SiglaFuncionalidade { get; set; }
    /// <summary>
    /// Blank means any action of the functionality. CONSULTAR, INCLUIR, ALTERAR and EXCLUIR need no
    /// Acao record.
    /// </summary>
    public string SiglaAcao { get; set; }
};
#nullable enable
