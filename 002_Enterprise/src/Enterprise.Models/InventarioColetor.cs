/*
 * Carries one inventory count reading from a data collector: branch, physical location, product,
 * lot and quantity. It also holds send and return times, count and inventory numbers and status
 * flags. It is a plain data holder with no defaults or limits.
 */
#region Usings
using System;

#endregion

namespace Enterprise.Models
{
    public class InventarioColetor
    {
        public bool Leitura { get; set; }
        public string CodigoFilial { get; set; }
        public string DescricaoLocalFisico { get; set; }
        public string CodigoProduto { get; set; }
        public decimal? Quantidade { get; set; }
        public DateTime? DataHoraEnvio { get; set; }
        public DateTime? DataHoraRetorno { get; set; }
        public int? NumeroOrdem { get; set; }
        public bool? ContagemEncerrada { get; set; }
        public int? OidUsuario { get; set; }
        public bool? Status { get; set; }
        public bool? itemNaoContado { get; set; }
        public int QuantidadeRetorno { get; set; }
        public string Lote { get; set; }
        public string LoteInterno { get; set; }
        public int? NumeroInventario { get; set; }
    }
}
