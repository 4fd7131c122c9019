/*
 * Runs the monitor's startup checks in a fixed order and returns either a configuration with an
 * open session or a refusal. It rejects argument errors first. It then reads the ini once to learn
 * whether several monitors are allowed, takes a named mutex slot, and rereads the ini with that
 * slot's index. Local configuration checks, the database readiness check and the session opening
 * follow. Every refusal made after the slot is taken goes through Recusar with the instance, so
 * the slot is freed again.
 */
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Impressao;
using DradeLia.Wpf.Servicos;

namespace DradeLia.Wpf.Infra;

/// <summary>
/// Coordena o início do monitor: argumentos, instância única, muConfigNFe.ini, prontidão da
/// base e UC-06. Os serviços entram pelo construtor para que o fluxo seja validável sem
/// SQL Server, janela ou impressora.
/// </summary>
public sealed class InicializadorDoMonitor
{
    private readonly Argumentos _argumentos;
    private readonly IServicosDoMonitor _servicos;
    private readonly ILogDoMonitor _log;
    private readonly string _prefixoDoMutex;
    /// <summary>
    /// Station name sent in the session request; it defaults to the machine name.
    /// </summary>
    private readonly string _estacao;
    private readonly string _executavel;

    public InicializadorDoMonitor(
        Argumentos argumentos,
        IServicosDoMonitor servicos,
        ILogDoMonitor? log = null,
        string prefixoDoMutex = "Local\\MonitorDeImpressaoDanfe-",
        string? estacao = null,
        string? executavel = null)
    {
        _argumentos = argumentos;
        _servicos = servicos;
        _log = log ?? LogNulo.Instancia;
        _prefixoDoMutex = prefixoDoMutex;
        _estacao = estacao ?? Environment.MachineName;
        _executavel = executavel ?? NomeDaSessao.Montar(VersaoDoAplicativo.Atual);
    }

    public ResultadoDaInicializacao Executar()
    {
        if (_argumentos.Erros.Count > 0)
        {
            var mensagem = string.Join(Environment.NewLine, _argumentos.Erros);
            _log.Erro("Argumentos inválidos: " + mensagem);
            // No slot has been taken yet, so there is nothing to release. The errors are joined
            // one per line.
            return Recusar(new Recusa(mensagem, 2, "argumentos", false));
        }

        // The slot index is still unknown, so index 1 is used here. Only VariosMonitores from this
        // first read is used, to decide how many slots to try.
        ConfiguracaoDoMonitor configuracaoInicial = LeitorMuConfigNfe.Ler(_argumentos.CaminhoDoIni, 1);
        // With VariosMonitores it tries names ending 01 to 10, otherwise only 01. For example, the
        // default prefix with slot 3 gives "Local\MonitorDeImpressaoDanfe-03". A null result means
        // every slot tried was already taken.
        InstanciaUnica? instancia = InstanciaUnica.Adquirir(configuracaoInicial.VariosMonitores, _prefixoDoMutex);
        if (instancia is null)
        {
            Recusa recusa = configuracaoInicial.VariosMonitores
                ? new Recusa("Número máximo de aplicativos do [Monitor - Impressão do DANFE] em execução nesta máquina!", 4, "limite por máquina", true)
                : new Recusa("Já existe uma aplicação em execução para o [Monitor - Impressão do DANFE] nesta máquina!", 4, "instância já aberta", true);
            _log.Aviso("Recusa: " + recusa.Motivo + ".");
            return Recusar(recusa);
        }

        // Rereads the ini with the acquired index. From here on, only this configuration is used,
        // not the first read.
        ConfiguracaoDoMonitor configuracao = LeitorMuConfigNfe.Ler(_argumentos.CaminhoDoIni, instancia.Indice);
        _log.Info($"Configuração lida de '{_argumentos.CaminhoDoIni}' (existe: {configuracao.ArquivoExiste}): "
            + $"filiais [{string.Join(",", configuracao.Filiais)}], vias {configuracao.NumeroDeVias}, "
            + $"vários monitores {configuracao.VariosMonitores}, monitor {instancia.IndiceNN}.");

        // A partir daqui a máquina já tem instância. As recusas devem libertar o mutex.
        Recusa? recusaLocal = null;
        // The checks run in this order. Missing filiais wins. An empty NumOrd range counts only
        // when several monitors are on and the range is valid. An invalid range is refused
        // whatever VariosMonitores says. The messages match E001A to E001C in
        // TraduzirErroDaSessao.
        if (configuracao.Filiais.Count == 0)
            recusaLocal = new Recusa("Filial não configurada no muConfigNFe.ini, diretiva FILIALNFE!", 2, "filial não configurada");
        else if (configuracao.VariosMonitores
            && configuracao.FaixaValida
            && configuracao.DigitosNumOrd.Count == 0)
            recusaLocal = new Recusa("Faixa de NumOrd para Monitores não configurada no arquivo MUConfigNFe.ini, acesso negado!", 2, "faixa não configurada", true);
        else if (!configuracao.FaixaValida)
            recusaLocal = new Recusa("Faixa de NumOrd inválida no arquivo MUConfigNFe.ini: use apenas dígitos de 0 a 9 separados por vírgula, acesso negado!", 2, "faixa inválida");

        if (recusaLocal is not null)
            return Recusar(recusaLocal, instancia);

        // UC-26: o código E0023 conta como base não preparada; outra falha é técnica.
        ResultadoServico<ProntidaoDaBase> prontidao = _servicos.VerificarProntidaoDaBase();
        // E0023 falls through to the next check and is treated as a database that is not ready.
        // Any other failure becomes a technical refusal with code 1.
        if (!prontidao.Sucesso && prontidao.CodigoErro != "E0023")
            return Recusar(FalhaGenerica("Não foi possível verificar a base de dados", prontidao.Mensagem), instancia);

        // This catches E0023, success with a null value, and success with Pronta false or null.
        if (!prontidao.Sucesso || prontidao.Valor?.Pronta != true)
        {
            // Prefers the list of missing items from the result and falls back to the service
            // message.
            string faltando = prontidao.Valor?.Faltando ?? prontidao.Mensagem;
            _log.Aviso("Base não preparada: " + faltando);
            return Recusar(new Recusa(
                "Base de Dados não preparada para utilização do Monitor de Impressão do DANFE.\nSolicitar Scripts de atualização.\nO Aplicativo será encerrado automaticamente.",
                3, "base não preparada"), instancia);
        }

        ResultadoServico<SessaoAberta> sessao = _servicos.AbrirSessao(new PedidoDeSessao(
            configuracao.Filiais, configuracao.VariosMonitores, configuracao.DigitosNumOrd, _estacao, _executavel, configuracao.UsuarioOid));
        if (!sessao.Sucesso || sessao.Valor is null)
            return Recusar(TraduzirErroDaSessao(sessao, configuracao), instancia);
        _log.Info($"Sessão aberta (oid {sessao.Valor.SessaoOid}).");

        // The instance is returned without being disposed, so its mutex slot stays taken after
        // this method returns.
        return new ResultadoDaInicializacao
        {
            Configuracao = configuracao,
            Instancia = instancia,
            SessaoOid = sessao.Valor.SessaoOid,
        };
    }

