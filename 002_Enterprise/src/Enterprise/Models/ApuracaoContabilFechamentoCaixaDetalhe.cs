/*
 * Detail row of a cash-closing record, carrying per-document totals, with Key on both
 * ApuracaoContabilFechamentoCaixaOid and Documento. Its DefinirValoresPadrao only defers to
 * BaseTabela, whose version does nothing.
 */
using System.ComponentModel.DataAnnotations;
using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class ApuracaoContabilFechamentoCaixaDetalhe : BaseTabela
    {
        [Key]
        public int ApuracaoContabilFechamentoCaixaOid { get; set; }
        [Key]
        public int Documento { get; set; }
        public decimal TotalApuracao { get; set; }
        public decimal TotalAbater { get; set; }
        public decimal ValorContaReceberPrevisto { get; set; }
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
        }
    }
}
