#region Imports

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Utils;
#endregion

namespace GalraRo.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null or empty input returns default(T). Enums are parsed by name or number with
        /// Enum.Parse, which is case-sensitive here. Every other type goes through
        /// Convert.ChangeType, so a bad format throws instead of falling back.
        /// </summary>
        public static T Cast<T>(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return default(T);

            if (!typeof(T).IsEnum)
                return (T)Convert.ChangeType(value, typeof(T));

            return (T)Enum.Parse(typeof(T), value);
        }

        public static bool IsDateTime(this string value)
        {
            DateTime date;

            return DateTime.TryParse(value, out date);
        }

        public static bool IsNumeric(this string value)
        {
            double doubleValue;

            return double.TryParse(value, out doubleValue);
        }

        public static bool IsValidEmail(this string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            try
            {
                return Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                               RegexOptions.IgnoreCase);
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        public static string Join(this IList<string> list, string delimiter, bool trimString = false)
        {
            // A null or empty list, or an empty delimiter, returns null rather than an empty
            // string.
            if (list == null || !list.Any() || string.IsNullOrEmpty(delimiter))
                return null;

            StringBuilder result = new StringBuilder();

            string separator = string.Empty;

            foreach (var item in list)
            {
                string text = item;

                if (trimString)
                    text = text.Trim();

                // The separator is empty for the first item and is the delimiter from then on, so
                // ["a","b","c"] joined with "," gives "a,b,c".
                result.Append($"{separator}{text}");

                if (string.IsNullOrEmpty(separator))
                    separator = delimiter;
            }

            return result.ToString();
        }

        public static string RemoveAccents(this string value)
        {
            return Encoding.UTF8.GetString(Encoding.GetEncoding("iso-8859-8").GetBytes(value));
        }

        public static string RemoveSpecialCharacters(this string value)
        {
            // Only these ten characters are removed, so "12.345-6" becomes "12.3456"; dots and
            // other symbols stay.
            return value
            .Replace(" ", string.Empty)
            .Replace("-", string.Empty)
            .Replace("+", string.Empty)
            .Replace("=", string.Empty)
            .Replace("!", string.Empty)
            .Replace("@", string.Empty)
            .Replace("?", string.Empty)
            .Replace("/", string.Empty)
            .Replace("\\", string.Empty)
            .Replace("*", string.Empty);
        }

        public static string ReplaceVariables(this string value, Dictionary<string, string> variables)
        {
            if (variables == null || !variables.Any())
                return value;

            foreach (var item in variables)
            {
                // Each key is used as a regex pattern with only its square brackets escaped, so
                // "[Nome]" matches literally while other metacharacters keep their regex meaning.
                // Matching ignores case, and "$" in a value is read as a substitution.
                // Replacements run in the dictionary's order, so a value containing another key
                // can itself be replaced later.
                value = Regex.Replace(value, item.Key.Replace("[", "\\[").Replace("]", "\\]"), item.Value, RegexOptions.IgnoreCase);
            }

            return value;
        }
        /// <summary>
        /// This and the following TryParse-based converters return false or 0 when the text is null
        /// or invalid.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            bool result;

            bool.TryParse(value, out result);

            return result;
        }

        public static byte ToByte(this string value)
        {
            byte result; byte.TryParse(value, out result);
            return result;
        }

        public static decimal ToDecimal(this string value)
        {
            decimal result = 0m;

            decimal.TryParse(value, out result);

            return result;
        }

        public static double ToDouble(this string value)
        {
            // Only the exact empty string maps to 0. Null or invalid text throws from
            // Double.Parse, which uses the current culture.
            if (value == string.Empty)
                return 0d;

            return Double.Parse(value);
        }

        public static T ToEnum<T>(this string value)
        {
            // Matching of the enum name ignores case; an unknown name throws.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static float ToFloat(this string value)
        {
            float result;

            float.TryParse(value, out result);

            return result;
        }

        public static short ToInt16(this string current)
        {
            short result = 0;

            short.TryParse(current, out result);

            return result;
        }

        public static int ToInt32(this string value)
        {
            int result;
            int.TryParse(value, out result);
            return result;
        }

        public static long ToInt64(this string current)
        {
            long result = 0;

            long.TryParse(current, out result);

            return result;
        }

        public static long ToLong(this string value)
        {
            long result;

            long.TryParse(value, out result);

            return result;
        }

        public static short ToShort(this string value)
        {
            short result;

            Int16.TryParse(value, out result);

            return result;
        }

        public static bool Contains(this string value, string procurar, StringComparison comp)
        {
            // A null value makes the lifted comparison null >= 0, which is false.
            return value?.IndexOf(procurar, comp) >= 0;
        }

        /// <summary>
        /// Converte a string em uma data de acordo com o formato informado
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formato">
        /// Exemplo: "yyyy-MM-dd"
        /// </param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string value, string formato)
        {
            // The text must match the format exactly, using invariant culture rules.
            return DateTime.ParseExact(value, formato, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Remove espaços em branco duplicados de uma string e retorna o resultado
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string RemoverEspacosDuplicados(this string value)
        {
            return Regex.Replace(value, @"\s+", " ");
        }

        //Semelhante a um Sql Select IN 
        public static bool IsIn(this string value, params string[] list)
        {
            // Comparison is exact and case-sensitive; IsInIgnoreCase below uses ordinal
            // case-insensitive equality.
            return list.Contains(value);
        }

        public static bool IsInIgnoreCase(this string value, params string[] list)
        {
            return list.Any(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));
        }
        public static string ReplaceAt(this string value, int posicao, int tamanho, string textoSubstituto)
        {
            if (value == null)
                return null;

            // "abcdef".ReplaceAt(2, 2, "XY") gives "ab" + "XY" + "ef" = "abXYef". Positions beyond
            // the string length throw.
            return value.Substring(0, posicao) + textoSubstituto + value.Substring(posicao + tamanho);
        }

        #region Utils (Formatação)

        /// <summary>
        /// Retira da string todos os sinais de mascara de formatação, utlizada para textos de CNPJ,CPF, Telefone, CEP...
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string RemoverMascara(this string value)
        {
            return FormatarTexto.RemoverMascara(value);
        }

        public static string FormatarCPF(this string cpf, bool retirarMascara = true)
        {
            if (cpf == null)
                return null;

            // With retirarMascara false the text is only trimmed, so any mask characters stay in
            // and the length check fails.
            string texto = (retirarMascara ? cpf.RemoverMascara() : cpf.Trim());
            if (texto.Length != 11)
                return cpf;

            // Going through UInt64 and the "000.000.000-00" pattern restores leading zeros:
            // "01234567890" becomes "012.345.678-90". Eleven characters that are not all digits
            // throw here.
            return Convert.ToUInt64(texto).ToString(@"000\.000\.000\-00");
        }

        public static string FormatarCNPJ(this string cnpj, bool retirarMascara = true)
        {
            if (cnpj == null)
                return null;

            string texto = (retirarMascara ? cnpj.RemoverMascara() : cnpj.Trim());
            // The slices 2+3+3+4+2 cover all 14 characters: "12345678000195" becomes
            // "12.345.678/0001-95".
            if (texto.Length == 14)
                return string.Format("{0}.{1}.{2}/{3}-{4}", texto.Substring(0, 2), texto.Substring(2, 3),
                                                            texto.Substring(5, 3), texto.Substring(8, 4),
                                                            texto.Substring(12, 2));

            return cnpj;
        }

        public static string FormatarCEP(this string cep)
        {
            // Unlike the CPF and CNPJ helpers, blank or null input returns an empty string, not
            // null.
            if (string.IsNullOrWhiteSpace(cep))
                return string.Empty;

            string texto = cep.RemoverMascara();
            if (texto.Length != 8)
                return cep;

            // "01310100" becomes "01310-100".
            return Convert.ToUInt64(texto).ToString(@"00000\-000");
        }

        public static string FormatarCpfOuCnpj(this string cpfCnpj)
        {
            if (cpfCnpj == null)
                return cpfCnpj;

            string texto = cpfCnpj.RemoverMascara();

            // Any length other than 11 goes to the CNPJ formatter. When the length is also not 14,
            // that formatter returns the stripped text rather than the original input.
            if (texto.Length != 11)
                return texto.FormatarCNPJ();

            return texto.FormatarCPF();
        }

        public static bool SomenteNumeros(this string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return false;

            foreach (var c in texto)
            {
                // Only ASCII '0' to '9' count, so other Unicode digits fail the check.
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        public static string ObterSomenteNumeros(this string texto)
        {
            return FormatarTexto.RemoverCaracteresNaoNumericos(texto);
        }
        #endregion

        public static bool IsAsciiDigit(this char c)
        {
            return c >= '0' && c <= '9';
        }

        public static string PadLeftTrunc(this string texto, int tamanho, char caracter = ' ')
        {
            // The text is padded to tamanho and then cut to its first tamanho characters. "ab"
            // with 4 gives "  ab", while "abcdef" with 4 keeps the left part, "abcd".
            return (texto ?? "").PadLeft(tamanho, caracter).Substring(0, tamanho);
        }

        public static string PadRightTrunc(this string texto, int tamanho, char caracter = ' ')
        {
            // "ab" with 4 gives "ab  "; longer text is likewise cut to its first tamanho
            // characters.
            return (texto ?? "").PadRight(tamanho, caracter).Substring(0, tamanho);
        }
    }
}
