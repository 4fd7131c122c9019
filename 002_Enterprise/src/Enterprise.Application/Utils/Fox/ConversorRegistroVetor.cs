/*
 * Wraps one record as the only element, at index 0, of a new object array.
 */
namespace Enterprise.Fox
{
    public class ConversorRegistroVetor<R>
    {
        public R Registro { get; set; }

        public static object[] ConversorRegistroToVetor(R registro)
        {
            var vetor = new object[1];

            vetor.SetValue(registro, 0);

            return vetor;
        }
    }
}