    /// <summary>Códigos da UC-06 viram as mensagens de recusa da tela de bloqueio.</summary>
    private Recusa TraduzirErroDaSessao(ResultadoServico<SessaoAberta> sessao, ConfiguracaoDoMonitor configuracao)
    {
        _log.Aviso("UC-06 recusou: " + sessao.CodigoErro + " " + sessao.Mensagem);
        // E001A to E001C repeat the local ini checks. E001D is the session limit. E001E uses the
        // API message when it is not blank; otherwise it builds one from the filiais joined with
        // commas. Any other code becomes a technical refusal.
        return sessao.CodigoErro switch
        {
            "E001A" =>
                new Recusa("Filial não configurada no muConfigNFe.ini, diretiva FILIALNFE!", 2, "filial não configurada"),
            "E001B" =>
                new Recusa("Faixa de NumOrd para Monitores não configurada no arquivo MUConfigNFe.ini, acesso negado!", 2, "faixa não configurada", true),
            "E001C" =>
                new Recusa("Faixa de NumOrd inválida no arquivo MUConfigNFe.ini: use apenas dígitos de 0 a 9 separados por vírgula, acesso negado!", 2, "faixa inválida"),
            "E001D" => // máquina/empresa
                new Recusa("Número máximo de aplicativos do [Monitor - Impressão do DANFE] em execução para a empresa!", 4, "limite de sessões", true),
            "E001E" => // filial específica: usa a mensagem da API quando houver
                new Recusa(!string.IsNullOrWhiteSpace(sessao.Mensagem)
                    ? sessao.Mensagem!
                    : Mensagens.ChaveDaFilialEmUso(string.Join(",", configuracao.Filiais)), 4, "chave da filial em uso"),
            _ => FalhaGenerica("Não foi possível abrir a sessão do monitor", sessao.Mensagem),
        };
    }

    /// <summary>
    /// UC-08: impressão por envio direto na fila da impressora (Winspool). Com serviços
    /// falsos devolve o duplo falso, para que o restante do fluxo seja validável sem impressora.
    /// </summary>
    public static IImpressorRawDeDanfe CriarImpressorRaw(bool servicosFalsos, ILogDoMonitor? log = null) =>
        servicosFalsos ? new ImpressorRawDeDanfeFalso() : new ImpressorRawDeDanfe(new ImpressoraRawWinspool(log), log);

    private Recusa FalhaGenerica(string prefixo, string detalhe)
    {
        _log.Erro(prefixo + ": " + detalhe);
        // Code 1 marks technical failures. The other codes used here are 2 for arguments and
        // configuration, 3 for a database that is not ready, and 4 for limits and slots in use.
        return new Recusa(prefixo + ": " + detalhe, 1, "falha técnica");
    }

    private static ResultadoDaInicializacao Recusar(Recusa recusa, InstanciaUnica? instancia = null)
    {
        // Refusals made before a slot is taken pass no instance. After that, disposing releases
        // the mutex so another process can take the slot.
        instancia?.Dispose();
        return new ResultadoDaInicializacao { Recusa = recusa };
    }
}
