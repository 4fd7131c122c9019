/*
 * Returns the outcome of saving a ClassificacaoTributaria, repeating the codes, descriptions and
 * indicator flags and adding who updated it and when.
 */
using System;

namespace Enterprise.UseCases.ClassificacaoTributaria
{
    public record SalvarClassificacaoTributariaOutput
    {
        // classificacao tributaria
        public string? CodigoClassificacaoTributaria { get; set; }

        // situacao tributaria
        public string? CodigoSituacaoTributaria { get; set; }

        public string? DescricaoSituacaoTributaria { get; set; }
        // classificacao tributaria
        public string? Descricao { get; set; }

        // usuario
        public string? Nome { get; set; }

        public bool IndicadorDeRedutorBC { get; set; }

        public bool IndicadorDeGTribRegular { get; set; }

        public bool IndicadorDeCredPres { get; set; }

        public bool IndicadorDeMono { get; set; }

        public bool IndicadorDeMonoReten { get; set; }

        public bool IndicadorDeMonoRet { get; set; }

        public bool IndicadorDeMonoDif { get; set; }

        public bool IndicadorDeEstornoCredito { get; set; }

        /// <summary>
        /// The three update properties are nullable, unlike UsuarioOid on the input, so a result
        /// may carry no update time or user.
        /// </summary>
        public DateTime? AtualizadoEm { get; set; }

        public int? AtualizadoPorOid { get; set; }

        public string? AtualizadoPorNome { get; set; }


    }
}
