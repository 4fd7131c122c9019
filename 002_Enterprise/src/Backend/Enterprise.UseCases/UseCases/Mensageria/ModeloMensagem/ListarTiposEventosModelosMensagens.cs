/*
 * Lists every messaging event as id, display name and internal name for clients choosing an event
 * when creating a template. The query is read-only, ordered by Id and projected straight into
 * output objects; an exception becomes an error result rather than propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class ListarTiposEventosModelosMensagens
    {
        public ResultadoOperacao<List<TiposEventosModeloMensagemOutput>> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                return _Listar(dbContext);
            }
            catch (Exception erro)
            {
                return ObterResultadoOperacaoParaExcecao<List<TiposEventosModeloMensagemOutput>>.Obter(erro);
            }
        }

        private ResultadoOperacao<List<TiposEventosModeloMensagemOutput>> _Listar(EnterpriseDBContext dbContext)
        {
            // Ordering by Id keeps the list order stable between calls, and the projection means
            // only the three needed columns are read.
            var tiposEventosModelosMensagens = dbContext.EventosMensagerias
                .AsNoTracking()
                .OrderBy(modelo => modelo.Id)
                .Select(modelo => new TiposEventosModeloMensagemOutput
                {
                    id = modelo.Id,
                    nome = modelo.Nome,
                    nomeInterno = modelo.NomeInterno
                })
                .ToList();

            return new ResultadoOperacao<List<TiposEventosModeloMensagemOutput>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = tiposEventosModelosMensagens,
                Erro = null
            };
        }
    }
}
