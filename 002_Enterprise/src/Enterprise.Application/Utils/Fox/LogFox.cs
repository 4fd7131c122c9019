using Enterprise.Logging;

namespace Enterprise.Fox
{
    /// <summary>
    /// Log dos casos de uso chamados pelo programa FoxPro. Escreve pelo <see cref="Log"/> comum (módulo "LogFox"),
    /// que, executando como DLL, grava na pasta LOG do diretório do programa FoxPro.
    /// Os métodos devolvem o próprio objeto para permitir encadear chamadas.
    /// </summary>
    public class LogFox : Log
    {
        public LogFox() : base("LogFox")
        {
        }

        public new LogFox Debug(string mensagem)
        {
            base.Debug(mensagem);
            return this;
        }

        public new LogFox Info(string mensagem)
        {
            base.Info(mensagem);
            return this;
        }

        public new LogFox Warn(string mensagem)
        {
            base.Warn(mensagem);
            return this;
        }

        public new LogFox Error(string mensagem)
        {
            base.Error(mensagem);
            return this;
        }
    }
}
