/*
 * Defines the data shapes for a use case that takes invoice filter criteria and returns a list of
 * invoice rows with delivery, carrier, driver and customer details. The criteria are number,
 * series, access key, branch, emission-date range, itinerary, delivery type and route. The class
 * holds no state and its constructor does nothing. Input, Output and OutputNotaFiscal are nested
 * records with settable properties.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Expedicao
{
    public partial class ObterNotasFiscaisGerarRomaneioEntrega : IObterNotasFiscaisGerarRomaneioEntrega
    {
        /// <summary>
        /// Parameterless and empty, so creating an instance needs no dependencies.
        /// </summary>
        public ObterNotasFiscaisGerarRomaneioEntrega()
        {
        }

        /// <summary>
        /// Two Input values compare equal when every property matches, as with any record. Unset
        /// strings stay null, and unset ints and the bool stay zero or false.
        /// </summary>
        public record Input
        {
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public string ChaveAcesso { get; set; }
            public string CodigoFilial { get; set; }
            /// <summary>
            /// Both date bounds are nullable, so the caller can leave either end of the emission
            /// range open. Nothing here checks that the start precedes the end.
            /// </summary>
            public DateTime? DataEmissaoInicial { get; set; }
            public DateTime? DataEmissaoFinal { get; set; }
            /// <summary>
            /// This Itinerario is non-nullable, unlike the nullable Itinerario on each output row,
            /// so an unset value reads as 0 rather than null.
            /// </summary>
            public int Itinerario { get; set; }
            public string TipoEntrega { get; set; }
            public string CodigoRoteiro { get; set; }
            public bool IncluirDemaisNotasMesmoCliente { get; set; }
            public int QuantidadeDiasRetroagirNotasMesmoCliente { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// Stays null until assigned. Record equality compares this list by reference, not by
            /// its contents.
            /// </summary>
            public List<OutputNotaFiscal> NotasFiscais { get; set; }
        }

        public partial record OutputNotaFiscal
        {
            public int? Itinerario { get; set; }
            public string CodigoFilial { get; set; }
            public int NumeroOrdem { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public DateTime DataEmissao { get; set; }
            public string NomeCliente { get; set; }
            public decimal? QuantidadeVolumeCD { get; set; }
            public decimal? QuantidadeVolumeLoja { get; set; }
            public string EnderecoTransbordo { get; set; }
            public decimal ValorNotaFiscal { get; set; }
            public decimal? PesoTotalMercadorias { get; set; }
            public string EnderecoEntrega { get; set; }
            public string BairroEntrega { get; set; }
            public string CidadeEntrega { get; set; }
            public string Transportadora { get; set; }
            public string Placa { get; set; }
            public string CodigoRoteiro { get; set; }
            public string Roteiro { get; set; }
            public string Motorista { get; set; }
            public string ResponsavelEntrega { get; set; }
            /// <summary>
            /// The delivery forecast may be absent, while DataEmissao always holds a value,
            /// defaulting to DateTime.MinValue when unset.
            /// </summary>
            public DateTime? PrevisaoEntrega { get; set; }
            public string Observacao { get; set; }
            public string ChaveAcesso { get; set; }
            public string CgcCliente { get; set; }
            public int ClienteOid { get; set; }
            public string TipoPessoaCliente { get; set; }
            public bool PossuiRegimeEntregaDiferenciado { get; set; }
            public bool NotaFiscalSimplesRemessaOutrasSaidas { get; set; }
            public bool TransportadoraTerceirizada { get; set; }
            public string CpfMotorista { get; set; }
            public string CodigoTransportadora { get; set; }
            public int NumeroPedido { get; set; }
            public string TipoEntrega { get; set; }
            public string Vendedor { get; set; }
            public string EnderecoCompletoEntrega { get; set; }
            public string ModeloNF { get; set; }
        }
    }
}
