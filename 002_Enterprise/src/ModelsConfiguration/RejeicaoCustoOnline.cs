/*
 * Data class for a rejection in online cost processing: optional ordem, motive code, item,
 * situation, type, date, user, Historico, and navigations to the motive and the user.
 */
using System;

namespace Enterprise.Models
{
    public class RejeicaoCustoOnline
    {
        public int Id { get; set; }
        public int? NumeroOrdem { get; set; }
        public int CodigoMotivo { get; set; }
        public string Item { get; set; }
        public SituacaoRejeicaoCustoOnline? Situacao { get; set; }
        public string Tipo { get; set; }
        public DateTime? Data { get; set; }
        public int UsuarioOid { get; set; }
        public string Historico { get; set; }
        public MotivoRejeicaoCustoMedio MotivoRejeicaoCustoMedio { get; set; }
        public Usuario Usuario { get; set; }
    }
}
