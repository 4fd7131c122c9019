/*
 * Checks state registration numbers keyed by two-letter Brazilian state codes. Validar accepts
 * "ISENTO" outright and rejects a blank state code. It then normalizes the number through
 * TratamentosDllInscE32 and hands it to the routine named after the state, returning false for any
 * unlisted code. Each state routine checks the ApenasNumeros test, the length and any required
 * prefix, then recomputes one or two weighted check digits and compares them with the trailing
 * digits. The static flag ManterCompatibilidadeDllInscE32, declared true, is read throughout: it
 * turns blank numbers into an empty string, enables per-state padding and trimming, drops the
 * prefix tests of AC, PB, PI, RR, SC and TO, and makes TudoIgual return false.
 */
using System.Collections.Generic;
using System.Linq;
using GalraRo.Core;

namespace Enterprise.Validacoes
{

    public class ValidadorInscricaoEstadual
    {

        /// <summary>
        /// Validar a inscrição estadual de um estado com base na UF.
        /// </summary>
        /// <param name="uf">Sigla do Estado</param>
        /// <param name="ie">Inscrição estadual em uma string</param>
        /// <returns>Informa se é válido ou não.</returns>
        public static bool Validar(string uf, string ie)
        {
            // This test comes before the state-code check, so "ISENTO" in any letter case is
            // accepted even when uf is blank or unknown.
            if(string.Compare(ie, "ISENTO", ignoreCase: true) == 0)
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(uf))
            {
                return false;
            }
            // While the flag is set, null or whitespace-only numbers are not rejected here. They
            // become empty and then fail the length test after normalization.
            if (string.IsNullOrWhiteSpace(ie))
            {
                if (ManterCompatibilidadeDllInscE32)
                {
                    ie = string.Empty;
                }
                else
                {
                    return false;
                }
            }
            // Normalization runs before dispatch so that padding and trimming shape what each
            // state routine sees. The empty check after it catches values that trimmed down to
            // nothing.
            ie = TratamentosDllInscE32(uf, ie);
            if(ie.Length == 0)
            {
                return false;
            }

            // Codes are compared case-insensitively, so "sp" and "SP" both reach SP. Every branch
            // returns, so only the first match runs and an unlisted code falls through to the
            // final false.
            if (string.Compare(uf, "AC", ignoreCase: true) == 0)
            {
                return AC(ie);
            }
            if (string.Compare(uf, "AL", ignoreCase: true) == 0)
            {
                return AL(ie);
            }

            if (string.Compare(uf, "AP", ignoreCase: true) == 0)
            {
                return AP(ie);
            }
            if (string.Compare(uf, "AM", ignoreCase: true) == 0)
            {
                return AM(ie);
            }
            if (string.Compare(uf, "BA", ignoreCase: true) == 0)
            {
                return BA(ie);
            }
            if (string.Compare(uf, "CE", ignoreCase: true) == 0)
            {
                return CE(ie);
            }
            
            if (string.Compare(uf, "DF", ignoreCase: true) == 0)
            {
                return DF(ie);
            }
            if (string.Compare(uf, "ES", ignoreCase: true) == 0)
            {
                return ES(ie);
            }
            if (string.Compare(uf, "GO", ignoreCase: true) == 0)
            {
                return GO(ie);
            }
            if (string.Compare(uf, "MA", ignoreCase: true) == 0)
            {
                return MA(ie);
            }
            if (string.Compare(uf, "MT", ignoreCase: true) == 0)
            {
                return MT(ie);
            }
            if (string.Compare(uf, "MS", ignoreCase: true) == 0)
            {
                return MS(ie);
            }
            if (string.Compare(uf, "MG", ignoreCase: true) == 0)
            {
                return MG(ie);
            }
            if (string.Compare(uf, "PA", ignoreCase: true) == 0)
            {
                return PA(ie);
            }
            if (string.Compare(uf, "PB", ignoreCase: true) == 0)
            {
                return PB(ie);
            }

