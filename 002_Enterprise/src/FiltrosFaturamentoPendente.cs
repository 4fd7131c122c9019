/*
 * Carries filter values as a mutable record with no logic, so any checking or use of these values
 * happens in the code that reads it. Record equality compares each property, but the array
 * properties compare by reference, so two instances holding equal contents in separate arrays are
 * not equal.
 */
using System;
using System.Collections.Concurrent;

namespace Enterprise.Datasets.Logistica
{ 
    public record FiltrosFaturamentoPendente
    {
        public string FilialDeVenda { get; set; }

        public string FilialDeFaturamento { get; set; }

        /// <summary>
        /// The date bounds are nullable, so null leaves that bound unset instead of using a default
        /// date.
        /// </summary>
        public DateTime? DataDeVendaInicial { get; set; }

        public DateTime? DataDeVendaFinal { get; set; }

        public DateTime? PrevisaoDeEntregaInicial { get; set; }

        public DateTime? PrevisaoDeEntregaFinal { get; set; }

        public string FaturamentoTransferenciaAmbos { get; set; }

        public string OpcaoPedidos { get; set; }

        public DateTime? DataMarcadaInicial { get; set; }

        public DateTime? DataMarcadaFinal { get; set; }

        public string Turno { get; set; }

        public string Roteiro { get; set; }

        public string TipoDeDisponibilidade { get; set; }

        public string SomenteProdutosSobEncomenda { get; set; }

        public string Modelo { get; set; }

        public string AvaliarQuantidadeDisponivel { get; set; }

        /// <summary>
        /// Unlike the other options this is a non-nullable int, so an unassigned value reads as 0.
        /// </summary>
        public int TipoDeEntrega { get; set; }

        public string ImprimirResumoDasEntregas { get; set; }

        public string Ordem { get; set; }

        public string ApresentarPrecoFinalDoItemComRateios { get; set; }

        /// <summary>
        /// The list filters stay null until assigned.
        /// </summary>
        public string[] ListaCodigoVendedor { get; set; }

        public int[] ListaOidCliente { get; set; }

        public string[] ListaCodigoFilialDeOrigem { get; set; }

        public int[] ListaOidTPO { get; set; }

        public int[] ListaOidCidade { get; set; }

        public string[] ListaCodigoComprador { get; set; }

        public string[] ListaCodigoProduto { get; set; }
    }
}
