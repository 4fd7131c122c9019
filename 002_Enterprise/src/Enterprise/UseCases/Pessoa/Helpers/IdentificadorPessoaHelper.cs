/*
 * Cleans, checks and formats Brazilian CPF and CNPJ identifiers for the person use cases. Masks
 * are handled by removing '.', '-' and '/' for comparisons and length checks, and by rebuilding
 * the standard mask from bare digits. An identifier that is blank or all zeros is treated as not
 * needing validation. Checksum checks are delegated to Validadores. Type checks compare against
 * "PF" and "PJ", and each method settles any other value through its own else branch.
 */
using System;
using System.Text.RegularExpressions;
using Enterprise.Validacoes;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa.Helpers
{
    /// <summary>
    /// Helper responsável por processar e validar identificadores de pessoa (CPF/CNPJ)
    /// </summary>
    public static class IdentificadorPessoaHelper
    {
        /// <summary>
        /// Remove máscara de CPF/CNPJ deixando apenas números
        /// </summary>
        public static string RemoverMascara(string cpfCnpj)
        {
            if (string.IsNullOrWhiteSpace(cpfCnpj))
                return string.Empty;

            // Only these three characters are removed; spaces or other separators stay, e.g.
            // "123.456.789-09" becomes "12345678909".
            return cpfCnpj.Replace(".", "").Replace("-", "").Replace("/", "");
        }

        /// <summary>
        /// Verifica se o CPF/CNPJ precisa de validação
        /// </summary>
        public static bool NecessarioValidar(string cpfCnpj, string tipoPessoa)
        {
            var cpfCnpjLimpo = RemoverMascara(cpfCnpj);
            
            // The blank test runs on the raw input, while the zero comparison below uses the
            // unmasked text.
            if (string.IsNullOrWhiteSpace(cpfCnpj))
                return false;

            // Only "PF" is compared with eleven zeros; "PJ" and any other type are compared with
            // fourteen.
            return tipoPessoa == "PF" 
                ? cpfCnpjLimpo != "00000000000"
                : cpfCnpjLimpo != "00000000000000";
        }

        /// <summary>
        /// Valida se o CPF/CNPJ é válido
        /// </summary>
        public static bool EhValido(string cpfCnpj, string tipoPessoa)
        {
            // Input that does not need validation, blank or all zeros, counts as valid.
            if (!NecessarioValidar(cpfCnpj, tipoPessoa))
                return true;

            var cpfCnpjLimpo = RemoverMascara(cpfCnpj);

            if (tipoPessoa == "PJ")
            {
                // The length is checked on the unmasked digits, but the original masked string is
                // what goes to Validadores.
                return cpfCnpjLimpo.Length == 14 && Validadores.ValidarCnpj(cpfCnpj);
            }
            else
            {
                return cpfCnpjLimpo.Length == 11 && Validadores.ValidarCpf(cpfCnpj);
            }
        }

        /// <summary>
        /// Verifica se o CPF/CNPJ foi alterado
        /// </summary>
        public static bool CpfCnpjFoiAlterado(
            Enterprise.Models.Pessoa pessoaExistente, 
            string dadosNovosCpfCnpj, 
            string tipoPessoa)
        {
            // A null or blank stored identifier becomes an empty string. Because masks are removed
            // on both sides, "123.456.789-09" and "12345678909" count as unchanged.
            var cpfCnpjAtual = RemoverMascara(pessoaExistente.Identificador);
            var cpfCnpjNovo = RemoverMascara(dadosNovosCpfCnpj);

            return cpfCnpjAtual != cpfCnpjNovo;
        }

        /// <summary>
        /// Verifica se pode alterar o CPF/CNPJ (regra de negócio)
        /// </summary>
        public static bool PodeAlterar(
            Enterprise.Models.Pessoa pessoaExistente, 
            EditarPessoaInput dadosNovos, 
            string tipoPessoa)
        {
            // Changing is refused when no new value is sent or when it equals the current one once
            // masks are ignored.
            if (string.IsNullOrWhiteSpace(dadosNovos.CpfCnpj))
                return false;

            var identificadorAtual = RemoverMascara(pessoaExistente.Identificador);
            var identificadorNovo = RemoverMascara(dadosNovos.CpfCnpj);

            if (identificadorAtual == identificadorNovo)
                return false;

            // With a stored identifier, a change is allowed only when Validadores rejects the
            // current one. "PF" checks it as a CPF and any other type as a CNPJ. With no stored
            // identifier, any new value is accepted.
            if (!string.IsNullOrWhiteSpace(pessoaExistente.Identificador))
            {
                return tipoPessoa == "PF" 
                    ? !Validadores.ValidarCpf(pessoaExistente.Identificador)
                    : !Validadores.ValidarCnpj(pessoaExistente.Identificador);
            }

            return true;
        }

        /// <summary>
        /// Verifica se o CPF já está formatado
        /// </summary>
        public static bool _CPFJaFormatado(string cpf)
        {
            // Regex.IsMatch finds the pattern anywhere in the string between word boundaries; a
            // null argument throws ArgumentNullException.
            const string regex = @"\b[0-9]{3}\.[0-9]{3}\.[0-9]{3}-[0-9]{2}\b";
            var regexFormato = new Regex(regex);
            return regexFormato.IsMatch(cpf);
        }

        /// <summary>
        /// Verifica se o CNPJ já está formatado
        /// </summary>
        public static bool _CNPJJaFormatado(string cnpj)
        {
            const string regex = @"\b[0-9]{2}\.[0-9]{3}\.[0-9]{3}/[0-9]{4}-[0-9]{2}\b";
            var regexFormato = new Regex(regex);
            return regexFormato.IsMatch(cnpj);
        }

        /// <summary>
        /// Formata o CPF adicionando máscara
        /// </summary>
        public static string _FormatarCPF(string cpf)
        {
            const string regex = @"\b[0-9]{11}\b";
            var regexFormato = new Regex(regex);

            // The digits must form a run of exactly eleven bounded by word boundaries, otherwise
            // an Exception with the input is thrown.
            if (!regexFormato.IsMatch(cpf))
                throw new Exception("Formato CPF inválido: " + cpf);

            // "12345678909" is split 3-3-3-2 into "123.456.789-09".
            return $"{cpf.Substring(0, 3)}.{cpf.Substring(3, 3)}.{cpf.Substring(6, 3)}-{cpf.Substring(9, 2)}";
        }

        /// <summary>
        /// Formata o CNPJ adicionando máscara
        /// </summary>
        public static string _FormatarCNPJ(string cnpj)
        {
            const string regex = @"\b[0-9]{14}\b";
            var regexFormato = new Regex(regex);

            if (!regexFormato.IsMatch(cnpj))
                throw new Exception("Formato CNPJ inválido: " + cnpj);

            // "11222333000181" is split 2-3-3-4-2 into "11.222.333/0001-81".
            return $"{cnpj.Substring(0, 2)}.{cnpj.Substring(2, 3)}.{cnpj.Substring(5, 3)}/{cnpj.Substring(8, 4)}-{cnpj.Substring(12, 2)}";
        }

        /// <summary>
        /// Obtém o CPF/CNPJ corrigido (formatado se necessário)
        /// </summary>
        public static string ObterIdentificadorCorrigido(string cpfCnpj, string tipoPessoa)
        {
            if (string.IsNullOrWhiteSpace(cpfCnpj))
                return string.Empty;

            var cpfCnpjLimpo = RemoverMascara(cpfCnpj);

            // Input that already carries the full mask is returned unchanged; anything else is
            // reduced to digits and re-masked, so a wrong digit count throws from the formatters.
            if (tipoPessoa == "PJ")
            {
                return _CNPJJaFormatado(cpfCnpj) ? cpfCnpj : _FormatarCNPJ(cpfCnpjLimpo);
            }
            else if (tipoPessoa == "PF")
            {
                return _CPFJaFormatado(cpfCnpj) ? cpfCnpj : _FormatarCPF(cpfCnpjLimpo);
            }

            // A type other than "PJ" or "PF" yields an empty string instead of an error.
            return string.Empty;
        }
    }
}
