/*
 * Runs the points-based assembly query in its detailed form for a caller that passes loose objects
 * with DBNull for missing values, and returns the rows as a Fox cursor. Executar builds the
 * ObterMontagensPorPontuacao Input from branch, date range, assembler list, status filter and user
 * id. It opens a database context and runs the use case with a user-data provider. It copies
 * Status and Erro, and on success flattens each assembly into a CursorMontagens row. Exceptions,
 * such as an argument of the wrong type, come back as a failure result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.UseCases.Usuario;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterMontagensPorPontuacaoAnalitico
    {
        #region ObterMontagensPorPontuacaoAnalitico

        /// <summary>
        /// Row shape given to CursorFox; each property becomes one cursor field, and invoice number
        /// and series are merged into one field.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Local")]
        private record CursorMontagens
        {
            public string? CodigoMontadora { get; set; }
            public string? Montadora { get; set; }
            public string? Produto { get; set; }
            public decimal Quantidade { get; set; }
            /// <summary>
            /// Nullable because the use case may return no score for an item.
            /// </summary>
            public decimal? Pontuacao { get; set; }
            public int Pedido { get; set; }
            /// <summary>
            /// Invoice number and series joined by a slash, for example 123 and series 1 give
            /// "123/1", while a blank or whitespace series gives just "123".
            /// </summary>
            public string? NotaFiscalSerie { get; set; }
            public DateTime DataVenda { get; set; }
            public DateTime? DataMontagem { get; set; }
            public string? Situacao { get; set; }
            public string? Historico { get; set; }
            public string? CodigoMontadora2 { get; set; }
        }

        /// <summary>
        /// situacao must be DBNull or a value that casts to the use case's Situacao enum; any other
        /// type throws and is caught below.
        /// </summary>
        public ResultadoOperacaoFox Executar(
            object? codigoFilial,
            object? dataInicial,
            object? dataFinal,
            ref object? montadoras,
            ref object? situacao,
            bool montadoraPorPagina,
            int usuarioOid,
            bool testeUnitario)
        {
            ResultadoOperacaoFox result;

            try
            {
                using var dbContext = new ObterDBContext().Obter(testeUnitario);
                // The detailed form runs the same ObterMontagensPorPontuacao use case and differs
                // only in how rows are projected here.
                var useCase = new Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao();

                // A null Situacao leaves the status filter unset. UsuarioOid is passed so the use
                // case can fetch that user's data through the provider below.
                var input = new Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Input
                {
                    CodigoFilial = codigoFilial is DBNull ? null : (string?)codigoFilial,
                    DataInicial = dataInicial is DBNull ? null : (DateTime?)dataInicial,
                    DataFinal = dataFinal is DBNull ? null : (DateTime?)dataFinal,
                    CodigosMontadoras = CursorFox.ConverterArrayFoxParaLista<string>(montadoras, Array.Empty<string>()).ToList(),
                    Situacao = situacao is DBNull ? null : (Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Situacao?)situacao,
                    UsuarioOid = usuarioOid
                };
                // ObterDadosUsuario is the provider the use case uses to look up the user named by
                // UsuarioOid.
                var output = useCase.Executar(
                    input,
                    dbContext,
                    new ObterDadosUsuario());

                result = new ResultadoOperacaoFox
                {
                    Status = output.Status,
                    Erro = output.Erro
                };

                // On any status other than SUCESSO, Resultado stays unset and only Status and Erro
                // reach the caller.
                if (output.Status == StatusOperacao.SUCESSO)
                {
                    // Situacao takes the history type's description, not the filter enum.
                    // CodigoMontadora2 repeats the assembler code only when montadoraPorPagina is
                    // true.
                    result.Resultado = CursorFox.ConverterListaParaCursorFox(
                        output.Resultado.Montagens.Select(p =>
                            new CursorMontagens
                            {
                                CodigoMontadora = p.CodigoMontadora,
                                Montadora = p.Montadora,
                                Produto = p.CodigoProdutoOuReferencia,
                                Quantidade = p.Quantidade,
                                Pontuacao = p.Pontuacao,
                                Pedido = p.NumeroPedido,
                                NotaFiscalSerie = $"{p.NumeroNotaFiscal}{(!string.IsNullOrWhiteSpace(p.Serie) ? $"/{p.Serie}" : string.Empty)}",
                                DataVenda = p.DataVenda,
                                DataMontagem = p.DataMontagem,
                                Situacao = p.TipoHistoricoDescricao,
                                Historico = p.Historico,
                                CodigoMontadora2 = montadoraPorPagina ? p.CodigoMontadora : string.Empty
                            }));
                }
            }
            catch (Exception ex)
            {
                // Turns any exception from the context, casts or use case into a result instead of
                // letting it propagate.
                result = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return result;
        }

        #endregion
    }
}
