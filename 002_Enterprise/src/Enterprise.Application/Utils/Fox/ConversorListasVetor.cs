/*
 * Copies a typed list into an object array in the same order, boxing value types; an empty list
 * gives an empty array.
 */
using System.Collections.Generic;

namespace Enterprise.Fox
{
    public class ConversorListasVetor<L>
    {
        public L Lista { get; set; }
        public static object[] ConversorListaToVetor(List<L> lista)
        {
            var vetor = new object[lista.Count];

            for (int i = 0; i < lista.Count; i++)
            {
                vetor[i] = lista[i];
            }

            return vetor;
        }
    }
}
