using System;

namespace Enterprise.Logging
{
    /// <summary>
    /// Tempo decorrido em milissegundos em texto fácil de ler no log (ex.: "1h 02m 03s 045ms", "3s 120ms", "85ms").
    /// </summary>
    public static class ObterLeituraFacilParaTempoDecorrido
    {
        public static string Obter(long milissegundos)
        {
            var tempo = TimeSpan.FromMilliseconds(milissegundos);

            if (tempo.TotalHours >= 1)
                return $"{(int)tempo.TotalHours}h {tempo.Minutes:00}m {tempo.Seconds:00}s {tempo.Milliseconds:000}ms";

            if (tempo.TotalMinutes >= 1)
                return $"{tempo.Minutes}m {tempo.Seconds:00}s {tempo.Milliseconds:000}ms";

            if (tempo.TotalSeconds >= 1)
                return $"{tempo.Seconds}s {tempo.Milliseconds:000}ms";

            return $"{milissegundos}ms";
        }
    }
}
