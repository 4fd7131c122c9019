/*
 * Adapts the pending-delivery-forecast invoice query for the Fox layer, where optional filters
 * arrive as Object values and DBNull means no filter. Those values become nullable core inputs,
 * and the query runs on a database context opened in test or normal mode. On success the invoices
 * become a Fox cursor with delivery shown both as a number and as yes/no text; otherwise status
 * and error pass through, and exceptions become an exception result.
 */
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterNotasFiscaisPendentesPrevisaoMontagem
    {
        public ResultadoOperacaoFox Executar(string codigoFilial, Object numeroPedido, Object codigoServico, Object clienteOid, Object dataPrevisaoEntrega, Object numeroNotaFiscal, Object serieNotaFiscal, Object situacaoEntrega, bool testeUnitario)
        {
            try
            {
                using (var db = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisPendentesPrevisaoMontagem();
                    // Each DBNull becomes null and any other value is cast to the target type. A
                    // value boxed as another type, such as a decimal for numeroPedido, throws
                    // InvalidCastException, which the catch turns into an exception result.
                    var input = new Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisPendentesPrevisaoMontagem.Input
                    {
                        CodigoFilial = codigoFilial,
                        NumeroPedido = numeroPedido is DBNull ? null : (int)numeroPedido,
                        CodigoServico = codigoServico is DBNull ? null : (string)codigoServico,
                        ClienteOid = clienteOid is DBNull ? null : (int)clienteOid,
                        DataPrevisaoEntrega = dataPrevisaoEntrega is DBNull ? null : (DateTime)dataPrevisaoEntrega,
                        NumeroNotaFiscal = numeroNotaFiscal is DBNull ? null : (string)numeroNotaFiscal,
                        SerieNotaFiscal = serieNotaFiscal is DBNull ? null : (string)serieNotaFiscal,
                        SituacaoEntrega = situacaoEntrega is DBNull ? null : (Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisPendentesPrevisaoMontagem.SituacaoEntrega)situacaoEntrega
                    };
                    var resultado = useCase.Executar(input, db);
                    var resultadoOperacao = new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro
                    };

                    if (resultado.Status == StatusOperacao.SUCESSO)
                        resultadoOperacao.Resultado = CursorFox.ConverterListaParaCursorFox(resultado.Resultado.NotasFiscais.Select(p => new CursorNotas
                        {
                            NumeroOrdem = p.NumeroOrdem,
                            NotaFiscal = p.NumeroNotaFiscal,
                            Serie = p.SerieNotaFiscal,
                            Pedido = p.NumeroPedido,
                            Cliente = p.NomeCliente,
                            Entregue = (int)p.SituacaoEntrega,
                            EntregueDescricao = p.SituacaoEntrega == Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisPendentesPrevisaoMontagem.SituacaoEntrega.Entregue ? "Sim" : "Não"
                        }));

                    return resultadoOperacao;
                }
            }

            catch (Exception ex)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }

        /// <summary>
        /// One row per invoice returned by the core query, kept in the order the query returns
        /// them.
        /// </summary>
        private record CursorNotas
        {
            public int NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public string Serie { get; set; }
            public int? Pedido { get; set; }
            public string Cliente { get; set; }
            public int Entregue { get; set; }
            public string EntregueDescricao { get; set; }
        };
    }
}
