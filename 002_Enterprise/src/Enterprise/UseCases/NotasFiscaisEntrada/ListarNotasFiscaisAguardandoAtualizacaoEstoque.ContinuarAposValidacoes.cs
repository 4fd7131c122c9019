/*
 * Builds one page of incoming invoices (NotasFiscaisEntradas) that still have items whose stock
 * was not updated. It first narrows the notes by integration state, cancellation, dates, branch,
 * conference state and cross-docking. It then joins branch, supplying-branch and person data and
 * projects each note into a NotaFiscal that carries only its pending items. The dbContext is used
 * inside the lambdas as well as at the top level, so lookups of deposits, units, classes and lots
 * become correlated subqueries of the same composed query. The query is ordered by arrival date
 * and handed to GetPaged.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public partial class ListarNotasFiscaisAguardandoAtualizacaoEstoque
    {
        /// <summary>
        /// Composes a single IQueryable in stages, where each optional filter adds another Where,
        /// and returns only the page selected by input.
        /// </summary>
        private PagedResult<NotaFiscal> _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Keeps a note only when IntegracaoEstoque sorts after "0" (so "0" itself is excluded
            // and "1" is kept), DataCancelamento is null, and at least one item has
            // EstoqueAtualizado null or false.
            var query = dbContext.NotasFiscaisEntradas.Where(p => p.IntegracaoEstoque.CompareTo("0") > 0 && p.DataCancelamento == null
            && p.ItensNota.Any(q => q.EstoqueAtualizado == null || q.EstoqueAtualizado == false));

            // The date bounds are inclusive and independent, so giving only DataInicial leaves the
            // range open at the end.
            if (input.DataInicial != null)
                query = query.Where(p => p.DataChegada >= input.DataInicial.Value);

            // Applied after the lower bound; with both dates set the filter becomes DataInicial <=
            // DataChegada <= DataFinal.
            if (input.DataFinal != null)
                query = query.Where(p => p.DataChegada <= input.DataFinal.Value);

            // A blank or whitespace-only CodigoFilial means no branch filter, not a match on blank
            // codes.
            if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
                query = query.Where(p => p.CodigoFilial == input.CodigoFilial);


            // The conference state is the SituacaoNota of the log row with the highest
            // NumeroOperacao for the note's NumeroOrdem. If both input flags are set,
            // AguardandoConferencia wins, and it also requires the note's own
            // AguardandoConferencia flag to be true.
            if (input.AguardandoConferencia)
                query = query.Where(p => p.AguardandoConferencia == true
                    && dbContext.LogsOperacaoEntradaSaida.Where(q => q.NumeroOrdem == (int?)p.NumeroOrdem).OrderByDescending(q => q.NumeroOperacao).Select(q => q.SituacaoNota).FirstOrDefault() == SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFERENCIA_MERCADORIA);
            else if (input.AguardandoConfirmacao)
                query = query.Where(p => dbContext.LogsOperacaoEntradaSaida.Where(q => q.NumeroOrdem == (int?)p.NumeroOrdem).OrderByDescending(q => q.NumeroOperacao).Select(q => q.SituacaoNota).FirstOrDefault() == SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFIRMACAO_DA_ENTRADA);
            else
            {
                // With neither flag set, the latest log situation must be one of these two. A note
                // with no log rows yields null from FirstOrDefault and is therefore excluded.
                string[] situacoes = new string[] { SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFERENCIA_MERCADORIA, SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFIRMACAO_DA_ENTRADA };

                query = query.Where(
                    p => situacoes.Contains(dbContext.LogsOperacaoEntradaSaida.Where(q => q.NumeroOrdem == (int?)p.NumeroOrdem).OrderByDescending(q => q.NumeroOperacao).Select(q => q.SituacaoNota).FirstOrDefault()));
            }

            // Restricts on SaidaCrossDocking only when the flag is set; otherwise cross-docking
            // plays no part.
            if (input.CrossDocking)
                query = query.Where(p => p.ComplementoNotaFiscalEntrada.SaidaCrossDocking > 7);

            // The lookup is memoized on the (UsuarioOid, dbContext) pair. The company Oid it
            // returns selects the parameter that decides which product description is used.
            var dadosUsuario = _ObterDadosUsuarioMemoize.Invoke((input.UsuarioOid, dbContext));
            // When true, an item's description is its trimmed long description, but only if that
            // text is not blank; otherwise it is the trimmed short description.
            var utilizarDescricaoLongaProdutos = _ObterParametroUtilizarDescricaoLongaProdutos(dadosUsuario.OidEmpresa, dbContext);

            // Builds, per purchase-order attendance row, the order's branch and its supplying
            // branch with trailing spaces removed. The cross-docking code is taken from the
            // additive 40917 of the person whose additive 9054 equals the supplying branch, and it
            // is null when no such additive exists.
            var atendimentos = dbContext.AtendePedidosCompra.Select(p => new
            {
                p.NumeroNota,
                p.PedidoFornecedor.CodigoFilial,
                CodigoFilialAbastecimento = p.PedidoFornecedor.FilialAbastecimento.TrimEnd(),
                CodigoDeParaFilialAbastecimento = dbContext.Aditivos
                    .Where(q => q.DadoAdicionalOid == 40917)
                    .Where(q => q.ItemOid == dbContext.Pessoas
                        .Where(r => r.Aditivos.Where(s => s.DadoAdicionalOid == 9054).Where(s => s.ValorTexto == p.PedidoFornecedor.FilialAbastecimento).Any())
                        .Select(s => s.Oid)
                        .First())
                    .Select(q => q.ValorTexto.TrimEnd())
                    .FirstOrDefault()
            });

            // The inner join with Filiais drops notes whose CodigoFilial has no branch. GroupJoin,
            // Take(1) and DefaultIfEmpty act as a left join that keeps at most one attendance row
            // per note, so several matching rows do not duplicate the note, and
            // FilialAbastecimento is null when none match.
            var list = query.Join(
                dbContext.Filiais,
                a => a.CodigoFilial,
                b => b.CodigoFilial,
                (NotaFiscalEntrada, Filial)
                => new { NotaFiscalEntrada, Filial })
                .GroupJoin(
                    atendimentos,
                    a => a.NotaFiscalEntrada.NumeroOrdem,
                    b => b.NumeroNota,
                    (a, b) => new { a.NotaFiscalEntrada, a.Filial, FilialAbastecimento = b.Take(1) })
                .SelectMany(
                    p => p.FilialAbastecimento.DefaultIfEmpty(),
                    (a, b) => new { a.NotaFiscalEntrada, a.Filial, FilialAbastecimento = b });

            // The person joined depends on TPO: notes whose TPO starts with "9" use the branch's
            // Oid, others use OidFornecedor. This is a left join, so the note is kept with a null
            // Pessoa when no person matches.
            var list2 = from p in list
                        join Pessoa in dbContext.Pessoas on p.NotaFiscalEntrada.TPO.StartsWith("9") ? p.Filial.Oid : p.NotaFiscalEntrada.OidFornecedor equals Pessoa.Oid into _Pessoa
                        from Pessoa in _Pessoa.DefaultIfEmpty()
                        select new { p.NotaFiscalEntrada, p.Filial, p.FilialAbastecimento, Pessoa };


            // The same Pessoa fills both the supplier fields and the client fields. Items are
            // filtered with the same pending-stock rule as the top-level query. CodigoDeposito,
            // FilialAbastecimento and the cross-docking code fall back to an empty string.
            // QuantidadeMinimaVenda uses the branch stock VendaMinima when it is above 0 and the
            // product complement's value is at least 0, otherwise the complement's value, and 0
            // when no branch row exists; for example, a branch value of 5 with a complement value
            // of 2 gives 5. Unit Oids are 0 when the unit symbol is blank. Lots include only
            // movements of the same order and item with a quantity above 0.
            var list3 = list2.Select(p => new NotaFiscal()
            {
                Codigo = p.NotaFiscalEntrada.NumeroOrdem,
                OidFilial = p.Filial.Oid,
                Numero = p.NotaFiscalEntrada.NumeroNota,
                Serie = p.NotaFiscalEntrada.Serie,
                Tpo = p.NotaFiscalEntrada.TPO,
                DataChegada = p.NotaFiscalEntrada.DataChegada,
                ValorTotal = p.NotaFiscalEntrada.ValorContabil,
                CnpjCpfFornecedor = p.Pessoa.Identificador,
                RazaoSocialFornecedor = p.Pessoa.RazaoSocial,
                CpfCnpjCliente = p.Pessoa.Identificador,
                NomeCliente = p.Pessoa.Nome,
                ChaveNFe = p.NotaFiscalEntrada.ComplementoNotaFiscalEntrada.ChaveDeAcessoNFe,
                Modelo = p.NotaFiscalEntrada.ModeloNF,
                CodigoDeposito = dbContext.Depositos.Where(q => q.CodigoDeposito == p.NotaFiscalEntrada.CodigoFilialTransferencia).Select(q => q.CodigoDeposito).FirstOrDefault() ?? string.Empty,
                TipoDocumento = "E",
                NumOrdNotaOrigem = p.NotaFiscalEntrada.NumeroOrdem,
                CFOP = p.NotaFiscalEntrada.CFOP,
                FilialAbastecimento = p.FilialAbastecimento.CodigoFilialAbastecimento ?? string.Empty,
                FilialAbastecimentoCodigoCrossDocking = p.FilialAbastecimento.CodigoDeParaFilialAbastecimento ?? string.Empty,
                Itens = p.NotaFiscalEntrada.ItensNota.Where(q => q.EstoqueAtualizado == null || q.EstoqueAtualizado == false).Select(q => new NotaFiscalItem
                {
                    Id = q.Id,
                    Produto = new Produto()
                    {
                        Codigo = q.Produto.Codigo,
                        Referencia = q.Produto.Referencia,
                        Descricao = utilizarDescricaoLongaProdutos && !string.IsNullOrWhiteSpace(q.Produto.Complemento.DescricaoLonga) ? q.Produto.Complemento.DescricaoLonga.Trim() : q.Produto.DescricaoCurta.Trim(),
                        PesoLiquido = q.Produto.PesoUnitario,
                        PesoBruto = q.Produto.Complemento.PesoBruto,
                        Status = q.Produto.Status,
                        CodigoClasse = dbContext.ClassificacoesProdutos.Where(r => r.Classificacao == q.Produto.ClasseProduto).Select(r => r.Classificacao).FirstOrDefault(),
                        QuantidadeMinimaVenda = q.Produto.ItensFiliaisEstoques.Where(r => r.CodigoFilial == q.CodigoFilial).Select(r => r.VendaMinima > 0 && q.Produto.Complemento.VendaMinima >= 0 ? r.VendaMinima : q.Produto.Complemento.VendaMinima).FirstOrDefault() ?? 0,
                        OidUnidade1 = !string.IsNullOrWhiteSpace(q.Produto.Unidade1) ? dbContext.Unidades.Where(r => r.Simbolo == q.Produto.Unidade1).Select(p => p.Oid).FirstOrDefault() : 0,
                        OidUnidade2 = !string.IsNullOrWhiteSpace(q.Produto.Unidade2) ? dbContext.Unidades.Where(r => r.Simbolo == q.Produto.Unidade2).Select(p => p.Oid).FirstOrDefault() : 0,
                        OidUnidade3 = !string.IsNullOrWhiteSpace(q.Produto.Unidade3) ? dbContext.Unidades.Where(r => r.Simbolo == q.Produto.Unidade3).Select(p => p.Oid).FirstOrDefault() : 0,
                        OidUnidade4 = !string.IsNullOrWhiteSpace(q.Produto.Complemento.Unidade4) ? dbContext.Unidades.Where(r => r.Simbolo == q.Produto.Complemento.Unidade4).Select(p => p.Oid).FirstOrDefault() : 0,
                        FatorConversaoUnidade = q.Produto.FatorConversao,
                        FatorConversaoUnidade3 = q.Produto.FatorConversao3,
                        FatorConversaoUnidade4 = q.Produto.Complemento.FatorConversao4,
                        UnidadeMedida1 = q.Produto.Unidade1,
                        UnidadeMedida2 = q.Produto.Unidade2,
                        UnidadeMedida3 = q.Produto.Unidade3,
                        UnidadeMedida4 = q.Produto.Complemento.Unidade4,
                        CodigoFabricante = q.Produto.Complemento.CodigoProdutoNoFabricante,
                        DigitoVerificador = q.Produto.DigitoVerificador,
                        DigitarQuantidadeItensNoCaixa = (int)q.Produto.Complemento.DigitarQuantidadeItensNoCaixa,
                        BloquearDigitacaoCodigoBarrasNoCaixa = q.Produto.Complemento.BoqueiaCodigoBarrasCaixa,
                        ConfereProduto = q.Produto.ConfereProduto,
                        Embalagens = q.Produto.VolumesProdutos.Select(r => new ProdutoEmbalagem()
                        {
                            CodigoDeBarras = r.Identificacao,
                            CodigoProduto = r.CodigoProduto,
                            Quantidade = r.QuantidadeVolume
                        }),
                        OutrasReferencias = q.Produto.Referencias.Select(r => new ProdutoReferencia()
                        {
                            CodigoProduto = r.CodigoProduto,
                            Referencia = r.Referencia,
                            CodigoBarraEAN = r.CodigoDeBarraEAN
                        })
                    },
                    Codigo = q.Item,
                    Quantidade = q.Quantidade,
                    Preco = q.Preco,
                    UnidadeMedida = q.Unidade,
                    Lotes = dbContext.MovimentacoesLotesProdutos.Where(r => r.NumeroOrdem == q.NumeroOrdem && r.Item == q.Item).Where(r => r.Quantidade > 0).Select(r => new NotaFiscalItemLote()
                    {
                        Codigo = r.Id,
                        Quantidade = r.Quantidade.Value,
                        LoteInterno = r.LoteProduto.LoteInterno,
                        Lote = r.LoteProduto.Lote,
                        DescricaoTonalidade = r.LoteProduto.Tonalidade.Nome,
                        DescricaoBitola = r.LoteProduto.Bitola.Nome
                    })
                })
            });

            // Notes are sorted by DataChegada ascending so pages are stable. When the input leaves
            // them null, NumeroPagina defaults to 1 and TamanhoPagina to 20.
            var result = list3.OrderBy(p => p.DataChegada).GetPaged(input.NumeroPagina.GetValueOrDefault(1), input.TamanhoPagina.GetValueOrDefault(20));

            return result;
        }

    }
}
