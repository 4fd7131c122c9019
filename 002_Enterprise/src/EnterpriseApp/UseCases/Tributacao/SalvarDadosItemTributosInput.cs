namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Entrada de SalvarDadosItemTributos: os campos da entidade DadosItemTributos
    /// (CamposDadosItemTributos), o tipo da nota e se os totais da nota (DadosNotaTributos)
    /// devem ser atualizados junto.
    /// </summary>
    public record SalvarDadosItemTributosInput : CamposDadosItemTributos
    {
        public TipoNota TipoNota { get; set; }
        public bool AtualizarTotaisNotaTributos { get; set; }
    }
}
