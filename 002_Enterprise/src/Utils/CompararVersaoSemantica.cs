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

            Func<string, double> converter = (versao) =>
            {
                var major = versao.Split(".")[0];
                var minor = versao.Split(".")[1];
                var patch = versao.Split(".")[2];

                var numMajor = int.Parse(major) / Math.Pow(10, major.Length - 1);
                var numMinor = int.Parse(minor) / Math.Pow(10, minor.Length - 1);
                var numPatch = int.Parse(patch) / Math.Pow(10, patch.Length - 1);

                return numMajor * 10000 + numMinor * 100 + numPatch;
            };

            if (converter(versao1) > converter(versao2))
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
