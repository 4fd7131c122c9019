/*
 * Thin facade that starts each messaging event handler by creating a new handler instance and
 * passing its dependencies through. These are either an IServiceScopeFactory or factory delegates
 * for the database context, transaction context and user lookup. Each Iniciar call is synchronous,
 * and the Pix a prazo handler's call blocks indefinitely, so callers must run that method on its
 * own thread.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Mensageria.EventHandlers;
using Enterprise.UseCases.Usuario;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Mensageria;

public class IniciarEventHandlers
{
    public void IniciarEventHandlerNotaFiscalVendaEmitida(Func<EnterpriseDBContext> getDbContext)
    {
        new NotaFiscalVendaEmitidaEventHandler().Iniciar(getDbContext);
    }

    public void IniciarEventHandlerEnvioEmail(IServiceScopeFactory scopeFactory)
    {
        new EnvioEmailEventHandler().Iniciar(scopeFactory);
    }

    public void IniciarEventHandlerProcessarAgendamentoIntercompany(Func<EnterpriseDBContext> getDbContext, Func<ITransactionContext> getTransactionContext, Func<IObterDadosUsuarioPorToken> getObterDadosUsuarioPorToken)
    {
        new ProcessarAgendamentoIntercompanyEventHandler().Iniciar(getDbContext, getTransactionContext, getObterDadosUsuarioPorToken);
    }

    public void IniciarCobrancaPixAPrazoEventHandler(IServiceScopeFactory scopeFactory)
    {
        new CobrancaPixAPrazoEventHandler().Iniciar(scopeFactory);
    }
}
