/*
 * Builds the SQL filters and queries behind a sales output summary, then folds output invoices
 * into one summary row per seller, or per seller and order in analytic mode. ObterWherePedidos and
 * ObterWhereFaturamento return fragments that begin with " AND ", so callers append them after a
 * WHERE they already wrote. ConstruirSqlNotaFiscalSaida and CalcularDiferencial instead put the
 * ObterWhereNotasFiscais text right after their FROM/JOIN lines. ProcessarDados takes the invoice
 * list, loads its lookup lists once, and then for each invoice either creates or updates an
 * ArquivoTemporario row, adding its values and the cost and markup results. All methods read the
 * shared filter properties, ParametrosImutaveis and dbContext.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Vml;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Pedido;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases.Usuario;
using NPOI.SS.UserModel;
using NPOI.XSSF.Streaming.Values;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
    {
        /// <summary>
        /// Builds the order filter. When no branch filter is chosen, it limits VD.FILIAL to the
        /// branches the current user may access. The branch entry and the SitVen entry are always
        /// added, so the result is never empty and always starts with " AND ".
        /// </summary>
        private string ObterWherePedidos()
        {
            // The user's authorized branch list is loaded even when Filiais is set. The using
            // block disposes the FiltroIn only after the string is built, and the string is all
            // that leaves this method.
            using (var oidFiltroInFiliais = new FiltroIn<int[]>(new ListarFiliaisAutorizadasPorUsuario().Executar(ParametrosImutaveis.OidUsuario, dbContext).Resultado.Filiais.Select(p => p.Oid).ToArray(), dbContext))
            {
                var criterios = new List<string>();
                

                // Monta o SQL detalhado de Faturamento via pedido ===============================================================================
                if (FiltroDefinido(Filiais))
                    criterios.Add(Filiais.ToSqlWhere("VD.FILIAL"));
                else
                    criterios.Add(oidFiltroInFiliais.ToSqlWhere("VD.FILIAL"));

                // Both date bounds go to the same VD.DTVEN column. Each filter's own ToSqlWhere
                // decides which comparison it emits.
                if (FiltroDefinido(DataInicial))
                    criterios.Add(DataInicial.ToSqlWhere("VD.DTVEN"));

                if (FiltroDefinido(DataFinal))
                    criterios.Add(DataFinal.ToSqlWhere("VD.DTVEN"));

                if (FiltroDefinido(Clientes))
                    criterios.Add(Clientes.ToSqlWhere("PD.CODCLIE"));

                if (FiltroDefinido(Vendedores))
                    criterios.Add(Vendedores.ToSqlWhere("PD.CODVEND"));

                if (FiltroDefinido(Tpos))
                    criterios.Add(Tpos.ToSqlWhere("PD.TPO"));

                // This adds to any Tpos filter rather than replacing it: with "S", only TPO codes
                // starting with '2' remain among those already selected.
                if (NotasFiscaisDeVenda.FiltroPreenchido() && NotasFiscaisDeVenda.Valor == "S")
                    criterios.Add("PD.TPO LIKE '2%'");

                //Somente considera os pedidos
                criterios.Add("PD.SitVen in ('2', '3')");

                // The restriction is on by default and is skipped only when the user explicitly
                // answers "N".
                if (SomenteIntegradasComFaturamento())
                    criterios.Add(CriterioTpoIntegraComFaturamento("PD.TPO"));

                return criterios.Any() ? " AND " + string.Join(" AND ", criterios) : string.Empty;
            }
        }

        /// <summary>
        /// True when the filter is unfilled or holds anything other than "N". Unset gives true, "S"
        /// gives true, "N" gives false.
        /// </summary>
        private bool SomenteIntegradasComFaturamento()
            => !NotasIntegradasComFaturamento.FiltroPreenchido() || NotasIntegradasComFaturamento.Valor != "N";

        /// <summary>
        /// Builds an IN subquery over TPO_R.HIERARQUIANUMERO. Among the ancestors of a TPO in
        /// DESCENDENCIATPO that have a TPOINTERFERENCIA row for this integration key, only the one
        /// with the lowest NIVEL counts. The TPO is kept only if that row's trimmed VALOR is 'S'.
        /// campoTpo is inserted verbatim, so it must be a valid column expression in the caller's
        /// query.
        /// </summary>
        private static string CriterioTpoIntegraComFaturamento(string campoTpo)
        {
            // Used in both the outer join and the MIN(NIVEL) subquery. The two must use the same
            // key, or the level chosen would not match the row being tested.
            const int INTEGRACAO_COM_FATURMENTO = 16100;
            return $@"{campoTpo} IN (
                SELECT T.HIERARQUIANUMERO
                FROM TPO_R T (NOLOCK)
                    JOIN DESCENDENCIATPO D (NOLOCK) ON D.RSUB = T.OID
                    JOIN TPOINTERFERENCIA I (NOLOCK) ON I.RTPO = D.RSUPER AND I.RTPOINTEGRACAO = {INTEGRACAO_COM_FATURMENTO}
                WHERE RTRIM(I.VALOR) = 'S'
                AND D.NIVEL = (SELECT MIN(D2.NIVEL)
                               FROM DESCENDENCIATPO D2 (NOLOCK)
                                   JOIN TPOINTERFERENCIA I2 (NOLOCK) ON I2.RTPO = D2.RSUPER AND I2.RTPOINTEGRACAO = {INTEGRACAO_COM_FATURMENTO}
                               WHERE D2.RSUB = T.OID))";
        }

        /// <summary>
        /// Billing filter over a column the caller picks. The column is unqualified, so the
        /// caller's query must resolve it, and NUMPED, without ambiguity.
        /// </summary>
        private string ObterWhereFaturamento(string campoData)
        {
            var criterios = new List<string>();

            // Always added, so the method never returns an empty string.
            criterios.Add("NUMPED = 0");

            if (FiltroDefinido(DataInicial))
                criterios.Add(DataInicial.ToSqlWhere(campoData));

            if (FiltroDefinido(DataFinal))
                criterios.Add(DataFinal.ToSqlWhere(campoData));

            return !criterios.Any() ? string.Empty : " AND " + string.Join(" AND ", criterios);
        }

        /// <summary>
        /// Returns zero unless the company uses resale and does not use the commission-by-referral
        /// handling. Otherwise it sums VALCONTAB minus VALNFCHE over invoices with a nonzero
        /// VALNFCHE. For example, rows of 100−80 and 50−60 give 20 + (−10) = 10.
        /// </summary>
        private decimal CalcularDiferencial()
        {
            var empresaUtilizaRevenda = ParametroOrcamentoComRevenda(dbContext, ParametrosImutaveis.OidEmpresa);
            var utilizaTratamentoComissaoPorIndicacao = ParametroUtilizaTratamentoComissaoPorIndicacao(dbContext, ParametrosImutaveis.OidEmpresa);

            if (!empresaUtilizaRevenda || utilizaTratamentoComissaoPorIndicacao)
                return decimal.Zero;

            var wherePadraoNf = ObterWhereNotasFiscais();

            // The fixed "AND NF.VALNFCHE <> 0" requires the interpolated filter to already include
            // a WHERE. Grouping by CODVEND and DTCANCEL only splits the rows, because the C# side
            // sums them all back together.
            var sqlDifCon = $@"SELECT NF.CODVEND,
                                SUM(NF.VALCONTAB - NF.VALNFCHE) DIFCONNF
                                FROM NFSAIDACAD NF
                                    JOIN FILIALCAD FL ON (NF.FILIAL = FL.FILIAL)
                                {wherePadraoNf}
                                AND NF.VALNFCHE <> 0
                                GROUP BY NF.CODVEND, NF.DTCANCEL";

            // Each grouped row gives its DIFCONNF, read through GetDecimalValue. The grand total
            // across sellers is returned.
            var resultadoDiferencial = ExecutarSQL.DictAsObject(sqlDifCon, dbContext)
                .Select(row => new 
                {
                    ValorDiferencial = GetDecimalValue(row, "DIFCONNF")  
                })
                    .Sum(x => x.ValorDiferencial);

            return resultadoDiferencial;
        }

        /// <summary>
        /// Loads output invoices with NUMPED 0 or 7. The money columns are summed for each distinct
        /// combination of seller, invoice number, order number, NUMPED, series, cancel date, TPO
        /// and the three names. F2 is joined only for TPO codes starting with '9', so NOMEFILIAL is
        /// the FILTRANSF branch name there and null otherwise.
        /// </summary>
        private List<ObjetoNfSai> ConstruirSqlNotaFiscalSaida()
        {
            string SqlSaida = ObterWhereNotasFiscais();

            var NfSaidacad = @$"SELECT NF.CODVEND,
                            SUM(NF.VALCONTAB) AS VALCONTAB,
                            SUM(NF.VALNFCHE) AS VALNFCHE,
                            SUM(NF.VALENTRAD) AS VALENTRAD,
                            SUM(DESCONTO) AS DESCONTO,
                            SUM(NF.COMISSAO) AS COMISSAO,
                            SUM(NF.VALFRETE) AS VALFRETE,
                            SUM(NF.OUTRASDESPESASINCLUSAS) OUTRASDESPESASINCLUSAS,
                            SUM(NF.VALSEGURO) AS VALSEGURO,
                            NF.NUMNOTA,
                            NF.NUMORD,
                            NF.NUMPED,
                            NF.SERIE,
                            NF.TPO,
                            P.RAZAOSOCIAL,
                            I.NOME NOMEPESSOA,
                            F2.NOME NOMEFILIAL
                        FROM NFSAIDACAD NF
                            JOIN FILIALCAD FL ON NF.FILIAL = FL.FILIAL
                            LEFT JOIN FILIALCAD F2 ON LEFT(NF.TPO,1) = '9' AND NF.FILTRANSF = F2.FILIAL
                            LEFT JOIN ITEM I ON NF.CODCLIE = I.OID
                            LEFT JOIN PESSOA P ON NF.CODCLIE = P.OID
                        {SqlSaida}
                        AND NF.NUMPED IN (0, 7)
                        GROUP BY NF.CODVEND, NF.NUMNOTA, NF.NUMORD, NF.NUMPED, NF.SERIE, NF.DTCANCEL, NF.TPO, P.RAZAOSOCIAL, I.NOME, F2.NOME";

            // The rows are converted to a list right away, because ProcessarDados both passes this
            // list on and iterates it.
            var resultadoNotaFiscalSaida = ExecutarSQL.DictAsObject(NfSaidacad, dbContext)
                .Select(row => new ObjetoNfSai
                {
                    CodVend = GetStringValue(row, "CODVEND"),
                    ValContab = GetDecimalValue(row, "VALCONTAB"),
                    ValNfChe = GetDecimalValue(row, "VALNFCHE"),
                    ValEntrad = GetDecimalValue(row, "VALENTRAD"),
                    Desconto = GetDecimalValue(row, "DESCONTO"),
                    Comissao = GetDecimalValue(row, "COMISSAO"),
                    ValFrete = GetDecimalValue(row, "VALFRETE"),
                    OutrasDespesasInclusas = GetDecimalValue(row, "OUTRASDESPESASINCLUSAS"),
                    ValSeguro = GetDecimalValue(row, "VALSEGURO"),
                    NumNota = GetStringValue(row, "NUMNOTA"),
                    NumOrd = GetIntValue(row, "NUMORD"),
                    NumPed = GetIntValue(row, "NUMPED"),
                    Serie = GetStringValue(row, "SERIE"),
                    Tpo = GetStringValue(row, "TPO"),
                    RazaoSocial = GetStringValue(row, "RAZAOSOCIAL"),
                    NomePessoa = GetStringValue(row, "NOMEPESSOA"),
                    NomeFilial = GetStringValue(row, "NOMEFILIAL")
                })
                .ToList();

            return resultadoNotaFiscalSaida;
        }

        /// <summary>
        /// Per invoice, it resolves the seller, finds or creates the matching summary row, adds the
        /// invoice's values, then adds item discount, cost, sold price and freight from
        /// CalcularCustoDaVendaEMarkup. Rows come back in the order their key first appears in the
        /// input.
        /// </summary>
        public List<ArquivoTemporario> ProcessarDados(List<ObjetoNfSai> resultadoNotaFiscalSaida, decimal valorDiferencial)
        {
            var arquivoTemporario = new List<ArquivoTemporario>();

            // Lista de Saídas Temporárias
            var saidasTemporarias = ObterSaidasTemporarias(resultadoNotaFiscalSaida);

            // Query principal para buscar os dados necessários
            var (listaTotalMercadoriasPedido, listaDadosPedido, listaUltPesqDois, listaUltPesqTres, listaDadosProduto, listaUltPesqDoisNf) =
                MontarListasParaCalcularCustoDaVendaEMarkup(saidasTemporarias);

            // Dados dos vendedores
            var resultVendedores = ObterVendedor();
            // ToDictionary throws if two sellers share a code; a null code counts as "" for this.
            // Sellers missing from the dictionary are grouped under SVEND below.
            var vendedoresPorCodigo = resultVendedores.ToDictionary(v => v.CodVend ?? "", v => v);

            foreach (var nfSaida in resultadoNotaFiscalSaida)
            {

                // Resumo de venda
                var nomeVendedor = "";
                var codigoVendedor = "";
                var valorCustoDaVenda = 0.0m;
                var precoVendido = 0.0m;
                var valorMargemBruta = 0.0m;
                var markup = 0.0m;
                var valorDescontoCalculado = 0.0m;

                // A missing key leaves objetoVendedor null, which the next check treats the same
                // as an empty code.
                vendedoresPorCodigo.TryGetValue(nfSaida.CodVend ?? "", out var objetoVendedor);

                // Invoices with no matching seller, or a seller with an empty code, all share the
                // SVEND row.
                if (objetoVendedor == null || string.IsNullOrEmpty(objetoVendedor.CodVend))
                {
                    codigoVendedor = "SVEND";
                    nomeVendedor = "Vendas sem Vendedor definido.";
                }
                else
                {
                    codigoVendedor = objetoVendedor.CodVend;
                    nomeVendedor = objetoVendedor.Nome;
                }

                ArquivoTemporario? arquivoTemporarioVenda = null;

                // "A" (analytic) keeps one row per seller and NumOrd/NumPed pair. Any other value
                // keeps one row per seller. The lookup is a linear scan of the rows built so far.
                if (AnaliticoOuSintetico.Valor == "A")
                {
                    arquivoTemporarioVenda = arquivoTemporario.FirstOrDefault(x =>
                        x.Descricao == nomeVendedor &&
                        x.Codigo == codigoVendedor &&
                        x.NumeroOrdem == nfSaida.NumOrd &&
                        x.NumeroPedido == nfSaida.NumPed);
                }
                else
                {
                    arquivoTemporarioVenda = arquivoTemporario.FirstOrDefault(x =>
                        x.Descricao == nomeVendedor &&
                        x.Codigo == codigoVendedor);
                }

                if (arquivoTemporarioVenda == null)
                {
                    if (string.IsNullOrEmpty(objetoVendedor?.CodVend))
                    {
                        if (AnaliticoOuSintetico.Valor == "A")
                        {
                            arquivoTemporarioVenda = arquivoTemporario.FirstOrDefault(x =>
                                x.Descricao == "Vendas sem Vendedor definido." &&
                                x.Codigo == "SVEND" &&
                                x.NumeroOrdem == nfSaida.NumOrd &&
                                x.NumeroPedido == nfSaida.NumPed);
                        }
                        else
                        {
                            arquivoTemporarioVenda = arquivoTemporario.FirstOrDefault(x =>
                                x.Descricao == "Vendas sem Vendedor definido." &&
                                x.Codigo == "SVEND");
                        }
                    }
                }

                var valorContabilLocal = nfSaida.ValContab;

                // A new row starts from this invoice's amounts. ValorDescontoAC holds freight plus
                // insurance.
                if (arquivoTemporarioVenda == null)
                {
                    arquivoTemporarioVenda = new ArquivoTemporario
                    {
                        Codigo = codigoVendedor,
                        Descricao = nomeVendedor,
                        CodigoGerente = objetoVendedor?.CodGer,
                        AreaVenda = objetoVendedor?.AreaVend ?? 0,
                        ValorContabil = valorContabilLocal,
                        ValorEntrada = nfSaida.ValEntrad,
                        ValorDesconto = nfSaida.Desconto,
                        ValorComissao = nfSaida.Comissao,
                        ValorDescontoAC = nfSaida.ValFrete + nfSaida.ValSeguro
                    };

                    // Invoice identity fields are only stored in analytic mode, because a
                    // synthetic row mixes many invoices.
                    if (AnaliticoOuSintetico.Valor == "A")
                    {
                        arquivoTemporarioVenda.NumeroNota = nfSaida.NumNota;
                        arquivoTemporarioVenda.NumeroPedido = nfSaida.NumPed;
                        arquivoTemporarioVenda.NumeroOrdem = nfSaida.NumOrd;
                        arquivoTemporarioVenda.Serie = nfSaida.Serie;

                        if (AcrescentarClienteDaNfPedido.Valor == "S")
                        {
                            // TPO starting with '9' uses the branch name. Otherwise the trimmed
                            // RazaoSocial is used, else the trimmed NomePessoa, each cut to 40
                            // characters. A 45-character company name keeps its first 40.
                            var nomeCliente = nfSaida.Tpo?.StartsWith("9") ?? false
                                ? nfSaida.NomeFilial?.Trim() ?? ""
                                : !string.IsNullOrEmpty(nfSaida.RazaoSocial)
                                    ? nfSaida.RazaoSocial.Trim().Length > 40
                                        ? nfSaida.RazaoSocial.Trim().Substring(0, 40)
                                        : nfSaida.RazaoSocial.Trim()
                                    : nfSaida.NomePessoa?.Trim().Length > 40
                                        ? nfSaida.NomePessoa.Trim().Substring(0, 40)
                                        : nfSaida.NomePessoa?.Trim() ?? "";

                            arquivoTemporarioVenda.NomeCliente = nomeCliente;
                        }
                    }
                    arquivoTemporario.Add(arquivoTemporarioVenda);
                }
                else
                {
                    // An existing row only accumulates. The identity and client fields set at
                    // creation stay unchanged.
                    arquivoTemporarioVenda.ValorContabil += valorContabilLocal;
                    arquivoTemporarioVenda.ValorEntrada += nfSaida.ValEntrad;
                    arquivoTemporarioVenda.ValorDesconto += nfSaida.Desconto;
                    arquivoTemporarioVenda.ValorComissao += nfSaida.Comissao;
                    arquivoTemporarioVenda.ValorDescontoAC += (nfSaida.ValFrete + nfSaida.ValSeguro);
                }

                // Item-level discount for the order is added once per invoice, whether the row is
                // new or reused.
                valorDescontoCalculado = CalcularDescontoNoItem(nfSaida.NumPed);

                arquivoTemporarioVenda.ValorDesconto += valorDescontoCalculado;

                // Freight is zeroed only when ConsiderarFreteNoValorDaVenda is "S", NumPed is not
                // 0 or 7, and NumOrd is 0 or 7. For example, NumPed 12 with NumOrd 0 gives 0.
                // Otherwise the invoice freight is passed on.
                var valorFreteCalculado = ConsiderarFreteNoValorDaVenda.Valor == "S" && !(new int[] { 0, 7 }).Contains(nfSaida.NumPed) && (new int[] { 0, 7 }).Contains(nfSaida.NumOrd)
                    ? 0
                    : nfSaida.ValFrete;

                // Valores totais
                (var custoTotal, markup, decimal exibirPrecoVendido1, decimal exibirPrecoVendido2, decimal percentualMargem, decimal valorFreteDoPedido) = CalcularCustoDaVendaEMarkup(
                nfSaida.NumPed,
                nfSaida.NumOrd,
                valorFreteCalculado,
                ConsiderarValorDeIpi.Valor == "S",
                ConsiderarValorDeSt.Valor == "S",
                listaTotalMercadoriasPedido,
                listaDadosPedido,
                listaDadosProduto,
                listaUltPesqDois,
                listaUltPesqTres,
                listaUltPesqDoisNf);


                // Atribuição de valores atualizada
                arquivoTemporarioVenda.ValorCusto += custoTotal;
                // Markup and margin are overwritten, not summed. A row holding several invoices
                // keeps the values from the last one processed, while cost and sold price
                // accumulate.
                arquivoTemporarioVenda.Markup = markup;
                arquivoTemporarioVenda.ValorPrecoVendido += (exibirPrecoVendido1 + valorFreteDoPedido);
                arquivoTemporarioVenda.ValorMargemBruta = percentualMargem;

                // Condicional para isenção de pedidos/ordens
                // Evitar que o valor do orçamento esteja zerado, caso o navegador realize o agrupamento da coluna ValorContabil
                if (!((new int[] { 0, 7 }).Contains(nfSaida.NumPed)) && (new int[] { 0, 7 }).Contains(nfSaida.NumOrd))
                {
                    // When the sold price plus order freight is below this invoice's book value,
                    // the invoice's share is swapped for that price. For example, with a row total
                    // of 500 that includes this invoice's 200, and a sold price of 150 + 10, the
                    // total becomes 500 − 200 + 160 = 460.
                    if (valorContabilLocal > 0 && (exibirPrecoVendido1 + valorFreteDoPedido) < valorContabilLocal)
                        arquivoTemporarioVenda.ValorContabil = arquivoTemporarioVenda.ValorContabil - valorContabilLocal + (exibirPrecoVendido1 + valorFreteDoPedido);
                }

            }

            return arquivoTemporario;
        }
    }
}
