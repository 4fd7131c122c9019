/*
 * Deletes a construction phase only when nothing references it. Executar opens a transaction,
 * validates the Id, and then removes the row or returns an E000A error built from the validation
 * message. Commit is called on both of those paths. Any exception from validation or removal rolls
 * the transaction back and is turned into a failed result by ObterResultadoOperacaoParaExcecao, so
 * callers get a result value instead of an exception.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.FaseObra;

public class DeletarFaseObra
{
    public ResultadoOperacao<bool> Executar(int idFaseObra, EnterpriseDBContext dBContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dBContext);
            var validacoes = _ExecutarValidacoes(idFaseObra, dBContext);

            var response = validacoes.DadosValidos
                ? _ExcluirNoBanco(idFaseObra, dBContext)
                : new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new()
                        {
                            {"%mensagem", validacoes.Mensagem}
                        })
                    }
                };
            transactionContext.Commit();
            return response;
        }
        catch (Exception ex)
        {
            // Rollback happens before the exception is mapped, so a partial removal is not
            // committed.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    public ResultadoValidacao<int> _ExecutarValidacoes(int idFaseObra, EnterpriseDBContext dbContext)
    {
        // The phase must exist. Any row in RelacionamentosObrasMotivosPerdaVenda (matched by
        // IdFase), RelacionamentosObrasFases or RelacionamentosObrasLojasCompras pointing to it
        // blocks deletion, each rule with its own message.
        var pipeline = new PipelineValidacoes<int>(idFaseObra)
            .Adicionar(
                (_) => dbContext.FasesObras.Where(x => x.Id == Convert.ToInt32(idFaseObra)).SingleOrDefault() is not null,
                $"Não foi encontrado a Fase Obra de Id [{idFaseObra}]."
                )
            .Adicionar(
                (_) => dbContext.RelacionamentosObrasMotivosPerdaVenda.Where(x => x.IdFase == idFaseObra).Count() == 0,
                $"Não é possível deletar a Fase Obra de Id [{idFaseObra}], pois ela já está vinculada a uma obra."
                )
            .Adicionar(
                (_) => dbContext.RelacionamentosObrasFases.Where(x => x.FaseObraId == idFaseObra).Count() == 0,
                $"Não é possível deletar a Fase Obra de Id [{idFaseObra}], pois ela já está vinculada a uma obra."
                )
            .Adicionar(
                (_) => dbContext.RelacionamentosObrasLojasCompras.Where(x => x.FaseObraId == idFaseObra).Count() == 0,
                $"Não é possível deletar a Fase Obra de Id [{idFaseObra}], pois ela já está vinculada a uma Loja Compra."
                );

        return pipeline.Executar();
    }

    public ResultadoOperacao<bool> _ExcluirNoBanco(int idFaseObra, EnterpriseDBContext dbContext)
    {
        // The phase is looked up again by Id. The first validation rule has already required that
        // it exists.
        var faseObra = dbContext.FasesObras.Where(x => x.Id == idFaseObra).SingleOrDefault();

        dbContext.Remove(faseObra);
        // SaveChanges runs inside the transaction opened in Executar, so the delete only becomes
        // permanent at Commit.
        dbContext.SaveChanges();
        return new ResultadoOperacao<bool>
        {
            Resultado = true,
            Erro = null,
            Status = StatusOperacao.SUCESSO,
        };
    }
}
