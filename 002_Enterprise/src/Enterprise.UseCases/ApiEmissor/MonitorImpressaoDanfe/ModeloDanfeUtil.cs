/*
 * Maps a format code to a ModeloDanfe and converts models to and from their Nt2026010 variants.
 * ComLeiaute adds the variant for Retrato, Paisagem and FrenteVerso, and ModeloDoCaminhoAtual
 * removes it, so each undoes the other for those three.
 */
using System;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

public static class ModeloDanfeUtil
{
    public static ModeloDanfe ResolverPeloFormato(string formato)
    {
        // A null, blank or unknown code gives Retrato. Padding is trimmed, so " S " gives
        // Simplificado, but matching is case-sensitive, so "s" gives Retrato.
        switch ((formato ?? String.Empty).Trim())
        {
            case "S":
                return ModeloDanfe.Simplificado;
            case "2":
                return ModeloDanfe.Paisagem;
            default:
                return ModeloDanfe.Retrato;
        }
    }

    public static ModeloDanfe ModeloDoCaminhoAtual(ModeloDanfe modelo)
    {
        switch (modelo)
        {
            case ModeloDanfe.RetratoNt2026010:
                return ModeloDanfe.Retrato;
            case ModeloDanfe.PaisagemNt2026010:
                return ModeloDanfe.Paisagem;
            case ModeloDanfe.FrenteVersoNt2026010:
                return ModeloDanfe.FrenteVerso;
            // Models with no Nt2026010 variant, such as Simplificado, pass through unchanged.
            default:
                return modelo;
        }
    }

    public static ModeloDanfe ComLeiaute(ModeloDanfe modelo, LeiauteDanfe leiaute)
    {
        // Any other layout returns the model as given.
        if (leiaute != LeiauteDanfe.Nt2026010)
        {
            return modelo;
        }

        switch (modelo)
        {
            case ModeloDanfe.Retrato:
                return ModeloDanfe.RetratoNt2026010;
            case ModeloDanfe.Paisagem:
                return ModeloDanfe.PaisagemNt2026010;
            case ModeloDanfe.FrenteVerso:
                return ModeloDanfe.FrenteVersoNt2026010;
            default:
                return modelo;
        }
    }
}
