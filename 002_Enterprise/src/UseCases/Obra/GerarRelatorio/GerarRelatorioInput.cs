/*
 * Holds the input for report generation as one mutable record: scalar fields for the work (Obra),
 * its people and its areas, plus lists of small nested records that each carry a name, some adding
 * a phase name or a reference date. Records compare by value, but list properties compare by
 * reference, so two inputs whose lists have equal contents in different list instances are not
 * equal.
 */
namespace Enterprise.UseCases.Obra
{
    public record GerarRelatorioInput
    {

        public string? NomeUsuario { get; set; }
        public string? VendedorVinculado { get; set; }
        public string? Empresa { get; set; }
        public string? Filial { get; set; }
        /// <summary>
        /// This is a value type, so if it is left unset it stays 0, as do the three area decimals.
        /// </summary>
        public int IdObra { get; set; }
        public string? Apelido { get; set; }
        public string? Proprietario { get; set; }
        public string? NomeCaptador { get; set; }
        /// <summary>
        /// It is non-nullable, so an unset value is DateTime.MinValue rather than null; DataAtual
        /// is a separate string field.
        /// </summary>
        public DateTime DataHora { get; set; }
        public string? DataAtual { get; set; }
        public string? PrevisaoCusto { get; set; }
        public string? EnderecoEntrega { get; set; }
        /// <summary>
        /// Every list property may be null as well as empty.
        /// </summary>
        public IList<Profissionalindicador>? ProfissionaisIndicadores { get; set; }
        public IList<DestinoImovel>? DestinosImovel { get; set; }
        public decimal AreaTerreno { get; set; }
        public decimal AreaConstruida { get; set; }
        public decimal AreaReformada { get; set; }
        public string? TipoImovel { get; set; }
        public IList<ListaNomeStatusObra>? StatusObra { get; set; }
        public IList<ListaFasesObra>? Fase { get; set; }
        public IList<ListaNomeTrabalhadoresTecnicos>? TrabalhadoresTecnicos { get; set; }
        public IList<ListaNomeLojasCompras>? LojasCompras { get; set; }
        public IList<ListaNomePerdaVenda>? PerdasVendas { get; set; }
        public string? Observacao { get; set; }

        public record DestinoImovel
        {

            public string? Nome { get; set; }

        }

        public record Profissionalindicador
        {

            public string? Nome { get; set; }

        }

        public record ListaNomeStatusObra
        {

            public string? Nome { get; set; }

        }

        public record ListaNomeTrabalhadoresTecnicos
        {

            public string? Nome { get; set; }

        }

        public record ListaNomeLojasCompras
        {

            public string? Nome { get; set; }
            public string? NomeFase { get; set; }

        }

        public record ListaNomePerdaVenda
        {

            public string? Nome { get; set; }
            public string? NomeFase { get; set; }

        }

        public record ListaFasesObra
        {

            public string? Nome { get; set; }
            /// <summary>
            /// It is nullable, so a phase may carry no date.
            /// </summary>
            public DateTime? DataReferencia { get; set; }

        }

    }
}
