/*
 * Always returns a success result with an empty output, using neither the input nor the context;
 * the catch converts any exception like the other use cases do.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;

namespace Enterprise.UseCases.CalcularPreco;

public class LimparComposicao: ILimparComposicao
{
  public ResultadoOperacao<LimparComposicaoOutput> Executar(LimparComposicaoInput dados, EnterpriseDBContext dbContext)
  {
    try
    {
      return new()
      {
        Status = StatusOperacao.SUCESSO,
        Resultado = new()
        {
        }
      };
    }
    catch (Exception e)
    {
      return ObterResultadoOperacaoParaExcecao<LimparComposicaoOutput>.Obter(e);
    }
  } 
}
