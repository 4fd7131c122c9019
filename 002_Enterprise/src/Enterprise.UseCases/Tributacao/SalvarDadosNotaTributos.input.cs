namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Representa os campos, convertidos para decimal, do XML da NFe.
    /// </summary>
    public record SalvarDadosNotaTributosInput : CamposDadosNotaTributos
    {
        private TipoNota tipoNota;

        /// <summary>
        /// Chooses NFSAIDACAD for SAIDA and NFENTRACAD otherwise in the existence check.
        /// </summary>
        public TipoNota TipoNota
        {
            get => tipoNota;
            set => tipoNota = value;
        }
    }
}
