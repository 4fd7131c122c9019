/*
 * Compares two objects for deep equality by reflection and reports a mismatching primitive-like
 * value through the static OnDiferencaEncontrada event. _ObjetosSaoIguais runs a fixed chain: null
 * state, exact runtime type, Equals for primitive-like values, index-by-index comparison for list
 * values, then recursion into every public property. The chain uses &&, the recursion uses All and
 * the list loop breaks, so comparison stops at the first difference and one top-level call raises
 * the event at most once. Null-versus-value, type and list-count mismatches return false without
 * raising it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Enterprise.Validacoes
{
    public static class ComparadorDeObjetos2
    {
        /// <summary>
        /// Receives the property name and both values; a differing primitive list element is
        /// compared with the default name, so it reports an empty string.
        /// </summary>
        public static event Action<string, object, object> OnDiferencaEncontrada;

        // Verificando o tipo do objeto
        public static bool _ObjetoEhPrimitivo(object objeto)
        {
            // A boxed Nullable value arrives as its underlying type or as null, so it is matched
            // like that type; callers here pass only non-null objects, as GetType needs one.
            return objeto.GetType() == typeof(string) ||
                   objeto.GetType() == typeof(DateTime) ||
                   objeto.GetType() == typeof(decimal) ||
                   objeto.GetType() == typeof(Guid) ||
                   objeto.GetType().IsEnum ||
                   objeto.GetType().IsPrimitive;
        }

        public static bool _ObjetosSaoDiferentes(object objeto1, object objeto2, string nomePropriedade = "")
        {
            return !_ObjetosSaoIguais(objeto1, objeto2, nomePropriedade);
        }

        public static bool _ObjetosSaoIguais(object objeto1, object objeto2, string nomePropriedade = "")
        {
            // Each lambda after the first two treats a null side as passing, leaving nulls to
            // those two, so GetType is never called on null in the chain.
            Func<bool> _objetosSaoNulos = () => objeto1 == null && objeto2 == null;
            Func<bool> _umObjetoEhNulo = () => objeto1 == null && objeto2 != null
                                               || objeto1 != null && objeto2 == null;
            // Runtime types must match exactly: an int 5 and a long 5 differ, as do a List<int>
            // and an int[] with the same items.
            Func<bool> _objetosSaoDeMesmoTipo = () => objeto1 == null || objeto2 == null || objeto1.GetType().Equals(objeto2.GetType());
            Func<bool> _objetosPrimitivosSaoIguais = () =>
            {
                bool result = objeto1 == null ||
                              objeto2 == null ||
                              !_ObjetoEhPrimitivo(objeto1) ||
                              objeto1.Equals(objeto2);

                if (!result)
                {
                    OnDiferencaEncontrada?.Invoke(nomePropriedade, objeto1, objeto2);
                }

                return result;
            };

            // objeto2 can be cast too because the type check has already confirmed it has
            // objeto1's type.
            Func<bool> _listasObtidasDoObjetoEhIguais = () => objeto1 == null || objeto2 == null ||
                                                              (!_EhLista(objeto1) || ListasSaoIguais((System.Collections.IList)objeto1, (System.Collections.IList)objeto2));

            Func<bool> _demaisPropriedadesPublicasSaoIguais = () => objeto1 == null ||
                                                                    objeto2 == null ||
                                                                    _ObjetoEhPrimitivo(objeto1) ||
                                                                    _EhLista(objeto1) ||
                                                                    objeto1.GetType().GetProperties().All(propriedade =>
                                                                    {
                                                                        try
                                                                        {
                                                                            // Only the property's own name is passed on, so a
                                                                            // nested difference reports e.g. Cidade rather than
                                                                            // a path.
                                                                            return _ObjetosSaoIguais(propriedade.GetValue(objeto1), propriedade.GetValue(objeto2), propriedade.Name);
                                                                        }
                                                                        catch (TargetParameterCountException)
                                                                        {
                                                                            return true;     // Ignorando indexadores, pois a checagem já foi realizada.
                                                                        }
                                                                    });

            // Example: two nulls give true; null versus 3 fails the first group with no event; 3
            // versus 4 fails at the primitive check and raises the event.
            return (
                    _objetosSaoNulos() ||
                    !_umObjetoEhNulo()
                   )
                   &&
                   _objetosSaoDeMesmoTipo() &&
                   _objetosPrimitivosSaoIguais() &&
                   _listasObtidasDoObjetoEhIguais() &&
                   _demaisPropriedadesPublicasSaoIguais();
        }

        // Verificando se é uma lista
        public static bool _EhLista(object objeto)
        {
            return objeto.GetType().GetInterface("IList", true) != null;
        }

        public static bool ListasSaoIguais(System.Collections.IList lista1, System.Collections.IList lista2)
        {
            bool resultado = true;

            // Order matters: [1, 2] and [2, 1] differ because elements are compared by index.
            if (lista1.Count != lista2.Count)
            {
                return false;
            }

            for (int index = 0; index < lista1.Count; index++)
            {
                if (_ObjetosSaoDiferentes(lista1[index], lista2[index]))
                {
                    resultado = false;
                    break;
                }
            }

            return resultado;
        }
    }
}
