/*
 * Reserves a batch of incoming notes, given by order number, for one user. Executar opens a
 * transaction and runs _ExecutarValidacoes. Only when every number exists and none is already
 * reserved under the NFENTRACAD table name does _ContinuarAposValidacoes create one exclusivity
 * record per number through GerarControleExclusividade. A failed validation becomes an E000A error
 * whose text carries the pipeline message, and any exception rolls the transaction back and
 * becomes an error result.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ControleExclusividade;
using Enterprise.UseCases.ControleExclusividade.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public class AdicionarControleExclusividadeNotaFiscalEntrada
{
    public ResultadoOperacao<bool> Executar(AdicionarControleExclusividadeNotaFiscalEntradaInput input, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // Everything below, the exclusivity records included, is committed or rolled back
            // together; the commit also runs when validation fails, and nothing has been added to
            // the context by then.
            transactionContext.BeginTransaction(dbContext);

            // Each number costs two existence queries plus one reservation, so a long list can
            // outlast the default command timeout; five minutes applies to this context from here
            // on.
            dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

            // Validações
            var resultadoValidacao = _ExecutarValidacoes(input.listaNumerosOrdens, dbContext);

            // An empty list passes both checks and reaches a loop with nothing to do, so it
            // returns success; a null list throws and ends in the catch.
            var resultado = resultadoValidacao.DadosValidos
                ? _ContinuarAposValidacoes(input.listaNumerosOrdens, oidUsuario, dbContext, transactionContext)
                : new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                        {
                            {"%mensagem", resultadoValidacao.Mensagem}
                        })
                    }
                };

            transactionContext.Commit();
            return resultado;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
        }
    }

    /// <summary>
    /// Validações da entrada de dados
    /// </summary>
    public ResultadoValidacao<int> _ExecutarValidacoes(List<int> listaNumerosOrdens, EnterpriseDBContext dbContext)
    {
        // One Any query runs per number, and the input order and any duplicates are kept.
        var notaFiscaisEncontradas = listaNumerosOrdens
            .Where(numeroOrdem => dbContext.NotasFiscaisEntradas.Any(n => n.NumeroOrdem == numeroOrdem))
            .ToList();

        // Documento holds text, so each number is compared in its ToString form, e.g. 1234 against
        // "1234".
        var controleExclusividadeComRegistros = listaNumerosOrdens
            .Where(numeroOrdem => dbContext.ControleExclusividades.Any(
                n => n.Documento == numeroOrdem.ToString() && n.NomeTabela == "NFENTRACAD"
            ))
            .ToList();

        // Except yields distinct values, so input [5, 5, 8] with only 8 found gives [5] and the
        // message "Nota(s) fiscal(is) [5] não encontrada(s).".
        var notaFiscaisNaoEncontradas = listaNumerosOrdens.Except(notaFiscaisEncontradas).ToList();

        // Both messages are built before the pipeline runs, from the lists computed above; no
        // check reads Dados, which starts at 0.
        return new PipelineValidacoes<int>(Dados:0)
            .Adicionar(
                _ => notaFiscaisNaoEncontradas.Count <= 0,
                $"Nota(s) fiscal(is) [{string.Join(",", notaFiscaisNaoEncontradas)}] não encontrada(s)."
            )
            .Adicionar(
                _ => controleExclusividadeComRegistros.Count <= 0,
                $"Nota(s) fiscal(is) [{string.Join(",", controleExclusividadeComRegistros)}] em uso por outro usuário."
            )
            .Executar();
    }

    public ResultadoOperacao<bool> _ContinuarAposValidacoes(List<int> listaNumerosOrdens, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        foreach (var numeroOrdem in listaNumerosOrdens)
        {
            // Creates one record per number, keyed by NFENTRACAD and the number as text; records
            // made earlier in the loop last only if the outer transaction commits.
            new GerarControleExclusividade().Executar(new ControleExclusividadeInput
            {
                NomeTabela = "NFENTRACAD",
                Chave = $"{numeroOrdem}",
                OidUsuario = oidUsuario
            }, dbContext, transactionContext);
        }

        return new ResultadoOperacao<bool>
        {
            Resultado = true,
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}

public record AdicionarControleExclusividadeNotaFiscalEntradaInput
{
    public List<int> listaNumerosOrdens { get; set; }
}
