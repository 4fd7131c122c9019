using System.Collections.Generic;

namespace Enterprise.Fox
{
    /// <summary>
    /// Formas de extensão das conversões de <see cref="CursorFox"/>, usadas pelos casos de uso chamados pelo FoxPro:
    /// <c>lista.ConverterListaParaCursorFox()</c> e <c>vetorFox.ConverterArrayFoxParaLista&lt;T&gt;()</c>.
    /// </summary>
    public static class CursorFoxExtensions
    {
        public static CursorFox ConverterListaParaCursorFox<T>(this IEnumerable<T> lista, params string[] ordem)
        {
            return CursorFox.ConverterListaParaCursorFox(lista, ordem);
        }

        public static IEnumerable<T> ConverterArrayFoxParaLista<T>(this object vetorFox, params string[] ordem)
        {
            return CursorFox.ConverterArrayFoxParaLista<T>(vetorFox, ordem);
        }
    }
}
