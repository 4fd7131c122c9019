namespace Enterprise.Utils
{
    /// <summary>
    /// Utilitários de datas usados pelo encerramento diário e pelo reprocessamento do custo médio.
    /// </summary>
    public static class Datas
    {
        /// <summary>Verdadeiro quando a data é o último dia do seu mês.</summary>
        public static bool VerificarSeDataEhUltimoDiaDoMes(DateTime data)
        {
            return data.Day == DateTime.DaysInMonth(data.Year, data.Month);
        }

        /// <summary>Último dia do mês anterior ao da data (sem a hora).</summary>
        public static DateTime ObterUltimoDiaMesAnteriorAData(DateTime data)
        {
            return new DateTime(data.Year, data.Month, 1).AddDays(-1);
        }
    }
}
