/*
 * Plain mutable record of input values: branch, operation type, reference month and year as
 * strings, description, amount, adjustment code and tax type, plus three nullable fields that stay
 * null unless set.
 */
namespace Enterprise.UseCases.Fiscal
{
    public record OperacaoEventualICMSLivroFiscalInput
    {
        public string Filial { get; set; }
        public string TipOper { get; set; }
        public string MesRef { get; set; }
        public string AnoRef { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
        public string Cod_Aj_Apur { get; set; }
        public string TipoImposto { get; set; }
        public int? NumOrd { get; set; }
        public decimal? FlagCriacao { get; set; }
        public decimal? BloquearSPED { get; set; }
    }
}
