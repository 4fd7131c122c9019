using Enterprise.UseCases.Progresso;

namespace Enterprise.Fox.Base
{
    /// <summary>
    /// Progresso de um processamento demorado iniciado pelo programa FoxPro. O caso de uso roda em outra thread e
    /// informa o andamento por <see cref="IMonitorProgresso"/>; o FoxPro recebe este objeto como resultado imediato e
    /// consulta as propriedades até <see cref="Finalizado"/>, quando lê o <see cref="Resultado"/>.
    /// </summary>
    public class MonitorProgresso : IMonitorProgresso
    {
        private readonly object _trava = new object();

        private int _totalProcessar;
        private int _totalProcessado;
        private string _mensagem;
        private bool _finalizado;
        private ResultadoOperacaoFox _resultado;

        public int TotalProcessar { get { lock (_trava) return _totalProcessar; } }

        public int TotalProcessado { get { lock (_trava) return _totalProcessado; } }

        public string Mensagem { get { lock (_trava) return _mensagem; } }

        public bool Finalizado { get { lock (_trava) return _finalizado; } }

        /// <summary>
        /// Resultado do processamento; nulo enquanto não finalizado.
        /// </summary>
        public ResultadoOperacaoFox Resultado { get { lock (_trava) return _resultado; } }

        /// <summary>
        /// Percentual concluído (0 a 100).
        /// </summary>
        public int Percentual
        {
            get
            {
                lock (_trava)
                {
                    if (_finalizado)
                        return 100;

                    return _totalProcessar <= 0 ? 0 : (int)(_totalProcessado * 100L / _totalProcessar);
                }
            }
        }

        public void Iniciar(int totalProcessar, string mensagem = null)
        {
            lock (_trava)
            {
                _totalProcessar = totalProcessar;
                _totalProcessado = 0;
                _mensagem = mensagem;
            }
        }

        public void ReportarProgresso(int totalProcessado, string mensagem = null)
        {
            lock (_trava)
            {
                _totalProcessado = totalProcessado;
                if (mensagem != null)
                    _mensagem = mensagem;
            }
        }

        public void Finalizar(ResultadoOperacaoFox resultado)
        {
            lock (_trava)
            {
                _resultado = resultado;
                _finalizado = true;
            }
        }
    }
}
