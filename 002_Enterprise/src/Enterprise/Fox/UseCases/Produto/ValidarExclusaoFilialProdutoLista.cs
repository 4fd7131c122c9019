/*
 * Checks whether product and branch pairs sent from Fox can be removed, and returns the findings
 * as two Fox cursors. The pairs are converted into InputItem rows and validated by the list use
 * case with a ValidarExclusaoFilialProduto instance. Each returned item is sorted by its
 * ResultadoValidacao: a missing branch configuration or a link to another branch goes to the
 * Resultado cursor. Stock, order, reservation and movement reasons go to the
 * InconsistenciaExclusao cursor with a text description. Items with any other result appear in
 * neither cursor, and on failure only Status and Erro are returned.
 */
using System;
using System.Linq;
using Enterprise.UseCases;
using Enterprise.UseCases.Produto;
using Enterprise.DB;
using Enterprise.Fox.UseCases;
using Enterprise.DB.Utils;


namespace Enterprise.Fox.UseCases.Produto
{
    public class ValidarExclusaoFilialProdutoLista
    {
        /// <summary>
        /// Returned to Fox as ret.Resultado; each property holds one cursor built from a filtered
        /// subset of the validation items.
        /// </summary>
        private record Cursores
        {
            public CursorFox Resultado { get; set; }
            public CursorFox InconsistenciaExclusao { get; set; }
        }


        private record CursorResultado
        {
            public string Codigo { get; set; }
            public string Filial { get; set; }
            /// <summary>
            /// Holds the integer value of the ResultadoValidacao enum, so Fox receives the number,
            /// not the enum name.
            /// </summary>
            public Int32 ResultadoValidacao { get; set; }
        }


        private record CursorInconsistenciaExclusao
        {
            public string Codigo { get; set; }
            public string Filial { get; set; }
            /// <summary>
            /// Same enum integer as in CursorResultado; DescricaoMotivo carries the matching text.
            /// </summary>
            public Int32 Motivo { get; set; }
            public string DescricaoMotivo { get; set; }
        }



        /// <summary>
        /// Takes no user or system identifiers, unlike the save bridges; only the pairs and the
        /// test flag are needed.
        /// </summary>
        public ResultadoOperacaoFox Executar(ref Object itens
                                            , bool testeUnitario)
        {
            ResultadoOperacaoFox ret;


            try
            {
                using (EnterpriseDBContext dbc = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new Enterprise.UseCases.Produto.ValidarExclusaoFilialProdutoLista();

                    var inp = new Enterprise.UseCases.Produto.ValidarExclusaoFilialProdutoLista.Input
                    {
                        Itens = CursorFox.ConverterArrayFoxParaLista<Enterprise.UseCases.Produto.ValidarExclusaoFilialProdutoLista.InputItem>(itens, new[] { "CodigoProduto", "CodigoFilial" }).ToList()
                    };

                    // The list use case receives a ValidarExclusaoFilialProduto instance; its
                    // ResultadoValidacao enum is the value each returned item carries.
                    var res = caso.Executar(inp, dbc, new Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto());

                    ret = new ResultadoOperacaoFox
                    {
                        Status = res.Status,
                        Erro = res.Erro
                    };

                    // Cursors are built only on success; otherwise ret.Resultado stays unset.
                    if (res.Status == StatusOperacao.SUCESSO)
                    {
                        // The two filters use disjoint sets of ResultadoValidacao values, so no
                        // item lands in both cursors. Both queries are lazy and run only when
                        // their projections are enumerated.
                        var inconsistencias = res.Resultado.Itens.Where(p => (p.ResultadoValidacao == Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoSemConfiguracaoFilial)
                                                                            || (p.ResultadoValidacao == Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoRelacionadoAOutraFilial));

                        var inconsistenciasExclusao = res.Resultado.Itens.Where(p => (p.ResultadoValidacao == Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComQuantidadeEmEstoque)
                                                                                    || (p.ResultadoValidacao == Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComQuantidadeEmPedido)
                                                                                    || (p.ResultadoValidacao == Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComQuantidadeEmReserva)
                                                                                    || (p.ResultadoValidacao == Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComMovimentacao));

                        // For example, an item whose result is ProdutoComQuantidadeEmEstoque
                        // becomes one InconsistenciaExclusao row with Motivo set to that enum's
                        // integer and DescricaoMotivo "Produto com quantidade em estoque", and it
                        // is absent from Resultado. The switch arms match exactly the four values
                        // the second filter lets through.
                        ret.Resultado = new Cursores
                        {
                            Resultado = CursorFox.ConverterListaParaCursorFox(inconsistencias.Select(p => new CursorResultado
                            {
                                Codigo = p.CodigoProduto,
                                Filial = p.CodigoFilial,
                                ResultadoValidacao = (int)p.ResultadoValidacao
                            })),
                            InconsistenciaExclusao = CursorFox.ConverterListaParaCursorFox(inconsistenciasExclusao.Select(p => new CursorInconsistenciaExclusao
                            {
                                Codigo = p.CodigoProduto,
                                Filial = p.CodigoFilial,
                                Motivo = (int)p.ResultadoValidacao,
                                DescricaoMotivo = p.ResultadoValidacao switch
                                {
                                    Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComMovimentacao => "Produto com movimentação",
                                    Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComQuantidadeEmEstoque => "Produto com quantidade em estoque",
                                    Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComQuantidadeEmPedido => "Produto com quantidade em pedido",
                                    Enterprise.UseCases.Produto.ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoComQuantidadeEmReserva => "Produto com quantidade em reserva"
                                }
                            }))
                        };
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from conversion, validation or cursor building all end here,
                // replacing any partial result.
                ret = ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }

            // Fox always receives a ResultadoOperacaoFox: a success with cursors, a failure
            // status, or an exception result.
            return ret;
        }
    }
}
