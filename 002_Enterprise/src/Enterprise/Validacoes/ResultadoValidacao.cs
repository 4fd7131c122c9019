/*
 * Outcome of a validation; CodigoErro is filled only when a pipeline predicate step fails.
 */
namespace Enterprise.Validacoes
{
    public class ResultadoValidacao<T> // Struct muito curta não vale
    {
        public bool DadosValidos { get; set; }
        public string Mensagem { get; set; }
        public T Dados { get; set; }
        public string CodigoErro { get; set; }
    }
}
