/*
 * Retrieves the events of an NF-e order for a Fox caller and hands them back as a Fox cursor.
 * Executar opens a database context for the duration of the call, runs the core use case with the
 * order number and an optional event id, and copies its status and error. Only on success is each
 * event flattened into a CursorEventos row before conversion. Any exception becomes a
 * ResultadoOperacaoFox built by ObterResultadoExcecao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.EventoNFe
{
    public class ObterEventosNFe
    {
        public ResultadoOperacaoFox Executar(int numeroOrdem, object eventoId, bool testeUnitario)
        {
            try
            {
                using EnterpriseDBContext context = new ObterDBContext().Obter(testeUnitario);
                var useCase = new Enterprise.UseCases.EventoNFe.ObterEventosNFe();

                // A DBNull event id becomes null. Other values go through Convert.ToInt32, so a
                // Fox value of 5.0 gives 5, a plain null gives 0, and a non-numeric string throws
                // into the catch below.
                var input = new Enterprise.UseCases.EventoNFe.ObterEventosNFe.Input
                {
                    NumeroOrdem = numeroOrdem,
                    EventoId = eventoId is DBNull ? null : Convert.ToInt32(eventoId)
                };

                var resultado = useCase.Executar(input, context);

                // Status and Erro are copied whatever the outcome, so a failed call still reports
                // its error.
                var resultadoOperacaoFox = new ResultadoOperacaoFox
                {
                    Status = resultado.Status,
                    Erro = resultado.Erro
                };

                if (resultado.Status == StatusOperacao.SUCESSO)
                {
                    // Select is lazy, so the rows are only built when ConverterListaParaCursorFox
                    // enumerates them, which happens while the context is still open.
                    var cursors = resultado.Resultado.Eventos.Select(p => {
                        return new CursorEventos
                        {
                            Evento = p.Evento,
                            DataEvento = p.DataHoraEvento,
                            DataAutorizacao = p.DataHoraAutorizacao,
                            Protocolo = p.NumeroProtocolo,
                            ValorCBS = p.ValorTotalCBS,
                            ValorIBS = p.ValorTotalIBS,
                            DataCancelamento = p.DataHoraCancelamento,
                            Usuario = p.Usuario,
                            EventoId = p.Id,
                            EventoOid = (int)p.EventoOid,
                            ProtocoloCancelamento = p.NumeroProtocoloCancelamento
                        };
                    });

                    resultadoOperacaoFox.Resultado = CursorFox.ConverterListaParaCursorFox(cursors);
                }

                return resultadoOperacaoFox;
            }
            catch (Exception e)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }
        }

        /// <summary>
        /// Flat row shape whose properties become the columns of the cursor returned to Fox.
        /// </summary>
        private record CursorEventos
        {
            public string Evento { get; set; }
            public DateTime? DataEvento { get; set; }
            public DateTime? DataAutorizacao { get; set; }
            public string Protocolo { get; set; }
            public decimal? ValorCBS { get; set; }
            public decimal? ValorIBS { get; set; }
            public DateTime? DataCancelamento { get; set; }
            public string Usuario { get; set; }
            public int EventoId { get; set; }
            public int EventoOid { get; set; }
            public string ProtocoloCancelamento { get; set; }
        }
    }
}
