namespace Enterprise.Datasets.Danfe
{
    /// <summary>
    /// Códigos internos de relatórios DANFE, alinhados com o datasource Fox (perfil_nfe.prg).
    /// </summary>
    public static class CodigosRelatorioDanfe
    {
        /// <summary>
        /// danfeSimplificado → R0002
        /// </summary>
        public const string Simplificado = "R0002";

        /// <summary>
        /// danfeSeg_RET_retrato → R0053
        /// </summary>
        public const string Retrato = "R0053";

        /// <summary>
        /// danfeSeg_frente_verso → R0055
        /// </summary>
        public const string FrenteVerso = "R0055";

        /// <summary>
        /// danfeSeg_paisagem → R0057
        /// </summary>
        public const string Paisagem = "R0057";

        /// <summary>
        /// danfeSeg2026NT.010_RET → R0056
        /// </summary>
        public const string RetratoNt2026010 = "R0056";

        /// <summary>
        /// danfeSeg2026NT.010_Paisagem → R0058
        /// </summary>
        public const string PaisagemNt2026010 = "R0058";

        /// <summary>
        /// danfeSeg2026NT.010_frenteverso → R0059
        /// </summary>
        public const string FrenteVersoNt2026010 = "R0059";
    }
}
