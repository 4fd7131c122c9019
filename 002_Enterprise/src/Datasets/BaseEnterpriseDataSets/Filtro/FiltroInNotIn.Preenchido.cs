namespace Enterprise.Datasets.Lib
{
    public abstract partial class FiltroInNotIn<T>
    {
        /// <summary>
        /// Indica se o filtro está preenchido, ou seja, se há ao menos um valor na lista do IN / NOT IN.
        /// </summary>
        /// <returns>True caso o filtro deva ser aplicado.</returns>
        public bool FiltroPreenchido()
        {
            object valor = Valor;

            return valor switch
            {
                null => false,
                Array lista => lista.Length > 0,
                _ => true
            };
        }
    }
}
