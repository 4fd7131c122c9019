/*
 * Holds two integer order numbers, both zero when unset.
 */
using System;

namespace Enterprise.Models
{
    public class ReferenciaNotaFiscalComplementar
    {
        public int NumeroOrdemNFE { get; set; }
        public int NumeroOrdemNFCE { get; set; }
    }
}
