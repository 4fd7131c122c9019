/*
 * Lets a COM caller delete one detail entry of a tax classification, identified by id and
 * classification code. The core use case gets a new database context and a new transaction
 * context, and only its Status and Erro are passed back.
 */
using System;
using System.Runtime.InteropServices;
using Enterprise.DB;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria;

[ComVisible(true)]
public class ExcluirClassificacaoTributariaDetalhe
{
    public ResultadoOperacaoFox Executar(int id, string codigo, int usuarioOID)
    {
        try
        {
            var dbContext = new ObterDBContext().Obter();
            var transactionContext = new Enterprise.DB.TransactionContext.TransactionContext();
            var input = new ExcluirClassificacaoTributariaDetalheInput()
            {
                Id = id,
                Codigo = codigo,
                AtualizadoPor = usuarioOID
            };

            var excluirClassificacaoTributariaDetalhe = new Enterprise.UseCases.ClassificacaoTributaria.ExcluirClassificacaoTributariaDetalhe();

            var resultado = excluirClassificacaoTributariaDetalhe.Executar(input, dbContext, transactionContext);

            return new ResultadoOperacaoFox
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };
        }
        catch (Exception e)
        {
            // An exception from any step inside the try comes back as an error result built by
            // ObterResultadoExcecao, not as a thrown exception.
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }
}
