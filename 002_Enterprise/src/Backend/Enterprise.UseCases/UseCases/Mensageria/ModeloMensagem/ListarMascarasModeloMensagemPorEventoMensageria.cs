/*
 * Returns the mask names available for a messaging event identified by its internal name. The
 * database is only used to confirm the event exists; the mask list itself comes from
 * EventoMensageriaUtils.ObterMascarasPorNomeInterno. A blank name and an unknown name produce the
 * same validation error, and exceptions are mapped to an error result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Mensageria.EventoMensageria;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class ListarMascarasModeloMensagemPorEventoMensageria
    {
        public ResultadoOperacao<List<string>> Executar(string nomeInterno, EnterpriseDBContext dbContext)
        {
            try
            {
                return _Listar(nomeInterno, dbContext);
            }
            catch (Exception erro)
            {
                return ObterResultadoOperacaoParaExcecao<List<string>>.Obter(erro);
            }
        }

        private ResultadoOperacao<List<string>> _Listar(string nomeInterno, EnterpriseDBContext dbContext)
        {
            // A blank name is rejected before any query is sent.
            if (string.IsNullOrWhiteSpace(nomeInterno))
            {
                return EventoMensageriaUtils.ErroValidacao<List<string>>($"Nome interno [{nomeInterno}] não encontrado.");
            }

            // Existence is tested with a read-only Any, so no entity is loaded or tracked.
            var existeEventoMensageria = dbContext.EventosMensagerias.AsNoTracking().Any(e => e.NomeInterno == nomeInterno);

            if (!existeEventoMensageria)
            {
                return EventoMensageriaUtils.ErroValidacao<List<string>>($"Nome interno [{nomeInterno}] não encontrado.");
            }

            // Masks are looked up by the name, not read from the event row checked above.
            var mascaras = EventoMensageriaUtils.ObterMascarasPorNomeInterno(nomeInterno);

            return new ResultadoOperacao<List<string>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = mascaras,
                Erro = null
            };
        }
    }
}
