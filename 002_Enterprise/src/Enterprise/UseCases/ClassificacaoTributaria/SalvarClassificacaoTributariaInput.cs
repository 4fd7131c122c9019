/*
 * Carries the values a caller submits to save a ClassificacaoTributaria: an optional Operacao,
 * four text fields, eight indicator flags and the acting user's id. Every member is a public
 * settable property with no checks, so callers fill it with an object initializer. Any member left
 * unset keeps its default: null for Operacao and the strings, false for each flag, 0 for
 * UsuarioOid. As a record, two inputs with equal property values compare equal.
 */
namespace Enterprise.UseCases.ClassificacaoTributaria
{
    /// <param name="Operacao">{{translate:View.Insert.Field.Operacao}}</param>
    /// <param name="Codigo">{{translate:View.Insert.Field.Codigo}}</param>
    /// <param name="CodigoSituacaoTributaria">{{translate:View.Insert.Field.SituacaoTributaria}}</param>
    /// <param name="Descricao">{{translate:View.Insert.Field.Descricao}}</param>
    /// <param name="Nome">{{translate:View.Insert.Field.Nome}}</param>
    /// <param name="IndicadorDeRedutorBC">{{translate:View.Insert.Field.IndicadorDeRedutorBC}}</param>
    /// <param name="IndicadorDeGTribRegular">{{translate:View.Insert.Field.IndicadorDeGTribRegular}}</param>
    /// <param name="IndicadorDeCredPres">{{translate:View.Insert.Field.IndicadorDeCredPres}}</param>
    /// <param name="IndicadorDeMono">{{translate:View.Insert.Field.IndicadorDeMono}}</param>
    /// <param name="IndicadorDeMonoReten">{{translate:View.Insert.Field.IndicadorDeMonoReten}}</param>
    /// <param name="IndicadorDeMonoRet">{{translate:View.Insert.Field.IndicadorDeMonoRet}}</param>
    /// <param name="IndicadorDeMonoDif">{{translate:View.Insert.Field.IndicadorDeMonoDif}}</param>
    /// <param name="IndicadorDeEstornoCredito">{{translate:View.Insert.Field.IndicadorDeEstornoCredito}}</param>
    public record SalvarClassificacaoTributariaInput
    {
        /// <summary>
        /// Nullable, so an input can arrive with no Operacao at all.
        /// </summary>
        public Operacao? Operacao { get; set; }

        public string? Codigo { get; set; }

        public string? CodigoSituacaoTributaria { get; set; }

        public string? Descricao { get; set; }

        public string? Nome { get; set; }

        /// <summary>
        /// The flags are plain bool rather than bool?, so an omitted flag cannot be told apart from
        /// an explicit false.
        /// </summary>
        public bool IndicadorDeRedutorBC { get; set; }

        public bool IndicadorDeGTribRegular { get; set; }

        public bool IndicadorDeCredPres { get; set; }

        public bool IndicadorDeMono { get; set; }

        public bool IndicadorDeMonoReten { get; set; }

        public bool IndicadorDeMonoRet { get; set; }

        public bool IndicadorDeMonoDif { get; set; }

        public bool IndicadorDeEstornoCredito { get; set; }

        /// <summary>
        /// Also non-nullable: an unset value reads as 0, not as missing.
        /// </summary>
        public int UsuarioOid { get; set; }

    }
}
