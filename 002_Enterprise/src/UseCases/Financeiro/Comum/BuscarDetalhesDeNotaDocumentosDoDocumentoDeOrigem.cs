/*
 * Looks up the line details of a source document for a payables or receivables view by combining
 * its detail rows with the items of a linked fiscal note. Executar wraps _ObterNoBanco in a result
 * object and turns any exception into an error result. _ObterNoBanco picks classification
 * categories from the document type and loads the matching detail rows, limited to the user's
 * authorized branches of the current company. It then loads at most one uncancelled incoming note
 * for payables, or outgoing note for receivables. The branch of the first detail row feeds
 * ObterHierarquiaNumeroTpoSimpleRemessa, and a non-empty result excludes outgoing notes of that
 * TPO. When detail rows exist, the note items fill them in; when none exist, each note item
 * becomes its own output row.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using GalraRo.Core;

namespace Enterprise.UseCases.Financeiro.Comum
{
    /// <summary>
    /// Stateless use case: every call gets its context and user as arguments, so one instance can
    /// be reused across calls.
    /// </summary>
    public class BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigem
    {
        /// <summary>
        /// Entry point. It expects tipo to be DocumentoOrigemPagar or DocumentoOrigemAReceber. Any
        /// other value makes _ObterNoBanco throw, and the catch below turns that into an error
        /// result instead of letting it escape.
        /// </summary>
        public ResultadoOperacao<DetalheDeNotaDocumentoDeOrigemOutput> Executar(int oidDocumentoOrigem, ClassesMasterEn tipo, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            try
            {
                // Resultado and Erro start null. Status is set only in the branches below, so the
                // returned object always carries an explicit status.
                ResultadoOperacao<DetalheDeNotaDocumentoDeOrigemOutput> resultado = new ResultadoOperacao<DetalheDeNotaDocumentoDeOrigemOutput>() { Resultado = null, Erro = null };

                // All database work and output assembly happen here. Failures from the queries or
                // from the user's data surface as exceptions, which reach the catch block.
                DetalheDeNotaDocumentoDeOrigemOutput entidadeOutput = _ObterNoBanco(oidDocumentoOrigem, tipo, usuario, dbContext);

                string verifica = "";
                if (!String.IsNullOrWhiteSpace(verifica))
                {
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000D",
                        Mensagem = verifica
                    };
                }
                else
                {
                    // Success is returned even when no rows or note were found; in that case the
                    // caller gets an output with an empty DetalhesDeNotas list and zero totals.
                    resultado.Resultado = entidadeOutput;
                    resultado.Status = StatusOperacao.SUCESSO;
                }

                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception, including the one thrown for an unsupported tipo, becomes a
                // failed ResultadoOperacao built from the exception and its message.
                return ObterResultadoOperacaoParaExcecao<DetalheDeNotaDocumentoDeOrigemOutput>.Obter(ex, ex.Message);
            }

        }

        /// <summary>
        /// Builds the output in three stages: detail rows, then the linked fiscal note, then
        /// assembly. The assembly follows one of two paths: one output row per detail row, or, when
        /// no detail rows match, one output row per note item. Both paths run extra per-item
        /// queries for descriptions, tax complements and supplier order costs.
        /// </summary>
        public DetalheDeNotaDocumentoDeOrigemOutput _ObterNoBanco(int oidDocumentoOrigem, ClassesMasterEn tipo, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            #region Buscando infos a serem utilizadas durante a consulta
            // The document must carry a classification in one of these categories. The list
            // depends on tipo and is translated into an IN filter in the query below.
            var classificacaoDocumento = new List<int>();
            if (ClassesMasterEn.DocumentoOrigemPagar == tipo)
            {
                classificacaoDocumento.Add(26785); //Compra para fins de resale
                classificacaoDocumento.Add(2472);  //Compra de materiais
            }
            else if (ClassesMasterEn.DocumentoOrigemAReceber == tipo)
            {
                classificacaoDocumento.Add(15933); //Venda resale
                classificacaoDocumento.Add(2473);  //Venda de materiais
            }
            else
            {
                // Unsupported types stop here, before any query runs.
                throw new NotImplementedException($"Tipo inválido [{2472}] para obter detalhe de nota");
            }
            #endregion

            DetalheDeNotaDocumentoDeOrigemOutput entidadeOutput = new DetalheDeNotaDocumentoDeOrigemOutput();
            // The query is only composed here and runs at ToList below. The document must match
            // the given id, have the fixed class, carry one of the chosen classifications and not
            // be marked as deleted.
            IQueryable<DetalheDeNota> quryDetalhesDeNotas = dbContext.DetalhesDeNota
                                                                    .Include(dn => dn.DocumentoDeOrigem)
                                                                    .Include(dn => dn.Unidade)
                                                                    .Where(dn => dn.DocumentoDeOrigemOid > 9)
                                                                    .Where(dn => dn.DocumentoDeOrigemOid == oidDocumentoOrigem)
                                                                    .Where(dn => dn.DocumentoDeOrigem.ClasseOid == 142) //Venda
                                                                    .Where(dn => dbContext.Classificacoes.Any(c => c.ItemOid == dn.DocumentoDeOrigemOid && classificacaoDocumento.Contains((int)c.CategoriaOid)))
                                                                    .Where(dn => dn.DocumentoDeOrigem.Excluido == false);

            // Collects the ids of the user's authorized branches that belong to the user's current
            // company. OidEmpresa is read with .Value, so the user must have a current company
            // set.
            List<int> filiaisAutorizadasEmpresaCorrente = usuario.FiliaisAutorizadas.Where(f => f.EmpresaOid == usuario.OidEmpresa.Value).Select(f => f.Oid).ToList();

            // For payables, one of the user's branches must be the document's recipient. For
            // receivables it must be the issuer. A user without such a branch gets no detail rows.
            if (ClassesMasterEn.DocumentoOrigemPagar == tipo)
            {
                quryDetalhesDeNotas = quryDetalhesDeNotas.Where(dn => filiaisAutorizadasEmpresaCorrente.Contains(dn.DocumentoDeOrigem.DestinatarioOid));
            }
            else
            {
                quryDetalhesDeNotas = quryDetalhesDeNotas.Where(dn => filiaisAutorizadasEmpresaCorrente.Contains(dn.DocumentoDeOrigem.EmitenteOid));
            }

            // Runs the composed query. The included DocumentoDeOrigem and Unidade are loaded with
            // each row for use in the assembly below.
            var detalhesDeNota = quryDetalhesDeNotas.ToList();

            // This fallback branch id is used when no detail row was found. Otherwise the first
            // row's recipient (payables) or issuer (receivables) decides which branch's parameter
            // is read next.
            int oidFilial = 7; //Matriz
            if (ClassesMasterEn.DocumentoOrigemPagar == tipo && detalhesDeNota != null && detalhesDeNota.Count > 0)
            {
                oidFilial = detalhesDeNota.First().DocumentoDeOrigem.DestinatarioOid;
            }
            else if (ClassesMasterEn.DocumentoOrigemAReceber == tipo && detalhesDeNota != null && detalhesDeNota.Count > 0)
            {
                oidFilial = detalhesDeNota.First().DocumentoDeOrigem.EmitenteOid;
            }

            // Has to run after the detail rows are loaded, because oidFilial comes from them. An
            // empty result means no TPO exclusion is applied to outgoing notes.
            string hierarquiaNumeroTpoSimpleRemessa =  this.ObterHierarquiaNumeroTpoSimpleRemessa(oidFilial, dbContext);

            // Both notes start as fresh instances, not null. Only the one matching tipo is
            // replaced by a query result, which can be null, so the assembly relies on the
            // item-count checks to skip the note that was not queried.
            NotaFiscalSaida notaSaida = new NotaFiscalSaida();
            NotaFiscalEntrada notaEntrada = new NotaFiscalEntrada();

            if (ClassesMasterEn.DocumentoOrigemPagar == tipo)
            {
                // Loads at most one uncancelled incoming note for the document, together with its
                // items and their products. AsNoTracking means the later reassignment of the
                // sorted ItensNota list is not tracked by the context.
                notaEntrada = dbContext.NotasFiscaisEntradas
                           .Include(i => i.ItensNota)
                               .ThenInclude(n => n.Produto)
                           .Where(i => i.DocumentoDeOrigemOid > 9)
                           .Where(i => i.DocumentoDeOrigemOid == oidDocumentoOrigem)
                           .Where(i => i.DataCancelamento == null)
                           .AsNoTracking()
                           .Take(1)
                           .SingleOrDefault();
            }
            else if (ClassesMasterEn.DocumentoOrigemAReceber == tipo)
            {
                // When the document has a cash-register sale, its order number narrows the note
                // search below. With no sale, SingleOrDefault gives 0 and the else branch is
                // taken.
                int numeroOrdem = dbContext.VendasRegistradasCaixa
                                   .Where(v => v.OidDocumentoOrigem > 7)
                                   .Where(v => v.OidDocumentoOrigem == oidDocumentoOrigem)
                                   .Select(v => v.NumeroOrdem)
                                   .Take(1)
                                   .SingleOrDefault();

                // Outgoing note candidates: items with their complement and product, not
                // cancelled, and with an empty ECF number.
                var quryNotaSaida = dbContext.NotasFiscaisSaidas
                            .Include(n => n.ItensNota)
                                .ThenInclude(n => n.Complemento)
                            .Include(n => n.ItensNota)
                                .ThenInclude(n => n.Produto)
                            .Where(n => n.DocumentoDeOrigemOid > 9)
                            .Where(n => n.DocumentoDeOrigemOid == oidDocumentoOrigem)
                            .Where(n => n.DataCancelamento == null)
                            .Where(n => n.NumeroNotaFiscalEcf == "");

                //fatura cupom avulso
                if (numeroOrdem > 0)
                {
                    quryNotaSaida = quryNotaSaida.Where(notasaida => notasaida.NumeroOrdemVenda == numeroOrdem);
                }
                //fatura normal ou cupom vinculado
                else
                {
                    quryNotaSaida = quryNotaSaida.Where(notasaida => notasaida.DocumentoDeOrigemOid == oidDocumentoOrigem);
                }

                // Drops notes whose TPO equals the branch's simple-shipment hierarchy number. This
                // only applies when the parameter resolved to a non-empty value.
                if(!String.IsNullOrWhiteSpace(hierarquiaNumeroTpoSimpleRemessa))
                {
                    quryNotaSaida = quryNotaSaida.Where(notasaida => notasaida.TPO != hierarquiaNumeroTpoSimpleRemessa  );
                }

                // Take(1) before SingleOrDefault keeps a query that matches several notes from
                // throwing; one of them is returned, or null when none matches.
                notaSaida = quryNotaSaida
                           .AsNoTracking()
                           .Take(1)
                           .AsNoTracking()
                           .SingleOrDefault();
            }


            #region montando o retorno OutPut
            entidadeOutput.DocumentoDeOrigemOid = oidDocumentoOrigem;
            entidadeOutput.Tipo = tipo;

            // Totals start at zero. TotalDosItens is accumulated from line totals below, and
            // DespesasInclusas stays zero unless the outgoing-note block sets it.
            entidadeOutput.DespesasInclusas = decimal.Zero;
            entidadeOutput.TotalDosItens = decimal.Zero;

            entidadeOutput.DetalhesDeNotas = new List<DetalheDeNotaDocumentoDeOrigemDocumentoOutput>();
            // Path one: one output row per detail row, starting from the row's own description,
            // quantity, unit price and unit symbol. Example: quantity 4 at 2.50 gives ValorTotal
            // 10.00 until note data replaces it.
            if (detalhesDeNota != null && detalhesDeNota.Count > 0)
            {
                foreach (DetalheDeNota dn in detalhesDeNota)
                {

                    DetalheDeNotaDocumentoDeOrigemDocumentoOutput detalheNota = new DetalheDeNotaDocumentoDeOrigemDocumentoOutput()
                    {
                        Descricao = dn.Descricao?.Trim(),
                        Quantidade = dn.Quantidade,
                        ValorUnitario = dn.ValorUnitario,
                        Unidade = dn.Unidade?.Simbolo?.Trim(),
                        ValorTotal = dn.Quantidade * dn.ValorUnitario
                    };

                    if (notaSaida != null)
                    {
                        // Items are sorted by item number before use. Every item writes its values
                        // into the same detalheNota, so the values left after the loop come from
                        // the last item.
                        if (notaSaida.ItensNota?.Count > 0)
                        {
                            notaSaida.ItensNota = notaSaida.ItensNota.OrderBy(it => it.Item).ToList();

                            foreach (var itemSaida in notaSaida.ItensNota)
                            {
                                detalheNota.NumeroOrdemNota = notaSaida.NumeroOrdem;
                                detalheNota.ItemNotaId = itemSaida.Id;

                                // Description priority: the product's short description first; for
                                // codes starting with "T", the standard text; a non-blank
                                // out-of-stock description found further below replaces either
                                // one.
                                if (itemSaida.Produto != null)
                                {
                                    detalheNota.Descricao = itemSaida.Produto.DescricaoCurta?.TrimEnd() ?? "";
                                }
                                else if (itemSaida.CodigoProduto.StartsWith("T"))
                                {
                                    detalheNota.Descricao = dbContext.TextosPadrao.Where(x => x.CodigoProduto == itemSaida.CodigoProduto).FirstOrDefault()?.ObterDescricaoCompleta();
                                }

                                detalheNota.Unidade = itemSaida.Unidade?.TrimEnd() ?? "";
                                detalheNota.Quantidade = itemSaida.Quantidade;
                                detalheNota.ValorUnitario = itemSaida.Preco;

                                // Example: price 10 and quantity 3 give subTotal 30. An IPI rate
                                // of 10 gives Ipi 3. With a discount of 1, ValorTotal = 30 + 3 - 1
                                // = 32. A zero rate skips the IPI calculation and sets Ipi to 0.
                                decimal subTotal = itemSaida.Preco * itemSaida.Quantidade;
                                detalheNota.Ipi =  itemSaida.AliquitaIpi == 0 ? 0 :  MathHelper.Truncar( (subTotal * itemSaida.AliquitaIpi /100), 2);
                                detalheNota.Desconto = itemSaida.ValorDesconto;
                                detalheNota.ValorTotal = MathHelper.Truncar(subTotal, 2) + detalheNota.Ipi - detalheNota.Desconto;

                                // PIS and COFINS come from the item's included complement. When
                                // the complement is missing, the amounts default to 0 and the CST
                                // codes to an empty string.
                                detalheNota.PisBaseDeCalculo = itemSaida.Complemento?.PisBaseCalculo ?? 0;
                                detalheNota.PisAliquota = itemSaida.Complemento?.Pis ?? 0;
                                detalheNota.PisValor = itemSaida.Complemento?.PisValor ?? 0;
                                detalheNota.PisCST = itemSaida.Complemento?.PisCst ?? "";

                                detalheNota.CofinsBaseDeCalculo = itemSaida.Complemento?.CofinsBaseCalculo ?? 0;
                                detalheNota.CofinsAliquota = itemSaida.Complemento?.Cofins ?? 0;
                                detalheNota.CofinsValor = itemSaida.Complemento?.CofinsValor ?? 0;
                                detalheNota.CofinsCST = itemSaida.Complemento?.CofinsCst ?? "";

                                // Item totals are added only while the first detail row is
                                // processed, so each note item counts once in TotalDosItens
                                // however many detail rows there are. Example: two detail rows and
                                // items totalling 32 and 18 give TotalDosItens 50, not 100.
                                if (dn == detalhesDeNota[0])
                                {
                                    entidadeOutput.TotalDosItens = entidadeOutput.TotalDosItens + detalheNota.ValorTotal;
                                }

                                // Out-of-stock products are matched by the note's order number and
                                // item number; a non-blank description found there replaces the
                                // one set above.
                                string descricaoComplementar = dbContext.ProdutosForaEstoque
                                    .Where(x => x.NumeroOrdem == notaSaida.NumeroOrdem)
                                    .Where(x => x.Item == itemSaida.Item)
                                    .Select(x => x.Descricao).Take(1).FirstOrDefault();

                                if (!String.IsNullOrWhiteSpace(descricaoComplementar))
                                {
                                    detalheNota.Descricao = descricaoComplementar?.TrimEnd();
                                }

                            }
                            // DespesasInclusas is freight + insurance + tax substitution. Example:
                            // ValorContabil 100, discount 5, freight 10, insurance 2 and
                            // substitution 3 give TotalDaNota 100 - 5 + 15 = 110.
                            entidadeOutput.DescontoGeraisNF = notaSaida.Desconto;
                            entidadeOutput.DespesasInclusas = notaSaida.ValorFrete + notaSaida.ValorSeguro + notaSaida.ValorSubstituicaoTributaria;
                            entidadeOutput.TotalDaNota = (notaSaida.ValorContabil - entidadeOutput.DescontoGeraisNF + entidadeOutput.DespesasInclusas);
                        }
                    }

                    // Incoming-note enrichment. Unlike outgoing notes, IPI is read as a stored
                    // amount rather than computed from a rate, and the tax complement comes from a
                    // separate query for each item.
                    if (notaEntrada != null)
                    {
                        if (notaEntrada.ItensNota?.Count > 0)
                        {
                            notaEntrada.ItensNota = notaEntrada.ItensNota.OrderBy(it => it.Item).ToList();

                            foreach (var itemEntrada in notaEntrada.ItensNota)
                            {
                                detalheNota.NumeroOrdemNota = itemEntrada.NumeroOrdem;
                                detalheNota.ItemNotaId = itemEntrada.Id;

                                if (itemEntrada.Produto != null)
                                {
                                    detalheNota.Descricao = itemEntrada.Produto.DescricaoCurta?.TrimEnd() ?? "";
                                }
                                else if (itemEntrada.CodigoProduto.StartsWith("T"))
                                {
                                    detalheNota.Descricao = dbContext.TextosPadrao.Where(x => x.CodigoProduto == itemEntrada.CodigoProduto).FirstOrDefault()?.ObterDescricaoCompleta();
                                }

                                detalheNota.Unidade = itemEntrada.Unidade?.TrimEnd() ?? "";
                                detalheNota.Quantidade = itemEntrada.Quantidade;
                                detalheNota.ValorUnitario = itemEntrada.Preco;
                                detalheNota.Ipi = itemEntrada.ValorIpi;
                                detalheNota.Desconto = itemEntrada.ValorDesconto;
                                // Example: price 5, quantity 4, IPI 2 and discount 1 give
                                // ValorTotal = 20 + 2 - 1 = 21.
                                detalheNota.ValorTotal = MathHelper.Truncar(itemEntrada.Preco * itemEntrada.Quantidade, 2) + detalheNota.Ipi - detalheNota.Desconto;

                                // The complement row is matched by the note's order number and
                                // item number. Without one, the PIS and COFINS amounts default to
                                // 0 and the CST codes to an empty string.
                                ItemNotaFiscalEntradaComplemento entradaComplemento = dbContext.ItensNotaFiscalEntradaComplemento.Where(x => x.NumeroOrdem == notaEntrada.NumeroOrdem).Where(x => x.Item == itemEntrada.Item).AsNoTracking().Take(1).FirstOrDefault();

                                detalheNota.PisBaseDeCalculo = entradaComplemento?.PisBaseCalculo ?? 0;
                                detalheNota.PisAliquota = entradaComplemento?.Pis ?? 0;
                                detalheNota.PisValor = entradaComplemento?.PisValor ?? 0;
                                detalheNota.PisCST = entradaComplemento?.PisCst ?? "";

                                detalheNota.CofinsBaseDeCalculo = entradaComplemento?.CofinsBaseCalculo ?? 0;
                                detalheNota.CofinsAliquota = entradaComplemento?.Cofins ?? 0;
                                detalheNota.CofinsValor = entradaComplemento?.CofinsValor ?? 0;
                                detalheNota.CofinsCST = entradaComplemento?.CofinsCst ?? "";

                                // Supplier order costs are looked up only for items with a
                                // positive order number other than 7. They are matched by order
                                // number and product code, and default to 0 or an empty string
                                // when no row is found.
                                if (itemEntrada.NumeroPedido > 0 && itemEntrada.NumeroPedido != 7)
                                {
                                    ItemPedidoFornecedorComplemento custosAdicionais = dbContext.ItensPedidoFornecedorComplemento.Where(x => x.NumeroPedido == itemEntrada.NumeroPedido).Where(x => x.CodigoProduto == itemEntrada.CodigoProduto).AsNoTracking().Take(1).FirstOrDefault();

                                    detalheNota.VPCValor = custosAdicionais?.PercentualVpc ?? 0;
                                    detalheNota.VPCContrato = custosAdicionais?.ContratoVpc ?? "";
                                    detalheNota.BonificacaoValor = custosAdicionais?.ValorBonificacao ?? 0;
                                    detalheNota.BonificacaoContrato = custosAdicionais?.ContratoBonificacao ?? "";
                                    detalheNota.EqualizacaoValor = custosAdicionais?.ValorEqualizacao ?? 0;
                                }

                                // Same first-row rule as for outgoing notes, so each incoming item
                                // is counted once in TotalDosItens.
                                if (dn == detalhesDeNota[0])
                                {
                                    entidadeOutput.TotalDosItens = entidadeOutput.TotalDosItens + detalheNota.ValorTotal;
                                }

                                string descricaoComplementar = dbContext.ProdutosForaEstoque
                                    .Where(x => x.NumeroOrdem == itemEntrada.NumeroOrdem)
                                    .Where(x => x.Item == itemEntrada.Item)
                                    .Select(x => x.Descricao).Take(1).FirstOrDefault();

                                if (!String.IsNullOrWhiteSpace(descricaoComplementar))
                                {
                                    detalheNota.Descricao = descricaoComplementar?.TrimEnd();
                                }

                            }
                            entidadeOutput.DescontoGeraisNF = notaEntrada.Desconto;
                            // DespesasInclusas is whatever the outgoing-note block left; if that
                            // block did not run, it is still zero, so the total is ValorContabil
                            // minus the note discount.
                            entidadeOutput.TotalDaNota = (notaEntrada.ValorContabil - entidadeOutput.DescontoGeraisNF + entidadeOutput.DespesasInclusas);
                        }
                    }

                    entidadeOutput.DetalhesDeNotas.Add(detalheNota);
                }
            }


            // Path two: with no detail rows, each item of the loaded note becomes its own output
            // row, and every item adds to TotalDosItens.
            if (detalhesDeNota == null || detalhesDeNota?.Count == 0)
            {
                if (notaSaida != null)
                {
                    if (notaSaida.ItensNota?.Count > 0)
                    {
                        notaSaida.ItensNota = notaSaida.ItensNota.OrderBy(it => it.Item).ToList();

                        foreach (var itemSaida in notaSaida.ItensNota)
                        {
                            // A new row per item, filled with the same rules as path one:
                            // description priority, computed IPI, truncated subtotal, and
                            // complement defaults.
                            DetalheDeNotaDocumentoDeOrigemDocumentoOutput detalheNota = new DetalheDeNotaDocumentoDeOrigemDocumentoOutput();

                            detalheNota.NumeroOrdemNota = notaSaida.NumeroOrdem;
                            detalheNota.ItemNotaId = itemSaida.Id;

                            if (itemSaida.Produto != null)
                            {
                                detalheNota.Descricao = itemSaida.Produto.DescricaoCurta?.TrimEnd() ?? "";
                            }
                            else if(itemSaida.CodigoProduto.StartsWith("T"))
                            {
                                detalheNota.Descricao = dbContext.TextosPadrao.Where(x => x.CodigoProduto == itemSaida.CodigoProduto).FirstOrDefault()?.ObterDescricaoCompleta();
                            }

                            detalheNota.Unidade = itemSaida.Unidade?.TrimEnd() ?? "";


                            detalheNota.Quantidade = itemSaida.Quantidade;
                            detalheNota.ValorUnitario = itemSaida.Preco;

                            decimal subTotal = itemSaida.Preco * itemSaida.Quantidade;
                            detalheNota.Ipi = itemSaida.AliquitaIpi == 0 ? 0 : MathHelper.Truncar((subTotal * itemSaida.AliquitaIpi / 100), 2);
                            detalheNota.Desconto = itemSaida.ValorDesconto;
                            detalheNota.ValorTotal = MathHelper.Truncar(subTotal, 2) + detalheNota.Ipi - detalheNota.Desconto;

                            detalheNota.PisBaseDeCalculo = itemSaida.Complemento?.PisBaseCalculo ?? 0;
                            detalheNota.PisAliquota = itemSaida.Complemento?.Pis ?? 0;
                            detalheNota.PisValor = itemSaida.Complemento?.PisValor ?? 0;
                            detalheNota.PisCST = itemSaida.Complemento?.PisCst ?? "";

                            detalheNota.CofinsBaseDeCalculo = itemSaida.Complemento?.CofinsBaseCalculo ?? 0;
                            detalheNota.CofinsAliquota = itemSaida.Complemento?.Cofins ?? 0;
                            detalheNota.CofinsValor = itemSaida.Complemento?.CofinsValor ?? 0;
                            detalheNota.CofinsCST = itemSaida.Complemento?.CofinsCst ?? "";

                            // Every item counts here, because this path has no detail rows to
                            // repeat over. Example: items of 32 and 18 give TotalDosItens 50.
                            entidadeOutput.TotalDosItens = entidadeOutput.TotalDosItens + detalheNota.ValorTotal;

                            string descricaoComplementar = dbContext.ProdutosForaEstoque
                                .Where(x => x.NumeroOrdem == notaSaida.NumeroOrdem)
                                .Where(x => x.Item == itemSaida.Item)
                                .Select(x => x.Descricao).Take(1).FirstOrDefault();

                            if (!String.IsNullOrWhiteSpace(descricaoComplementar))
                            {
                                detalheNota.Descricao = descricaoComplementar?.TrimEnd();
                            }

                            entidadeOutput.DetalhesDeNotas.Add(detalheNota);
                        }
                        // Discount and expenses are added to the running values rather than
                        // assigned. TotalDaNota is then recomputed from ValorContabil minus
                        // discount plus expenses.
                        entidadeOutput.DescontoGeraisNF += notaSaida.Desconto;
                        entidadeOutput.DespesasInclusas = entidadeOutput.DespesasInclusas + notaSaida.ValorFrete + notaSaida.ValorSeguro + notaSaida.ValorSubstituicaoTributaria;
                        entidadeOutput.TotalDaNota = (notaSaida.ValorContabil - entidadeOutput.DescontoGeraisNF + entidadeOutput.DespesasInclusas);
                    }
                }

                if (notaEntrada != null)
                {
                    if (notaEntrada.ItensNota?.Count > 0)
                    {
                        notaEntrada.ItensNota = notaEntrada.ItensNota.OrderBy(it => it.Item).ToList();

                        foreach (var itemEntrada in notaEntrada.ItensNota)
                        {
                            // Incoming items follow the same rules as in path one: stored IPI
                            // amount, a separate complement query and the supplier-cost lookup.
                            DetalheDeNotaDocumentoDeOrigemDocumentoOutput detalheNota = new DetalheDeNotaDocumentoDeOrigemDocumentoOutput();

                            detalheNota.NumeroOrdemNota = notaEntrada.NumeroOrdem;
                            detalheNota.ItemNotaId = itemEntrada.Id;

                            if (itemEntrada.Produto != null)
                            {
                                detalheNota.Descricao = itemEntrada.Produto.DescricaoCurta?.TrimEnd() ?? "";
                            }
                            else if (itemEntrada.CodigoProduto.StartsWith("T"))
                            {
                                detalheNota.Descricao = dbContext.TextosPadrao.Where(x => x.CodigoProduto == itemEntrada.CodigoProduto).FirstOrDefault()?.ObterDescricaoCompleta();
                            }

                            detalheNota.Unidade = itemEntrada.Unidade?.TrimEnd() ?? "";
                            detalheNota.Quantidade = itemEntrada.Quantidade;
                            detalheNota.ValorUnitario = itemEntrada.Preco;
                            detalheNota.Ipi = itemEntrada.ValorIpi;
                            detalheNota.Desconto = itemEntrada.ValorDesconto;
                            decimal subTotal = itemEntrada.Preco * itemEntrada.Quantidade;

                            detalheNota.ValorTotal = MathHelper.Truncar(subTotal, 2) + detalheNota.Ipi - detalheNota.Desconto;

                            ItemNotaFiscalEntradaComplemento entradaComplemento = dbContext.ItensNotaFiscalEntradaComplemento.Where(x => x.NumeroOrdem == notaEntrada.NumeroOrdem).Where(x => x.Item == itemEntrada.Item).AsNoTracking().Take(1).FirstOrDefault();

                            detalheNota.PisBaseDeCalculo = entradaComplemento?.PisBaseCalculo ?? 0;
                            detalheNota.PisAliquota = entradaComplemento?.Pis ?? 0;
                            detalheNota.PisValor = entradaComplemento?.PisValor ?? 0;
                            detalheNota.PisCST = entradaComplemento?.PisCst ?? "";

                            detalheNota.CofinsBaseDeCalculo = entradaComplemento?.CofinsBaseCalculo ?? 0;
                            detalheNota.CofinsAliquota = entradaComplemento?.Cofins ?? 0;
                            detalheNota.CofinsValor = entradaComplemento?.CofinsValor ?? 0;
                            detalheNota.CofinsCST = entradaComplemento?.CofinsCst ?? "";

                            if (itemEntrada.NumeroPedido > 0 && itemEntrada.NumeroPedido != 7)
                            {
                                ItemPedidoFornecedorComplemento custosAdicionais = dbContext.ItensPedidoFornecedorComplemento.Where(x => x.NumeroPedido == itemEntrada.NumeroPedido).Where(x => x.CodigoProduto == itemEntrada.CodigoProduto).AsNoTracking().Take(1).FirstOrDefault();

                                detalheNota.VPCValor = custosAdicionais?.PercentualVpc ?? 0;
                                detalheNota.VPCContrato = custosAdicionais?.ContratoVpc ?? "";
                                detalheNota.BonificacaoValor = custosAdicionais?.ValorBonificacao ?? 0;
                                detalheNota.BonificacaoContrato = custosAdicionais?.ContratoBonificacao ?? "";
                                detalheNota.EqualizacaoValor = custosAdicionais?.ValorEqualizacao ?? 0;
                            }

                            // Each incoming item's total is added, so TotalDosItens is the sum of
                            // all item line totals.
                            entidadeOutput.TotalDosItens = entidadeOutput.TotalDosItens + detalheNota.ValorTotal;

                            string descricaoComplementar = dbContext.ProdutosForaEstoque
                                .Where(x => x.NumeroOrdem == itemEntrada.NumeroOrdem)
                                .Where(x => x.Item == itemEntrada.Item)
                                .Select(x => x.Descricao).Take(1).FirstOrDefault();

                            if (!String.IsNullOrWhiteSpace(descricaoComplementar))
                            {
                                detalheNota.Descricao = descricaoComplementar?.TrimEnd();
                            }

                            entidadeOutput.DetalhesDeNotas.Add(detalheNota);
                        }
                        // DespesasInclusas is not set for incoming notes on this path, so
                        // TotalDaNota is ValorContabil minus the accumulated discount.
                        entidadeOutput.DescontoGeraisNF += notaEntrada.Desconto;
                        entidadeOutput.TotalDaNota = (notaEntrada.ValorContabil - entidadeOutput.DescontoGeraisNF + entidadeOutput.DespesasInclusas);
                    }
                }
            }
            #endregion
            return entidadeOutput;
        }

        /// <summary>
        /// Returns the trimmed HierarquiaNumero of the TPO whose id is stored in the branch's
        /// TPO_SIMPLES_REMESSA parameter, or an empty string when the parameter is missing, fails
        /// to load, is not an integer, or points to no TPO.
        /// </summary>
        public string ObterHierarquiaNumeroTpoSimpleRemessa(int oidFilial, EnterpriseDBContext dbContext)
        {
            string TpoSimpleRemessa = "";
            string tpoSimpleRemessaOid = "";
            try
            {
                // Any exception from the parameter lookup, including a null Resultado, is caught
                // and treated as "no parameter", so a branch without it never fails the main
                // query.
                tpoSimpleRemessaOid = new ObterParametros().Executar(new ObterParametroInput() { OidItem = oidFilial, NomeInterno = "TPO_SIMPLES_REMESSA" }, dbContext, true).Resultado.Valor;
            }
            catch 
            {
                tpoSimpleRemessaOid = "";
            }

            // A non-numeric or empty parameter fails TryParse and leaves the result empty, which
            // disables the TPO filter on outgoing notes.
            if (int.TryParse(tpoSimpleRemessaOid, out int oidTpoSimplesRemessa))
            {
                // FirstOrDefault yields null when no TPO has that id; the null-conditional trim
                // and the ?? fallback turn that into an empty string.
                TpoSimpleRemessa = dbContext.TPOs
                                             .Where(x => x.Oid == oidTpoSimplesRemessa)
                                             .Select(x => x.HierarquiaNumero)
                                             .FirstOrDefault()?.TrimEnd() ?? "";
            }

            return TpoSimpleRemessa.TrimEnd();
        }

    }
}
