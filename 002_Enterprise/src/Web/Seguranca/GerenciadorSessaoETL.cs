using System.Text.RegularExpressions;

namespace Enterprise.Web.Seguranca;

/// <summary>
/// Controle da sessão de migração de dados (ETL) usada pelo ETLController (registrado como singleton no Startup).
/// Só existe uma sessão ETL por vez no servidor:
/// - IniciarSessao(hash): o aplicativo de migração envia o hash MD5 que ele gera; se não houver outra
///   sessão ativa, é criada uma chave de sessão, devolvida ao aplicativo (header X-ETL-Chave);
/// - IniciarCarga/FinalizarCarga(chave): liga e desliga o modo de carga de dados da sessão;
/// - ValidarAcessoCarga(chave): as rotas de dados só aceitam a chave da sessão com carga ativa;
/// - FinalizarSessao(chave): encerra a sessão e libera o servidor para uma nova;
/// - DescartarSessao(hash): encerra a sessão (e a carga) pelo hash que a abriu, para o caso de a chave ter sido perdida.
/// </summary>
public class GerenciadorSessaoETL
{
    private static readonly Regex _formatoMd5 = new("^[0-9a-fA-F]{32}$", RegexOptions.Compiled);

    private readonly object _lock = new();
    private string _hashSessao;
    private string _chaveSessao;
    private bool _cargaAtiva;
    private DateTime? _inicioSessao;

    public bool SessaoAtiva
    {
        get { lock (_lock) return _chaveSessao is not null; }
    }

    public bool CargaAtiva
    {
        get { lock (_lock) return _chaveSessao is not null && _cargaAtiva; }
    }

    public (bool sucesso, string mensagem) IniciarSessao(string hash)
    {
        if (string.IsNullOrWhiteSpace(hash) || !_formatoMd5.IsMatch(hash.Trim()))
            return (false, "Hash de sessão inválido: informe o hash MD5 gerado pelo aplicativo.");

        lock (_lock)
        {
            if (_chaveSessao is not null)
                return (false, $"Já existe uma sessão ETL ativa desde {_inicioSessao:dd/MM/yyyy HH:mm:ss}. Finalize ou descarte a sessão atual antes de iniciar outra.");

            _hashSessao = hash.Trim().ToLowerInvariant();
            _chaveSessao = Guid.NewGuid().ToString("N");
            _cargaAtiva = false;
            _inicioSessao = DateTime.Now;

            return (true, _chaveSessao);
        }
    }

    public (bool sucesso, string mensagem) IniciarCarga(string chave)
    {
        lock (_lock)
        {
            var (valida, mensagem) = _ValidarChave(chave);
            if (!valida)
                return (false, mensagem);

            if (_cargaAtiva)
                return (false, "A carga de dados já está ativa nesta sessão.");

            _cargaAtiva = true;
            return (true, "Carga de dados iniciada.");
        }
    }

    public (bool sucesso, string mensagem) FinalizarCarga(string chave)
    {
        lock (_lock)
        {
            var (valida, mensagem) = _ValidarChave(chave);
            if (!valida)
                return (false, mensagem);

            if (!_cargaAtiva)
                return (false, "Não há carga de dados ativa nesta sessão.");

            _cargaAtiva = false;
            return (true, "Carga de dados finalizada.");
        }
    }

    public (bool sucesso, string mensagem) FinalizarSessao(string chave)
    {
        lock (_lock)
        {
            var (valida, mensagem) = _ValidarChave(chave);
            if (!valida)
                return (false, mensagem);

            _Limpar();
            return (true, "Sessão ETL finalizada.");
        }
    }

    public (bool sucesso, string mensagem) DescartarSessao(string hash)
    {
        lock (_lock)
        {
            if (_chaveSessao is null)
                return (false, "Não há sessão ETL ativa.");

            if (string.IsNullOrWhiteSpace(hash) || !string.Equals(hash.Trim(), _hashSessao, StringComparison.OrdinalIgnoreCase))
                return (false, "Hash não corresponde ao da sessão ETL ativa.");

            _Limpar();
            return (true, "Sessão ETL descartada.");
        }
    }

    public (bool valido, string mensagem) ValidarAcessoCarga(string chave)
    {
        lock (_lock)
        {
            var (valida, mensagem) = _ValidarChave(chave);
            if (!valida)
                return (false, mensagem);

            if (!_cargaAtiva)
                return (false, "A carga de dados não foi iniciada nesta sessão.");

            return (true, null);
        }
    }

    private (bool valida, string mensagem) _ValidarChave(string chave)
    {
        if (_chaveSessao is null)
            return (false, "Não há sessão ETL ativa.");

        if (string.IsNullOrWhiteSpace(chave))
            return (false, "Chave da sessão ETL não informada (header X-ETL-Chave).");

        if (!string.Equals(chave.Trim(), _chaveSessao, StringComparison.Ordinal))
            return (false, "Chave da sessão ETL inválida.");

        return (true, null);
    }

    private void _Limpar()
    {
        _hashSessao = null;
        _chaveSessao = null;
        _cargaAtiva = false;
        _inicioSessao = null;
    }
}
