using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.DB.Utils;

/// <summary>
/// Obtém um novo número de ordem (NumOrd): o próximo depois do último gravado em ParametCad.NumOrd,
/// reservado na chave única com o prefixo "##NO##" (como a ordem de montagem usa "##OM##"); se o número
/// já estiver reservado, tenta o seguinte. O último número usado volta para ParametCad.NumOrd.
/// </summary>
public class ObterNovoNumeroOrdem : IObterNovoNumeroOrdem
{
    private const string PREFIXO_NUMERO_ORDEM = "##NO##";

    // Mesmo limite de tentativas da GerarChaveUnica
    private const int TOTAL_TENTATIVAS = 12;

    public record Output
    {
        public int NumeroOrdem { get; set; }
    }

    public ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext, IAlterarChaveUnica alterarChaveUnica)
    {
        try
        {
            var numeroTentativa = dbContext.ParametrosGerais
                .Select(p => p.NumeroOrdem)
                .Max()
                .GetValueOrDefault();

            for (var tentativa = 0; tentativa < TOTAL_TENTATIVAS; tentativa++)
            {
                numeroTentativa += 1;

                if (_GravarChaveUnica(numeroTentativa, dbContext, alterarChaveUnica))
                {
                    dbContext.ParametrosGerais
                        .Where(p => p.NumeroOrdem == null || p.NumeroOrdem < numeroTentativa)
                        .ExecuteUpdate(s => s.SetProperty(p => p.NumeroOrdem, (int?)numeroTentativa));

                    return ResultadoOperacao<Output>.Sucesso(new Output { NumeroOrdem = numeroTentativa });
                }
            }

            return ResultadoOperacao<Output>.ErroValidacao($"Não foi possível reservar um novo número de ordem após {TOTAL_TENTATIVAS} tentativas.");
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _GravarChaveUnica(int numeroOrdem, EnterpriseDBContext dbContext, IAlterarChaveUnica alterarChaveUnica)
    {
        var input = new AlterarChaveUnica.Input()
        {
            Prefixo = PREFIXO_NUMERO_ORDEM,
            Valor = numeroOrdem.ToString().PadLeft(10),
            EstadoObjeto = EstadoObjeto.EmCriacao,
            NaoRemoverEspacos = true,
        };

        return alterarChaveUnica.Executar(input, dbContext).RBang().Atualizou;
    }
}
