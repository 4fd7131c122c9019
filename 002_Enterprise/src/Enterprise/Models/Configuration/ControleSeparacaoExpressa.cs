/*
 * Data holder with no logic. Its six Data* timestamps and AtualizadoEm are nullable DateTime
 * values that stay null until set, and the Usuario* strings are likewise null by default.
 */
using System;

namespace Enterprise.Models
{
    public class ControleSeparacaoExpressa
    {
        public int Id { get; set; }
        public int NumeroPedido { get; set; }
        public int Item { get; set; }
        public string FilialRetirada { get; set; }
        public int NumeroLista { get; set; }
        public string Separador { get; set; }
        public DateTime? DataInclusao { get; set; }
        public DateTime? DataInicioSeparacao { get; set; }
        public DateTime? DataFimSeparacao { get; set; }
        public DateTime? DataCancelamento { get; set; }
        public DateTime? DataEmissaoNotaFiscal { get; set; }
        public DateTime? DataConfirmacaoEntrega { get; set; }
        public string UsuarioConfirmacao { get; set; }
        public string UsuarioCancelamento { get; set; }
        public string UsuarioEmissaoNotaFiscal { get; set; }
        /// <summary>
        /// Situacao is a bare int; the meaning of each value is not defined in this class.
        /// </summary>
        public int Situacao { get; set; }
        public DateTime? AtualizadoEm { get; set; }
    }
}
