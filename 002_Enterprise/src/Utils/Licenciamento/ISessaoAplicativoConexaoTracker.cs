/*
 * Tracks connection ids per application session oid, along with last-update times.
 * ObterSessoesPossivelmenteZumbis uses a tempoStale span to flag sessions that may be dead.
 */
namespace Enterprise.Utils.Licenciamento;

public interface ISessaoAplicativoConexaoTracker
{
    void AdicionarConexao(int oidSessaoAplicativo, string connectionId);
    void RemoverConexaoPorConnectionId(string connectionId);
    void RemoverSessaoAplicativo(int oidSessaoAplicativo);
    List<int> ObterSessoesPossivelmenteZumbis(TimeSpan tempoStale);
    List<int> ObterTodasSessoes();
    int ObterTotalConexoes(int oidSessaoAplicativo);

    DateTime ObterUltimaAtualizacao(int sessao);
}
