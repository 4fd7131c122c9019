/*
 * History text for a product lot, identified by product code and LoteInterno, with the user and an
 * optional date.
 */
using System;

namespace Enterprise.Models
{
    public class HistoricoLoteProduto
    {
        public int Id { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
        public string Historico { get; set; }
        public int UsuarioOid { get; set; }
        public DateTime? Data { get; set; }
    }
}
