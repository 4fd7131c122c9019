/*
 * Static validators and normalizers for CNPJ, CPF, e-mail, Base64, JSON, dates, numeric ranges and
 * ID arrays, plus phone helpers that build on one another. The phone path is: ObterSomenteDigitos
 * extracts the text, NormalizarTelefoneWhatsapp strips leading 55 and 0 prefixes, and
 * ValidarTelefoneWhatsapp requires 10 or 11 digits starting with a listed DDD. Formatting for
 * sending, send validation and comparing two numbers all reuse that path. The class holds no
 * state.
 */
using GalraRo.Core;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Enterprise.Validacoes
{
    public class Validadores
    {

        /// <summary>
        /// Accepts the alphanumeric layout: after trimming, upper-casing and removing dots, dashes
        /// and slashes, twelve characters A–Z or 0–9 plus two numeric check digits. Example:
        /// 11.222.333/0001-81 has base 112223330001, first check digit 8 and second 1, so it
        /// passes.
        /// </summary>
        public static bool ValidarCnpj(string cnpj)
        {
            int _ObterValorCaractere(char caractere)
            {
                // Digits give 0–9 and letters their code minus that of '0', so 'A' gives 17.
                return caractere - '0';
            }

            int _CalcularDigito(string baseCnpj, int[] multiplicadores)
            {
                var soma = 0;

                // The base has 12 characters for the first digit and 13 for the second, matching
                // each weight table's length.
                for (var i = 0; i < baseCnpj.Length; i++)
                {
                    soma += _ObterValorCaractere(baseCnpj[i]) * multiplicadores[i];
                }

                //  A divisão da soma por 11 deve gerar um resto (R);
                //  O cálculo para o primeiro dígito é:
                //      Se R = 0 ou R = 1 então o dígito é 0 - zero
                //      Se R >= 2 então o dígito é igual a 11 - R

                var resto = soma % 11;
                // Example: base 112223330001 sums to 102, remainder 3, digit 8; with that 8
                // appended the sum is 120, remainder 10, digit 1.
                if (resto >= 2)
                {
                    return 11 - resto;
                }

                return 0;
            }

            int[] multiplicadores1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicadores2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            if (string.IsNullOrWhiteSpace(cnpj))
            {
                return false;
            }

            // Converte para maiúsculas e remove espaços em branco
            cnpj = cnpj.Trim().ToUpperInvariant();

            // Remove pontos, traços e barras
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");

            // Checked after separators are removed; any other character, such as an inner space,
            // stays and fails here or in the pattern.
            if (cnpj.Length != 14)
            {
                return false;
            }

            if (!Regex.IsMatch(cnpj, @"^[A-Z0-9]{12}[0-9]{2}$"))
            {
                return false;
            }

            var baseCnpj = cnpj.Substring(0, 12);

            var primeiroDigito = _CalcularDigito(baseCnpj, multiplicadores1);
            var segundoDigito = _CalcularDigito(baseCnpj + primeiroDigito, multiplicadores2);

            // The two computed digits are compared as text with the last two characters.
            return cnpj.EndsWith($"{primeiroDigito}{segundoDigito}");
        }

        /// <summary>
        /// Only dots and dashes are removed; any other separator changes the length or fails the
        /// digit parse.
        /// </summary>
        public static bool ValidarCpf(string cpf)
        {
            // Remove pontos e traços
            string cleanedCpf = cpf.Replace(".", "");
            cleanedCpf = cleanedCpf.Replace("-", "");

            if (cleanedCpf.Length != 11)
            {
                return false;
            }

            bool igual = true;
            // Stops at the first character that differs from the first one. Repeated digits must
            // be rejected here because, for example, 111.111.111-11 satisfies both check digits:
            // the sums 54 and 65 each leave remainder 10, giving 1.
            for (int i = 1; i < 11 && igual; i++)
            {
                if (cleanedCpf[i] != cleanedCpf[0])
                {
                    igual = false;
                }
            }

            if (igual || cleanedCpf == "12345678909") // Se todos os dígitos forem iguais ou um CPF específico, o CPF é considerado inválido
            {
                return false;
            }

            int[] numbers = new int[11];

            for (int i = 0; i < 11; i++)
            {
                // Any non-digit character fails the parse and the CPF.
                if (!int.TryParse(cleanedCpf[i].ToString(), out numbers[i]))
                {
                    return false;
                }
            }

            int sum = 0;
            for (int i = 0; i < 9; i++)
            {
                sum += (10 - i) * numbers[i];
            }

            int residue = sum % 11;

            // Remainder 0 or 1 requires a 0 check digit, otherwise 11 minus the remainder; for
            // example a sum of 299 leaves 2, so the tenth digit must be 9.
            if (residue == 1 || residue == 0)
            {
                if (numbers[9] != 0)
                {
                    return false;
                }
            }
            else if (numbers[9] != (11 - residue))
            {
                return false;
            }

            sum = 0;

            // The second check digit uses weights 11 down to 2 over the first ten digits,
            // including the first check digit.
            for (int i = 0; i < 10; i++)
            {
                sum += (11 - i) * numbers[i];
            }

            residue = sum % 11;

            if (residue == 1 || residue == 0)
            {
                if (numbers[10] != 0)
                {
                    return false;
                }
            }
            else if (numbers[10] != (11 - residue))
            {
                return false;
            }

            return true;
        }


        public static bool ValidarEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            // The part after the first @ is converted to ASCII by DomainMapper; an invalid domain
            // makes IdnMapping throw ArgumentException, a match slower than 200 ms times out, and
            // both give false.
            try
            {
                // Normalize o domínio
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }

            string DomainMapper(Match match)
            {
                // Use IdnMapping class to convert Unicode domain names.
                var idn = new System.Globalization.IdnMapping();


                string domainName = idn.GetAscii(match.Groups[2].Value);

                // Group 1 is the @ and group 2 the rest, so only the domain changes and the local
                // part is kept as written.
                return match.Groups[1].Value + domainName;
            }
        }

        /// <summary>
        /// Checks only the shape: trimmed length a multiple of 4, Base64 characters and at most
        /// three trailing '='; an empty or whitespace-only string returns true.
        /// </summary>
        public static bool IsBase64String(string base64)
        {
            base64 = base64.Trim();

            return base64.Length % 4 == 0 && Regex.IsMatch(base64, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }


        /// <summary>
        /// Expects a bare 10-digit string, DDD plus eight digits; formatting characters make it
        /// fail, so callers pass normalized digits.
        /// </summary>
        public static bool ValidarTelefoneComDDDOitoDigitos(string telefone)
        {
            return telefone.Length == 10 && Regex.IsMatch(telefone, @"^[0-9]+$");
        }

        public static bool ValidarTelefoneComDDDNoveDigitos(string telefone)
        {
            return telefone.Length == 11 && Regex.IsMatch(telefone, @"^[0-9]+$");
        }

        /// <summary>
        /// Blank input returns an empty string without calling the ObterSomenteNumeros extension.
        /// </summary>
        public static string ObterSomenteDigitos(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
            {
                return string.Empty;
            }

            return valor.ObterSomenteNumeros();
        }

        public static string NormalizarTelefoneWhatsapp(string telefone)
        {
            var telefoneNormalizado = ObterSomenteDigitos(telefone);

            if (string.IsNullOrWhiteSpace(telefoneNormalizado))
            {
                return string.Empty;
            }

            // Repeats until neither prefix can be removed, so stacked prefixes go: a value
            // reducing to 055011987654321 loses 0, then 55 and 0 in the next pass, leaving
            // 11987654321.
            var removido = true;
            while (removido)
            {
                removido = false;

                // The length guards keep a complete national number intact: an 11-digit number
                // with DDD 55 is not stripped, nor is a 10-digit number starting with 0.
                if (telefoneNormalizado.StartsWith("55") && telefoneNormalizado.Length > 11)
                {
                    telefoneNormalizado = telefoneNormalizado.Substring(2);
                    removido = true;
                }

                if (telefoneNormalizado.StartsWith("0") && telefoneNormalizado.Length > 10)
                {
                    telefoneNormalizado = telefoneNormalizado.Substring(1);
                    removido = true;
                }
            }

            return telefoneNormalizado;
        }

        public static bool ValidarTelefoneWhatsapp(string telefone)
        {
            var telefoneNormalizado = NormalizarTelefoneWhatsapp(telefone);

            if (!ValidarTelefoneComDDDOitoDigitos(telefoneNormalizado) &&
                !ValidarTelefoneComDDDNoveDigitos(telefoneNormalizado))
            {
                return false;
            }

            // The first two digits are the DDD and must be in the ValidarDDD list.
            if (!int.TryParse(telefoneNormalizado.Substring(0, 2), out var ddd))
            {
                return false;
            }

            return ValidarDDD(ddd);
        }

        /// <summary>
        /// Returns Brazilian numbers as 55 plus DDD and number, other international numbers as +
        /// plus their digits, and anything unrecognized as its bare digits; blank input gives an
        /// empty string.
        /// </summary>
        public static string FormatarTelefoneWhatsappParaEnvio(string telefone)
        {
            var telefoneDigitos = ObterSomenteDigitos(telefone);

            if (string.IsNullOrWhiteSpace(telefoneDigitos))
            {
                return string.Empty;
            }

            if (TelefonePossuiPrefixoInternacionalExplicito(telefone))
            {
                // A leading 00 counts like + and is dropped before the country code is read.
                var telefoneComPrefixoNormalizado = telefoneDigitos.StartsWith("00")
                    ? telefoneDigitos.Substring(2)
                    : telefoneDigitos;

                if (telefoneComPrefixoNormalizado.StartsWith("55"))
                {
                    var telefoneComCodigoPais = telefoneComPrefixoNormalizado.Substring(2);
                    // Example: if the digits are 5511987654321, the remainder 11987654321 is
                    // valid, so the result is 5511987654321 without a +.
                    if (ValidarTelefoneWhatsapp(telefoneComCodigoPais))
                    {
                        return "55" + NormalizarTelefoneWhatsapp(telefoneComCodigoPais);
                    }
                }

                // Another country code, or a 55 whose remainder is not a valid Brazilian number,
                // keeps a leading +.
                return "+" + telefoneComPrefixoNormalizado;
            }

            var telefoneNacional = NormalizarTelefoneWhatsapp(telefoneDigitos);

            if (ValidarTelefoneWhatsapp(telefoneNacional))
            {
                return "55" + telefoneNacional;
            }

            // An invalid national number is returned as digits without 55.
            return telefoneDigitos;
        }

        public static bool ValidarTelefoneWhatsappParaEnvio(string telefone)
        {
            var telefoneParaEnvio = FormatarTelefoneWhatsappParaEnvio(telefone);
            var digitosParaEnvio = ObterSomenteDigitos(telefoneParaEnvio);

            // Six to fifteen digits are accepted, fifteen being the E.164 maximum.
            if (digitosParaEnvio.Length < 6 || digitosParaEnvio.Length > 15)
            {
                return false;
            }

            if (TelefonePossuiPrefixoInternacionalExplicito(telefone))
            {
                // With an explicit prefix only digits with an optional leading + are required, so
                // foreign numbers are not checked against the DDD list.
                return Regex.IsMatch(telefoneParaEnvio, @"^\+?[0-9]+$");
            }

            return ValidarTelefoneWhatsapp(telefone);
        }

        public static bool TelefonePossuiPrefixoInternacionalExplicito(string telefone)
        {
            if (string.IsNullOrWhiteSpace(telefone))
            {
                return false;
            }

            return telefone.TrimStart().StartsWith("+") || ObterSomenteDigitos(telefone).StartsWith("00");
        }

        public static bool TelefonesWhatsappSaoCompativeis(string telefoneA, string telefoneB)
        {
            var (telefoneAValido, dddA, numeroLocalA) = _ObterInfoTelefoneWhatsapp(telefoneA);
            var (telefoneBValido, dddB, numeroLocalB) = _ObterInfoTelefoneWhatsapp(telefoneB);

            if (!telefoneAValido || !telefoneBValido)
            {
                return false;
            }

            // A DDD missing on one side, from an 8- or 9-digit local number, does not block a
            // match.
            if (!string.IsNullOrWhiteSpace(dddA) && !string.IsNullOrWhiteSpace(dddB) && dddA != dddB)
            {
                return false;
            }

            return _NumeroLocalWhatsappCompativel(numeroLocalA, numeroLocalB);
        }
        public static bool ValidarDDD(int ddd)
        {
            // A DDD passes only if it appears in this fixed list; one outside it makes
            // ValidarTelefoneWhatsapp fail.
            var dddValidos = new List<int>
            {
                11, 12, 13, 14, 15, 16, 17, 18, 19, 21, 22, 24, 27, 28, 31, 32, 33, 34,
                35, 37, 38, 41, 42, 43, 44, 45, 46, 47, 48, 49, 51, 53, 54, 55, 61, 62,
                63, 64, 65, 66, 67, 68, 71, 73, 74, 75, 77, 79, 81, 82, 83, 84, 85, 86,
                87, 88, 89, 91, 92, 93, 94, 95, 96, 97, 98, 99
            };


            return dddValidos.Contains(ddd);
        }

        public static bool ValidarJSON(string jsonString)
        {
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                return false;
            }

            jsonString = jsonString.Trim();
            // Only text wrapped in braces or brackets is parsed, so a valid top-level scalar such
            // as 42 returns false.
            if ((jsonString.StartsWith("{") && jsonString.EndsWith("}")) || //For object
                (jsonString.StartsWith("[") && jsonString.EndsWith("]")))
            { //For array
                try
                {
                    // Any parse exception, JSON or other, makes the result false.
                    Newtonsoft.Json.Linq.JToken.Parse(jsonString); // Valida o json
                    return true;
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    return false;
                }
                catch (Exception)
                { //some other exception
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool ValidarPeriodo(DateTime? dataInicial, DateTime? dataFinal, bool obrigatorio = false)
        {
            // Verifica se as datas são obrigatórias
            if (obrigatorio)
            {
                // When required, both dates must be present and later than DateTime.MinValue.
                if (!ValidarDataObrigatoria(dataInicial) || !ValidarDataObrigatoria(dataFinal))
                    return false;
            }

            // Verifica se a data inicial não é maior que a data final
            if (dataInicial.HasValue && dataFinal.HasValue)
            {
                // Equal dates form a valid period; with only one date present and obrigatorio
                // false the method reaches the final true.
                return dataInicial <= dataFinal &&
                    ValidarDataObrigatoria(dataInicial) &&
                    ValidarDataObrigatoria(dataFinal);
            }


            // Se chegou aqui, o período é válido
            return true;
        }

        /// <summary>
        /// default(DateTime) equals DateTime.MinValue, so an unset date counts as missing.
        /// </summary>
        public static bool ValidarDataObrigatoria(DateTime? data)
        {
            // Verifica se a data foi informada
            return data.HasValue && data.Value > DateTime.MinValue;
        }

        /// <summary>
        /// Both bounds are inclusive; if numInicial exceeds numFinal no number passes.
        /// </summary>
        public static bool ValidarIntervalo(int numero, int numInicial, int numFinal)
        {
            // Verifica se o número está dentro do intervalo
            return numero >= numInicial && numero <= numFinal;
        }

        private static (bool telefoneValido, string ddd, string numeroLocal) _ObterInfoTelefoneWhatsapp(string telefone)
        {
            var telefoneNormalizado = NormalizarTelefoneWhatsapp(telefone);

            if (string.IsNullOrWhiteSpace(telefoneNormalizado))
            {
                return (false, string.Empty, string.Empty);
            }

            // A valid number splits into DDD and local part, e.g. 11987654321 into 11 and
            // 987654321.
            if (ValidarTelefoneWhatsapp(telefoneNormalizado))
            {
                return (true, telefoneNormalizado.Substring(0, 2), telefoneNormalizado.Substring(2));
            }

            // An 8- or 9-digit number without DDD is still accepted with an empty DDD, so it can
            // match a number from any area.
            if ((telefoneNormalizado.Length == 8 || telefoneNormalizado.Length == 9) &&
                Regex.IsMatch(telefoneNormalizado, @"^[0-9]+$"))
            {
                return (true, string.Empty, telefoneNormalizado);
            }

            return (false, string.Empty, string.Empty);
        }

        private static bool _NumeroLocalWhatsappCompativel(string numeroLocalA, string numeroLocalB)
        {
            if (numeroLocalA == numeroLocalB)
            {
                return true;
            }

            // An 8-digit number matches a 9-digit one only when the latter is the same number with
            // a leading 9, e.g. 87654321 and 987654321; the return below checks the reverse order.
            if (numeroLocalA.Length == 8 && numeroLocalB.Length == 9 && numeroLocalB.StartsWith("9"))
            {
                return numeroLocalA == numeroLocalB.Substring(1);
            }

            return numeroLocalA.Length == 9 && numeroLocalA.StartsWith("9") &&
                   numeroLocalB.Length == 8 && numeroLocalA.Substring(1) == numeroLocalB;
        }

        /// <summary>
        /// Zero on either side means that bound is unset, e.g. (5, 0) passes while (5, 3) fails.
        /// </summary>
        public static bool ValidarFaixaNumeracao(int numInicial, int numFinal)
        {
            // Se algum dos números for zero, a faixa é considerada válida
            if (numInicial == 0 || numFinal == 0)
            {
                return true;
            }
            return numInicial <= numFinal;
        }

        /// <summary>
        /// A single bad value fails the whole array, e.g. {1, 7} or {3, -1} gives false.
        /// </summary>
        public static bool ValidarOIDs(int[] oids)
        {
            // Array nulo ou vazio é válido; caso contrário, não pode conter 7 nem valores menores ou iguais a zero
            return oids == null || oids.Length == 0 || !oids.Any(x => x == 7 || x <= 0);
        }

        public static bool ValidarIDs(int[] ids)
        {
            // Array nulo ou vazio é válido; caso contrário, não pode conter valores menores ou iguais a zero
            return ids == null || ids.Length == 0 || !ids.Any(x => x <= 0);
        }
    }
}
