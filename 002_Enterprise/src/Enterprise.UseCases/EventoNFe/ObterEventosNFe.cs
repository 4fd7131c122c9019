/*
 * Returns the events stored for one order number, each joined with its category name and, when one
 * is linked, the name of its user, sorted by event time. Executar first checks the input with a
 * validation pipeline and only then runs the query. A failed check becomes an E000A error result,
 * and any exception becomes a failure result through ObterResultadoOperacaoParaExcecao. The caller
 * supplies the database context and keeps ownership of it. An optional event id narrows the list
 * to a single event.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.EventoNFe
{
    public class ObterEventosNFe : IObterEventosNFe
    {
        public record Input
        {
            public int NumeroOrdem { get; set; }

            /// <summary>
            /// Null, zero or negative means no filter by event; only a positive value selects one
            /// event.
            /// </summary>
            public int? EventoId { get; set; }
        }

        public record Output
        {
            public List<OutputItem> Eventos { get; set; }
        }

        public record OutputItem
        {
            public int Id { get; set; }
            /// <summary>
            /// Cast to int and matched against Categorias.Oid in the query, so each value needs a
            /// category row or the event is left out.
            /// </summary>
            public TipoEventoNotaFiscalEletronica EventoOid { get; set; }
            public string Evento { get; set; }
            public DateTime? DataHoraEvento { get; set; }
            public DateTime? DataHoraAutorizacao { get; set; }
            public string NumeroProtocolo { get; set; }
            public decimal? ValorTotalCBS { get; set; }
            public decimal? ValorTotalIBS { get; set; }
            public DateTime? DataHoraCancelamento { get; set; }
            public int? UsuarioOid { get; set; }
            public string Usuario { get; set; }
            public string NumeroProtocoloCancelamento { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {

                // The query runs only after validation passes, so it never sees a null input or a
                // non-positive order number.
                if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception excecao)
            {
                // Exceptions from the query are returned as a failure result instead of being
                // thrown to the caller.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
              .Adicionar(p => p != null, "Dados de entrada inválidos.")
              .Adicionar(p => p.NumeroOrdem > 0, "Número de ordem deve ser maior que zero.")
              .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline message replaces %mensagem in the E000A message text.
                erroSistema = new() { CodigoErro = "E000A", Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultadoValidacao.Mensagem } }) };
                return false;
            }

            erroSistema = null;

            return true;
        }
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {

            // The category join is an inner join, so events with no matching category are dropped.
            // GroupJoin plus SelectMany with DefaultIfEmpty makes the user join a left join, so
            // events with no user, or with a UsuarioOid that matches no user, are kept with a null
            // Usuario.
            var eventos = dbContext.EventosNotaFiscalEletronica
                .Join(dbContext.Categorias, a => (int)a.EventoOid, b => b.Oid,
                    (a, b) => new { EventoNotaFiscalEletronica = a, Categoria = b })
                .GroupJoin(dbContext.Usuarios, a => a.EventoNotaFiscalEletronica.UsuarioOid, b => (int?)b.Oid,
                    (a, b) => new { a.EventoNotaFiscalEletronica, a.Categoria, Usuarios = b })
                .SelectMany(a => a.Usuarios.DefaultIfEmpty(),
                    (a, b) => new { a.EventoNotaFiscalEletronica, a.Categoria, Usuario = b })
                .Where(p => p.EventoNotaFiscalEletronica.NumeroOrdem == input.NumeroOrdem);

            if (input.EventoId.HasValue)
            {
                // For example, EventoId = 0 returns every event of the order, while EventoId = 7
                // returns at most event 7.
                if (input.EventoId.Value > 0)
                {
                    eventos = eventos.Where(p => p.EventoNotaFiscalEletronica.Id == input.EventoId.Value);
                }
            }

            // Trailing spaces are cut from the category and user names. The null check keeps
            // left-joined rows without a user.
            var itens = eventos
                .Select(p => new OutputItem
                {
                    Id = p.EventoNotaFiscalEletronica.Id,
                    EventoOid = p.EventoNotaFiscalEletronica.EventoOid,
                    Evento = p.Categoria.Nome.TrimEnd(),
                    DataHoraEvento = p.EventoNotaFiscalEletronica.DataHoraEvento,
                    DataHoraAutorizacao = p.EventoNotaFiscalEletronica.DataHoraAutorizacao,
                    NumeroProtocolo = p.EventoNotaFiscalEletronica.NumeroProtocoloRetorno,
                    ValorTotalCBS = p.EventoNotaFiscalEletronica.ValorTotalCBS,
                    ValorTotalIBS = p.EventoNotaFiscalEletronica.ValorTotalIBS,
                    DataHoraCancelamento = p.EventoNotaFiscalEletronica.DataHoraCancelamento,
                    UsuarioOid = p.EventoNotaFiscalEletronica.UsuarioOid,
                    Usuario = p.Usuario != null ? p.Usuario.Nome.TrimEnd() : null,
                    NumeroProtocoloCancelamento = p.EventoNotaFiscalEletronica.NumeroProtocoloCancelamento
                })
                .OrderBy(p => p.DataHoraEvento)
                .ToList();

            // When nothing matches, this is still a success with an empty list.
            return new() { Eventos = itens };

        }


    }
}
