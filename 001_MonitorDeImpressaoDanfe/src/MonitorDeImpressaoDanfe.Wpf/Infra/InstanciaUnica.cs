namespace DradeLia.Wpf.Infra;

/// <summary>
/// Controle de instância única por máquina/indiceNN (matriz RN-16). Sem varios=S usa
/// apenas o indiceNN 01; com varios=S usa 01..10 e a primeira chave liberada vence.
/// </summary>
public sealed class InstanciaUnica : IDisposable
{
    /// <summary>
    /// The "Local\" prefix puts the names in the per-session namespace, so each Windows session has
    /// its own slots.
    /// </summary>
    public const string PrefixoPadrao = @"Local\MonitorDeImpressaoDanfe-";
    public const int MaximoDeMonitores = 10;

    private Mutex? _mutex;
    private readonly string _prefixo;

    private InstanciaUnica(Mutex mutex, int indice, string prefixo)
    {
        _mutex = mutex;
        Indice = indice;
        _prefixo = prefixo;
    }

    /// <summary>1..10.</summary>
    public int Indice { get; }

    /// <summary>Indice com dois dígitos (RN-14..16).</summary>
    public string IndiceNN => Indice.ToString("00");

    /// <summary>
    /// Example: index 3 gives "Local\MonitorDeImpressaoDanfe-03".
    /// </summary>
    public static string NomeDoMutex(int indice, string prefixo = PrefixoPadrao) =>
        prefixo + indice.ToString("00");

    /// <summary>
    /// Adquire a primeira posição livre: apenas 01 sem varios=S, de 01 a 10 com varios=S.
    /// Retorna <c>null</c> quando todas estão ocupadas.
    /// </summary>
    public static InstanciaUnica? Adquirir(bool variosMonitores, string prefixo = PrefixoPadrao)
    {
        // Example: without varios=S only 01 is tried; with it, 01 to 10 in order.
        int ultimo = variosMonitores ? MaximoDeMonitores : 1;
        for (int indice = 1; indice <= ultimo; indice++)
        {
            // The mutex is never waited on. Its name existing is the lock, and it lasts while any
            // handle stays open.
            var mutex = new Mutex(initiallyOwned: false, NomeDoMutex(indice, prefixo), out bool criado);
            if (criado)
                return new InstanciaUnica(mutex, indice, prefixo);

            // Another process owns this name. The handle is closed so this process does not keep
            // that slot alive.
            mutex.Dispose();
        }

        return null;
    }

    // ------------------------------------------------------------------------
    // Pedido entre processos: "abre a janela que já está na bandeja". O evento nomeado é
    // derivado do MESMO mutex (mesmo indiceNN = mesma instância = mesmo canal), para que o
    // segundo processo descubra a quem pedir sem conhecer a janela do outro.
    // ------------------------------------------------------------------------

    public static string NomeDoSinalDeAbertura(int indice, string prefixo = PrefixoPadrao) =>
        NomeDoMutex(indice, prefixo) + "-abrir";

    /// <summary>
    /// Aceita os pedidos enviados por <see cref="PedirParaAbrir"/>. <paramref name="aoPedir"/>
    /// roda em thread do pool: quem constrói a janela deve despachar ao dispatcher da UI.
    /// </summary>
    public void OuvirPedidoDeAbertura(Action aoPedir)
    {
        // A second call does nothing. Only the first callback stays registered.
        if (_sinalDeAbertura is not null)
            return;

        // AutoReset: each Set releases one callback. The name is the mutex name plus "-abrir", for
        // example "...-03-abrir".
        _sinalDeAbertura = new EventWaitHandle(false, EventResetMode.AutoReset, NomeDoSinalDeAbertura(Indice, _prefixo));
        // Infinite timeout, and executeOnlyOnce is false, so it keeps answering every request
        // until Dispose.
        _registroDoSinal = ThreadPool.RegisterWaitForSingleObject(_sinalDeAbertura, (_, _) => aoPedir(), null, -1, false);
    }

    /// <summary>
    /// Pede para a instância de <paramref name="indice"/> abrir a janela. Retorna <c>false</c>
    /// quando essa instância não existe ou não está ouvindo.
    /// </summary>
    public static bool PedirParaAbrir(int indice, string prefixo = PrefixoPadrao)
    {
        try
        {
            using var sinal = EventWaitHandle.OpenExisting(NomeDoSinalDeAbertura(indice, prefixo));
            // Sets the event inside the owner process. This process holds it only for the duration
            // of the call.
            return sinal.Set();
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            // Only "does not exist" maps to false. Other exceptions reach the caller.
            return false;
        }
    }

    private EventWaitHandle? _sinalDeAbertura;
    private RegisteredWaitHandle? _registroDoSinal;

    public void Dispose()
    {
        // The wait is unregistered before its event is closed. The mutex is released last, freeing
        // the slot. Nulling the fields makes repeated Dispose calls do nothing.
        _registroDoSinal?.Unregister(null);
        _registroDoSinal = null;
        _sinalDeAbertura?.Dispose();
        _sinalDeAbertura = null;
        _mutex?.Dispose();
        _mutex = null;
    }
}
