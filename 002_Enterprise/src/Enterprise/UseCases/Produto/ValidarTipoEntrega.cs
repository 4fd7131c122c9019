using System.Linq;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Valida o tipo de entrega da filial do produto: um ou mais valores da lista CA, EL, EO, FL, FO,
    /// separados por vírgula, sem repetição e sem espaço entre eles.
    /// </summary>
    public class ValidarTipoEntrega
    {
        public static readonly string[] TiposValidos = { "CA", "EL", "EO", "FL", "FO" };

        public bool Validar(string tipoEntrega)
        {
            if (string.IsNullOrEmpty(tipoEntrega))
                return false;

            var tipos = tipoEntrega.Split(',');

            return tipos.All(t => TiposValidos.Contains(t))
                && tipos.Distinct().Count() == tipos.Length;
        }
    }
}
