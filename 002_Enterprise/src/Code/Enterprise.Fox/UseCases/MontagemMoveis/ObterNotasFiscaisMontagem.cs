/*
 * Adapts the assembly invoice query for the Fox layer by building the core input from branch,
 * assembler and situation code and running it on a database context opened in test or normal mode.
 * On success the returned invoices become a Fox cursor of flat rows; otherwise the core status and
 * error pass through, and exceptions become an exception result.
 */
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterNotasFiscaisMontagem
    {
        public ResultadoOperacaoFox Executar(string codigoFilial, string codigoMontadora, int situacao, bool testeUnitario)
        {
            try
            {
                using (var db = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisMontagem();
                    var input = new Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisMontagem.Input
                    {
                        CodigoFilial = codigoFilial,
                        CodigoMontadora = codigoMontadora,
                        Situacao = (Enterprise.UseCases.MontagemMoveis.ObterNotasFiscaisMontagem.Situacao)situacao
                    };
                    var resultado = useCase.Executar(input, db);
                    var resultadoOperacao = new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro
                    };

                    // Resultado is filled only on SUCESSO; on any other status it stays unset and
                    // the caller reads Status and Erro.
                    if (resultado.Status == StatusOperacao.SUCESSO)
                        resultadoOperacao.Resultado = CursorFox.ConverterListaParaCursorFox(resultado.Resultado.NotasFiscais.Select(p => new CursorNotas
                        {
                            NumeroOrdem = p.NumeroOrdem,
                            NotaFiscal = p.NumeroNotaFiscal,
                            Serie = p.SerieNotaFiscal,
                            Cliente = p.NomeCliente,
                            Situacao = p.TipoHistoricoDescricao,
                            DataEntrega = p.DataEntrega,
                            Historico = p.Historico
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
        /// Row shape of the cursor; each invoice maps one to one, with the situation carried as its
        /// history description text.
        /// </summary>
        private record CursorNotas
        {
            public int NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public string Serie { get; set; }
            public string Cliente { get; set; }
            public string Situacao { get; set; }
            public DateTime DataEntrega { get; set; }
            public string Historico { get; set; }
        };
    }
}
