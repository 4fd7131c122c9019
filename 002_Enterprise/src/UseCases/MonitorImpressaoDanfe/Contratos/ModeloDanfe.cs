/*
 * Lists DANFE layout versions and print models. Model values start at 1, so a default zero matches
 * no member. Values 7–9 are the Nt2026010 counterparts of portrait, landscape and front-back.
 */
namespace Enterprise.UseCases.MonitorImpressaoDanfe;

public enum LeiauteDanfe
{
    Atual = 0,
    Nt2026010 = 1,
}

public enum ModeloDanfe
{
    Retrato = 1,
    Paisagem = 2,
    Simplificado = 3,
    FrenteVerso = 4,
    SimplificadoZebra = 5,
    PreImpresso = 6,
    RetratoNt2026010 = 7,
    PaisagemNt2026010 = 8,
    FrenteVersoNt2026010 = 9
}
