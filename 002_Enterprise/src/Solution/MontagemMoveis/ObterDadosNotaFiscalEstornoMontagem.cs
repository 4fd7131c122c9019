/*
 * Fetches invoice data for an assembly order via the shared ObterDadosNotaFiscal use case and
 * reshapes it into a one-row cursor. Executar opens a context and passes the order number and user
 * id, plus new user, address and phone lookups. It then copies Status and Erro and builds the
 * cursor only on success. Any exception in these steps becomes an exception result.
 */
using Newtonsoft.Json;
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using System.Text.Json;
using System;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterDadosNotaFiscalEstornoMontagem
    {
        public ResultadoOperacaoFox Executar(int numeroOrdem, int usuarioOid, bool testeUnitario)
        {
            ResultadoOperacaoFox resultado;

            try
            {
                using (var enterpriseContext = new ObterDBContext().Obter(testeUnitario))
                {
                    var obterDadosNotaFiscal = new Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal();

                    var input = new Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal.Input
                    {
                        NumeroOrdem = numeroOrdem,
                        UsuarioOid = usuarioOid
                    };

                    var output = obterDadosNotaFiscal.Executar(
                        input,
                        enterpriseContext,
                        new Enterprise.UseCases.Usuario.ObterDadosUsuario(),
                        new Enterprise.UseCases.Endereco.ObterEnderecosPessoa(),
                        new Enterprise.UseCases.Comunicacao.ObterTelefonesPessoa()
                    );

                    resultado = new ResultadoOperacaoFox
                    {
                        Status = output.Status,
                        Erro = output.Erro
                    };

                    // On any other status Resultado is never assigned, so callers get only Status
                    // and Erro.
                    if (output.Status == StatusOperacao.SUCESSO)
                    {
                        // Take(1) caps the cursor at one row, and the item p itself is never read
                        // because every column comes from the result header. An order with three
                        // items gives one row, and one with no items gives an empty cursor.
                        resultado.Resultado = CursorFox.ConverterListaParaCursorFox(output.Resultado.Itens.Take(1).Select(
                            p =>
                            {
                                return new CursorDadosNotaFiscal
                                {
                                    NumeroOrdem = output.Resultado.NumeroOrdem,
                                    NotaFiscal = output.Resultado.NumeroNotaFiscal,
                                    Serie = output.Resultado.Serie,
                                    DataEntrega = output.Resultado.Montagem.DataPrevisao?.Date,
                                    HoraEntrega = output.Resultado.Montagem.DataPrevisao?.ToString("HH:mm"),
                                    ResponsavelEntrega = output.Resultado.Montagem.Responsavel
                                };
                            }
                        ));
                    }
                }
            }
            catch (Exception erroException)
            {
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(erroException);
            }

            return resultado;
        }

        private record CursorDadosNotaFiscal
        {
            public int NumeroOrdem { get; set; }

            public string NotaFiscal { get; set; }

            public string Serie { get; set; }

            public DateTime? DataEntrega { get; set; }

            public string HoraEntrega { get; set; }

            public string ResponsavelEntrega { get; set; }
        }
    }
}
