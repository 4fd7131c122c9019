/*
 * Runs the pending-assembly query for a caller that passes loose objects, where missing values
 * arrive as DBNull, and returns the rows as a Fox cursor. Executar turns the arguments into the
 * use case's Input, opens a database context for the call and runs the use case. It copies the
 * outcome's Status and Erro and projects each returned assembly into a flat CursorMontagens row.
 * Any exception along the way, including a failed cast of an argument, is returned as a failure
 * result rather than thrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterMontagensPendentes
    {
        #region ObterMontagensPendentes

        /// <summary>
        /// Flat row shape handed to CursorFox, so each property becomes one field of the returned
        /// cursor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Local")]
        private record CursorMontagens
        {
            public string? CodigoMontadora { get; set; }
            public string? Montadora { get; set; }
            public DateTime DataEntrega { get; set; }
            public int Pedido { get; set; }
            public string? Filial { get; set; }
            public string? NotaFiscal { get; set; }
            public string? Serie { get; set; }
            public int? NumeroOrdemMontagem { get; set; }
            public string? Cliente { get; set; }
            public string? Responsavel { get; set; }
            /// <summary>
            /// Copied as given from the use case's Dias value; nothing is computed here.
            /// </summary>
            public int Dias { get; set; }
            /// <summary>
            /// Holds the assembler code only when montadoraPorPagina is true and is an empty string
            /// otherwise, so a caller can group rows by it.
            /// </summary>
            public string? CodigoMontadora2 { get; set; }
        }

        /// <summary>
        /// codigoFilial must be a string or DBNull, and dataInicial and dataFinal must be DateTime
        /// or DBNull, or the cast throws and the catch below handles it.
        /// </summary>
        public ResultadoOperacaoFox Executar(
            object? codigoFilial,
            object? dataInicial,
            object? dataFinal,
            ref object? montadoras,
            bool montadoraPorPagina,
            bool testeUnitario)
        {
            ResultadoOperacaoFox result;

            try
            {
                // The context is disposed when the try block ends, after the cursor has been
                // built.
                using var dbContext = new ObterDBContext().Obter(testeUnitario);
                var useCase = new Enterprise.UseCases.MontagemMoveis.ObterMontagensPendentes();

                // DBNull becomes null so the use case sees an absent filter, and a missing
                // montadoras array becomes an empty list.
                var input = new Enterprise.UseCases.MontagemMoveis.ObterMontagensPendentes.Input
                {
                    CodigoFilial = codigoFilial is DBNull ? null : (string?)codigoFilial,
                    DataInicial = dataInicial is DBNull ? null : (DateTime?)dataInicial,
                    DataFinal = dataFinal is DBNull ? null : (DateTime?)dataFinal,
                    CodigosMontadoras = CursorFox.ConverterArrayFoxParaLista<string>(montadoras, Array.Empty<string>()).ToList()
                };
                // The database clock provider is passed so that date handling inside the use case
                // uses server time.
                var output = useCase.Executar(
                    input,
                    dbContext,
                    new ObterDataHoraBD());

                result = new ResultadoOperacaoFox
                {
                    Status = output.Status,
                    Erro = output.Erro
                };

                // Resultado is set only on success, so on failure the caller gets just Status and
                // Erro.
                if (output.Status == StatusOperacao.SUCESSO)
                {
                    result.Resultado = CursorFox.ConverterListaParaCursorFox(
                        output.Resultado.Montagens.Select(p =>
                            new CursorMontagens
                            {
                                CodigoMontadora = p.CodigoMontadora,
                                Montadora = p.Montadora,
                                DataEntrega = p.DataEntrega,
                                Pedido = p.NumeroPedido,
                                Filial = p.CodigoFilial,
                                NotaFiscal = p.NumeroNotaFiscal,
                                Serie = p.Serie,
                                NumeroOrdemMontagem = p.NumeroOrdemMontagem,
                                Cliente = p.NomeCliente,
                                Responsavel = p.Responsavel,
                                Dias = p.Dias,
                                CodigoMontadora2 = montadoraPorPagina ? p.CodigoMontadora : string.Empty
                            }));
                }
            }
            catch (Exception ex)
            {
                // Errors from the context, the casts or the use case end up here as a result
                // object.
                result = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return result;
        }

        #endregion
    }
}
