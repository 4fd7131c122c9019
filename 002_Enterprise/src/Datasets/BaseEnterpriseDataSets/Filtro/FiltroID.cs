namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro com campo para filtrar ID numérico
    /// </summary>
    public class FiltroID : Filtro<int>
    {
        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="oid">Informar o id</param>
        public FiltroID(int oid) : base(CondicaoFiltro.IGUAL, oid)
        {
        }

        /// <summary>
        /// Indica se o filtro está preenchido
        /// </summary>
        /// <returns></returns>
        public override bool FiltroPreenchido()
        {
            if (!base.FiltroPreenchido())
            {
                return false;
            }

            // Zero and negative IDs count as not filled, even when the base check passes.
            return Valor > 0;
        }

    }
}
