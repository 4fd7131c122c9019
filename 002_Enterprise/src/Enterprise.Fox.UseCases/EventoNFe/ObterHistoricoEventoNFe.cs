/*
 * Retrieves the processing history of an NF-e order's events for a Fox caller and returns it as a
 * Fox cursor. Executar gets a database context, builds the input for the core history use case
 * from the order number and an optional event id, then runs that use case. It copies the resulting
 * status and error. On success each history entry is flattened into a CursorHistorico row, with
 * the operation given both as a number and as a readable label, and the rows are converted into
 * the cursor. Exceptions anywhere in the process are turned into a result by
 * ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.EventoNFe
{
    public class ObterHistoricoEventoNFe
    {
        public ResultadoOperacaoFox Executar(int numeroOrdem, object eventoId, bool testeUnitario)
        {
            try
            {
                using EnterpriseDBContext context = new ObterDBContext().Obter(testeUnitario);
                var useCase = new Enterprise.UseCases.EventoNFe.ObterHistoricoEventoNFe();

                var input = new Enterprise.UseCases.EventoNFe.ObterHistoricoEventoNFe.Input
                {
                    NumeroOrdem = numeroOrdem,
                    EventoId = eventoId is DBNull ? null : Convert.ToInt32(eventoId)
                };

                var resultado = useCase.Executar(input, context);

                var resultadoOperacaoFox = new ResultadoOperacaoFox
                {
                    Status = resultado.Status,
                    Erro = resultado.Erro
                };

                // The cursor is only attached for SUCESSO. On any other status the caller gets
                // just Status and Erro.
                if (resultado.Status == StatusOperacao.SUCESSO)
                {
                    var cursors = resultado.Resultado.Historico.Select(p => {
                        return new CursorHistorico
                        {
                            Evento = p.DescricaoEvento,
                            Operacao = (int?)p.Operacao,
                            DescricaoOperacao = p.Operacao == OperacaoEventoNFe.Envio ? "Envio" : 
                                                p.Operacao == OperacaoEventoNFe.Cancelamento ? "Cancelamento" :
                                                p.Operacao == OperacaoEventoNFe.Exclusao ? "Exclusão" : "Desconhecida",
                            Historico = p.Historico,
                            Processamento = p.DataHoraProcessamento,
                            Usuario = p.Usuario,
                            CodigoStatus = p.CodigoStatus,
                            CodigoMensagem = p.CodigoMensagemInconsistencia,
                            EventoId = p.EventoId,
                            EventoOid = (int?)p.EventoOid
                        };
                    });

                    // Enumerating the lazy projection happens here, inside the using scope of the
                    // context.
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
        /// Row shape for the history cursor. EventoId and EventoOid are nullable here, unlike in
        /// the event cursor.
        /// </summary>
        private record CursorHistorico
        {
            public string Evento { get; set; }
            public int? Operacao { get; set; }
            public string DescricaoOperacao { get; set; }
            public string Historico { get; set; }
            public DateTime? Processamento { get; set; }
            public string Usuario { get; set; }
            public string CodigoStatus { get; set; }
            public string CodigoMensagem { get; set; }
            public int? EventoId { get; set; }
            public int? EventoOid { get; set; }
        }
    }
}
