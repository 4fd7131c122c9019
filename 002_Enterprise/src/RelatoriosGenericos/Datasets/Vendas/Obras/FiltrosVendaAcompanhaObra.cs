/*
 * Mutable record holding one report's filter choices: id lists, an optional date range, two
 * integer selectors and an output format. Being a record, instances compare by value.
 */
using System;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Obras
{
    public record FiltrosVendaAcompanhaObra
    {
        public int[] ListaFiliais { get; set; }
        public int[] ListaVendedores { get; set; }
        public int[] ListaClientes { get; set; }
        public int[] ListaStatusObra { get; set; }
        /// <summary>
        /// Both dates are nullable, so either end of the range can be left unset.
        /// </summary>
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public int Situacao { get; set; }
        public int OrdemRelatorio { get; set; }
        public FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; }
    }
}
