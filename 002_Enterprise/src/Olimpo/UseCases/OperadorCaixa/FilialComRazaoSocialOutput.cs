namespace Enterprise.UseCases.OperadorCaixa
{
    /// <summary>
    /// Uma filial da listagem do PAF-NFC-e (FILIALCAD + FILIAL_R + inscrições do ADITIVO).
    /// </summary>
    public record FilialComRazaoSocialOutput
    {
        public int Oid { get; set; }
        public string CodigoFilial { get; set; }
        public string RazaoSocial { get; set; }
        public string Cnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public string InscricaoMunicipal { get; set; }
    }
}
