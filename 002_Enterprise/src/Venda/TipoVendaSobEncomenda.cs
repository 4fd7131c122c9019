namespace Enterprise
{
    /// <summary>
    /// NaoHaEncomenda is 0, so an unset value means no order.
    /// </summary>
    public enum TipoVendaSobEncomenda
    {
        /// <summary>
        /// 0
        /// </summary>
        NaoHaEncomenda = 0,
        /// <summary>
        /// 1
        /// </summary>
        Automatica = 1,

        /// <summary>
        /// 2
        /// </summary>
        Manual = 2
    }
}
