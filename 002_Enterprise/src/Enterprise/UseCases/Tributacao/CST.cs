namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Códigos de situação tributária do IBS/CBS (campo CST dos tributos do item) usados nas regras de cálculo:
    /// 000 tributação integral, 200 alíquota reduzida, 510 diferimento, 515 diferimento com redução de alíquota.
    /// </summary>
    public static class CST
    {
        public const string CST000 = "000";
        public const string CST200 = "200";
        public const string CST510 = "510";
        public const string CST515 = "515";
    }

    /// <summary>
    /// Modelos de documento fiscal (campo MODELONF das notas).
    /// </summary>
    public static class MixModelosNF
    {
        public const string MODELO_NFE = "55";
    }
}
