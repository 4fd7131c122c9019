/*
 * Lets a COM caller delete a tax classification by code. It builds the input, passes it to the
 * core use case along with a new database context and a new transaction context, and copies back
 * only Status and Erro.
 */
using System;
using System.Runtime.InteropServices;
using Enterprise.DB;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria;

[ComVisible(true)]
public class ExcluirClassificacaoTributaria
{
    public ResultadoOperacaoFox Executar(string codigo, int usuarioOID)
    {
        try
        {
            var dbContext = new ObterDBContext().Obter();
            var transactionContext = new Enterprise.DB.TransactionContext.TransactionContext();
            var input = new ExcluirClassificacaoTributariaInput()
            {
                Codigo = codigo,
                AtualizadoPor = usuarioOID
            };

            var excluirClassificacaoTributaria = new Enterprise.UseCases.ClassificacaoTributaria.ExcluirClassificacaoTributaria();

            var resultado = excluirClassificacaoTributaria.Executar(input, dbContext, transactionContext);

            return new ResultadoOperacaoFox
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };
        }
        catch (Exception e)
        {
            // An exception raised while building the contexts or running the use case is returned
            // as an error result instead of being rethrown to the COM caller.
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }
}