            if (string.Compare(uf, "PE", ignoreCase: true) == 0)
            {
                return PE(ie);
            }
            if (string.Compare(uf, "PI", ignoreCase: true) == 0)
            {
                return PI(ie);
            }
            if (string.Compare(uf, "PR", ignoreCase: true) == 0)
            {
                return PR(ie);
            }
            if (string.Compare(uf, "RJ", ignoreCase: true) == 0)
            {
                return RJ(ie);
            }
            if (string.Compare(uf, "RN", ignoreCase: true) == 0)
            {
                return RN(ie);
            }

            if (string.Compare(uf, "RO", ignoreCase: true) == 0)
            {
                return RO(ie);
            }
            if (string.Compare(uf, "RR", ignoreCase: true) == 0)
            {
                return RR(ie);
            }
            if (string.Compare(uf, "RS", ignoreCase: true) == 0)
            {
                return RS(ie);
            }
            if (string.Compare(uf, "SC", ignoreCase: true) == 0)
            {
                return SC(ie);
            }
            if (string.Compare(uf, "SE", ignoreCase: true) == 0)
            {
                return SE(ie);
            }

            if (string.Compare(uf, "SP", ignoreCase: true) == 0)
            {
                return SP(ie);
            }
            if (string.Compare(uf, "TO", ignoreCase: true) == 0)
            {
                return TO(ie);
            }

            return false;
        }

        /// <summary>
        /// Thirteen digits with two check digits. The first is computed over digits 0 to 10 and
        /// must equal digit 11. The second is computed over digits 0 to 11, including the first
        /// check digit, and must equal digit 12. With the flag set, the "01" prefix is not
        /// required.
        /// </summary>
        private static bool AC(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 13 || 
                (!ManterCompatibilidadeDllInscE32 && !s.StartsWith("01")) || TudoIgual(s))
            {
                return false;
            }

            int[] pesoA = new int[] { 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int somaA = 0;

            // The bound s.Length − 2 covers digits 0 to 10 and leaves out both check digits.
            for (int i = 0; i < s.Length - 2; i++)
            {
                somaA += ((s[i] - 48) * pesoA[i]);
            }

            // Remainders 0 and 1 give 11 and 10, and both are mapped to 0. For example, a sum of
            // 50 leaves remainder 6 and gives check digit 5.
            int digitoA = 11 - somaA % 11;
            if (digitoA > 9)
            {
                digitoA = 0;
            }

            if (digitoA != s[11] - 48)
            {
                return false;
            }

            int[] pesoB = new int[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int somaB = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                somaB += ((s[i] - 48) * pesoB[i]);
            }

            int digitoB = 11 - somaB % 11;
            if (digitoB > 9)
            {
                digitoB = 0;
            }

            return (digitoB == s[12] - 48);
        }

