using System.Collections.Generic;
using System;
using System.Linq;
using DradeLia.Wpf.Servicos;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// Dono da sessão que o monitor abre no banco, e o único jeito de ela fechar.
    ///
    /// Esta classe guarda o número da sessão e pede o encerramento no máximo UMA vez,
    /// seja qual for o caminho que chegar aqui.
    /// </summary>
    public sealed class SessaoDoMonitor
    {
        private readonly IServicosDoMonitor _servicos;
        private readonly ILogDoMonitor _log;
        /// <summary>
        /// This stays null until Registrar is called, and until then EncerrarUmaVez does nothing.
        /// </summary>
        private long? _oid;
        private bool _encerrada;
        private readonly object _trava = new();
        /// <summary>Quais chaves este processo pode liberar quando sair. Ver <see cref="Registrar"/>.</summary>
        private IReadOnlyList<string> _filiaisParaLiberar = Array.Empty<string>();

        public SessaoDoMonitor(IServicosDoMonitor servicos, ILogDoMonitor? log = null)
        {
            _servicos = servicos;
            _log = log ?? LogNulo.Instancia;
        }

        /// <summary>Há uma sessão registrada que ainda não foi encerrada.</summary>
        public bool Aberta
        {
            get { lock (_trava) return _oid is not null && !_encerrada; }
        }

        /// <summary>
        /// Registra o OID da sessão aberta no banco e as filiais que o encerramento libera.
        /// </summary>
        /// <param name="filiais">As filiais que o encerramento desta sessão libera.</param>
        /// <param name="variosMonitores">
        /// Com vários monitores, o encerramento não libera filial nenhuma.
        /// </param>
        public void Registrar(long oid, IReadOnlyList<string> filiais, bool variosMonitores)
        {
            lock (_trava)
            {
                _oid = oid;
                // ToList takes a copy, so later changes to the caller's list do not alter what is
                // released.
                _filiaisParaLiberar = variosMonitores ? Array.Empty<string>() : filiais.ToList();
                // A new registration clears the flag, so that session can also be closed once.
                _encerrada = false;
            }
        }

        /// <summary>Encerra uma única vez, por qualquer caminho que chegar aqui.</summary>
        public void EncerrarUmaVez()
        {
            long oid;
            IReadOnlyList<string>? filiais;
            lock (_trava)
            {
                if (_oid is null || _encerrada) return;
                // The flag is set inside the lock before the call, so concurrent callers never
                // both send. If the call then fails, it is not retried.
                _encerrada = true;
                oid = _oid.Value;
                filiais = _filiaisParaLiberar;
            }
            // The service is called outside the lock, so a slow database does not hold up Aberta
            // or Registrar.
            try
            {
                var r = _servicos.EncerrarSessao(new PedidoDeEncerramento(oid, filiais));
                _log.Info(r.Sucesso ? "Sessão encerrada." : $"Encerramento da sessão falhou: {r.Mensagem}");
            }
            catch (Exception ex)
            {
                _log.Erro("Falha ao encerrar a sessão.", ex);
            }
        }
    }
}
