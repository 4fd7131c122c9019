/*
 * Returns the event history recorded for one order number, optionally narrowed to a single event,
 * as a list sorted by processing time. Executar checks the input first and touches the database
 * only when it passes, then runs one query joining history rows to users, events and categories.
 * Both the success and failure outcomes, including any thrown exception, are returned wrapped in
 * ResultadoOperacao rather than thrown.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Enterprise.UseCases.EventoNFe
{
    public class ObterHistoricoEventoNFe : IObterHistoricoEventoNFe
    {
        public record Input
        {
            public int NumeroOrdem { get; set; }
            public int? EventoId { get; set; }
        }

        public record Output
        {
            public List<OutputItem> Historico { get; set; }
        }

        public record OutputItem
        {
            public string DescricaoEvento { get; set; }
            public OperacaoEventoNFe? Operacao { get; set; }
            public string Historico { get; set; }
            public DateTime? DataHoraProcessamento { get; set; }
            public string Usuario { get; set; }
            public int UsuarioOid { get; set; }
            public string CodigoStatus { get; set; }
            public string CodigoMensagemInconsistencia { get; set; }
            public int? EventoId { get; set; }
            public TipoEventoNotaFiscalEletronica? EventoOid { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Invalid input returns a failure before any query is built.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                // Exceptions from validation or from running the query are turned into a failed
                // result here instead of reaching the caller.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // The null check is added before the check that reads NumeroOrdem; for example,
            // NumeroOrdem 0 produces the second message.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.NumeroOrdem > 0, "Número de ordem deve ser maior que zero.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message fills the %mensagem placeholder in the text looked up for
                // code E000A.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem,
                    })
                };
                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Users are an inner join, so a history row whose UsuarioOid matches no user is
            // dropped. Events and categories are left joins, so rows without them stay with null
            // Evento or Categoria. The category is found by casting the event's EventoOid to int
            // and matching it to Categorias.Oid.
            var query = (from a in dbContext.HistoricosEventoNotaFiscalEletronica
                         join b in dbContext.Usuarios on a.UsuarioOid equals b.Oid
                         join e in dbContext.EventosNotaFiscalEletronica on
                            a.IdEventoNotaFiscalEletronica equals e.Id into eventos
                         from evento in eventos.DefaultIfEmpty()
                         join c in dbContext.Categorias on (int)evento.EventoOid equals c.Oid into categorias
                         from categoria in categorias.DefaultIfEmpty()
                         where a.NumeroOrdem == input.NumeroOrdem
                         select new { HistoricoEvento = a, Usuario = b, Evento = evento, Categoria = categoria });

            // Because this compares the joined event's Id, rows that have no event are excluded
            // whenever EventoId is supplied.
            if (input.EventoId.HasValue)
                query = query.Where(p => p.Evento.Id == input.EventoId.Value);

            // TrimEnd removes trailing padding from the text columns. Projection and ascending
            // sort run together when ToList executes the query, so the earliest processing time
            // comes first.
            var resultado = query
                .Select(p => new OutputItem
                {
                    DescricaoEvento = p.Categoria.Nome.TrimEnd(),
                    Operacao = p.HistoricoEvento.Operacao,
                    Historico = p.HistoricoEvento.Historico.TrimEnd(),
                    DataHoraProcessamento = p.HistoricoEvento.DataHoraProcessamento,
                    Usuario = p.Usuario.Nome.TrimEnd(),
                    UsuarioOid = p.Usuario.Oid,
                    CodigoStatus = p.HistoricoEvento.CodigoStatus.TrimEnd(),
                    CodigoMensagemInconsistencia = p.HistoricoEvento.CodigoMensagemInconsistencia.TrimEnd(),
                    EventoId = p.Evento.Id,
                    EventoOid = p.Evento.EventoOid
                })
                .OrderBy(p => p.DataHoraProcessamento)
                .ToList();

            // When nothing matches, Historico is an empty list from ToList, not null.
            return new Output
            {
                Historico = resultado
            };
        }
    }
}
