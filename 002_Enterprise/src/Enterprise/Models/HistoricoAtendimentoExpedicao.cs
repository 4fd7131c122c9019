/*
 * Shipping service history entry for one order and invoice. It records product, carrier, driver
 * CPF, delivery forecast, history type, free text and user, plus a transshipment address and
 * volume counts at CD and store.
 */
using System;

namespace Enterprise.Models
{
    public class HistoricoAtendimentoExpedicao
    {
        public string CodigoProduto { get; set; }
        public string CodigoLiberacaoEstorno { get; set; }
        public string CodigoTransportadora { get; set; }
        public string CpfMotorista { get; set; }
        public DateTime? DataHistorico { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public string CodigoFilial { get; set; }
        public int Id { get; set; }
        public string ItemNotaFiscal { get; set; }
        public string NumeroNota { get; set; }
        public int NumeroOrdem { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// NumeroOrdemMontagem is separate from NumeroOrdem; both are non-nullable ints that read
        /// as zero when unset.
        /// </summary>
        public int NumeroOrdemMontagem { get; set; }
        public string ResponsavelEntrega { get; set; }
        public string Ritemcli { get; set; }
        public string Serie { get; set; }
        public string TextoLivre { get; set; }
        public string TipoHistorico { get; set; }
        public string Usuario { get; set; }
        public string EnderecoTransbordo { get; set; }
        public int QuantidadeVolumeCD { get; set; }
        public int QuantidadeVolumeLoja { get; set; }
        /// <summary>
        /// SaiuParaEntrega is a plain bool, so an unset value is indistinguishable from an explicit
        /// false.
        /// </summary>
        public bool SaiuParaEntrega { get; set; }
    }
}
