using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.Seguranca;

public partial class FazerLoginUsuario
{
    /// <summary>
    /// Antes de abrir uma nova sessão do aplicativo (hoje, o Coletor) na estação, encerra as sessões
    /// desse mesmo aplicativo que ficaram abertas nela, como em RemoverSessaoAplicativo: registra o
    /// término da SessaoAplicativo, expira o token dela e, se não houver outra sessão de aplicativo
    /// aberta na mesma SessaoDeUso, encerra também a SessaoDeUso.
    /// </summary>
    private void _EncerrarSessaoAplicativoMesmoAppEstacao(int oidAplicativo, string estacao, EnterpriseDBContext dbContext)
    {
        var sessoesAbertas = dbContext.SessoesAplicativo
            .Where(sa => sa.Termino == null && sa.OidAplicativo == oidAplicativo && sa.Estacao == estacao)
            .ToList();

        if (sessoesAbertas.Count == 0)
            return;

        var agora = new ObterDataHoraBD().Executar(dbContext);
        var oidsEncerrados = sessoesAbertas.Select(sa => sa.Oid).ToList();

        foreach (var sessaoAplicativo in sessoesAbertas)
        {
            sessaoAplicativo.Termino = agora;
        }

        var tokens = dbContext.TokenUsuario
            .Where(t => oidsEncerrados.Contains(t.SessaoAplicativo))
            .ToList();

        foreach (var token in tokens)
        {
            token.Expiracao = agora.AddDays(-1);
        }

        var oidsSessoesDeUso = sessoesAbertas.Select(sa => sa.SessaoDeUsoOid).Distinct().ToList();
        foreach (var oidSessaoDeUso in oidsSessoesDeUso)
        {
            bool existeOutraSessaoAberta = dbContext.SessoesAplicativo
                .Any(sa => sa.Termino == null && sa.SessaoDeUsoOid == oidSessaoDeUso && !oidsEncerrados.Contains(sa.Oid));

            if (existeOutraSessaoAberta)
                continue;

            var sessaoDeUso = dbContext.SessoesDeUso.FirstOrDefault(s => s.Oid == oidSessaoDeUso && s.Termino == null);
            if (sessaoDeUso is null)
                continue;

            sessaoDeUso.Termino = agora;
            sessaoDeUso.Situacao = SituacaoSessaoDeUsoEnum.NAO_LICENCIADO;
        }

        dbContext.SaveChanges();

        foreach (var oid in oidsEncerrados)
        {
            ValidarToken.InvalidarCacheSessaoAplicativo(oid);
        }
    }
}
