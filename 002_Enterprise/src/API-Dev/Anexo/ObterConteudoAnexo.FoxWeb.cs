/*
 * Fetches the content of one attachment by oid and copies the use case's Status, Erro and
 * Resultado into a ResultadoOperacaoFox for the Fox caller. Exceptions are turned into results by
 * that type's helper.
 */
using Enterprise.DB;
using Enterprise.UseCases.Anexo;
using ObterConteudoAnexoFunc = Enterprise.UseCases.Anexo.ObterConteudoAnexo;

namespace Enterprise.Fox.UseCases.Anexo;

public class ObterConteudoAnexo
{
    public ResultadoOperacaoFox Executar(int oid)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var casoDeUso = new ObterConteudoAnexoFunc();
            var resultado = casoDeUso.Executar(oid, context);
            // Resultado is copied whatever the status, so a failure carries the use case's value
            // as is.
            var resultadoFox =
                new ResultadoOperacaoFox
                {
                    Status = resultado.Status,
                    Erro = resultado.Erro,
                    Resultado = resultado.Resultado
                };

            return resultadoFox;
        }
        catch (Exception exception)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(exception);
        }
    }
}
