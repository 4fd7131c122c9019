/*
 * Adapts the query of completed assemblies for a Fox caller. Loosely typed arguments become the
 * use case Input, and the use case runs against a database context opened for this call. On
 * success each returned row is copied one to one into a cursor, with no grouping or sorting here.
 * Any exception, including one from opening the context, is turned into the result by
 * ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterMontagensRealizadas
    {
        public ResultadoOperacaoFox Executar(
            object codigoFilial,
            object dataInicial,
            object dataFinal,
            ref object montadoras,
            bool montadoraPorPagina,
            bool testeUnitario
        )
        {
            ResultadoOperacaoFox resposta;
            try
            {
                using EnterpriseDBContext bd = new ObterDBContext().Obter(testeUnitario);

                // The use case is named in full because this class has the same simple name and
                // would otherwise be chosen.
                Enterprise.UseCases.MontagemMoveis.ObterMontagensRealizadas useCase = new();

                // DBNull becomes null. A value of any type other than the target makes the cast
                // throw, and the catch below handles it.
                Enterprise.UseCases.MontagemMoveis.ObterMontagensRealizadas.Input parametros =
                    new()
                    {
                        CodigoFilial = codigoFilial is System.DBNull ? null : (string)codigoFilial,
                        DataInicial = dataInicial is System.DBNull ? null : (System.DateTime?)dataInicial,
                        DataFinal = dataFinal is System.DBNull ? null : (System.DateTime?)dataFinal,
                        CodigosMontadoras = CursorFox.ConverterArrayFoxParaLista<string>(montadoras).ToList()
                    };

                var resultado = useCase.Executar(parametros, bd);

                resposta = new ResultadoOperacaoFox { Status = resultado.Status, Erro = resultado.Erro };

                // On a non-success status Resultado stays unset, and only Status and Erro go back.
                if (resultado.Status == StatusOperacao.SUCESSO)
                {
                    // The projection is deferred and runs only when the sequence is enumerated.
                    // CodigoMontadora2 holds the code only when montadoraPorPagina is true and is
                    // empty otherwise.
                    var montagens = resultado
                        .Resultado.Montagens.Select(p =>
                            new CursorMontagens
                            {
                                CodigoMontadora = p.CodigoMontadora,
                                Montadora = p.Montadora,
                                DataMontagem = p.DataMontagem,
                                NumeroOrdemMontagem = p.NumeroOrdemMontagem,
                                Filial = p.CodigoFilial,
                                NotaFiscal = p.NumeroNotaFiscal,
                                Serie = p.Serie,
                                Cliente = p.NomeCliente,
                                Valor = p.Valor,
                                CodigoMontadora2 = montadoraPorPagina ? p.CodigoMontadora : string.Empty
                            }
                        );

                    resposta.Resultado = CursorFox.ConverterListaParaCursorFox(montagens);
                }
            }
            catch (System.Exception ex)
            {
                resposta = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return resposta;
        }

        /// <summary>
        /// Filial, NotaFiscal and Cliente take CodigoFilial, NumeroNotaFiscal and NomeCliente.
        /// NumeroOrdemMontagem is nullable here, while DataMontagem and Valor are not.
        /// </summary>
        private record CursorMontagens
        {
            public string CodigoMontadora { get; set; }
            public string Montadora { get; set; }
            public System.DateTime DataMontagem { get; set; }
            public int? NumeroOrdemMontagem { get; set; }
            public string Filial { get; set; }
            public string NotaFiscal { get; set; }
            public string Serie { get; set; }
            public string Cliente { get; set; }
            public decimal Valor { get; set; }
            public string CodigoMontadora2 { get; set; }
        }
    }
}
