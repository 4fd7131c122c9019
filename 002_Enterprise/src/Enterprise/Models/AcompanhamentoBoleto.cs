/*
 * Entity on BaseTabelaMasterEn that ties a required CaixaBancaria key to optional ContaAReceber,
 * OidOperacao and OidEstorno keys, with two text fields and navigations to both linked records.
 */
using Enterprise.DB;
using Enterprise.Web;
using GalraRo.Core;

namespace Enterprise.Models
{
    public class AcompanhamentoBoleto : BaseTabelaMasterEn
    {
        public int? OidContaReceber { get; set; }
        public int? OidOperacao { get; set; }
        public int? OidEstorno { get; set; }
        public int OidCaixaBancaria { get; set; }
        public string IdIntegracao { get; set; }
        public string RetornoTX2 { get; set; }
        public ContaAReceber ContaReceber { get; set; }
        public CaixaBancaria CaixaBancaria { get; set; }
    }
}
