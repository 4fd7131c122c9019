/*
 * Data class holding StatusNF for one order item by NumeroOrdem, NumeroPedido and ItemPedido, with
 * update time and user.
 */
using System;

namespace Enterprise.Models
{
    public class ControleConfirmacaoNF
    {
        public int Id { get; set; }
        public int NumeroOrdem { get; set; }
        public int NumeroPedido { get; set; }
        public int ItemPedido { get; set; }
        public int StatusNF { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public int UsuarioOid { get; set; }
    }
}
