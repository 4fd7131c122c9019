/*
 * Converts a Fox array of branch codes plus a month and year into the input of the core
 * VerificarPeriodosAnterioresNaoProcessados use case, and returns its outcome as a
 * ResultadoOperacaoFox. When the use case succeeds, each earlier unprocessed period is projected
 * into a CursorPeriodosNaoProcessados row and the rows are turned into a CursorFox; any exception,
 * including one from converting the array, becomes a ResultadoOperacaoFox.ObterResultadoExcecao
 * result.
 */
using Enterprise.DB;
using Enterprise.Fox.UseCases;
using Enterprise.UseCases.AtivoFixo;
using System.Text.Json.Serialization;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    public class VerificarPeriodosAnterioresNaoProcessados
    {
        public ResultadoOperacaoFox Executar(ref object? filiais, int mes, int ano, bool testeUnitario)
        {
            var resultado = new ResultadoOperacaoFox();

            try
            {
                using (var context = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new  Enterprise.UseCases.AtivoFixo.VerificarPeriodosAnterioresNaoProcessados();

                    // filiais arrives as an untyped Fox array; ConverterArrayFoxParaLista<string>
                    // reads it as strings, and ToList materializes the list before the use case
                    // runs.
                    var input = new Enterprise.UseCases.AtivoFixo.VerificarPeriodosAnterioresNaoProcessados.Input
                    {
                        CodigosFiliais = filiais.ConverterArrayFoxParaLista<string>().ToList(),
                        Mes = mes,
                        Ano = ano
                    };

                    var resultadoOperacao = caso.Executar(input, context);

                    resultado = new ResultadoOperacaoFox
                    {
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro,
                    };

                    // On failure only Status and Erro reach the caller; Resultado stays at its
                    // default.
                    if (resultadoOperacao.Status == ResultadoOperacaoStatus.Sucesso)
                    {
                        resultado.Resultado = resultadoOperacao.Resultado.PeriodosAnterioresNaoProcessados.Select(p => new CursorPeriodosNaoProcessados
                        {
                            Filial = p.CodigoFilial,
                            Nome = p.Nome,
                            Mes = p.Mes,
                            Ano = p.Ano,
                            MesAno = p.MesAno
                        }).ConverterListaParaCursorFox();
                    }
                }
            }
            catch (Exception ex)
            {
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return resultado;
        }

        /// <summary>
        /// Cursor row: fields are copied unchanged from each period, with MesAno passed on as the
        /// use case formats it, and JsonPropertyName fixes the camelCase column keys.
        /// </summary>
        private record CursorPeriodosNaoProcessados
        {
            [JsonPropertyName("filial")]
            public string? Filial { get; set; }

            [JsonPropertyName("nome")]
            public string? Nome { get; set; }

            [JsonPropertyName("mes")]
            public int Mes { get; set; }

            [JsonPropertyName("ano")]
            public int Ano { get; set; }

            [JsonPropertyName("mesAno")]
            public string? MesAno { get; set; }
        }
    }
}
