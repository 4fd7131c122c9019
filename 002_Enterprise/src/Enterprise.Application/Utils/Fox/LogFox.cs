using Enterprise.Logging;

namespace Enterprise.Fox
{
    /// <summary>
    /// Log dos casos de uso chamados pelo programa FoxPro. Escreve pelo <see cref="Log"/> comum (módulo "LogFox"),
    /// que, executando como DLL, grava na pasta LOG do diretório do programa FoxPro.
    /// Error devolve o próprio objeto para permitir encadear chamadas.
    /// </summary>
    public class LogFox : Log
    {
        public LogFox() : base("LogFox")
        {
        }

        public new LogFox Error(string mensagem)
        {
            base.Error(mensagem);
            return this;
        }
    }
}
