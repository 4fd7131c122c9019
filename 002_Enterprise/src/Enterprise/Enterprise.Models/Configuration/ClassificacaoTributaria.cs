/*
 * Carries a tax classification as plain properties with no behaviour. Every Indicador flag and the
 * AtualizadoEm and AtualizadoPor fields are nullable, so an unset value reads as null rather than
 * false, zero or a default date.
 */
using System;

namespace Enterprise.Models
{
    public class ClassificacaoTributaria
    {
        public string Codigo { get; set; }
        public string CodigoSituacaoTributaria { get; set; }
        public string Descricao { get; set; }
        public string Nome { get; set; }
        public bool? IndicadorDeRedutorBC { get; set; }
        public bool? IndicadorDeGTribRegular { get; set; }
        public bool? IndicadorDeCredPres { get; set; }
        public bool? IndicadorDeMono { get; set; }
        public bool? IndicadorDeMonoReten { get; set; }
        public bool? IndicadorDeMonoRet { get; set; }
        public bool? IndicadorDeMonoDif { get; set; }
        public bool? IndicadorDeEstornoCredito { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPor { get; set; }
    }
}
