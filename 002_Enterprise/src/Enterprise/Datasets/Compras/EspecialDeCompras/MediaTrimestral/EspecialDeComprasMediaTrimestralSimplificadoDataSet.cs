/*
 * Loads one report row per product and stock branch. Each row carries period sales, a monthly
 * average of the three months before the start date, stock, distribution-centre stock and open
 * supplier-order quantity. Raw FiltrosRelatorioR0035 values are wrapped into filter objects that
 * feed three things: the branch-required validation, the human-readable Param* header strings, and
 * SQL fragments spliced into one query text. MontarQueryMediaTrimestral joins products to the
 * movement union from MontarSubQueryMovimentacao and to a per-branch stock subquery, optionally
 * cut by MontarWhereEstoque. _Carregar runs that text and maps each dictionary row to
 * ObjetoRetorno. _InicializaFiltros must run before the parameter or query code, because both
 * dereference the wrapper properties without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Datasets.Lib;
using static Enterprise.Utils.Parametros.SistemaVendas;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Compras.EspecialDeCompras.MediaTrimestral
{
    /// <summary>
    /// Bound to report code R0035 by the attribute. The generic base takes this class itself as its
    /// argument, so the ResultadoOperacao built in _Carregar carries this instance, with Dados
    /// already filled.
    /// </summary>
    [Relatorio("R0035")]
    public class EspecialDeComprasMediaTrimestralSimplificadoDataSet : Dataset<EspecialDeComprasMediaTrimestralSimplificadoDataSet>
    {
        /// <summary>
        /// Accepted comparison operators for the available-quantity filter. MontarWhereEstoque
        /// splices the operator text straight into SQL and replaces anything not found here with
        /// "&gt;=". The match is exact and case-sensitive, so surrounding spaces pass only because
        /// that method trims first.
        /// </summary>
        private static readonly string[] OperadoresComparacao = { ">=", "<=", ">", "<", "=", "<>", "!=" };

        /// <summary>
        /// Only forwards the context, raw filters and fixed parameters to the base and sets the
        /// menu access code. No filter is read here; the wrappers are built later in
        /// _InicializaFiltros.
        /// </summary>
        public EspecialDeComprasMediaTrimestralSimplificadoDataSet(
            EnterpriseDBContext dbContext,
            FiltrosRelatorioR0035 filtros,
            ParametrosImutaveis parametrosImutaveis
        ) : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "23";
        }

        /// <summary>
        /// Typed filter wrappers stay null until _InicializaFiltros builds them from the matching
        /// raw values. The header and query code reads Valor, FiltroPreenchido, FiltroDefinido and
        /// ToSqlWhere from them.
        /// </summary>
        public FiltroIn<int[]> ListaFornecedores { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIgual<string> ClasseProduto { get; set; }
        public FiltroIgual<string> Status { get; set; }
        public FiltroIgual<string> CodigoFilial { get; set; }
        public FiltroIgual<string> SomenteMovimentados { get; set; }
        public FiltroIgual<string> EmitirCodFabricanteNoLugarDoCodReferencia { get; set; }
        public FiltroIgual<string> DeduzirQuantidadeReservada { get; set; }
        /// <summary>
        /// Built from both the operator text and the number. MontarWhereEstoque uses only its Valor
        /// and takes the operator from CondicaoListarApenasItensQuantidadeDisponivel, after
        /// checking it against OperadoresComparacao.
        /// </summary>
        public Filtro<decimal> ListarApenasItensQuantidadeDisponivel { get; set; }
        /// <summary>
        /// The operator text is copied unchecked from the raw filters. The header shows it as
        /// typed, while the SQL path validates it.
        /// </summary>
        public string CondicaoListarApenasItensQuantidadeDisponivel { get; set; }
        public FiltroIgual<string> PaginarPorFornecedor { get; set; }
        public FiltroIgual<string> ImprimirTextoTecnicoOuDescricaoProduto { get; set; }
        public FiltroIgual<string> ImprimirApenasProdutosMovimentadosPorSaida { get; set; }
        public FiltroIn<string[]> ListaCodigoProduto { get; set; }
        public FiltroIn<string[]> ListaTpoNota { get; set; }
        public FiltroIn<int[]> ListaDisponibilidades { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        /// <summary>
        /// Display strings marked [Parametro] are filled by _InicializaParametros. Each falls back
        /// to "Não", or to a blank date mask for the period, when its filter is absent. None of
        /// them is used when building the SQL.
        /// </summary>
        [Parametro] public string ParamListaFornecedores { get; set; }
        [Parametro] public string ParamListaFornecedoresSelecionados { get; set; }
        [Parametro] public string ParamPeriodo { get; set; }
        [Parametro] public string ParamClasseProduto { get; set; }
        [Parametro] public string ParamStatus { get; set; }
        [Parametro] public string ParametroFilialSelecionada { get; set; }
        [Parametro] public string ParamSomenteMovimentos { get; set; }
        [Parametro] public string ParamEmitirCodFabricanteNoLugarDoCodReferencia { get; set; }
        [Parametro] public string ParamDeduzirQuantidadeReserva { get; set; }
        [Parametro] public string ParamListarApenasItensQuantidadeDisponivel { get; set; }
        [Parametro] public string ParamPaginarPorFornecedor { get; set; }
        [Parametro] public string ParamImprimirTextoTecnicoOuDescricaoProduto { get; set; }
        [Parametro] public string ParamImprimirApenasProdutosMovimentadosPorSaida { get; set; }
        [Parametro] public string ParamListaCodigoProduto { get; set; }
        [Parametro] public string ParamListaCodigoProdutoSelecionados { get; set; }
        [Parametro] public string ParamListaTpoNota { get; set; }
        [Parametro] public string ParamListaTpoNotaSelecionados { get; set; }
        [Parametro] public string ParamListaDisponibilidades { get; set; }
        [Parametro] public string ParamListaDisponibilidadesSelecionadas { get; set; }
        [Parametro] public string ParamImprimirDescricaoLonga { get; set; }

        /// <summary>
        /// Runs a pipeline with a single rule: the raw branch code must not be null. On failure it
        /// builds an ErroSistema with code E000A, whose message template gets the pipeline message
        /// substituted for %mensagem, and returns false. On success erroSistema stays null and the
        /// method returns true.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;

            // Checks the raw input object rather than the wrapper properties, so this method does
            // not depend on _InicializaFiltros having run.
            var filtros = (FiltrosRelatorioR0035)Filtros;
            var validacao = new PipelineValidacoes<FiltrosRelatorioR0035>(filtros)
                .Adicionar(
                    validacaoFn: (p) => p.CodigoFilial != null,
                    mensagem: "Informe uma filial"
                )
                .Executar();

            if (!validacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar(
                        "E000A",
                        new()
                        {
                            { "%mensagem", validacao.Mensagem }
                        })
                };
            }

            return validacao.DadosValidos;
        }

        /// <summary>
        /// Every property gets a wrapper object, even when its raw value is null. Later code can
        /// therefore call FiltroPreenchido and Valor without null checks. The list filters also
        /// receive dbContext.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var filtros = (FiltrosRelatorioR0035)Filtros;
            ListaFornecedores = new(filtros.ListaFornecedores, dbContext);
            DataInicial = new(filtros.DataInicial);
            DataFinal = new(filtros.DataFinal);
            ClasseProduto = new(filtros.ClasseProduto);
            Status = new(filtros.Status);
            CodigoFilial = new(filtros.CodigoFilial);
            SomenteMovimentados = new(filtros.SomenteMovimentados);
            EmitirCodFabricanteNoLugarDoCodReferencia = new(filtros.EmitirCodFabricanteNoLugarDoCodReferencia);
            DeduzirQuantidadeReservada = new(filtros.DeduzirQuantidadeReservada);
            CondicaoListarApenasItensQuantidadeDisponivel = filtros.CondicaoListarApenasItensQuantidadeDisponivel;
            // Receives the operator and the number together. The operator is also kept as plain
            // text above, because the header and MontarWhereEstoque read it from that string.
            ListarApenasItensQuantidadeDisponivel = new(filtros.CondicaoListarApenasItensQuantidadeDisponivel, filtros.ListarApenasItensQuantidadeDisponivel);
            PaginarPorFornecedor = new(filtros.PaginarPorFornecedor);
            ImprimirApenasProdutosMovimentadosPorSaida = new(filtros.ImprimirApenasProdutosMovimentadosPorSaida);
            ListaCodigoProduto = new(filtros.ListaCodigoProduto, dbContext);
            ListaTpoNota = new(filtros.ListaTpoNota, dbContext);
            ImprimirTextoTecnicoOuDescricaoProduto = new(filtros.ImprimirTextoTecnicoOuDescricaoProduto);
            ListaDisponibilidades = new(filtros.ListaDisponibilidades, dbContext);
            ImprimirDescricaoLonga = new(filtros.ImprimirDescricaoLonga);
        }

        /// <summary>
        /// Turns the wrapped filters into header text. Yes/no flags count as "Sim" only when the
        /// value is exactly "S", so lowercase or any other value gives "Não". List filters count as
        /// selected only when filled and non-empty.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // Four cases cover which dates are present; a missing side is shown as the mask
            // "__/__/____". The "/" in the custom format is the current culture's date separator.
            if (FiltroDefinido(DataInicial) && FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(DataInicial))
            {
                ParamPeriodo = $"{DataInicial.Valor:dd/MM/yyyy} até __/__/____";
            }
            else if (FiltroDefinido(DataFinal))
            {
                ParamPeriodo = $"__/__/____ até {DataFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodo = "__/__/____ até __/__/____";
            }

            // An empty array reads as "Não", the same as an absent filter, because of the Any()
            // check.
            ParamListaFornecedoresSelecionados = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any() ? "Sim" : "Não";
            ParamListaCodigoProdutoSelecionados = ListaCodigoProduto.FiltroPreenchido() && ListaCodigoProduto.Valor.Any() ? "Sim" : "Não";
            ParamListaTpoNotaSelecionados = ListaTpoNota.FiltroPreenchido() && ListaTpoNota.Valor.Any() ? "Sim" : "Não";
            ParamListaDisponibilidadesSelecionadas = ListaDisponibilidades.FiltroPreenchido() && ListaDisponibilidades.Valor.Any() ? "Sim" : "Não";
            // The product class is shown as typed, untrimmed, while the SQL trims it before the
            // LIKE.
            ParamClasseProduto = ClasseProduto.FiltroPreenchido() ? ClasseProduto.Valor : "Não";
            // ObterDescricaoStatus returns null when no status has that code, so ParamStatus then
            // holds null rather than "Não".
            ParamStatus = Status.FiltroPreenchido() ? ObterDescricaoStatus(dbContext, Status.Valor) : "Não";
            ParamSomenteMovimentos = SomenteMovimentados.FiltroPreenchido() && SomenteMovimentados.Valor == "S" ? "Sim" : "Não";
            ParamEmitirCodFabricanteNoLugarDoCodReferencia = EmitirCodFabricanteNoLugarDoCodReferencia.FiltroPreenchido() && EmitirCodFabricanteNoLugarDoCodReferencia.Valor == "S" ? "Sim" : "Não";
            ParamDeduzirQuantidadeReserva = DeduzirQuantidadeReservada.FiltroPreenchido() && DeduzirQuantidadeReservada.Valor == "S" ? "Sim" : "Não";
            ParamPaginarPorFornecedor = PaginarPorFornecedor.FiltroPreenchido() && PaginarPorFornecedor.Valor == "S" ? "Sim" : "Não";
            ParamImprimirApenasProdutosMovimentadosPorSaida = ImprimirApenasProdutosMovimentadosPorSaida.FiltroPreenchido() && ImprimirApenasProdutosMovimentadosPorSaida.Valor == "S" ? "Sim" : "Não";
            // Only "T" selects the "Texto Técnico" label. Anything else, including no value, shows
            // "Descrição do Produto", even when the query also applies the long description.
            ParamImprimirTextoTecnicoOuDescricaoProduto = ImprimirTextoTecnicoOuDescricaoProduto.FiltroPreenchido() && ImprimirTextoTecnicoOuDescricaoProduto.Valor == "T" ? "Texto Técnico" : "Descrição do Produto";
            // Uses FiltroDefinido, unlike the neighbouring list parameters that combine
            // FiltroPreenchido with Any(); names come from MontarListaFiltro.
            ParamListaDisponibilidades = FiltroDefinido(ListaDisponibilidades) ? MontarListaFiltro.NomesDisponibilidadesProduto<int[]>(dbContext, ListaDisponibilidades) : "Não";
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            ParamListaFornecedores = ListaFornecedores.FiltroPreenchido() && ListaFornecedores.Valor.Any() ? MontarListaFiltro.NomesFornecedores<int[]>(dbContext, ListaFornecedores) : "Não";
            ParametroFilialSelecionada = FiltroDefinido(CodigoFilial) ? CodigoFilial.Valor : "Não";
            ParamListaTpoNota = ListaTpoNota.FiltroPreenchido() && ListaTpoNota.Valor.Any() ? MontarListaFiltro.NomesTpOsPorHierarquiaNumero<string[]>(dbContext, ListaTpoNota) : "Não";
            // Product codes are joined as typed, e.g. ["A1","B2"] becomes "A1 - B2".
            ParamListaCodigoProduto = ListaCodigoProduto.FiltroPreenchido() && ListaCodigoProduto.Valor.Any() ? string.Join(" - ", ListaCodigoProduto.Valor) : "Não";
            // Non-empty only when reserve deduction is "S" and the quantity filter is filled; e.g.
            // operator "<" and value 5 gives "< 5". The operator text is shown as typed, whereas
            // MontarWhereEstoque substitutes ">=" for one outside OperadoresComparacao.
            ParamListarApenasItensQuantidadeDisponivel = DeduzirQuantidadeReservada.FiltroPreenchido() && DeduzirQuantidadeReservada.Valor == "S" ? ListarApenasItensQuantidadeDisponivel.FiltroPreenchido() ? $"{CondicaoListarApenasItensQuantidadeDisponivel} {ListarApenasItensQuantidadeDisponivel.Valor}" : "Não" : "Não";
        }

        /// <summary>
        /// Builds and runs the query, stores the mapped list in Dados and returns a success result.
        /// No failure result is produced here, and exceptions from the SQL execution are not caught
        /// in this method.
        /// </summary>
        public override ResultadoOperacao<EspecialDeComprasMediaTrimestralSimplificadoDataSet> _Carregar()
        {
            var resultado = ProcessarRelatorioMediaTrimestral();
            Dados = resultado;
            return ResultadoOperacao<EspecialDeComprasMediaTrimestralSimplificadoDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Runs the text from MontarQueryMediaTrimestral and maps each row dictionary. Keys are
        /// looked up in upper case while the SQL aliases are mixed case (CodPro, Descr). Each field
        /// therefore depends on ExecutarSQL.DictAsObject returning upper-case or case-insensitive
        /// keys; otherwise it falls back to "", 0 or null.
        /// </summary>
        private List<ObjetoRetorno> ProcessarRelatorioMediaTrimestral()
        {
            var query = MontarQueryMediaTrimestral();
            var resultado = ExecutarSQL.DictAsObject(query, dbContext).Select(row => new ObjetoRetorno
            {
                CodigoProduto = GetStringValue(row, "CODPRO"),
                Descricao = GetStringValue(row, "DESCR"),
                NomeFornecedor = GetStringValue(row, "NOMEFORNECEDOR"),
                Referencia = GetStringValue(row, "CODINTERNO"),
                Unidade = GetStringValue(row, "UNID1"),
                QuantidadeMinimaCompra = GetDecimalValue(row, "QTMINCOMPR"),
                VendasPeriodo = GetDecimalValue(row, "VENDASPERIODO"),
                MediaTrimestre = GetDecimalValue(row, "MEDIATRIMESTRE"),
                DataUltimaCompra = GetDateTimeValue(row, "DTULTCOMP"),
                EstoqueAtual = GetDecimalValue(row, "QUANT"),
                QuantidadeCentroDeDistribuicoes = GetDecimalValue(row, "ESTOQUECD"),
                QuantidadeEmAberto = GetDecimalValue(row, "QTDABERTOPEDFOR"),
                Disponibilidade = GetStringValue(row, "DISPONIBILIDADE"),
                CodigoFornecedor = GetStringValue(row, "CODFOR"),
                Filial = GetStringValue(row, "FILIAL"),
                NomeFilial = GetStringValue(row, "NOMEFILIAL"),
            }).ToList();

            return resultado;
        }

        /// <summary>
        /// Assembles the main query from pieces chosen by the yes/no filters. Each optional column
        /// must appear consistently in the SELECT, the GROUP BY and the ORDER BY. That is why the
        /// description column and its GROUP BY list are chosen together, and why the supplier-oid
        /// GROUP BY entry follows the same flag as its column.
        /// </summary>
        private string MontarQueryMediaTrimestral()
        {
            string descricaoProduto;
            string descricaoProdutoGroupBy;
            // With deduction on, the stock column becomes "Estoque.Quant - Estoque.QuantReserv AS
            // Quant", so EstoqueAtual is net of reservations. Both columns are already in the
            // GROUP BY.
            var deduzirReserva = DeduzirQuantidadeReservada.Valor == "S" ? " - Estoque.QuantReserv " : "";
            // Without supplier pagination, a one-space literal keeps the CodFor column present;
            // GetStringValue trims it to "".
            var codigoFornecedorSql = PaginarPorFornecedor?.Valor == "S" ? "ForneceCad.Oid AS CodFor," : "' ' AS CodFor,";
            // Swaps in the manufacturer code but keeps the alias CodPro, so CodigoProduto is
            // filled either way. The GROUP BY always lists ComplementoProduto.CodProFabricante, so
            // both choices are grouped, and the ORDER BY switches to match.
            var codigoProduto = EmitirCodFabricanteNoLugarDoCodReferencia?.Valor == "S" ? "ComplementoProduto.CodProFabricante AS CodPro," : "ProdutoCad.CodPro,";

            // When technical text or long description is requested, the description becomes a CASE
            // expression. Every column it reads is listed in descricaoProdutoGroupBy, because a
            // non-aggregated column must be grouped.
            if (ImprimirTextoTecnicoOuDescricaoProduto?.Valor == "T" || ImprimirDescricaoLonga?.Valor == "S")
            {
                var imprimirTextoTecnico = ImprimirTextoTecnicoOuDescricaoProduto?.Valor == "T";
                var imprimirDescricaoLonga = ImprimirDescricaoLonga?.Valor == "S";

                if (imprimirTextoTecnico && imprimirDescricaoLonga)
                {
                    // Priority with both options: technical text first, then long description,
                    // then ProdutoCad.Descr. Texto01 and Texto02 are concatenated with nulls read
                    // as empty; e.g. Texto01 null and Texto02 ' ' trims to blank, so the long
                    // description is tried next.
                    descricaoProduto = @"CASE 
                    WHEN LTRIM(RTRIM(COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, ''))) <> ''
                    THEN COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, '')
                    WHEN LTRIM(RTRIM(COALESCE(ComplementoProduto.DescricaoLonga, ''))) <> ''
                    THEN ComplementoProduto.DescricaoLonga
                    ELSE ProdutoCad.Descr
                END AS Descr,";
                    descricaoProdutoGroupBy = @"ProdutoCad.Descr,
                    ProdGesCad.Texto01,
                    ProdGesCad.Texto02,
                    ComplementoProduto.DescricaoLonga,";
                }
                else if (imprimirTextoTecnico)
                {
                    // Technical text only: the concatenated texts win when non-blank after
                    // trimming, else ProdutoCad.Descr.
                    descricaoProduto = @"CASE 
                    WHEN LTRIM(RTRIM(COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, ''))) <> ''
                    THEN COALESCE(ProdGesCad.Texto01, '') + COALESCE(ProdGesCad.Texto02, '')
                    ELSE ProdutoCad.Descr
                END AS Descr,";
                    descricaoProdutoGroupBy = @"ProdutoCad.Descr,
                    ProdGesCad.Texto01,
                    ProdGesCad.Texto02,";
                }
                else
                {
                    // Long description only, reached when the technical option is off but
                    // ImprimirDescricaoLonga is "S"; falls back to ProdutoCad.Descr when it is
                    // blank.
                    descricaoProduto = @"CASE
                    WHEN LTRIM(RTRIM(COALESCE(ComplementoProduto.DescricaoLonga, ''))) <> ''
                    THEN ComplementoProduto.DescricaoLonga
                    ELSE ProdutoCad.Descr
                END AS Descr,";
                    descricaoProdutoGroupBy = @"ProdutoCad.Descr,
                    ComplementoProduto.DescricaoLonga,";
                }
            }else
            {
                descricaoProduto = "ProdutoCad.Descr,";
                descricaoProdutoGroupBy = "ProdutoCad.Descr,";
            }
            
            // The branch condition goes inside the stock subquery with a "WHERE" prefix, because
            // it is the only condition there.
            string filialWhere = FiltroDefinido(CodigoFilial) ? CodigoFilial.ToSqlWhere("WHERE Filial") : "";

            // VendasPeriodo is orders plus exit invoices minus entry invoices within the dates.
            // MediaTrimestre applies the same formula to the three months before the start,
            // divided by 3; e.g. 30+60−6 gives 28. Inner joins keep only products with a movement
            // row and a per-branch stock row, grouped to one line per product and branch. The open
            // supplier-order quantity sums ITEMFORCAD for the product across all its rows.
            // EstoqueCD sums net stock over branches picked through ADITIVO_R with a fixed
            // RDEFINICAO. Disponibilidade shortens one long phrase.
            var sql = $@"
            SELECT
                FilialCad.Filial,
                FilialCad.Nome AS NomeFilial,
                ForneceCad.Nome AS NomeFornecedor,
                {codigoFornecedorSql}
                {codigoProduto}
                ProdutoCad.CodInterno,
                MAX(Estoque.QtMinCompr) AS QtMinCompr,
                {descricaoProduto}
                ProdutoCad.Unid1,
                SUM(Dados.PedidoMes) + SUM(Dados.NotaMes) - SUM(Dados.DevolvidaMes) AS VendasPeriodo,
                ((SUM(Dados.PedidoTrimestre) + SUM(Dados.NotaTrimestre) - SUM(Dados.DevolvidaTrimestre)) / 3) AS MediaTrimestre,
                ProdutoCad.DtUltComp, 
                ProdutoCad.PrecoComp,
                ProdutoCad.PrecoVen,
                Estoque.Quant{deduzirReserva} AS Quant,
                (SELECT SUM(ITFC.QUANT - ITFC.QUANTREC)
                FROM ITEMFORCAD ITFC
                WHERE ITFC.CODPRO = ProdutoCad.CodPro) AS QtdAberToPedFor,
                (SELECT SUM(I.QUANT - I.QTDERESERV)
                FROM ITEMFILEST I
                WHERE I.FILIAL IN (
                    SELECT F.FILIAL
                    FROM ADITIVO_R ADT
                    INNER JOIN FILIALCAD F ON ADT.RITEM = F.OID
                    WHERE ADT.RDEFINICAO = '26804'
                ) AND I.CODPRO = PRODUTOCAD.CODPRO) AS EstoqueCD,
                C.PercIpi AS AliqIpi,
                REPLACE(item.Nome, 'Não disponível para venda', 'Não Disp.') AS Disponibilidade
            FROM ProdutoCad
                LEFT JOIN item ON item.oid = ProdutoCad.Disponibilidade
                INNER JOIN ({MontarSubQueryMovimentacao()}) Dados ON Dados.CodPro = ProdutoCad.CodPro
                INNER JOIN (
                    SELECT CodPro,
                        SUM(Quant) AS Quant,
                        SUM(QtdeReserv) AS QuantReserv,
                        MAX(QtMinCompr) AS QtMinCompr,
                        Filial
                    FROM ItemFilEst
                    {filialWhere}
                    GROUP BY CodPro, Filial
                ) Estoque ON Estoque.CodPro = ProdutoCad.CodPro
                LEFT OUTER JOIN ClaFiscCad C ON C.CF = ProdutoCad.CF
                LEFT OUTER JOIN ComplementoProduto ON ComplementoProduto.CodPro = ProdutoCad.CodPro
                LEFT OUTER JOIN ProdGesCad ON ProdGesCad.CodPro = ProdutoCad.CodPro
                LEFT OUTER JOIN ForneceCad ON ForneceCad.Oid = ProdutoCad.CodFor
                LEFT OUTER JOIN FilialCad ON FilialCad.Filial = Estoque.Filial
            {MontarWhereEstoque()}
            GROUP BY
                Estoque.Filial,
                ProdutoCad.CodPro,
                ComplementoProduto.CodProFabricante,
                {descricaoProdutoGroupBy}
                ProdutoCad.Unid1,
                ForneceCad.Nome,
                ProdutoCad.DtUltComp,
                ProdutoCad.PrecoComp, 
                ProdutoCad.PrecoVen,
                Estoque.QuantReserv, 
                Estoque.Quant,
                ProdutoCad.CodInterno,
                FilialCad.Filial,
                FilialCad.Nome,
                {(PaginarPorFornecedor?.Valor == "S" ? "ForneceCad.Oid," : "")}
                C.PercIpi,
                item.Nome
            ORDER BY
                Estoque.Filial,
                NomeFornecedor,
                {(EmitirCodFabricanteNoLugarDoCodReferencia?.Valor == "S" ? "ComplementoProduto.CodProFabricante" : "ProdutoCad.CodPro")}";

            return sql;
        }

        /// <summary>
        /// Builds three UNIONed blocks: customer order items, exit invoice items and entry invoice
        /// items. Each block yields per product a period quantity and a quarter quantity in its own
        /// column pair, with zeros elsewhere, so the outer SUMs add or subtract each source
        /// separately. Each block left-joins ProdutoCad to an inner union of a period half and a
        /// quarter half. The quarter spans from three months before DataInicial up to, but
        /// excluding, it; AddMonths clamps to the last valid day of the month.
        /// </summary>
        private string MontarSubQueryMovimentacao()
        {
            var tpoVarejoFilial = ObterParametroTpoVarejo(dbContext, ParametrosImutaveis.OidEmpresa);
            // The branch and TPO filters are rendered once per movement table with that table's
            // own column. Each fragment is reused in both the period half and the quarter half of
            // its block.
            var tpoPedidoFilialSql = FiltroDefinido(CodigoFilial) ? CodigoFilial.ToSqlWhere("AND PediCliCad.Filial") : "";
            var tpoPedidoTpoNotaSql = FiltroDefinido(ListaTpoNota) ? ListaTpoNota.ToSqlWhere("AND PediCliCad.TPO") : "";
            var filialNotSaida = FiltroDefinido(CodigoFilial) ? CodigoFilial.ToSqlWhere("AND NfSaidaCad.Filial") : "";
            var tpoNotaSaida = FiltroDefinido(ListaTpoNota) ? ListaTpoNota.ToSqlWhere("AND NfSaidaCad.TPO") : "";
            var filialNotEntrada = FiltroDefinido(CodigoFilial) ? CodigoFilial.ToSqlWhere("AND NfEntraCad.Filial") : "";
            var tpoNotaEntrada = FiltroDefinido(ListaTpoNota) ? ListaTpoNota.ToSqlWhere("AND NfEntraCad.TPO") : "";
            // The retail TPO is looked up with the current branch oid, and its hierarchy number is
            // used to exclude exit invoices.
            var tpoVarejoTpoPedido = ObterParametroTpoVarejo(dbContext, ParametrosImutaveis.OidFilial);
            var tpoVarejoTpoPedidoReturn = "";

            // Applied only when the lookup yields a non-empty value. Single quotes are doubled so
            // the value stays one SQL string literal.
            if (!string.IsNullOrEmpty(tpoVarejoTpoPedido))
            { tpoVarejoTpoPedidoReturn = "AND NfSaidaCad.Tpo <> '"+tpoVarejoTpoPedido.Replace("'", "''")+"'"; }

            var somenteMovimentadosCondicao = "";
            // Either flag keeps only rows with a nonzero period or quarter quantity from that
            // block's own source. Products without movement come from the LEFT JOIN with NULL
            // quantities, and NULL <> 0 is not true, so they drop out too. Without either flag
            // they stay, and SUM ignores their NULLs.
            if (SomenteMovimentados.Valor == "S" || ImprimirApenasProdutosMovimentadosPorSaida.Valor == "S") {
                somenteMovimentadosCondicao = "AND (Dados.Quant <> 0 OR Dados.QuantTrimestre <> 0)";
            }
            // Matches a class prefix after trimming and doubling quotes; e.g. "01 " becomes LIKE
            // '01%'.
            var classeProdutoCondicao = !string.IsNullOrEmpty(ClasseProduto?.Valor) ? "AND ProdutoCad.ClasProd LIKE '" + ClasseProduto.Valor.Trim().Replace("'", "''") + "%'" : "";
            // These product-level filters are repeated in the outer WHERE of all three blocks, so
            // every source sees the same product set.
            var statusProdutoSql = FiltroDefinido(Status) ? Status.ToSqlWhere("AND ProdutoCad.Status") : "";
            var fornecedorProdutoSql = FiltroDefinido(ListaFornecedores) ? ListaFornecedores.ToSqlWhere("AND ProdutoCad.CodFor") : "";
            var codProProdutoSql = FiltroDefinido(ListaCodigoProduto) ? ListaCodigoProduto.ToSqlWhere("AND ProdutoCad.CodPro") : "";
            var disponibilidadeSql = FiltroDefinido(ListaDisponibilidades) ? ListaDisponibilidades.ToSqlWhere("AND ProdutoCad.Disponibilidade") : "";
            
            // UNION removes duplicate rows, but rows from different halves or blocks differ in
            // which column holds the quantity. A duplicate can therefore only be an all-zero row,
            // and the outer sums stay the same. Without DataInicial the quarter halves get no date
            // condition at all, so they total every matching movement.
            string sql = $@"
            SELECT ProdutoCad.CodPro, 
                Dados.Quant AS PedidoMes, 
                Dados.QuantTrimestre AS PedidoTrimestre, 
                0 AS NotaMes, 0 AS NotaTrimestre, 0 AS DevolvidaMes, 0 AS DevolvidaTrimestre
            FROM ProdutoCad
            LEFT OUTER JOIN (
                SELECT ItemCliCad.CodPro, SUM(ItemCliCad.Quant) AS Quant, 0 AS QuantTrimestre
                FROM ItemCliCad 
                INNER JOIN PediCliCad ON ItemCliCad.NumPed = PediCliCad.NumPed
                WHERE ItemCliCad.SitFat = '0'
                AND PediCliCad.SitVen = '2'
                AND LEFT(PediCliCad.Tpo, 1) = '2'
                {(FiltroDefinido(DataInicial) ? DataInicial.ToSqlWhere("AND PediCliCad.DtPedido") : "")}
                {(FiltroDefinido(DataFinal) ? DataFinal.ToSqlWhere("AND PediCliCad.DtPedido") : "")}
                {tpoPedidoFilialSql}
                {tpoPedidoTpoNotaSql}
                GROUP BY ItemCliCad.CodPro
                UNION
                SELECT ItemCliCad.CodPro, 0 AS Quant, SUM(ItemCliCad.Quant) AS QuantTrimestre
                FROM ItemCliCad 
                INNER JOIN PediCliCad ON ItemCliCad.NumPed = PediCliCad.NumPed
                WHERE ItemCliCad.SitFat = '0'
                AND PediCliCad.SitVen = '2'
                AND LEFT(PediCliCad.Tpo, 1) = '2'
                {(FiltroDefinido(DataInicial) ? $"AND PediCliCad.DtPedido >= {SqlHelper.FormatarValorSql(DataInicial.Valor.Value.AddMonths(-3))} " : "")}
                {(FiltroDefinido(DataInicial) ? $"AND PediCliCad.DtPedido < {SqlHelper.FormatarValorSql(DataInicial.Valor.Value)} " : "")}
                {tpoPedidoFilialSql}
                {tpoPedidoTpoNotaSql}
                GROUP BY ItemCliCad.CodPro
            ) Dados ON ProdutoCad.CodPro = Dados.CodPro
            WHERE 1 = 1
                {somenteMovimentadosCondicao}
                {classeProdutoCondicao}
                {statusProdutoSql}
                {fornecedorProdutoSql}
                {codProProdutoSql}
                {disponibilidadeSql}
            
            UNION
            
            SELECT ProdutoCad.CodPro, 
                0 AS PedidoMes, 0 AS PedidoTrimestre, 
                Dados.Quant AS NotaMes, Dados.QuantTrimestre AS NotaTrimestre, 0 AS DevolvidaMes, 0 AS DevolvidaTrimestre
            FROM ProdutoCad 
            LEFT OUTER JOIN (
                SELECT ItNfSaiCad.CodPro, SUM(ItNfSaiCad.Quant) AS Quant, 0 AS QuantTrimestre
                FROM ItNfSaiCad 
                INNER JOIN NfSaidaCad ON ItNfSaiCad.NumOrd = NfSaidaCad.NumOrd
                WHERE LEFT(NfSaidaCad.Tpo,1) = '2'
                {tpoVarejoTpoPedidoReturn}
                AND NfSaidaCad.Atualiz = 1
                AND NfSaidaCad.FlagEmit = 1
                AND NfSaidaCad.DtCancel IS NULL
                AND NfSaidaCad.est > 0
                {(FiltroDefinido(DataInicial) ? DataInicial.ToSqlWhere("AND NfSaidaCad.DtEmis") : "")}
                {(FiltroDefinido(DataFinal) ? DataFinal.ToSqlWhere("AND NfSaidaCad.DtEmis") : "")}
                {filialNotSaida}
                {tpoNotaSaida}
                GROUP BY ItNfSaiCad.CodPro
                UNION
                SELECT ItNfSaiCad.CodPro, 0 AS Quant, SUM(ItNfSaiCad.Quant) AS QuantTrimestre
                FROM ItNfSaiCad 
                INNER JOIN NfSaidaCad ON ItNfSaiCad.NumOrd = NfSaidaCad.NumOrd
                WHERE LEFT(NfSaidaCad.Tpo,1) = '2'
                {tpoVarejoTpoPedidoReturn}
                AND NfSaidaCad.Atualiz = 1
                AND NfSaidaCad.FlagEmit = 1
                AND NfSaidaCad.DtCancel IS NULL
                AND NfSaidaCad.est > 0
                {(FiltroDefinido(DataInicial) ? $"AND NfSaidaCad.DtEmis >= {SqlHelper.FormatarValorSql(DataInicial.Valor.Value.AddMonths(-3))} " : "")}
                {(FiltroDefinido(DataInicial) ? $"AND NfSaidaCad.DtEmis < {SqlHelper.FormatarValorSql(DataInicial.Valor.Value)} " : "")}
                {filialNotSaida}
                {tpoNotaSaida}
                GROUP BY ItNfSaiCad.CodPro
            ) Dados ON ProdutoCad.CodPro = Dados.CodPro
            WHERE 1 = 1
                {somenteMovimentadosCondicao}
                {classeProdutoCondicao}
                {statusProdutoSql}
                {fornecedorProdutoSql}
                {codProProdutoSql}
                {disponibilidadeSql}
            UNION
            SELECT ProdutoCad.CodPro, 
                0 AS PedidoMes, 0 AS PedidoTrimestre, 
                0 AS NotaMes, 0 AS NotaTrimestre, Dados.Quant AS DevolvidaMes, Dados.QuantTrimestre AS DevolvidaTrimestre
            FROM ProdutoCad 
            LEFT OUTER JOIN (
                SELECT ItNfEntCad.CodPro, SUM(ItNfEntCad.Quant) AS Quant, 0 AS QuantTrimestre
                FROM ItNfEntCad 
                INNER JOIN NfEntraCad ON ItNfEntCad.NumOrd = NfEntraCad.NumOrd
                WHERE LEFT(NfEntraCad.Tpo,1) = '6'
                AND NfEntraCad.Atualiz = 1
                AND NfEntraCad.DtCancel IS NULL
                {(FiltroDefinido(DataInicial) ? DataInicial.ToSqlWhere("AND NfEntraCad.DtEmis") : "")}
                {(FiltroDefinido(DataFinal) ? DataFinal.ToSqlWhere("AND NfEntraCad.DtEmis") : "")}                
                {filialNotEntrada}
                {tpoNotaEntrada}
                GROUP BY ItNfEntCad.CodPro
                UNION
                SELECT ItNfEntCad.CodPro, 0 AS Quant, SUM(ItNfEntCad.Quant) AS QuantTrimestre
                FROM ItNfEntCad 
                INNER JOIN NfEntraCad ON ItNfEntCad.NumOrd = NfEntraCad.NumOrd
                WHERE LEFT(NfEntraCad.Tpo,1) = '6'
                AND NfEntraCad.Atualiz = 1
                AND NfEntraCad.DtCancel IS NULL
                {(FiltroDefinido(DataInicial) ? $"AND NfEntraCad.DtEmis >= {SqlHelper.FormatarValorSql(DataInicial.Valor.Value.AddMonths(-3))} " : "")}
                {(FiltroDefinido(DataInicial) ? $"AND NfEntraCad.DtEmis < {SqlHelper.FormatarValorSql(DataInicial.Valor.Value)} " : "")}                
                {filialNotEntrada}
                {tpoNotaEntrada}
                GROUP BY ItNfEntCad.CodPro
            ) Dados ON ProdutoCad.CodPro = Dados.CodPro
            WHERE 1 = 1
                {somenteMovimentadosCondicao}
                {classeProdutoCondicao}
                {statusProdutoSql}
                {fornecedorProdutoSql}
                {codProProdutoSql}
                {disponibilidadeSql}";
            return sql;
        }

        /// <summary>
        /// Returns a WHERE for the main query only when reserve deduction is "S" and the quantity
        /// filter is defined. It filters per-branch net stock before grouping. A null or unknown
        /// operator becomes "&gt;=". Invariant formatting prints the decimal with a dot in any
        /// culture, so 2.5 renders "2.5", not "2,5". E.g. "&lt;" and 5 gives "WHERE Estoque.Quant -
        /// Estoque.QuantReserv &lt; 5".
        /// </summary>
        private string MontarWhereEstoque()
        {
            if (DeduzirQuantidadeReservada?.Valor == "S" && FiltroDefinido(ListarApenasItensQuantidadeDisponivel))
            {
                string condicao = CondicaoListarApenasItensQuantidadeDisponivel?.Trim() ?? ">=";
                if (!OperadoresComparacao.Contains(condicao))
                {
                    condicao = ">=";
                }
                return FormattableString.Invariant($@"WHERE Estoque.Quant - Estoque.QuantReserv {condicao} {ListarApenasItensQuantidadeDisponivel.Valor}");
            }
            return "";
        }

        /// <summary>
        /// Reads the TPOVAREJO parameter for the given oid, which callers pass as either the
        /// company or the branch oid. A missing parameter or a value that does not parse as long
        /// gives "". Otherwise the TPO hierarchy number is fetched. The concatenated value is the
        /// parsed long, so the SQL receives a formatted integer. The result is null when no TPO row
        /// has that oid.
        /// </summary>
        private string ObterParametroTpoVarejo(EnterpriseDBContext dbContext, int oidEmpresa)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.TPOVAREJO,
                OidItem = oidEmpresa
            };
            var resultado = new ObterParametros().Executar(input, dbContext).Resultado;
            if (resultado == null)
            {
                return string.Empty;
            }

            if (!long.TryParse(resultado.Valor, out var oidTpo))
            {
                return string.Empty;
            }

            var sqlSeleciona = "SELECT HIERARQUIANUMERO FROM TPO WHERE OID = " + oidTpo;
            return ExecutarSQL.DictAsObject(sqlSeleciona, dbContext).Select(row => GetStringValue(row, "HIERARQUIANUMERO")).FirstOrDefault();
        }

        /// <summary>
        /// A missing key or null value gives "". Other values are converted with ToString and
        /// trimmed, which is how the one-space CodFor literal becomes "".
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? row[key].ToString().Trim() : "";
        }

        /// <summary>
        /// A missing key or null value gives 0, so absent stock or sales figures read as zero
        /// rather than failing.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? Convert.ToDecimal(row[key]) : 0;
        }

        /// <summary>
        /// A missing key or null gives 0. Convert.ToInt32 rounds a fractional double to the nearest
        /// even integer, e.g. 2.5 becomes 2.
        /// </summary>
        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? Convert.ToInt32(row[key]) : 0;
        }

        /// <summary>
        /// A missing key or null gives null, so DataUltimaCompra stays empty for products whose
        /// DtUltComp is null.
        /// </summary>
        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            return row.ContainsKey(key) && row[key] != null ? Convert.ToDateTime(row[key]) : null;
        }

        /// <summary>
        /// Takes the first status whose code equals the given one, or null when none matches.
        /// _InicializaParametros then stores that null in ParamStatus.
        /// </summary>
        private static string ObterDescricaoStatus(EnterpriseDBContext dbContext, string codigoStatus)
        {
            var statusProduto = dbContext.StatusProdutos.Where(d => d.CodigoStatus == codigoStatus).FirstOrDefault();
            return statusProduto?.Descricao;
        }

        /// <summary>
        /// One report line per product and branch, filled only by ProcessarRelatorioMediaTrimestral
        /// from the upper-case row keys.
        /// </summary>
        public sealed class ObjetoRetorno
        {
            /// <summary>
            /// Holds the manufacturer code instead when EmitirCodFabricanteNoLugarDoCodReferencia
            /// is "S", because both choices use the alias CodPro.
            /// </summary>
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public string NomeFornecedor {get;  set;}
            /// <summary>
            /// Filled from ProdutoCad.CodInterno.
            /// </summary>
            public string Referencia { get;  set;}
            public string Unidade {get;  set;}
            public decimal QuantidadeMinimaCompra {get;  set;}
            public decimal VendasPeriodo {get;  set;}
            /// <summary>
            /// One third of the quarter's orders plus exit invoices minus entry invoices.
            /// </summary>
            public decimal MediaTrimestre {get;  set;}
            public DateTime? DataUltimaCompra {get;  set;}
            /// <summary>
            /// Already net of reserved quantity when reserve deduction is "S".
            /// </summary>
            public decimal EstoqueAtual {get;  set;}
            public decimal QuantidadeCentroDeDistribuicoes {get;  set;}
            public decimal QuantidadeEmAberto {get;  set;}
            public string Disponibilidade {get;  set;}
            /// <summary>
            /// "" unless PaginarPorFornecedor is "S", since the query then selects a one-space
            /// literal that gets trimmed.
            /// </summary>
            public string CodigoFornecedor {get;  set;}
            public string Filial {get;  set;}
            public string NomeFilial {get;  set;}
        }
    }
}
