namespace Enterprise.Datasets.Lib
{
    public partial class Filtro<T>
    {
        /// <summary>
        /// Indica se o filtro está preenchido: valor não nulo, texto não vazio e lista com ao menos um item.
        /// </summary>
        /// <returns>True caso o filtro deva ser aplicado.</returns>
        public virtual bool FiltroPreenchido()
        {
            object valor = Valor;

            return valor switch
            {
                null => false,
                string texto => !string.IsNullOrWhiteSpace(texto),
                Array lista => lista.Length > 0,
                _ => true
            };
        }
    }
}
