using System.Linq;

namespace Enterprise.Utils
{
    /// <summary>
    /// Formata CPF (000.000.000-00) e CNPJ (00.000.000/0000-00) como são gravados no identificador da pessoa.
    /// Aceita o número com ou sem pontuação; quando a quantidade de dígitos não confere, devolve o texto recebido.
    /// </summary>
    public class FormatarCpfCnpj
    {
        public string FormatarCNPJ(string cnpj)
        {
            var digitos = _SomenteDigitos(cnpj);

            if (digitos.Length != 14)
                return cnpj;

            return $"{digitos.Substring(0, 2)}.{digitos.Substring(2, 3)}.{digitos.Substring(5, 3)}/{digitos.Substring(8, 4)}-{digitos.Substring(12, 2)}";
        }

        public string FormatarCPF(string cpf)
        {
            var digitos = _SomenteDigitos(cpf);

            if (digitos.Length != 11)
                return cpf;

            return $"{digitos.Substring(0, 3)}.{digitos.Substring(3, 3)}.{digitos.Substring(6, 3)}-{digitos.Substring(9, 2)}";
        }

        private static string _SomenteDigitos(string texto)
        {
            return new string((texto ?? string.Empty).Where(char.IsDigit).ToArray());
        }
    }
}
