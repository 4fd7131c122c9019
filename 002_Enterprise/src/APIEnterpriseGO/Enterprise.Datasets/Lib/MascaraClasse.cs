/*
 * Interprets a dot-separated mask as a list of level widths and uses it to check product class
 * codes. The constructor turns a mask such as "99.999.99" into widths [2,3,2]. ClasseAderente
 * accepts a digit-only code whose length ends exactly on a level boundary (2, 5 or 7). EhSintetica
 * treats any code shorter than the full 7 as synthetic. ProximaClasseIrma splits a code by the
 * same widths and counts up its last level. A blank mask leaves no levels, so every non-blank code
 * is accepted and none is synthetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Lib
{
    public class MascaraClasseProduto
    {
        private const char Separador = '.';
        private readonly int[] _tamanhosNiveis;

        public MascaraClasseProduto(string mascara)
        {
            // Only the length of each dot-separated part is kept, so the mask's characters
            // themselves do not matter.
            _tamanhosNiveis = string.IsNullOrWhiteSpace(mascara)
                ? Array.Empty<int>()
                : mascara.Split(Separador).Select(nivel => nivel.Length).ToArray();
        }

        public bool Definida => _tamanhosNiveis.Length > 0;

        private int TamanhoTotal => _tamanhosNiveis.Sum();

        public bool ClasseAderente(string classe)
        {
            if (string.IsNullOrWhiteSpace(classe))
            {
                return false;
            }

            if (!Definida)
            {
                return true;
            }

            if (!classe.All(char.IsDigit))
            {
                return false;
            }

            return LimitesDeNivel().Contains(classe.Length);
        }

        public bool EhSintetica(string classe)
        {
            if (!Definida || string.IsNullOrWhiteSpace(classe))
            {
                return false;
            }

            return classe.Length < TamanhoTotal;
        }

        /// <summary>
        /// Devolve a próxima classe, incrementando o último nível que ainda não atingiu o valor máximo
        /// (os níveis seguintes são descartados), ou null se não houver.
        /// </summary>
        public string ProximaClasseIrma(string classe)
        {
            if (string.IsNullOrWhiteSpace(classe))
            {
                return null;
            }

            // With widths [2,3], the code "01005" splits into "01" and "005", and "005" becomes
            // "006" to give "01006". For "01999", the "999" is already at its maximum and is
            // dropped, so "01" becomes "02" and the result is "02".
            var niveis = SepararNiveis(classe);
            while (niveis.Count > 0)
            {
                var indice = niveis.Count - 1;
                var tamanho = niveis[indice].Length;
                var maximo = (int) Math.Pow(10, tamanho) - 1;
                var valor = int.Parse(niveis[indice]);
                if (valor < maximo)
                {
                    niveis[indice] = (valor + 1).ToString().PadLeft(tamanho, '0');
                    return string.Concat(niveis);
                }

                niveis.RemoveAt(indice);
            }

            return null;
        }

        private IEnumerable<int> LimitesDeNivel()
        {
            var acumulado = 0;
            foreach (var tamanho in _tamanhosNiveis)
            {
                acumulado += tamanho;
                yield return acumulado;
            }
        }

        /// <summary>
        /// Cuts the code by the mask widths. A short final piece keeps its real length, so "0"
        /// counts up only to 9. Characters past the total width go into no level, and with no mask
        /// the whole code is one level.
        /// </summary>
        private List<string> SepararNiveis(string classe)
        {
            var niveis = new List<string>();
            var posicao = 0;
            foreach (var tamanho in _tamanhosNiveis)
            {
                if (posicao >= classe.Length)
                {
                    break;
                }

                var tamanhoReal = Math.Min(tamanho, classe.Length - posicao);
                niveis.Add(classe.Substring(posicao, tamanhoReal));
                posicao += tamanhoReal;
            }

            if (niveis.Count == 0)
            {
                niveis.Add(classe);
            }

            return niveis;
        }
    }
}
