/*
 * Deletes one video from a product inside a transaction driven by the caller's
 * ITransactionContext. Executar validates the input, then either deletes through
 * _ContinuarAposValidacoes or returns an E000A error with a null result. The deletion takes the
 * product's exclusivity control, removes the video, closes the gap in the remaining videos' Ordem
 * values, logs the operation and releases the control. Video and user lookups are function fields
 * wrapped by MemoizeOneArgument, keyed by (id, context) tuples. An exception rolls back the
 * transaction and is returned as a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Utils;

namespace Enterprise.UseCases.Produto;

public class DeletarVideoProduto
{
    public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarVideoProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<DeletarVideoProdutoInput> validacoes = _ExecutarValidacoes(dados, dbContext);

            ResultadoOperacao<GenericDeletarOutput> resultado;
            
            if(validacoes.DadosValidos)
            {
               // Both branches fall through to Commit, so the transaction is closed even when
               // validation fails.
               resultado = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
            }
            else
            {
                resultado = new ResultadoOperacao<GenericDeletarOutput>();
                resultado.Resultado = null;
                resultado.Status = StatusOperacao.ERRO;
                resultado.Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } }),
                };
            }
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception ex)
        {
            // Rolling back here also discards the renumbering and the log entry written in this
            // transaction.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<DeletarVideoProdutoInput> _ExecutarValidacoes(DeletarVideoProdutoInput dados, EnterpriseDBContext dbContext)
    {
        // The product check runs immediately, before the pipeline is built; its outcome is only
        // read inside the first rule.
        ResultadoOperacao<bool> validarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);
        
        return new PipelineValidacoes<DeletarVideoProdutoInput>(dados)

        .Adicionar(
            _ =>
                validarExistenciaProduto is not null
                && validarExistenciaProduto.Status == StatusOperacao.SUCESSO
                && validarExistenciaProduto.Resultado == true,
            $"Produto não encontrado para o codigo ({dados.CodigoProduto}) informado."
        )

        .Adicionar
        (
            _ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext),
            _ => $"Produto [{dados.CodigoProduto}] está em uso."
        )

        .Adicionar( 
            _ => _ObterVideo((dados.IdVideo, dbContext)) is not null,
            _ => $"Vídeo de Id [{dados.IdVideo}] não encontrado."
        )

        .Adicionar(
            _ => _ObterVideo((dados.IdVideo, dbContext)).CodigoProduto == dados.CodigoProduto,
            _ => $"Vídeo de Id [{dados.IdVideo}] não está vinculado ao produto [{dados.CodigoProduto}]."
        )

        .Executar();

        
    }

    public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarVideoProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        ControleDeExclusividadeProduto controleDeExclusividade = new();

        controleDeExclusividade.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);


        // Ordem and the file name are read before Remove, because the renumbering and the log need
        // them once the row is gone; a null Ordem becomes 0.
        ImagemProduto video = _ObterVideo((dados.IdVideo, dbContext));
        int ordemDoVideoExcluido = video.Ordem ?? 0;
        string nomeDoArquivoDoVideo = video.NomeDaImagem;

        dbContext.Remove(video);
        dbContext.SaveChanges();

        // Renumbering must come before _IncluirLog, because the Update calls in _RefazerOrdem are
        // saved only by the SaveChanges inside _IncluirLog.
        _RefazerOrdem(ordemDoVideoExcluido, dados, dbContext);

        _IncluirLog("PRODUTOCAD", "Exclusão de vídeo - <" + nomeDoArquivoDoVideo + ">.", dados, dbContext, "E");

        controleDeExclusividade.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);
        
        return new ResultadoOperacao<GenericDeletarOutput>
        {
            Resultado = new GenericDeletarOutput{Excluido = true},
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

       /// <summary>
       /// CodigoOperacao is written as "E" whatever operacao holds; the filial code comes from the
       /// user's data.
       /// </summary>
       public bool _IncluirLog(string arquivo, string referencia, DeletarVideoProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
    {
        int oid = new GerarOid().Executar<LogOperacao>(dbContext);

        LogOperacao log = new LogOperacao()
        {
            Oid = oid,
            NumeroOrdem = 0,
            Arquivo = arquivo,
            Data = new ObterDataHoraBD().Executar(dbContext),
            UsuarioOid = dados.OidUsuario,
            CodigoOperacao = "E",
            Opcao = $"API Enterprise/ Incluir - alterar - excluir produto via API",
            CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
            NumeroDocumento = "",
            Referencia = referencia,
            ClienteOid = 7,
            CodigoProduto = dados.CodigoProduto,
            Sistema = "API",
            HistoricoAlteracao = ""
        };

        dbContext.Add(log);
        dbContext.SaveChanges();

        return true;
    }

    /// <summary>
    /// Shifts down every later video of the same product so the order stays contiguous. For
    /// example, with videos at 1, 2, 3 and 4, deleting 2 turns 3 and 4 into 2 and 3. Rows with a
    /// null Ordem are not matched by the &gt; filter, and the updates are only marked here, not
    /// saved.
    /// </summary>
    public void _RefazerOrdem(int ordemAtual, DeletarVideoProdutoInput dados, EnterpriseDBContext dbContext)
    {
        List<ImagemProduto>? videos = dbContext
            .ImagensProdutos
            .Where
            (
                x => x.CodigoProduto == dados.CodigoProduto
                && x.Video == true
                && x.Ordem > ordemAtual
            )
            .OrderBy(x => x.Ordem)
            .ToList();

        int ordem = ordemAtual;

        videos?.ForEach(video =>
        {
            video.Ordem = ordem;
            dbContext.Update(video);
            ordem++;
        });
    }

    /// <summary>
    /// SingleOrDefault yields null when no video has the Id, and throws if more than one does.
    /// </summary>
    private Func<(int, EnterpriseDBContext), ImagemProduto> _ObterVideo = new MemoizeOneArgument<(int, EnterpriseDBContext), ImagemProduto>(new Func<(int, EnterpriseDBContext), ImagemProduto>(input =>
    {
        return input.Item2.ImagensProdutos
        .Where(i => i.Id == input.Item1 && i.Video == true)
        .SingleOrDefault();
    })).Memoize();

     public Func<(int, EnterpriseDBContext), ResultadoOperacao<Enterprise.UseCases.Usuario.ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<Enterprise.UseCases.Usuario.ObterDadosUsuarioOutput>>(new Func<(int, EnterpriseDBContext), ResultadoOperacao<Enterprise.UseCases.Usuario.ObterDadosUsuarioOutput>>(input =>
        {
            return new Enterprise.UseCases.Usuario.ObterDadosUsuario().Executar(input.Item1, input.Item2);
        })).Memoize();
}

/// <summary>
/// Input for a video deletion; all three properties are JsonIgnore, so Newtonsoft.Json never reads
/// them from a request body.
/// </summary>
public record DeletarVideoProdutoInput
{
    private int oidUsuario;

    [Newtonsoft.Json.JsonIgnore]
    public int OidUsuario
    {
        get { return oidUsuario; }
        set { oidUsuario = value; }
    }

    private string codigoProduto;

    [Newtonsoft.Json.JsonIgnore]
    public string CodigoProduto
    {
        get { return codigoProduto; }
        set { codigoProduto = value; }
    }

    private int idVideo;

    [Newtonsoft.Json.JsonIgnore]
    public int IdVideo
    {
        get { return idVideo; }
        set { idVideo = value; }
    }
}
