/*
 * Reads the history of an assembly order through the shared ObterHistorico use case and turns each
 * entry into a cursor row. Executar opens a database context for the call, runs the use case with
 * the order number, copies Status and Erro into a ResultadoOperacaoFox and builds the cursor only
 * on success. Any exception, including one from opening the context, becomes an exception result.
 */
using System;
using System.Linq;
using System.Text.Json;
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterHistorico
    {
        public ResultadoOperacaoFox Executar(int numeroOrdem, bool testeUnitario)
        {
            ResultadoOperacaoFox resultado;

            try
            {
                using (var enterpriseContext = new ObterDBContext().Obter(testeUnitario))
                {
                    var obterHistorico = new Enterprise.UseCases.MontagemMoveis.ObterHistorico();

                    var input = new Enterprise.UseCases.MontagemMoveis.ObterHistorico.Input
                    {
                        NumeroOrdem = numeroOrdem
                    };

                    var output = obterHistorico.Executar(
                        input,
                        enterpriseContext
                    );

                    resultado = new ResultadoOperacaoFox
                    {
                        Status = output.Status,
                        Erro = output.Erro
                    };

                    // When the status is not SUCESSO, Resultado stays unassigned and
                    // output.Resultado is never touched.
                    if (output.Status == StatusOperacao.SUCESSO)
                    {
                        // Produces one row per history entry, in the order the use case returns
                        // them, so an empty history gives an empty cursor. Several fields are
                        // renamed on the way, e.g. TipoHistoricoDescricao becomes Descricao and
                        // NomeTransportadora becomes Transportadora.
                        resultado.Resultado = CursorFox.ConverterListaParaCursorFox(output.Resultado.Historico.Select(
                            p =>
                            {
                                return new CursorHistorico
                                {
                                    DataHistorico = p.DataHistorico,
                                    Descricao = p.TipoHistoricoDescricao,
                                    Usuario = p.Usuario,
                                    PrevisaoEntrega = p.DataPrevisaoEntrega,
                                    Responsavel = p.ResponsavelEntrega,
                                    Historico = p.Historico,
                                    CodigoTransportadora = p.CodigoTransportadora,
                                    Transportadora = p.NomeTransportadora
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

        /// <summary>
        /// Row shape for the history cursor. The default! initializers only quiet nullable
        /// warnings, since the mapping above sets every property.
        /// </summary>
        private record CursorHistorico
        {
            public Nullable<DateTime> DataHistorico {get; set;}

            public string Descricao {get; set;} = default!;

            public string Usuario {get; set;} = default!;

            public Nullable<DateTime> PrevisaoEntrega {get; set;}

            public string Responsavel {get; set;} = default!;

            public string Historico {get; set;} = default!;

            public string CodigoTransportadora {get; set;} = default!;

            public string Transportadora {get; set;} = default!;
        }
    }
}
