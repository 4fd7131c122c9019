using System;
using Enterprise.Logging;
using Enterprise.Utils;

namespace Enterprise.Fox
{
    /// <summary>
    /// Resultado devolvido aos casos de uso chamados pelo programa FoxPro (COM). Resultado é um objeto
    /// (em geral um <see cref="CursorFox"/>) porque o lado FoxPro não trabalha com tipos genéricos.
    /// </summary>
    public class ResultadoOperacaoFox
    {
        public StatusOperacao Status { get; set; }

        public object Resultado { get; set; }

        public ErroSistema Erro { get; set; }

        /// <summary>
        /// Quantidade de registros do resultado, quando ele é uma lista.
        /// </summary>
        public int Registros { get; set; }

        /// <summary>
        /// Converte uma exceção em resultado de erro (mesma regra de ObterResultadoOperacaoParaExcecao).
        /// </summary>
        public static ResultadoOperacaoFox ObterResultadoExcecao(Exception excecao)
        {
            var resultado = ObterResultadoOperacaoParaExcecao<object>.Obter(excecao);

            return new ResultadoOperacaoFox
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
                Resultado = null
            };
        }
    }
}
