/*
 * Registers a new product classification inside a database transaction. Executar opens the
 * transaction, validates the input, and, when valid and not a dry run, goes through
 * _ContinuarAposValidacoes to _IncluirClasseDeProduto, which saves the entity. A dry run still
 * validates but writes nothing, then rolls back and clears the change tracker. Validation failures
 * come back as error E000A carrying the validation message, and exceptions come back as a
 * converted error result after a rollback.
 */
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.Validacoes;
using Enterprise.Utils;

namespace Enterprise.UseCases.ETL
{
  public class CadastrarClasseDeProdutoETL
  {
    public ResultadoOperacao<CadastrarClasseDeProdutoETLOutput> Executar
    (
      CadastrarClasseDeProdutoETLInput dados,
      DB.EnterpriseDBContext dbContext,
      DB.TransactionContext.ITransactionContext transactionContext,
      bool dryRun = false
    )
    {
      try
      {
        // The transaction is opened before validation, so every exit path below must commit or
        // roll back.
        transactionContext.BeginTransaction(dbContext);

        // Null input skips the pipeline and takes the generic invalid-input result, so nothing
        // below dereferences a null dados.
        var resultadoValidacao = dados != null ? _ExecutarValidacoes(dados, dbContext) : new DadosInvalidosValidacao<CadastrarClasseDeProdutoETLInput>().ObterResutadoInvalidoInputDados();
        var resultado = resultadoValidacao.DadosValidos
          ? (!dryRun ? _ContinuarAposValidacoes(dados, dbContext) : new ResultadoOperacao<CadastrarClasseDeProdutoETLOutput>()
          {
            Resultado = null,
            Status = StatusOperacao.SUCESSO,
            Erro = null
          })
          : new ResultadoOperacao<CadastrarClasseDeProdutoETLOutput>()
          {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema()
            {
              CodigoErro = "E000A",
              Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
            }
          };

        // A dry run always rolls back, even when validation succeeded. A real run commits even
        // when validation failed, since nothing was written in that case.
        if (dryRun)
        {
          // Detaches anything tracked during the call so the shared context carries no leftover
          // entities after the rollback.
          dbContext.ChangeTracker.Clear();
          transactionContext.Rollback();
        }
        else
        {
          transactionContext.Commit();
        }
        return resultado;
      }
      catch (Exception ex)
      {
        if (dryRun)
        {
          dbContext.ChangeTracker.Clear();
        }
        transactionContext.Rollback();
        return ObterResultadoOperacaoParaExcecao<CadastrarClasseDeProdutoETLOutput>.Obter(ex);
      }
    }

    public ResultadoValidacao<CadastrarClasseDeProdutoETLInput> _ExecutarValidacoes
    (
      CadastrarClasseDeProdutoETLInput dados,
      DB.EnterpriseDBContext dbContext
    )
    {
      // Each rule rejects null, empty or whitespace-only text.
      return new PipelineValidacoes<CadastrarClasseDeProdutoETLInput>(dados)
        .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Classificacao), "Classificação é obrigatória.")
        .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.DescricaoClassificacao), "Descrição da Classificação é obrigatória.")
        .Executar();
    }

    public ResultadoOperacao<CadastrarClasseDeProdutoETLOutput> _ContinuarAposValidacoes
    (
      CadastrarClasseDeProdutoETLInput dados,
      DB.EnterpriseDBContext dbContext
    )
    {
      var classeDeProduto = _IncluirClasseDeProduto(dados, dbContext);

      return new ResultadoOperacao<CadastrarClasseDeProdutoETLOutput>()
      {
        Resultado = new CadastrarClasseDeProdutoETLOutput()
        {
          ClasseDeProduto = classeDeProduto
        },
        Erro = null,
        Status = StatusOperacao.SUCESSO
      };
    }

    public ClassificacaoProduto _IncluirClasseDeProduto
    (
      CadastrarClasseDeProdutoETLInput dados,
      DB.EnterpriseDBContext dbContext
    )
    {
      var classeDeProduto = new ClassificacaoProduto()
      {
        Classificacao = dados.Classificacao,
        DescricaoClassificacao = dados.DescricaoClassificacao,
        Analitico = true,
        Ativa = true,
        AtualizadoEm = new ObterDataHoraBD().Executar(dbContext)
      };
      // SaveChanges runs inside the open transaction, so a later rollback still undoes the insert.
      dbContext.Add(classeDeProduto);
      dbContext.SaveChanges();

      // Re-reads the saved row by its ID and falls back to the in-memory entity if the query finds
      // nothing.
      return dbContext.ClassificacoesProdutos.Where(x => x.ID == classeDeProduto.ID).SingleOrDefault() ?? classeDeProduto;
    }
  }

  public record CadastrarClasseDeProdutoETLOutput
  {
    public ClassificacaoProduto ClasseDeProduto { get; set; }
  }
}
