/*
 * Runs the tax classification table update for COM callers, using a database context that is
 * disposed when Executar returns. It reports a boolean Resultado that is true only when the use
 * case succeeded and says it updated something.
 */
using System;
using System.Runtime.InteropServices;
using Enterprise.DB;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria;

[ComVisible(true)]
public class AtualizarTabelaClassificacaoTributaria
{
    public ResultadoOperacaoFox Executar()
    {
        try
        {
            using var dbContext = new ObterDBContext().Obter();
            var useCase = new Enterprise.UseCases.ClassificacaoTributaria.AtualizarTabelaClassificacaoTributaria();
            var resultado = useCase.Executar(dbContext);

            // The && short-circuits, so Resultado.Resultado is not read on a failed status.
            return new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
                Resultado = resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.Atualizou
            };
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }
}
