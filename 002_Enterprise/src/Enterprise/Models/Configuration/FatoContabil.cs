/*
 * Data holder with no logic. It is made of integer keys, a ZerarResultados flag, a Sinal string
 * kept apart from Valor, a Documento number and Historico text.
 */
namespace Enterprise.Models
{
    public class FatoContabil
    {
        public int Oid { get; set; }
        public int FilialOid { get; set; }
        public int MovimentoOid { get; set; }
        public int HistoricoOid { get; set; }
        public int ContaContabilOid { get; set; }
        public int OrigemOid { get; set; }
        public int TipoOid { get; set; }
        public int PessoaOid { get; set; }
        public int LivroTributoOid { get; set; }
        public bool ZerarResultados { get; set; }
        public string Sinal { get; set; }
        public int Documento { get; set; }
        public string Historico { get; set; }
        public decimal Valor { get; set; }
    }
}
