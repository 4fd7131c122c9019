using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Enterprise.Validacoes
{
    public static class ComparadorDeObjetos
    {

        /// <summary>
        /// Properties come from the runtime type of primeiroObjeto, so primeiroObjeto must not be
        /// null and segundoObjeto must expose the same properties. Nested objects are compared
        /// recursively with T = object.
        /// </summary>
        public static List<KeyValuePair<PropertyInfo, Tuple<string, string>>> ListarDiferencasCamposObjetos<T>(T primeiroObjeto, T segundoObjeto) where T : class
        {
            List<KeyValuePair<PropertyInfo, Tuple<string, string>>> diferencas = new List<KeyValuePair<PropertyInfo, Tuple<string, string>>>();

            // Obtém todas as propriedades do tipo do primeiro objeto
            Type tipo = primeiroObjeto.GetType();
            foreach (PropertyInfo property in tipo.GetProperties())
            {
                // Obtém os valores em cada objeto
                object primeroValor = property.GetValue(primeiroObjeto, null);
                object segundoValor = property.GetValue(segundoObjeto, null);

                Console.WriteLine("Aqui 1");
                if (property.PropertyType.GetInterface("IList", true) != null)
                {
                    Console.WriteLine("Aqui 2");
                    diferencas = ExecutarComparacaoListaDeObjetos<T>(diferencas, property, primeroValor as IList<T> != null ? new List<T>(primeroValor as IList<T>) : null, segundoValor as IList<T> != null ? new List<T>(segundoValor as IList<T>) : null);
                }
                else
                {
                    Console.WriteLine("Aqui 3");

                    diferencas = ExecutarComparacaoObjeto(diferencas, property, primeroValor, segundoValor);
                }


            }
           
            // Equal or both-null values still produce an entry with a null Key, so every property
            // adds something; those placeholders are dropped here.
            return diferencas.Where(x => x.Key != null).ToList();
        }

        private static List<KeyValuePair<PropertyInfo, Tuple<string, string>>> ExecutarComparacaoObjeto(List<KeyValuePair<PropertyInfo, Tuple<string, string>>> diferencas, PropertyInfo property, object primeroValor, object segundoValor)
        {
            // Se primitivo ou nulo adiciona a lista de diferenças
            if (ValidarObjetoTipoPrimitivo(property) || primeroValor == null || segundoValor == null)
            {
                diferencas.Add(CompararObjetos(primeroValor, segundoValor, property));
            }
            else
            {
                // Se for um objeto continua a iteração recursiva
                diferencas = diferencas.Concat(ListarDiferencasCamposObjetos<object>(primeroValor, segundoValor)).ToList();
            
            }

            return diferencas;
        }

        private static List<KeyValuePair<PropertyInfo, Tuple<string, string>>> ExecutarComparacaoListaDeObjetos<T>(List<KeyValuePair<PropertyInfo, Tuple<string, string>>> diferencas, PropertyInfo property, List<T> primeraLista, List<T> segundaLista)
        {
            primeraLista = primeraLista == null ? new List<T>() : primeraLista;
            segundaLista = segundaLista == null ? new List<T>() : segundaLista;

            List<T> diferencasSegundaLista = segundaLista.Except(primeraLista).ToList(); // Compara o que está na 2. lista que não está na 1.

            return diferencas;
        }

        /// <summary>
        /// Nullable types count as primitive, so they are compared with Equals and not expanded
        /// into HasValue and Value.
        /// </summary>
        private static bool ValidarObjetoTipoPrimitivo(PropertyInfo property)
        {
            return property.PropertyType == typeof(string) ||
                    property.PropertyType == typeof(DateTime) ||
                    property.PropertyType == typeof(decimal) ||
                    property.PropertyType == typeof(Guid) ||
                    property.PropertyType.IsEnum ||
                    Nullable.GetUnderlyingType(property.PropertyType) != null ||
                    property.PropertyType.IsPrimitive;
        }

        /// <summary>
        /// Returns the property with both values as text, using "null" for a missing value.
        /// Example: 5 against 7 gives ("5", "7"); null against 7 gives ("null", "7").
        /// </summary>
        private static KeyValuePair<PropertyInfo, Tuple<string, string>> CompararObjetos(object objeto1, object objeto2, PropertyInfo info)
        {
            // Lida com os valores nulos em cada parâmetro separadamente
            if (objeto1 == null)
            {
                if (objeto2 == null)
                {
                    // Ambos os valores são nulos -> adicionando uma diferença nula
                    return new KeyValuePair<PropertyInfo, Tuple<string, string>>(null, new Tuple<string, string>(null, null));
                }

                return new KeyValuePair<PropertyInfo, Tuple<string, string>>(info, new Tuple<string, string>("null", objeto2.ToString()));
            }

            // O mais comum: Ambos os campos tem o mesmo valor (Retorna valores nulos, pois resulta em uma diferença nula. Isso ocasiona não adicionar nada significativo a lista de diferenças)
            if (objeto1.Equals(objeto2))
            {
                return new KeyValuePair<PropertyInfo, Tuple<string, string>>(null, new Tuple<string, string>(null, null));
            }

            // Caso os valores não sejam iguais, retorna a diferença entre os campos comparados.
            return new KeyValuePair<PropertyInfo, Tuple<string, string>>(info, new Tuple<string, string>(objeto1.ToString(), objeto2 == null ? "null" : objeto2.ToString()));
        }



    }
}
