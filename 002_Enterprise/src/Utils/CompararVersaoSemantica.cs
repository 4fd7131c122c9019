/*
 * Compares two dotted version strings by their first three numeric parts: 0 for identical strings,
 * 1 if the first is greater, else -1.
 */
using System;
using Enterprise.Logging;

namespace Enterprise.Utils
{
    public class CompararVersaoSemantica
    {
        public static int _(string versao1, string versao2)
        {
            Log log = new Log(nameof(CompararVersaoSemantica));

            if (versao1 == versao2)
            {
                return 0;
            }

            // Parts past the third are ignored; fewer than three parts, or a non-numeric part,
            // makes this throw.
            Func<string, (int, int, int)> converter = (versao) =>
            {
                var major = versao.Split(".")[0];
                var minor = versao.Split(".")[1];
                var patch = versao.Split(".")[2];

                var numMajor = int.Parse(major);
                var numMinor = int.Parse(minor);
                var numPatch = int.Parse(patch);

                return (numMajor, numMinor, numPatch);
            };

            // Tuples compare major, then minor, then patch, so "1.10.0" beats "1.9.5".
            if (converter(versao1).CompareTo(converter(versao2)) > 0)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
