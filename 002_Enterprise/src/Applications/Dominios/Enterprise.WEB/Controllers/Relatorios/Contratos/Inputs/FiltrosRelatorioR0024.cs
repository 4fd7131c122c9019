/*
 * Mutable filter input with one branch, a carrier list, an optional load number and plate,
 * emission and expected-delivery date ranges, print options as strings and an output format.
 */
using Enterprise.Datasets.Lib;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0024
    {
        public string Filial { get; set; } = default!;
        public string[] ListaTransportadoras { get; set; } = default!;
        /// <summary>
        /// Null means no load number was supplied, which int? keeps distinct from 0.
        /// </summary>
        public int? NumeroDaCarga{ get; set; }
        public string Placa { get; set; } = default!;
        /// <summary>
        /// Both ends are nullable, so either end of the emission range may be absent.
        /// </summary>
        public DateTime? EmissaoInicial { get; set; }
        public DateTime? EmissaoFinal { get; set; }
        public string Observacao { get; set; } = default!;
        /// <summary>
        /// Option flags such as this are strings, not bools; the values they accept are set by the
        /// code that reads them.
        /// </summary>
        public string ImprimirAlertaRecebimentoEntrega { get; set; } = default!;
        public string QuebrarPaginaPorTransportadoraOuNotaFiscal { get; set; } = default!;
        public string SelecionarTransferencias { get; set; } = default!;
        public string ImprimirObsOrcamento { get; set; } = default!;
        public DateTime? PrevisaoEntregaInicial { get; set; }
        public DateTime? PrevisaoEntregaFinal { get; set; }
        public string InibirImpressaoPrecos { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        public string ImprimirDescricaoLocalFisico { get; set; } = default!;
        public FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; } = default!;
    }
}