        /// <summary>
        /// Nine digits beginning with 24. The check digit is (sum × 10) mod 11, with 10 becoming 0.
        /// For 24000000 the sum is 2×9 + 4×8 = 50, and 500 mod 11 = 5, so 240000005 passes.
        /// </summary>
        private static bool AL(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || !s.StartsWith("24") || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = (soma * 10) % 11;
            if (digito == 10)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        private static bool AP(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || !s.StartsWith("03") || TudoIgual(s))
            {
                return false;
            }

            // Parsing drops the leading zero, so "03000001" becomes 3000001. That is why the
            // ranges below have seven digits.
            int aux = int.Parse(s.Substring(0, 8));
            int digitoX;
            int digitoY;

            // The range picks digitoX, which seeds the sum, and digitoY, which is used when the
            // remainder is 0. Outside both ranges, both values are 0.
            if (aux >= 3000001 && aux <= 3017000)
            {
                digitoX = 5;
                digitoY = 0;
            }
            else if (aux >= 3017001 && aux <= 3019022)
            {
                digitoX = 9;
                digitoY = 1;
            }
            else
            {
                digitoX = 0;
                digitoY = 0;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = digitoX;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            // Only 10 and 11 can exceed 9 here. A result of 10 (remainder 1) becomes 0, and 11
            // (remainder 0) becomes digitoY.
            int digito = 11 - soma % 11;
            if (digito == 10)
            {
                digito = 0;
            }
            else if (digito == 11)
            {
                digito = digitoY;
            }

            return (digito == s[8] - 48);
        }

        private static bool AM(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito;
            // Sums below 11 use 11 minus the sum directly, so 7 gives 4. A sum of 1 gives 10 and a
            // sum of 0 gives 11, and neither can equal a single digit, so such numbers fail.
            if (soma < 11)
            {
                digito = 11 - soma;
            }
            else
            {
                digito = 11 - soma % 11;

                if (digito > 9)
                {
                    digito = 0;
                }
            }

            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Eight- or nine-digit numbers whose last two digits are check digits, handled in reverse
        /// order. digito1 belongs in the final position and is computed first; digito2 belongs in
        /// the position before it.
        /// </summary>
        private static bool BA(string s)
        {
            if (!ApenasNumeros(s) || ((s.Length != 8 && s.Length != 9) || TudoIgual(s)))
            {
                return false;
            }

            // The modulus is 11 when the digit at index 1 (nine digits) or index 0 (eight digits)
            // is 6, 7 or 9, and 10 otherwise.
            int aux = new List<char>(new char[] { '6', '7', '9' }).Contains(s.Length == 9 ? s[1] : s[0]) ? 11 : 10;

            int[] peso1 = s.Length == 9 ? new int[] { 8, 7, 6, 5, 4, 3, 2 } : new int[] { 7, 6, 5, 4, 3, 2 };
            int soma1 = 0;

            for (int i = 0; i < s.Length - 2; i++)
            {
                soma1 += ((s[i] - 48) * peso1[i]);
            }

            // With modulus 10, remainder 0 gives 10. With modulus 11, remainders 0 and 1 give 11
            // and 10. All of these become 0.
            int digito1 = aux - soma1 % aux;
            if (digito1 > 9)
            {
                digito1 = 0;
            }

            int[] peso2 = s.Length == 9 ? new int[] { 9, 8, 7, 6, 5, 4, 3 } : new int[] { 8, 7, 6, 5, 4, 3 };
            // digito1 enters the second sum with weight 2, so the second check digit depends on
            // the first.
            int soma2 = digito1 * 2;

            for (int i = 0; i < s.Length - 2; i++)
            {
                soma2 += ((s[i] - 48) * peso2[i]);
            }

            int digito2 = aux - soma2 % aux;
            if (digito2 > 9)
            {
                digito2 = 0;
            }

            if (s.Length == 9)
            {
                return (digito2 == s[7] - 48) && (digito1 == s[8] - 48);
            }
            else
            {
                return (digito2 == s[6] - 48) && (digito1 == s[7] - 48);
            }
        }

        /// <summary>
        /// Nine digits with no prefix rule. Shorter inputs that are not all zeros arrive already
        /// left-padded to nine by TratamentosDllInscE32.
        /// </summary>
        private static bool CE(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Same two check digits and weights as AC, but the 07 or 08 prefix is enforced regardless
        /// of the flag.
        /// </summary>
        private static bool DF(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 13 || 
                ((!s.StartsWith("07") && !s.StartsWith("08")) || TudoIgual(s)))
            {
                return false;
            }

            int[] peso1 = new int[] { 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma1 = 0;

            for (int i = 0; i < s.Length - 2; i++)
            {
                soma1 += ((s[i] - 48) * peso1[i]);
            }

            int digito1 = 11 - soma1 % 11;
            if (digito1 > 9)
            {
                digito1 = 0;
            }

            if (digito1 != s[11] - 48)
            {
                return false;
            }

            int[] peso2 = new int[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma2 = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma2 += ((s[i] - 48) * peso2[i]);
            }

            int digito2 = 11 - soma2 % 11;
            if (digito2 > 9)
            {
                digito2 = 0;
            }

            return (digito2 == s[12] - 48);
        }

        /// <summary>
        /// Nine digits with no prefix rule, checked with the same single mod-11 digit as CE.
        /// </summary>
        private static bool ES(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        private static bool GO(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || TudoIgual(s))
            {
                return false;
            }

            // Numbers beginning 11094402 pass outright when the last digit is 0 or 1. Any other
            // last digit still goes through the normal calculation below.
            if (s.StartsWith("11094402"))
            {
                if (s[8] == '0' || s[8] == '1')
                {
                    return true;
                }
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito;
            int valorTeste = soma % 11;

            // Remainder 0 gives 0. Remainder 1 gives 1 only when the first eight digits fall
            // within the range below, and 0 otherwise. Any other remainder r gives 11 − r.
            if (valorTeste == 0)
            {
                digito = 0;
            }
            else if (valorTeste == 1)
            {
                int aux = int.Parse(s.Substring(0, 8));

                if (aux >= 10103105 && aux <= 10119997)
                {
                    digito = 1;
                }
                else
                {
                    digito = 0;
                }
            }
            else
            {
                digito = 11 - valorTeste;
            }

            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Nine digits that must begin with 12; the flag does not relax this prefix.
        /// </summary>
        private static bool MA(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || !s.StartsWith("12") || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        private static bool MT(string s)
        {
            if (!ApenasNumeros(s) || s.Length < 9 || s.Length > 11 || TudoIgual(s))
            {
                return false;
            }

            if (s.Length < 11)
            {
                // Left-padding with zeros leaves the sum unchanged but aligns the ten weights to
                // the right. For example, 123456789 becomes 00123456789, and the check digit is
                // read from index 10.
                s = s.PadLeft(11, '0');
            }

            int[] peso = new int[] { 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[10] - 48);
        }

        /// <summary>
        /// Nine digits beginning with 28 or 50, enforced regardless of the flag.
        /// </summary>
        private static bool MS(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 9 || 
                ((!s.StartsWith("28") && !s.StartsWith("50")) || TudoIgual(s)))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        private static bool MG(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 13 || TudoIgual(s))
            {
                return false;
            }

            int[] pesoA = new int[] { 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 2 };
            int somaA = 0;

            for (int i = 0; i < s.Length - 2; i++)
            {
                // Two-digit products are reduced to the sum of their digits, so 7 × 2 = 14 adds 1
                // + 4 = 5.
                int aux = (s[i] - 48) * pesoA[i];

                if (aux > 9)
                {
                    somaA += (aux / 10) + (aux % 10);
                }
                else
                {
                    somaA += aux;
                }
            }

            // This is the distance from somaA up to the next multiple of ten. A sum of 23 gives 30
            // − 23 = 7, while 30 gives 40 − 30 = 10, which is mapped to 0.
            int digitoA = ((somaA / 10) + 1) * 10 - somaA;
            if (digitoA == 10)
            {
                digitoA = 0;
            }

            if (digitoA != s[11] - 48)
            {
                return false;
            }

            // The second digit uses plain mod 11 over all twelve preceding digits, including the
            // first check digit, with weights as high as 11.
            int[] pesoB = new int[] { 3, 2, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int somaB = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                somaB += ((s[i] - 48) * pesoB[i]);
            }

            int digitoB = 11 - somaB % 11;
            if (digitoB > 9)
            {
                digitoB = 0;
            }

            return (digitoB == s[12] - 48);
        }

        /// <summary>
        /// Nine digits with prefix 15 or 75 through 79.
        /// </summary>
        private static bool PA(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 9 || 
                ((!s.StartsWith("15") && !s.StartsWith("75") && !s.StartsWith("76") && !s.StartsWith("77") && !s.StartsWith("78") && !s.StartsWith("79")) || TudoIgual(s)))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Nine digits. The 16 prefix is required only with the flag off, since &amp;&amp; binds
        /// tighter than || in this condition.
        /// </summary>
        private static bool PB(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 9 || 
                (!ManterCompatibilidadeDllInscE32 && !s.StartsWith("16") || TudoIgual(s)))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        private static bool PE(string s)
        {
            if (!ApenasNumeros(s))
            {
                return false;
            }
            // The nine-digit form carries two check digits: digit 7 comes from the first seven
            // digits, and digit 8 from the first eight, including digit 7.
            if (s.Length == 9)
            {
                if (TudoIgual(s))
                {
                    return false;
                }

                int[] pesoA = new int[] { 8, 7, 6, 5, 4, 3, 2 };
                int somaA = 0;

                for (int i = 0; i < s.Length - 2; i++)
                {
                    somaA += ((s[i] - 48) * pesoA[i]);
                }

                int digitoA = 11 - somaA % 11;
                if (digitoA > 9)
                {
                    digitoA = 0;
                }

                if (digitoA != s[7] - 48)
                {
                    return false;
                }

                int[] pesoB = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
                int somaB = 0;

                for (int i = 0; i < s.Length - 1; i++)
                {
                    somaB += ((s[i] - 48) * pesoB[i]);
                }

                int digitoB = 11 - somaB % 11;
                if (digitoB > 9)
                {
                    digitoB = 0;
                }

                return (digitoB == s[8] - 48);
            }
            else if (s.Length == 14)
            {
                // The fourteen-digit form must start with 18 and has one check digit, at index 13.
                if (!s.StartsWith("18") || TudoIgual(s))
                {
                    return false;
                }

                int[] peso = new int[] { 5, 4, 3, 2, 1, 9, 8, 7, 6, 5, 4, 3, 2 };
                int soma = 0;

                for (int i = 0; i < s.Length - 1; i++)
                {
                    soma += ((s[i] - 48) * peso[i]);
                }

                int digito = 11 - soma % 11;
                // Unlike the nine-digit form, results of 10 and 11 become 0 and 1 by subtracting
                // 10.
                if (digito > 9)
                {
                    digito -= 10;
                }

                return (digito == s[13] - 48);
            }

            return false;
        }

        /// <summary>
        /// Nine digits; the 19 prefix is required only with the flag off.
        /// </summary>
        private static bool PI(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 9 || 
                (!ManterCompatibilidadeDllInscE32 && !s.StartsWith("19") || TudoIgual(s)))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Ten digits. The first check digit sits at index 8 and comes from digits 0 to 7; the
        /// second sits at index 9 and comes from digits 0 to 8.
        /// </summary>
        private static bool PR(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 10 || TudoIgual(s))
            {
                return false;
            }

            int[] pesoA = new int[] { 3, 2, 7, 6, 5, 4, 3, 2 };
            int somaA = 0;

            for (int i = 0; i < s.Length - 2; i++)
            {
                somaA += ((s[i] - 48) * pesoA[i]);
            }

            int digitoA = 11 - somaA % 11;
            if (digitoA > 9)
            {
                digitoA = 0;
            }

            if (digitoA != s[8] - 48)
            {
                return false;
            }

            int[] pesoB = new int[] { 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int somaB = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                somaB += ((s[i] - 48) * pesoB[i]);
            }

            int digitoB = 11 - somaB % 11;
            if (digitoB > 9)
            {
                digitoB = 0;
            }

            return (digitoB == s[9] - 48);
        }

        /// <summary>
        /// Eight digits with weights 2, then 7 down to 2, and the check digit in the last position.
        /// </summary>
        private static bool RJ(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 8 || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 2, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[7] - 48);
        }

        /// <summary>
        /// Nine or ten digits starting with 20. The longer form adds a leading weight of 10. The
        /// check digit is always the last character, computed as (sum × 10) mod 11 as in AL.
        /// </summary>
        private static bool RN(string s)
        {
            if (!ApenasNumeros(s) || 
                (s.Length != 9 && s.Length != 10) || 
                (!s.StartsWith("20") || TudoIgual(s)))
            {
                return false;
            }

            int[] peso;
            if (s.Length == 9)
            {
                peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            }
            else
            {
                peso = new int[] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            }

            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = (soma * 10) % 11;
            if (digito == 10)
            {
                digito = 0;
            }

            return (digito == s[s.Length - 1] - 48);
        }

        private static bool RO(string s)
        {
            if (!ApenasNumeros(s))
            {
                return false;
            }

            if (s.Length == 14)
            {
                if (TudoIgual(s))
                {
                    return false;
                }

                // Thirteen weights cover digits 0 to 12, with the check digit at index 13.
                int[] peso = new int[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
                int soma = 0;

                for (int i = 0; i < s.Length - 1; i++)
                {
                    soma += ((s[i] - 48) * peso[i]);
                }

                int digito = 11 - soma % 11;
                // Here 10 and 11 become 0 and 1, rather than both becoming 0.
                if (digito > 9)
                {
                    digito -= 10;
                }

                return (digito == s[13] - 48);
            }
            else if (s.Length == 9)
            {
                if (TudoIgual(s))
                {
                    return false;
                }

                // The three leading zero weights leave digits 0 to 2 out of the sum, so only
                // digits 3 to 7 count.
                int[] peso = new int[] { 0, 0, 0, 6, 5, 4, 3, 2 };
                int soma = 0;

                for (int i = 0; i < s.Length - 1; i++)
                {
                    soma += ((s[i] - 48) * peso[i]);
                }

                int digito = 11 - soma % 11;
                if (digito > 9)
                {
                    digito -= 10;
                }

                return (digito == s[8] - 48);
            }

            return false;
        }

        private static bool RR(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 9 || 
                (!ManterCompatibilidadeDllInscE32 && !s.StartsWith("24") || TudoIgual(s)))
            {
                return false;
            }

            int[] peso = new int[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            // Mod 9 of the sum with weights 1 to 8. For 24000000, 2×1 + 4×2 = 10 gives 1, so
            // 240000001 passes. The 24 prefix is required only with the flag off.
            int digito = soma % 9;
            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Ten digits. Eight- and nine-character inputs arrive padded to ten by
        /// TratamentosDllInscE32.
        /// </summary>
        private static bool RS(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 10 || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[9] - 48);
        }

        /// <summary>
        /// Nine digits; the 25 and 26 prefixes are checked only with the flag off. Eleven-digit
        /// inputs have their leading zeros stripped beforehand, which yields nine digits only when
        /// exactly two zeros lead.
        /// </summary>
        private static bool SC(string s)
        {
            if (!ApenasNumeros(s) || 
                s.Length != 9 || 
                ((!ManterCompatibilidadeDllInscE32 && !s.StartsWith("25") && !s.StartsWith("26")) || TudoIgual(s)))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        /// <summary>
        /// Nine digits. Ten-digit inputs starting with 1, 5, 8 or 9 have already lost their first
        /// character.
        /// </summary>
        private static bool SE(string s)
        {
            if (!ApenasNumeros(s) || s.Length != 9 || TudoIgual(s))
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[8] - 48);
        }

        private static bool SP(string s)
        {
            bool P = false;
            // A 13-character value starting with P is cut to its 12 following characters and
            // flagged. s[0] is safe to read because Validar never passes an empty string.
            if (s[0] == 'P' && s.Length == 13)
            {
                P = true;
                s = s[1..^0];
            }

            if (!ApenasNumeros(s) || s.Length != 12 || TudoIgual(s))
            {
                return false;
            }

            int[] pesoA = new int[] { 1, 3, 4, 5, 6, 7, 8, 10 };
            int somaA = 0;

            // The bound s.Length − 4 limits the first sum to digits 0 to 7.
            for (int i = 0; i < s.Length - 4; i++)
            {
                somaA += ((s[i] - 48) * pesoA[i]);
            }

            // This uses the remainder itself rather than 11 minus it, and remainder 10 becomes 0.
            int digitoA = somaA % 11;
            if (digitoA == 10)
            {
                digitoA = 0;
            }

            if (digitoA != s[8] - 48)
            {
                return false;
            }
            // The P form is accepted on the first check digit alone.
            if (P)
            {
                return true;
            }
            int[] pesoB = new int[] { 3, 2, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int somaB = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                somaB += ((s[i] - 48) * pesoB[i]);
            }

            int digitoB = somaB % 11;
            if (digitoB == 10)
            {
                digitoB = 0;
            }

            return (digitoB == s[11] - 48);
        }

        private static bool TO(string s)
        {
            if (!ApenasNumeros(s))
            {
                return false;
            }

            if (s.Length == 9)
            {
                // A nine-digit number gets 02 inserted after its first two digits, so 29xxxxxxx
                // becomes 2902xxxxxxx and both forms share the eleven-digit path.
                s = s[0..2] + "02" + s[2..];
            }

            if (s.Length != 11 || 
                (!ManterCompatibilidadeDllInscE32 && !s.StartsWith("29") || TudoIgual(s)))
            {
                return false;
            }

            string aux = s.Substring(2, 2);
            // Digits 2 and 3 must be 01, 02, 03 or 99. The zero weights at those positions keep
            // them out of the sum, so inserting 02 leaves the check digit unchanged.
            if (aux != "01" && aux != "02" && aux != "03" && aux != "99")
            {
                return false;
            }

            int[] peso = new int[] { 9, 8, 0, 0, 7, 6, 5, 4, 3, 2 };
            int soma = 0;

            for (int i = 0; i < s.Length - 1; i++)
            {
                soma += ((s[i] - 48) * peso[i]);
            }

            int digito = 11 - soma % 11;
            if (digito > 9)
            {
                digito = 0;
            }

            return (digito == s[10] - 48);
        }

        /// <summary>
        /// This acts only while the flag is set. It trims whitespace and U+0002 characters from
        /// both ends, then applies one state's padding or trimming. States with empty branches pass
        /// through trimmed only.
        /// </summary>
        private static string TratamentosDllInscE32(string uf, string ie)
        {
            if(!ManterCompatibilidadeDllInscE32)
            {
                return ie;
            }
            // Whitespace is trimmed first, so whitespace lying inside a U+0002 character at either
            // end survives.
            ie = ie.Trim().Trim('\x02');

            if (string.Compare(uf, "AC", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "AL", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "AP", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "AM", ignoreCase: true) == 0)
            {
                // Eight characters get one leading zero. This pads even all-zero values, unlike
                // the CE, MT and PE branches.
                if (ie.Length == 8)
                {
                    ie = ie.PadLeft(9, '0');
                }
            }
            else if (string.Compare(uf, "BA", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "CE", ignoreCase: true) == 0)
            {
                // All-zero values are left unpadded, so they keep their short length and fail the
                // state's length check.
                if (ie.Length < 9 && ie.TrimStart('0').Length > 0)
                {
                    ie = ie.PadLeft(9, '0');
                }
            }
            else if (string.Compare(uf, "DF", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "ES", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "GO", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "MA", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "MT", ignoreCase: true) == 0)
            {
                if (ie.Length < 11 && ie.TrimStart('0').Length > 0)
                {
                    ie = ie.PadLeft(11, '0');
                }
            }
            else if (string.Compare(uf, "MS", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "MG", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "PA", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "PB", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "PE", ignoreCase: true) == 0)
            {
                if (ie.Length < 9 && ie.TrimStart('0').Length > 0)
                {
                    ie = ie.PadLeft(9, '0');
                }
            }
            else if (string.Compare(uf, "PI", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "PR", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "RJ", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "RN", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "RO", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "RR", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "RS", ignoreCase: true) == 0)
            {
                // Eight- or nine-character values are padded to ten; shorter ones are left to fail
                // the RS length check.
                if (ie.Length > 7 && ie.Length < 10)
                {
                    ie = ie.PadLeft(10, '0');
                }
            }
            else if (string.Compare(uf, "SC", ignoreCase: true) == 0)
            {
                // This removes every leading zero, not just enough to reach nine digits.
                if (ie.Length == 11)
                {
                    ie = ie.TrimStart('0');
                }
            }
            else if (string.Compare(uf, "SE", ignoreCase: true) == 0)
            {
                if (ie.Length == 10 && (ie.StartsWith("1") || ie.StartsWith("5") || ie.StartsWith("8") || ie.StartsWith("9")))
                {
                    // Only the first character is dropped, leaving nine.
                    ie = ie[1..];
                }
            }
            else if (string.Compare(uf, "SP", ignoreCase: true) == 0)
            {
            }
            else if (string.Compare(uf, "TO", ignoreCase: true) == 0)
            {
            }

            return ie;
        }
        /// <summary>
        /// Returns true for a value made of one repeated character, such as 111111111, only when
        /// the flag is off. With the flag set, repeated-digit values go through the check-digit
        /// calculation.
        /// </summary>
        private static bool TudoIgual(string s)
        {
            if(ManterCompatibilidadeDllInscE32)
            {
                return false;
            }
            return s.All(c => c == s[0]);
        }
        
        /// <summary>
        /// State routines call this first, before treating each character c as the number c − 48,
        /// since '0' is 48.
        /// </summary>
        private static bool ApenasNumeros(string s)
        {
            return s.SomenteNumeros();
        }
        /// <summary>
        /// Declared true and assigned only here. It is read by Validar, TratamentosDllInscE32,
        /// TudoIgual and the AC, PB, PI, RR, SC and TO prefix tests.
        /// </summary>
        private static readonly bool ManterCompatibilidadeDllInscE32 = true;
    }
}
