using System.Collections.Generic;
using System.Linq;
using Enterprise.Utils;

namespace Enterprise.UseCases.Produto.Utils
{
    /// <summary>
    /// Obtém o primeiro código de produto livre entre os códigos já cadastrados que começam pelo mesmo caractere.
    /// O código é formado pelo caractere inicial seguido de número com a mesma quantidade de dígitos dos códigos existentes.
    /// </summary>
    public class ObterCodigoProdutoDisponivel
    {
        /// <summary>
        /// Código de erro devolvido quando não há código livre para o caractere inicial.
        /// </summary>
        public const string CodigoErroSemCodigoDisponivel = "E0005";

        /// <param name="inicial">Caractere inicial dos códigos.</param>
        /// <param name="codigos">Códigos já cadastrados que começam por <paramref name="inicial"/>.</param>
        public ResultadoOperacao<string> _(char inicial, string[] codigos)
        {
            var codigosValidos = (codigos ?? new string[0])
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Select(c => c.Trim())
                .Where(c => c.Length > 1 && c[0] == inicial && c.Skip(1).All(char.IsDigit))
                .ToList();

            if (!codigosValidos.Any())
                return _SemCodigoDisponivel(inicial);

            // Quantidade de dígitos usada pelos códigos com o caractere inicial informado
            var digitos = codigosValidos.Max(c => c.Length) - 1;

            if (digitos > 18)
                return _SemCodigoDisponivel(inicial);

            var usados = new HashSet<long>(codigosValidos
                .Where(c => c.Length - 1 == digitos)
                .Select(c => long.Parse(c.Substring(1))));

            long maximo = 1;
            for (var i = 0; i < digitos; i++)
                maximo *= 10;

            for (long numero = 1; numero < maximo; numero++)
            {
                if (!usados.Contains(numero))
                    return ResultadoOperacao<string>.Sucesso(inicial + numero.ToString().PadLeft(digitos, '0'));
            }

            return _SemCodigoDisponivel(inicial);
        }

        private static ResultadoOperacao<string> _SemCodigoDisponivel(char inicial)
        {
            return ResultadoOperacao<string>.Falha(new ErroSistema
            {
                CodigoErro = CodigoErroSemCodigoDisponivel,
                Mensagem = $"Não há código de produto disponível iniciado por [{inicial}]."
            });
        }
    }
}
