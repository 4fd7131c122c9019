/*
 * Deletes the Agrupamento row that has the given Oid and whose PapelOid is PAPEL_FRETE_POR_PESO,
 * inside a transaction that the caller's ITransactionContext begins on the given
 * EnterpriseDBContext. Executar validates the id first. It then either calls
 * _ContinuarAposValidacoes, which wraps _ExcluirRegistro's outcome in a SUCESSO result, or builds
 * an E000A error that embeds the validation message.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.AgrupamentoFrete;
using Enterprise.Validacoes;
using System;

namespace Enterprise.UseCases.AgrupamentoFrete;

public class ExcluirAgrupamentoFretePorPeso
{

    /// <summary>
    /// Returns SUCESSO with true or false depending on whether a row was removed, an E000A error on
    /// invalid input, or a result built from an exception.
    /// </summary>
    public ResultadoOperacao<bool> Executar(int OidAgrupamento, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            // Validation runs after the transaction has started, so the Commit below also runs on
            // the invalid branch, where nothing was changed.
            ResultadoValidacao<string> resultadoValidacao = _ExecutarValidacoes(OidAgrupamento);

            ResultadoOperacao<bool> resultado;

            if (resultadoValidacao.DadosValidos)
            {
                resultado = _ContinuarAposValidacoes(OidAgrupamento, dbContext);
            }
            else
            {
                resultado = new()
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    }
                };
            }
        
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            // Any exception from validation, Remove, SaveChanges or Commit lands here. The
            // transaction is rolled back before the exception is converted, so the caller gets a
            // result object rather than a thrown exception.
            transactionContext.Rollback();
            return Utils.ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    private ResultadoValidacao<string> _ExecutarValidacoes(int OidAgrupamento)
    {
        PipelineValidacoes<string> pipelineValidacoes = new();

        // The id is accepted only when it is at least 7. For example, 0 or 5 fails with this
        // message and 7 passes.
        pipelineValidacoes.Adicionar(_ => OidAgrupamento >= 7, "Oid Agrupamento deve ser informada");

        return pipelineValidacoes.Executar();
    }

    public ResultadoOperacao<bool> _ContinuarAposValidacoes(int OidAgrupamento, EnterpriseDBContext dbContext)
    {
        return new()
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = _ExcluirRegistro(OidAgrupamento, dbContext),
            Erro = null,
        };

    }

    private bool _ExcluirRegistro(int OidAgrupamento, EnterpriseDBContext dbContext)
    {
        // The match also requires PapelOid to equal PAPEL_FRETE_POR_PESO, so a row with the same
        // Oid but another PapelOid is not deleted and the method returns false.
        Agrupamento? agrupamento = dbContext.Agrupamentos.FirstOrDefault(p => p.Oid == OidAgrupamento && p.PapelOid == Oids.Oid.Categoria.Papel.PAPEL_FRETE_POR_PESO);

        if (agrupamento != null)
        {
            dbContext.Remove(agrupamento);
            dbContext.SaveChanges();
            return true;
        }

        // A missing row is not treated as an error: Status stays SUCESSO and only Resultado is
        // false.
        return false;
    }
    
    

}
