namespace Enterprise
{
    /// <summary>
    /// The existing summaries cover each member. AguardandoNumeracao has no explicit number and
    /// takes the next one, 5 + 1 = 6. A member inserted before it, or a reordering, would silently
    /// change that stored value, so give it = 6 before editing the list.
    /// </summary>
    public enum StatusDeEmissaoDocOrigem//Conforme fox
    {
        /// <summary>
        /// 1 - É o status utilizado quando o documento de origem foi emitido manualmente pelo sistema EnterpriseWEB
        /// </summary>
        EmitidoManualmente = 1,
        
        /// <summary>
        /// 2 - É utilizado quando o documento de origem foi criado, mas esta aguaradando a emissão do documento eletronico.
        ///     Esse status é setado no final do processo de transferência do Fox para o Web, podendo ocorrer alteração durante a utilização do sistema
        ///     em caso de estorno/emissão automatica ao conectar a rotina finanças.
        /// </summary>
        AguardandoEmissao = 2,

        /// <summary>
        /// 3 - É o status utilizado quando o documento de origem foi emitido eletronicamente, seja manualmente ou automaticamente
        /// </summary>
        EmitidoEletronicamente = 3,

        /// <summary>
        /// 4 - É utilizado quando é feito uso do estorno de uma emissão manual
        /// </summary>
        EstornoDeEmissaoManual = 4,

        /// <summary>
        /// 5 - É utilizado quando é feito uso do estorno de uma emissão eletronica
        /// </summary>
        EstornDeEmissaoEletronica = 5
        ,
        /// <summary>
        /// 6 - É utilizado quando o documento de origem foi emitido mas seu número de documento não foi definido, pois o o tipo de documento destino
        ///     não possui definido que o prórioa web deve gerar o número da nota fiscal.
        /// </summary>
        AguardandoNumeracao
    }
}
