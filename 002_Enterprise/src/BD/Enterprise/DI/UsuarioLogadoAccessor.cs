/*
 * Lazily asks the provider for the current UsuarioLogado on first access and reuses it afterwards.
 */
using Enterprise.DB;
using Enterprise.Web;
using System;

namespace Enterprise.DI
{
    public class UsuarioLogadoAccessor : IUsuarioLogadoAccessor
    {
        private readonly IServiceProvider _serviceProvider;
        private UsuarioLogado _usuarioLogado;
        private bool _resolvido = false;

        public UsuarioLogadoAccessor(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public UsuarioLogado UsuarioLogado
        {
            get
            {
                // The flag guards the lookup rather than a null check, so a null result is also
                // cached and the provider is queried only once.
                if (!_resolvido)
                {
                    _usuarioLogado = _serviceProvider.GetService(typeof(UsuarioLogado)) as UsuarioLogado;
                    _resolvido = true;
                }
                return _usuarioLogado;
            }
        }
    }
}
