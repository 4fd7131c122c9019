/*
 * Plain data class with no logic: strings, decimals and a nullable DataHora, where Atualiz and
 * AtualizOld are separate strings the class never compares.
 */
using System;

namespace Enterprise.Models
{
    public class TmpTrigger
    {
        public int Id { get; set; }
        public int NumOrd { get; set; }
        public string Mensagem { get; set; }
        public string CodProTpo { get; set; }
        public DateTime? DataHora { get; set; }
        public string Cmed { get; set; }
        public string Atualiz { get; set; }
        public string AtualizOld { get; set; }
        public decimal Valor1 { get; set; }
        public decimal Valor2 { get; set; }
    }
}
