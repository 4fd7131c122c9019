/*
 * Works out the return side of an outgoing-sales summary. For a return invoice, it splits each
 * item's value across discount, IPI, freight and included expenses. It posts that value against
 * the seller's summary row and adds a return commission. The rows are ArquivoTemporario entries in
 * a list the caller owns and passes to every method. GravarDev finds or creates rows keyed by
 * seller code, using "SVEND" when the seller has no name, and in analytic mode ("A") also by order
 * number. CalcularCustoDevolucao later subtracts returned-goods cost and recomputes markup from
 * ValorPrecoVendido, which GravarDev lowers, so returns are reflected only if GravarDev ran first.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
    {
        /// <summary>
        /// Reads every item of the return invoice nfEntra.NumOrd and builds each item's net value:
        /// minus its share of the discount, plus its IPI, plus its share of freight and included
        /// expenses. The value is posted per seller only when unicoVendedor is false. The
        /// commission step runs for every item regardless.
        /// </summary>
        private void CalcularValorPorItem(
     bool unicoVendedor,
     string codVend,
     string nomeCliente,
     ObjetoNfEntra nfEntra,
     List<ArquivoTemporario> listaArquivoTemporario)
        {
            var sql = $@"
            SELECT CodPro, NumOrd, CodGer, PrecoTotal, ValorIPI, CodVend, 
                NumOrddev, NumNota, Serie 
            FROM ItNfEntCad 
            WHERE NumOrd = {nfEntra.NumOrd}";

            var itemData = ExecutarSQL.DictAsObject(sql, dbContext);

            foreach (var row in itemData)
            {
                decimal valorItem = GetDecimalValue(row, "PrecoTotal");
                decimal valorIpi = GetDecimalValue(row, "ValorIPI");
                string codPro = GetStringValue(row, "CodPro");
                string vendedor = GetStringValue(row, "CodVend");

                // Aplicar desconto
                if (nfEntra.Desconto > 0)
                {
                    // Gives the item's percentage of the pre-discount total, ValContab + Desconto.
                    // Example: item 300, ValContab 900, Desconto 100 gives 300*100/1000 = 30%, so
                    // 30 is taken off and the item becomes 270.
                    decimal percentualItemDaSoma = (valorItem * 100) / (nfEntra.ValContab + nfEntra.Desconto);
                    if (percentualItemDaSoma == 100)
                    {
                        // When one item makes up the whole note, the full discount is subtracted
                        // directly, so no cent is lost to rounding.
                        valorItem -= nfEntra.Desconto;
                    }
                    else
                    {
                        // Each share is rounded to 2 decimals, so across several items the shares
                        // taken off can differ from Desconto by a few cents.
                        valorItem -= Math.Round((nfEntra.Desconto * percentualItemDaSoma) / 100, 2);
                    }
                }

                // Adicionar IPI
                valorItem += valorIpi;

                // Aplicar frete e despesas
                if (nfEntra.Valfrete + nfEntra.DespIncl > 0)
                {
                    // This total is re-queried for every item inside the loop, even though it is
                    // the same for the whole note. It sums undiscounted PrecoTotal plus IPI over
                    // all items.
                    var baseMercSql = $@"
                    SELECT SUM(PrecoTotal + ValorIpi) AS BaseMerc 
                    FROM ItNfEntCad 
                    WHERE NumOrd = {nfEntra.NumOrd}";

                    // When the query returns no row, FirstOrDefault yields 0 and the guard below
                    // skips the freight share.
                    var baseMerc = ExecutarSQL.DictAsObject(baseMercSql, dbContext)
                        .Select(row => GetDecimalValue(row, "BaseMerc"))
                        .FirstOrDefault();

                    if (baseMerc > 0)
                    {
                        // Example: item value 300 after discount and IPI, base 1000, freight plus
                        // expenses 50 gives fatcomp 30, so 15 is added and the item becomes 315.
                        var fatcomp = (valorItem / baseMerc) * 100;
                        valorItem += ((nfEntra.Valfrete + nfEntra.DespIncl) * fatcomp) / 100;
                    }
                }

                // Calcular devolução e comissão
                if (!unicoVendedor)
                {
                    // Posts the item value under the item's own seller, so a note that spans
                    // several sellers is split between their rows.
                    GravarDev(valorItem, vendedor, nfEntra.NumOrd, nfEntra.NumNota, nfEntra.Serie, nomeCliente, listaArquivoTemporario);
                }

                // NumOrddev links the item to the outgoing invoice it returns. The commission
                // rules use it to read that invoice's seller and commission.
                GravarComissaoDevolucao(vendedor, valorItem, valorIpi, codPro, GetIntValue(row, "NumOrddev"), listaArquivoTemporario);
            }
        }
        /// <summary>
        /// Returns the value of a return note. If no item points to an outgoing order (NumOrdDev
        /// other than 0 and 7) with ValNfChe &gt; 0, it uses ValContab, minus freight unless the
        /// setting is "S". Otherwise it sums the items one by one, valuing consignment items at the
        /// customer-order price.
        /// </summary>
        private decimal ProcessarVendaViaRevenda(ObjetoNfEntra nfEntra)
        {
            var sql = $@"
            SELECT IT.NumOrdDev 
            FROM ItNFEntCad IT 
            JOIN NFSaidaCad NF ON (IT.NumOrdDev = NF.NumOrd) 
            WHERE IT.NumOrd = {nfEntra.NumOrd} 
                AND IT.NumOrdDev NOT IN (0, 7) 
                AND NF.ValNfChe > 0 
            GROUP BY IT.NumOrdDev";

            var verificaItens = ExecutarSQL.DictAsObject(sql, dbContext);

            if (!verificaItens.Any())
            {
                return ConsiderarFreteNoValorDaVenda.Valor == "S" ?
                    nfEntra.ValContab :
                    nfEntra.ValContab - nfEntra.Valfrete;
            }

            // Rows are ordered by NumOrdDev, so the header lookup below runs once for each run of
            // equal order numbers instead of once per item.
            var itensSql = $@"
            SELECT NumOrdDev, CodPro, Quant, PrecoTotal 
            FROM ItNFEntCad 
            WHERE NumOrd = {nfEntra.NumOrd} 
            ORDER BY NumOrdDev";

            var itensData = ExecutarSQL.DictAsObject(itensSql, dbContext);

            decimal valorTotalRetorno = 0;
            // The header of the order being processed. Because ordemAtual starts as null, the
            // first row always triggers a lookup.
            int? ordemAtual = null;
            Dictionary<string, object>? dadosOrdemAtual = null;

            foreach (var row in itensData)
            {
                var ordem = GetIntValue(row, "NumOrdDev");
                var codPro = GetStringValue(row, "CodPro");
                var quantidade = GetDecimalValue(row, "Quant");
                var precoTotal = GetDecimalValue(row, "PrecoTotal");

                if (ordemAtual != ordem)
                {
                    var ordemSql = $@"
                    SELECT NumOrd, NumPed, ValNFChe 
                    FROM NFSaidaCad 
                    WHERE NumOrd = {ordem}";

                    dadosOrdemAtual = ExecutarSQL.DictAsObject(ordemSql, dbContext).FirstOrDefault();
                    ordemAtual = ordem;
                }

                // When no header row exists for the order, the item's own PrecoTotal is used.
                if (dadosOrdemAtual != null)
                {
                    var valNFChe = GetDecimalValue(dadosOrdemAtual, "ValNFChe");

                    if (valNFChe > 0)
                    {
                        var ordemConsignacao = GetIntValue(dadosOrdemAtual, "NumPed");

                        var precoSql = $@"
                        SELECT Preco 
                        FROM ItemCliCad 
                        WHERE NumPed = {ordemConsignacao} AND CodPro = '{codPro?.Replace("'", "''")}'";

                        // The price comes from the customer order NumPed of the original invoice.
                        // With no matching price row FirstOrDefault gives 0, so the item adds
                        // nothing. Example: quantity 3 at price 12.50 adds 37.50.
                        var precoItem = ExecutarSQL.DictAsObject(precoSql, dbContext)
                            .Select(row => GetDecimalValue(row, "Preco"))
                            .FirstOrDefault();

                        valorTotalRetorno += quantidade * precoItem;
                    }
                    else
                    {
                        valorTotalRetorno += precoTotal;
                    }
                }
                else
                {
                    valorTotalRetorno += precoTotal;
                }
            }

            return valorTotalRetorno;
        }
        /// <summary>
        /// Sums PrecoTotal + ValorIpi over the items of one entry order, giving 0 when the query
        /// returns no row. It is the same figure CalcularValorPorItem queries inline.
        /// </summary>
        private decimal CalcularBaseMercadoria(int numOrd)
        {
            var sql = $@"
            SELECT SUM(PrecoTotal + ValorIpi) AS BaseMerc
            FROM ItNfEntCad 
            WHERE NumOrd = {numOrd}";

            var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => new { BaseMerc = GetDecimalValue(row, "BaseMerc") })
                .FirstOrDefault();

            return resultado?.BaseMerc ?? 0;
        }
        /// <summary>
        /// Picks a commission percentage for one returned item and hands it to
        /// AtualizarComissaoDevolucao. It stops with no effect when the seller code is empty or the
        /// seller or product is not found. Type "P" always uses the product's ComisVenda.
        /// Otherwise, if the original outgoing invoice exists and belongs to this same seller, the
        /// rate is worked out from that invoice. In every other case the seller's PercComInd is
        /// used.
        /// </summary>
        private void GravarComissaoDevolucao(
            string vendedor,
            decimal valorItem,
            decimal valorIpi,
            string codPro,
            int numOrdDev,
            List<ArquivoTemporario> listaArquivoTemporario)
        {
            if (string.IsNullOrEmpty(vendedor))
                return;

            decimal percentual = 0;

            // Buscar dados do produto
            var produtoSql = @"
            SELECT CodPro, ComisVenda 
            FROM ProdutoCad 
            WHERE CodPro = '" + codPro?.Replace("'", "''") + "'";

            var produtoData = ExecutarSQL.DictAsObject(produtoSql, dbContext)
                .Select(row => new {
                    CodPro = GetStringValue(row, "CodPro"),
                    ComisVenda = GetDecimalValue(row, "ComisVenda")
                }).FirstOrDefault();

            // Buscar dados do vendedor
            var vendedorSql = @"
            SELECT CodVend, TipoComi, PercComInd 
            FROM VendedoCad 
            WHERE CodVend = '" + vendedor.Replace("'", "''") + "'";

            var vendedorData = ExecutarSQL.DictAsObject(vendedorSql, dbContext)
                .Select(row => new {
                    CodVend = GetStringValue(row, "CodVend"),
                    TipoComi = GetStringValue(row, "TipoComi"),
                    PercComInd = GetDecimalValue(row, "PercComInd")
                }).FirstOrDefault();

            // Both lookups must succeed, because every branch below reads from vendedorData or
            // produtoData.
            if (vendedorData == null || produtoData == null)
                return;

            // Buscar dados da nota de devolução
            if (numOrdDev > 0)
            {
                var devolucaoSql = $@"
                SELECT CodVend, Comissao, ValContab, ValFrete, ValSeguro, ValIpi, 
                    OutrasDespesasInclusas 
                FROM NfSaidaCad 
                WHERE NumOrd = {numOrdDev}";

                var devolucaoData = ExecutarSQL.DictAsObject(devolucaoSql, dbContext)
                    .Select(row => new
                    {
                        CodVend = GetStringValue(row, "CodVend"),
                        Comissao = GetDecimalValue(row, "Comissao"),
                        ValContab = GetDecimalValue(row, "ValContab"),
                        ValFrete = GetDecimalValue(row, "ValFrete"),
                        ValSeguro = GetDecimalValue(row, "ValSeguro"),
                        ValIpi = GetDecimalValue(row, "ValIpi"),
                        OutrasDespesasInclusas = GetDecimalValue(row, "OutrasDespesasInclusas")
                    })
                    .FirstOrDefault();

                // The original invoice's rate is used only when it was sold by this same seller.
                if (devolucaoData != null && devolucaoData.CodVend == vendedor)
                {
                    var jaTemPc = false;

                    // Lógica principal da comissão
                    if (!jaTemPc || vendedorData.TipoComi != "I")
                    {
                        // Merchandise value of the original invoice: ValContab minus freight,
                        // insurance, IPI and other expenses. Example: 1100 - (50 + 0 + 50 + 0) =
                        // 1000.
                        var vlom = devolucaoData.ValContab -
                              (devolucaoData.ValFrete + devolucaoData.ValSeguro +
                               devolucaoData.ValIpi + devolucaoData.OutrasDespesasInclusas);

                        // The effective rate is commission over merchandise value; with Comissao
                        // 30 and vlom 1000 it is 3%. When vlom is 0 or negative the divisor falls
                        // back to 1, avoiding a division by zero.
                        percentual = (devolucaoData.Comissao * 100) /
                                   (vlom > 0 ? vlom : 1);
                    }
                    else
                    {
                        percentual = vendedorData.PercComInd;
                    }

                    // Override por tipo P (produto)
                    if (vendedorData.TipoComi == "P")
                    {
                        percentual = produtoData.ComisVenda;
                    }
                }
                else
                {
                    // Reached when the original invoice is not found or belongs to another seller.
                    if (vendedorData.TipoComi == "P")
                    {
                        percentual = produtoData.ComisVenda;
                    }
                    else
                    {
                        percentual = vendedorData.PercComInd;
                    }
                }
            }
            else
            {
                // Sem NF de devolução
                if (vendedorData.TipoComi == "P")
                {
                    percentual = produtoData.ComisVenda;
                }
                else
                {
                    percentual = vendedorData.PercComInd;
                }
            }

            AtualizarComissaoDevolucao(vendedor, valorItem, valorIpi, percentual, listaArquivoTemporario);
        }
        /// <summary>
        /// Adds commission on the item value without IPI to ComissaoDev of the first row whose
        /// Codigo equals the seller code. In analytic mode this first row can be any of the
        /// seller's rows. Example: item 315, IPI 30, rate 3% adds 8.55. If no row exists for the
        /// seller, nothing is recorded.
        /// </summary>
        private void AtualizarComissaoDevolucao(
        string vendedor,
        decimal valorItem,
        decimal valorIpi,
        decimal percentualComissao,
        List<ArquivoTemporario> listaArquivoTemporario)
        {
            var arquivoTemporario = listaArquivoTemporario.FirstOrDefault(x => x.Codigo == vendedor);

            if (arquivoTemporario != null)
            {
                decimal areComiss = (valorItem - valorIpi) * percentualComissao / 100;
                arquivoTemporario.ComissaoDev += areComiss;
            }
        }
        /// <summary>
        /// Uses ValNfChe when both the differential and ValNfChe are non-zero. Otherwise it falls
        /// back to ValContab, minus freight unless the setting is "S".
        /// </summary>
        private decimal CalcularValorDevolucao(decimal ValorDiferencial, ObjetoNfEntra nfEntra)
        {
            if (ValorDiferencial != 0 && nfEntra.ValNfChe != 0)
            {
                return nfEntra.ValNfChe;
            }
            else
            {
                return ConsiderarFreteNoValorDaVenda.Valor == "S" ?
                    nfEntra.ValContab :
                    nfEntra.ValContab - nfEntra.Valfrete;
            }
        }
        private string ObterNomeCliente(ObjetoNfEntra nfEntra)
        {
            // Se tpo começa com "9", é transferência entre filiais
            if (nfEntra.Tpo?.StartsWith("9") == true)
            {
                // Returns an empty string when NomeFilial is null.
                return nfEntra.NomeFilial?.Trim() ?? "";
            }

            // Caso contrário, pega Razao ou NomePessoa
            string razao;

            // A RazaoSocial that is only spaces is not empty, so it is returned trimmed to ""
            // without falling back to NomePessoa.
            if (!string.IsNullOrEmpty(nfEntra.RazaoSocial))
            {
                razao = nfEntra.RazaoSocial.Trim();
                // Keeps at most 40 characters. Math.Min stops Substring from throwing on shorter
                // names.
                return razao.Substring(0, Math.Min(40, razao.Length));
            }
            else
            {
                var nome = nfEntra.NomePessoa?.Trim() ?? "";
                return nome.Substring(0, Math.Min(40, nome.Length));
            }
        }
        /// <summary>
        /// Totals Quant times unit cost over the items. Unit cost is the newest survey cost for the
        /// product, taken from the product's own supplier and dated up to dataPesquisa. It returns
        /// 0 when the list is null or empty or when the date is null.
        /// </summary>
        private decimal CalcularCustoComPesquisa(List<ObjetoFixUltPesqDois> dadosItens, DateTime? dataPesquisa)
        {
            if (dadosItens == null || !dadosItens.Any() || dataPesquisa == null)
                return 0;

            decimal custoTotal = 0;

            // Distinct codes keep each product once in the IN list, even when it appears on
            // several items.
            var codigosUnicos = dadosItens
            .Select(x => x.CodPro)
            .Distinct()
            .ToList();

            // Montar query para buscar custos de pesquisa
            var pesquisaSql = $@"
            SELECT CodigoExterno, ValorCusto
            FROM (SELECT PE.OID, PE.CriadoEm, PE.CodigoExterno, PE.ValorCusto,
                    ROW_NUMBER() OVER (PARTITION BY PE.CodigoExterno ORDER BY PE.CriadoEm DESC, PE.OID DESC) AS Ordem
                FROM Pesquisa PE
                 JOIN ProdutoCad PR on PE.CodigoExterno = PR.CodPro 
                WHERE {SqlHelper.ToSqlWhereIn("PR.CodPro", codigosUnicos)}
                AND PE.rFornecedor = PR.CodFor 
                AND PE.CriadoEm <= {SqlHelper.FormatarDataSql(dataPesquisa)} ) X
            WHERE Ordem = 1";

            // ROW_NUMBER orders each product's surveys by CriadoEm, then OID, both descending, and
            // keeps Ordem = 1. The result therefore has at most one row per code: the latest one
            // on or before the date.
            var custosPesquisa = ExecutarSQL.DictAsObject(pesquisaSql, dbContext)
                .Select(row => new {
                    CodigoExterno = GetStringValue(row, "CodigoExterno"),
                    ValorCusto = GetDecimalValue(row, "ValorCusto")
                })
                .ToList();

            // Processar cada item
            foreach (var item in dadosItens)
            {
                var custoPesquisa = custosPesquisa.FirstOrDefault(p => p.CodigoExterno == item.CodPro)?.ValorCusto ?? 0;

                // A survey cost of 0 counts as missing. Example: Quant 4, no survey, PrecoComp 10
                // adds 40.
                var custoUnitario = custoPesquisa == 0 ? item.PrecoComp : custoPesquisa;

                custoTotal += item.Quant * custoUnitario;
            }

            return custoTotal;
        }
        
        /// <summary>
        /// Records a returned value on the seller's summary row, creating the row if needed. The
        /// value is added to Devolucao and subtracted from ValorPrecoVendido.
        /// </summary>
        private void GravarDev(
        decimal valorDev,
        string codVend,
        int numOrd,
        string numNota,
        string serie,
        string nomeCliente,
        List<ArquivoTemporario> listaArquivoTemporario)
        {
            // When codVend is empty or not found in VendedoCad, these defaults leave nomeVend
            // empty, so the return goes to the "SVEND" row.
            string nomeVend = "";
            int areaVend = 0;
            string? codGer = null;

            // Buscar dados do vendedor
            if (!string.IsNullOrEmpty(codVend))
            {
                var vendedorSql = @"
                SELECT Nome, AreaVend, CodGer 
                FROM VendedoCad 
                WHERE CodVend = '" + codVend.Replace("'", "''") + "'";

                var vendedorData = ExecutarSQL.DictAsObject(vendedorSql, dbContext)
                    .Select(row => new
                    {
                        Nome = GetStringValue(row, "Nome"),
                        AreaVend = GetIntValue(row, "AreaVend"),
                        CodGer = GetStringValue(row, "CodGer")
                    })
                    .FirstOrDefault();

                nomeVend = vendedorData?.Nome ?? "";
                areaVend = vendedorData?.AreaVend ?? 0;
                codGer = vendedorData?.CodGer;
            }

            // Verificar se arquivo temporario existe            

            ArquivoTemporario? arquivoTemporario = null;
            // When this finds a row, no new one is created; the row is looked up further down
            // instead.
            bool existeNaLista = VerificarExistenciaNaLista(nomeVend, codVend, numOrd, 0, listaArquivoTemporario);

            if (!existeNaLista)
            {
                // Verificar vendedor vazio
                if (string.IsNullOrEmpty(nomeVend))
                {
                    // Sellers without a name share the "SVEND" row, so that key is checked before
                    // a new row is built.
                    existeNaLista = VerificarExistenciaNaLista("Vendas sem Vendedor definido.", "SVEND", numOrd, 0, listaArquivoTemporario);
                }

                if (!existeNaLista)
                {
                    // The new row's Codigo matches the key the search further down uses. In
                    // analytic mode it also carries the note number, order, series and customer.
                    arquivoTemporario = new ArquivoTemporario();

                    if (!string.IsNullOrEmpty(nomeVend))
                    {
                        arquivoTemporario.Codigo = codVend;
                        arquivoTemporario.Descricao = nomeVend;
                    }
                    else
                    {
                        arquivoTemporario.Codigo = "SVEND";
                        arquivoTemporario.Descricao = "Vendas sem Vendedor definido.";
                    }

                    // Se analítico, adicionar dados da nota
                    if (AnaliticoOuSintetico.Valor == "A")
                    {
                        arquivoTemporario.NumeroNota = numNota;
                        arquivoTemporario.NumeroOrdem = numOrd;
                        arquivoTemporario.Serie = serie;
                        arquivoTemporario.NomeCliente = nomeCliente;
                    }

                    listaArquivoTemporario.Add(arquivoTemporario);
                }
            }

            // Buscar o arquivo temporario para atualizar
            if (arquivoTemporario == null)
            {
                // Buscar registro existente
                string codigoBusca = string.IsNullOrEmpty(nomeVend) ? "SVEND" : codVend;
                // Synthetic mode takes any row of the seller. Analytic mode also requires
                // NumeroOrdem to equal numOrd and NumeroPedido to be 0.
                arquivoTemporario = listaArquivoTemporario.FirstOrDefault(x =>
                            x.Codigo == codigoBusca &&
                            (AnaliticoOuSintetico.Valor == "A" ?
                                x.NumeroOrdem == numOrd && x.NumeroPedido == 0 : true));
            }

            // Atualizar valores se encontrou
            if (arquivoTemporario != null)
            {
                // Example: valorDev 315 raises Devolucao by 315 and lowers ValorPrecoVendido by
                // 315.
                arquivoTemporario.Devolucao += valorDev;
                arquivoTemporario.ValorPrecoVendido -= valorDev;
            }
        }

        /// <summary>
        /// For the return orders in numerosOrdemDevolucao, gets the cost of the returned goods per
        /// seller and order from two queries. It subtracts that cost from the matching summary rows
        /// and recomputes markup and gross margin. When the list is empty, nothing changes.
        /// </summary>
        public void CalcularCustoDevolucao(
            List<ArquivoTemporario> listaArquivoTemporario)
        {
            var resultadoCustoNF = new List<CustoDevolucao>();
            var resultadoCusto = new List<CustoDevolucao>();

            // Se tiver itens na lista de devolução
            if (numerosOrdemDevolucao.Any())
            {
                // Primeira query - NF de revenda/cliente
                var sqlCusto1 = @"
                SELECT IE.CodVend, IE.NumOrd, SUM(IC.PrecoComp * IE.Quant) AS Custo 
                FROM ItNfEntCad IE 
                JOIN ItNfSaiCad INS ON INS.NumOrd = IE.NumOrdDev AND INS.Item = IE.ItemDev 
                JOIN ItemCliCad IC ON IC.Item = INS.ItemPedido 
                WHERE IE.NumOrd IN ({LISTA_IN})
                GROUP BY IE.CodVend, IE.NumOrd";

                // The {LISTA_IN} placeholder is handed to ConsultarEmLotes along with the order
                // numbers as strings. Cost here is the customer-order item's PrecoComp, reached
                // through the original outgoing item (NumOrdDev/ItemDev), times the returned
                // quantity.
                resultadoCustoNF = ConsultarEmLotes(sqlCusto1, numerosOrdemDevolucao.Select(x => x.ToString()).ToList())
                    .Select(row => new CustoDevolucao
                    {
                        CodVend = GetStringValue(row, "CodVend"),
                        NumOrd = GetIntValue(row, "NumOrd"),
                        Custo = GetDecimalValue(row, "Custo")
                    })
                    .ToList();

                // Segunda query - NF de remessa
                var sqlCusto2 = @"
                SELECT IE.CodVend, IE.NumOrd, SUM(PR.PrecoComp * IE.Quant) AS Custo 
                FROM Produtocad PR 
                JOIN ItnfEntcad IE ON (PR.CodPro = IE.CodPro) 
                JOIN NfSaidacad NF ON (IE.NumOrdDev = NF.NumOrd) 
                WHERE IE.NumOrd IN ({LISTA_IN})
                    AND NF.NumPed < 8 
                GROUP BY IE.CodVend, IE.NumOrd";

                // Values items at the product's PrecoComp when the original invoice has NumPed
                // below 8. An order can appear in both result sets, and both costs are subtracted.
                resultadoCusto = ConsultarEmLotes(sqlCusto2, numerosOrdemDevolucao.Select(x => x.ToString()).ToList())
                    .Select(row => new CustoDevolucao
                    {
                        CodVend = GetStringValue(row, "CodVend"),
                        NumOrd = GetIntValue(row, "NumOrd"),
                        Custo = GetDecimalValue(row, "Custo")
                    })
                    .ToList();
            }

            // Combinar os dois resultados
            var resultadoCustoCombinado = new List<CustoDevolucao>();
            // Rows with an empty CodVend are skipped in the loop below, so their cost reaches no
            // row.
            resultadoCustoCombinado.AddRange(resultadoCustoNF);
            resultadoCustoCombinado.AddRange(resultadoCusto);

            // Processar os custos
            foreach (var custoDev in resultadoCustoCombinado.Where(x => !string.IsNullOrEmpty(x.CodVend)))
            {
                var codVend = custoDev.CodVend;

                ArquivoTemporario? arquivoTemporario = null;

                if (AnaliticoOuSintetico.Valor == "A")
                {
                    // Procurar match exato: Codigo, NumeroOrdem, NumeroPedido = 0    
                    arquivoTemporario = listaArquivoTemporario.FirstOrDefault(x =>
                        x.Codigo == codVend && x.NumeroOrdem == custoDev.NumOrd && x.NumeroPedido == 0);
                }
                else
                {
                    arquivoTemporario = listaArquivoTemporario.FirstOrDefault(x => x.Codigo == codVend);
                }

                if (arquivoTemporario != null)
                {
                    // Decrementar (ValorCusto = ValorCusto - custoDev)
                    arquivoTemporario.ValorCusto -= custoDev.Custo;

                    // Recalcular Markup
                    if (arquivoTemporario.ValorCusto == 0)
                    {
                        // A zero cost gives markup 0 instead of a division by zero.
                        arquivoTemporario.Markup = 0;
                    }
                    else
                    {
                        // Example: ValorPrecoVendido 1200 and ValorCusto 1000 give (1.2 - 1) * 100
                        // = 20.00.
                        arquivoTemporario.Markup = Math.Round((arquivoTemporario.ValorPrecoVendido / arquivoTemporario.ValorCusto - 1) * 100, 2);
                    }

                    // Recalcular Margem Bruta
                    if (arquivoTemporario.ValorPrecoVendido == 0)
                    {
                        arquivoTemporario.ValorMargemBruta = 0;
                    }
                    else
                    {
                        // Example: (1000 / 1200 - 1) * -100 = 16.666..., left unrounded, unlike
                        // markup.
                        arquivoTemporario.ValorMargemBruta = (arquivoTemporario.ValorCusto / arquivoTemporario.ValorPrecoVendido - 1) * -100;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same cost subtraction and recalculation to the list it is given. Unlike
        /// CalcularCustoDevolucao, a cost with an empty seller is mapped to "SVEND", so it reaches
        /// the row for sales without a seller.
        /// </summary>
        private void ProcessarCustosDevolucao(List<CustoDevolucao> resultadoCusto, List<ArquivoTemporario> listaArquivoTemporario)
        {
            foreach (var custoDev in resultadoCusto)
            {
                var codVend = string.IsNullOrEmpty(custoDev.CodVend) ? "SVEND" : custoDev.CodVend;

                ArquivoTemporario? arquivoTemporario = null;

                if (AnaliticoOuSintetico.Valor == "A")
                {
                    // Busca por vendedor + ordem, sem pedido
                    arquivoTemporario = listaArquivoTemporario.FirstOrDefault(x =>
                        x.Codigo == codVend &&
                        x.NumeroOrdem == custoDev.NumOrd &&
                        x.NumeroPedido == 0);
                }
                else
                {
                    // Busca apenas por vendedor
                    arquivoTemporario = listaArquivoTemporario.FirstOrDefault(x =>
                        x.Codigo == codVend);
                }

                if (arquivoTemporario != null)
                {
                    // Subtrair o custo da NF original do valor gravado
                    arquivoTemporario.ValorCusto -= custoDev.Custo;

                    // Recalcular markup com o custo revisado
                    // Markup = (ValorPrecoVendido / ValorCusto - 1) * 100
                    var markup = arquivoTemporario.ValorCusto == 0 ?
                        0 :
                        Math.Round((arquivoTemporario.ValorPrecoVendido / arquivoTemporario.ValorCusto - 1) * 100, 2);

                    // Recalcular margem bruta  
                    // Margem = (ValorCusto / ValorPrecoVendido - 1) * -100
                    var margem = arquivoTemporario.ValorPrecoVendido == 0 ?
                        0 :
                        (arquivoTemporario.ValorCusto / arquivoTemporario.ValorPrecoVendido - 1) * -100;

                    // Both figures are computed from the already reduced ValorCusto before either
                    // is stored.
                    arquivoTemporario.Markup = markup;
                    arquivoTemporario.ValorMargemBruta = margem;
                }
            }
        }
    }
}
