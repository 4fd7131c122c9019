/*
 * Returns the Montadoras list from the ObterMontadoras use case as a cursor of Codigo and Nome
 * rows. Executar takes no input beyond the test flag, which it only passes on to ObterDBContext.
 * It copies the use case's Status and Erro and, only on success, maps the list to rows. Any
 * exception becomes an exception result.
 */
using System;
using System.Linq;
using System.Text.Json;
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterMontadoras
    {
        public ResultadoOperacaoFox Executar(bool testeUnitario)
        {
            ResultadoOperacaoFox resultado;

            try
            {
                using (var enterpriseContext = new ObterDBContext().Obter(testeUnitario))
                {
                    var obterMontadoras = new Enterprise.UseCases.MontagemMoveis.ObterMontadoras();

                    var output = obterMontadoras.Executar(
                        enterpriseContext
                    );

                    resultado = new ResultadoOperacaoFox
                    {
                        Status = output.Status,
                        Erro = output.Erro
                    };

                    if (output.Status == StatusOperacao.SUCESSO)
                    {
                        // Each entry gives one row holding its Codigo and Nome, in the use case's
                        // order, and an empty list yields an empty cursor.
                        resultado.Resultado = CursorFox.ConverterListaParaCursorFox(output.Resultado.Montadoras.Select(
                            p =>
                            {
                                return new CursorMontadoras
                                {
                                    Codigo = p.Codigo,
                                    Nome = p.Nome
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

        private record CursorMontadoras
        {
            public string Codigo {get; set;} = default!;

            public string Nome {get; set;} = default!;
        }
    }
}
