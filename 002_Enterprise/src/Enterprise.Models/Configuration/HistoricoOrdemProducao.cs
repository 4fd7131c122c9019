/*
 * History entry for a production order, linked by IdOrdemProducao. It holds a situation oid, text,
 * CodigoSenha, an optional date and the user.
 */
using System;

namespace Enterprise.Models
{
    public class HistoricoOrdemProducao
    {
        public int Id { get; set; }
        public int IdOrdemProducao { get; set; }
        public int OidSituacao { get; set; }
        public string Historico { get; set; }
        public string CodigoSenha { get; set; }
        public DateTime? Data { get; set; }
        public int OidUsuario { get; set; }
    }
}
