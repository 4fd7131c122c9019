/*
 * Encodes and decodes a password text by character shifting. Criptografar prepends "{NOVA}" and
 * adds 1 to every character code. Descriptografar subtracts 1 and strips the marker when it
 * appears. Otherwise it falls back to the older decoding.
 */
using System;
using System.Linq;

namespace Enterprise.DB.Utils;

public class CriptografiaRenretraIni
{
    public static string Descriptografar(string senhaCriptografada)
    {
        var novaSenhaDescriptografada = senhaCriptografada
            .ToCharArray()
            .Aggregate("", (acc, cur) => acc + (char)(cur - 1));

        if (!novaSenhaDescriptografada.StartsWith("{NOVA}"))
        {
            return _DescriptografarPeloMetodoAntigo(senhaCriptografada);
        }

        // Replace removes every "{NOVA}" occurrence, not only the leading one.
        return novaSenhaDescriptografada.Replace("{NOVA}", "");
    }

    public static string _DescriptografarPeloMetodoAntigo(string senhaCriptografada)
    {
        // The last character's code minus 65 gives an offset. Each other character is shifted by
        // that offset minus its distance from the end, so "XYC" yields "XZ".
        var incremento = senhaCriptografada[^1..];
        var retorno = Convert.ToInt32(incremento[0]) - 65;
        incremento = incremento[1..];
        var currentPosition = senhaCriptografada.Length - 1;
        var espelho = string.Empty;

        while (currentPosition > 0)
        {
            var letra = Convert.ToInt32(senhaCriptografada[0]) + retorno - currentPosition;
            senhaCriptografada = senhaCriptografada[1..];
            espelho += Convert.ToChar(letra);
            currentPosition--;
        }

        return espelho;
    }

    public static string Criptografar(string senha)
    {
        return ("{NOVA}" + senha)
            .ToCharArray()
            .Aggregate("", (acc, cur) => acc + (char)(cur + 1));
    }
}
