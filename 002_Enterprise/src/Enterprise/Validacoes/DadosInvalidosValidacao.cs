/*
 * Builds failed ResultadoValidacao values with default Dados and no CodigoErro: one with a fixed
 * message about empty input in the JSON, the other with the caller's message.
 */
namespace Enterprise.Validacoes
{
    public class DadosInvalidosValidacao<T>
    {
        public ResultadoValidacao<T> ObterResutadoInvalidoInputDados()
        {
            return new ResultadoValidacao<T>
            {
                DadosValidos = false,
                Dados = default(T),
                Mensagem = $"Os dados informados não podem ser vazios. Pro favor, verifique se os dados foram informados de maneira correta no JSON."
            };
        }

        public ResultadoValidacao<T> ObterResutadoInvalido(string mensagem)
        {
            return new ResultadoValidacao<T>
            {
                DadosValidos = false,
                Dados = default(T),
                Mensagem = mensagem
            };
        }
    }
}
