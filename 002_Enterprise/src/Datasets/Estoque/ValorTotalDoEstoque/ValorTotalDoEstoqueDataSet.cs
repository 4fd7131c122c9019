/*
 * Builds the R0029 stock value report: each product's current stock and its sales in the period
 * are valued and then summed into groups by product class or by supplier. _ExecutarValidacoes
 * checks the request filters. _InicializaFiltros copies them into filter objects and plain fields.
 * _InicializaParametros turns those into header texts. _Carregar runs the SQL from MontarConsulta
 * and passes the rows to Agrupar, which fills Dados and the Total parameters. Both MontarConsulta
 * and _InicializaParametros read fields that _InicializaFiltros sets, so they give meaningful
 * results only after it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.ValorTotalDoEstoque
{
    /// <summary>
    /// Valor total do estoque (R0029): saldo atual das filiais valorizado pelo custo (preço de compra) e pelo preço de
    /// venda, com o vendido no período, agrupado por classe de produto (até o nível pedido da estrutura) ou por fornecedor.
    /// </summary>
    [Relatorio("R0029")]
    public class ValorTotalDoEstoqueDataSet : Dataset<ValorTotalDoEstoqueDataSet>
    {
        /// <summary>Agrupamento do relatório.</summary>
        public enum TipoRelatorioValotTotalDeEstoque
        {
            /// <summary>
            /// Validation uses Enum.IsDefined, so only 1 and 2 pass; the default 0 is refused with
            /// a message asking for class or supplier.
            /// </summary>
            PorClasse = 1,
            PorFornecedor = 2
        }

        /// <summary>Cada nível da estrutura de classes ocupa 2 caracteres do código da classe (ex.: 01, 0102, 010203).</summary>
        public const int TAMANHO_NIVEL_CLASSE = 2;

        /// <summary>
        /// These stay null until _InicializaFiltros builds them from FiltrosRelatorioR0029.
        /// </summary>
        public FiltroIn<string[]> Filiais { get; set; }
        public FiltroIn<int[]> Fornecedores { get; set; }
        public FiltroIn<string[]> Classes { get; set; }
        public FiltroIn<string[]> Compradores { get; set; }
        public FiltroMaiorOuIgual<DateTime?> DataInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> DataFinal { get; set; }
        public FiltroIgual<string> IncluirProdutosNaoMovimentados { get; set; }
        public FiltroIn<int[]> Disponibilidades { get; set; }
        public FiltroIgual<string> PrecoVendaAtualParaCalculoTotalVendido { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        /// <summary>
        /// This field and CondicaoFiltroSaldoEmEstoque form one comparison on the summed stock. A
        /// null condition means stock is not filtered.
        /// </summary>
        public decimal SaldoEmEstoque { get; set; }
        public string CondicaoFiltroSaldoEmEstoque { get; set; }
        /// <summary>
        /// This is the count of two-character class levels kept. For example, 2 keeps the first 4
        /// characters of the class code.
        /// </summary>
        public int NivelEstruturaClasses { get; set; }
        public TipoRelatorioValotTotalDeEstoque PorClasseOuFornecedor { get; set; }

        [Parametro]
        public string ParametroPeriodo { get; set; }
        [Parametro]
        public string ParametroAgrupamento { get; set; }
        [Parametro]
        public string ParametroSaldoEmEstoque { get; set; }
        [Parametro]
        public string ParametroIncluirProdutosNaoMovimentados { get; set; }
        [Parametro]
        public string ParametroPrecoVendaAtual { get; set; }
        /// <summary>
        /// Agrupar fills these totals, so they are zero until _Carregar has run.
        /// </summary>
        [Parametro]
        public decimal TotalQuantidade { get; set; }
        [Parametro]
        public decimal TotalValorCusto { get; set; }
        [Parametro]
        public decimal TotalValorVenda { get; set; }
        [Parametro]
        public decimal TotalVendido { get; set; }

        /// <summary>Linha da consulta: um produto com saldo e vendas somados nas filiais do filtro.</summary>
        public sealed class ProdutoEstoque
        {
            /// <summary>
            /// The column aliases in MontarConsulta's SELECT match these property names, ignoring
            /// case.
            /// </summary>
            public string CodigoProduto { get; set; }
            public string Classe { get; set; }
            public string NomeClasse { get; set; }
            public string NomeClasseGrupo { get; set; }
            public int OidFornecedor { get; set; }
            public string NomeFornecedor { get; set; }
            /// <summary>
            /// Stock summed over the filtered branches. It is 0 when the product has no ITEMFILEST
            /// row, because of ISNULL in the query.
            /// </summary>
            public decimal Quantidade { get; set; }
            public decimal PrecoCompra { get; set; }
            public decimal PrecoVenda { get; set; }
            public decimal QuantidadeVendida { get; set; }
            public decimal ValorVendido { get; set; }
        }

        /// <summary>Linha do relatório: um grupo (classe ou fornecedor) com os totais.</summary>
        public sealed class ObjetoFinalValorTotalDoEstoque
        {
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public int QuantidadeProdutos { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorCusto { get; set; }
            public decimal ValorVenda { get; set; }
            public decimal TotalVendido { get; set; }
            /// <summary>
            /// The group's cost as a percentage of the total cost of all groups.
            /// </summary>
            public decimal PercentualSobreTotal { get; set; }
        }

        public ValorTotalDoEstoqueDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0029 filtros, ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "10";
            SerializarFormato = FormatoSerializacao.Json;
        }

        /// <summary>
        /// Only one rule is reported. The chained conditional stops at the first failing rule, so a
        /// request with both reversed dates and an unknown grouping gets only the date message.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            var f = Filtros as FiltrosRelatorioR0029;

            // The null check comes first so the later branches can use f safely. The stock
            // condition is trimmed and must be one of six comparison operators; a blank condition
            // skips that rule.
            string mensagem = f == null ? "Filtros de entrada inválidos."
                : f.DataInicial.HasValue && f.DataFinal.HasValue && f.DataInicial > f.DataFinal ? "Data de Período inválido."
                : !Enum.IsDefined(typeof(TipoRelatorioValotTotalDeEstoque), f.PorClasseOuFornecedor) ? "Informe se o relatório é por classe ou por fornecedor."
                : f.PorClasseOuFornecedor == TipoRelatorioValotTotalDeEstoque.PorClasse && f.NivelEstruturaClasses < 1 ? "Informe o nível da estrutura de classes."
                : !string.IsNullOrWhiteSpace(f.CondicaoFiltroSaldoEmEstoque) && !new[] { "=", ">", "<", ">=", "<=", "<>" }.Contains(f.CondicaoFiltroSaldoEmEstoque.Trim()) ? "Condição do saldo em estoque inválida."
                : null;

            if (mensagem == null)
                return true;

            // Every validation failure uses the same code, E000A; only the message differs.
            erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = mensagem };
            return false;
        }

        protected override void _InicializaFiltros()
        {
            // This is a direct cast, unlike the as used in validation, so it expects Filtros to be
            // a FiltrosRelatorioR0029.
            var f = (FiltrosRelatorioR0029)Filtros;
            Filiais = new FiltroIn<string[]>(f.Filiais, dbContext);
            Fornecedores = new FiltroIn<int[]>(f.Fornecedores, dbContext);
            Classes = new FiltroIn<string[]>(f.Classes, dbContext);
            Compradores = new FiltroIn<string[]>(f.Compradores, dbContext);
            DataInicial = new FiltroMaiorOuIgual<DateTime?>(f.DataInicial);
            DataFinal = new FiltroMenorOuIgual<DateTime?>(f.DataFinal);
            IncluirProdutosNaoMovimentados = new FiltroIgual<string>(f.IncluirProdutosNaoMovimentados);
            Disponibilidades = new FiltroIn<int[]>(f.Disponibilidades, dbContext);
            PrecoVendaAtualParaCalculoTotalVendido = new FiltroIgual<string>(f.PrecoVendaAtualParaCalculoTotalVendido);
            ImprimirDescricaoLonga = new FiltroIgual<string>(f.ImprimirDescricaoLonga);
            SaldoEmEstoque = f.SaldoEmEstoque;
            // Trimming makes the value match the operator list checked during validation. A blank
            // condition becomes null, which turns off the stock filter in MontarConsulta and shows
            // "Não" in ParametroSaldoEmEstoque.
            CondicaoFiltroSaldoEmEstoque = string.IsNullOrWhiteSpace(f.CondicaoFiltroSaldoEmEstoque) ? null : f.CondicaoFiltroSaldoEmEstoque.Trim();
            NivelEstruturaClasses = f.NivelEstruturaClasses;
            PorClasseOuFornecedor = f.PorClasseOuFornecedor;
        }

        protected override void _InicializaParametros()
        {
            ParametroPeriodo = _MontarParametroPeriodo(DataInicial, DataFinal);
            ParametroAgrupamento = PorClasseOuFornecedor == TipoRelatorioValotTotalDeEstoque.PorClasse
                ? $"Por classe (nível {NivelEstruturaClasses})"
                : "Por fornecedor";
            // For example, ">=" with 10.50 gives ">= 10.5", and 10.00 gives ">= 10".
            ParametroSaldoEmEstoque = CondicaoFiltroSaldoEmEstoque == null ? "Não" : $"{CondicaoFiltroSaldoEmEstoque} {SaldoEmEstoque:0.##}";
            ParametroIncluirProdutosNaoMovimentados = _MontarParametroSimNao(IncluirProdutosNaoMovimentados);
            ParametroPrecoVendaAtual = _MontarParametroSimNao(PrecoVendaAtualParaCalculoTotalVendido);
        }

        public override ResultadoOperacao<ValorTotalDoEstoqueDataSet> _Carregar()
        {
            var produtos = ExecutarSQL.ReadAsObject<ProdutoEstoque>(MontarConsulta(), dbContext, aplicarTrimEmStrings: true);
            // The grouped list, not the raw product rows, becomes the report data.
            Dados = Agrupar(produtos);
            return ResultadoOperacao<ValorTotalDoEstoqueDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Consulta (T-SQL): saldo por produto nas filiais (ITEMFILEST) e vendas do período (notas de saída atualizadas e não canceladas).
        /// </summary>
        protected string MontarConsulta()
        {
            // The "1=1" seeds keep each WHERE clause valid when no filter adds a condition.
            var condicoesSaldo = new List<string> { "1=1" };
            // Sales count only from notes that are updated, not cancelled, and whose TPO starts
            // with 2.
            var condicoesVenda = new List<string> { "NF.ATUALIZ = 1", "NF.DTCANCEL IS NULL", "NF.TPO LIKE '2%'" };
            var condicoesProduto = new List<string> { "1=1" };

            // The branch filter goes into both the stock and the sales subqueries, so both figures
            // refer to the same branches.
            if (FiltroDefinido(Filiais))
            {
                condicoesSaldo.Add(Filiais.ToSqlWhere("E.FILIAL"));
                condicoesVenda.Add(Filiais.ToSqlWhere("NF.FILIAL"));
            }
            // The dates restrict only sales. The stock figure is the current balance whatever
            // period is chosen.
            if (FiltroDefinido(DataInicial)) condicoesVenda.Add(DataInicial.ToSqlWhere("NF.DTEMIS"));
            if (FiltroDefinido(DataFinal)) condicoesVenda.Add(DataFinal.ToSqlWhere("NF.DTEMIS"));
            if (FiltroDefinido(Fornecedores)) condicoesProduto.Add(Fornecedores.ToSqlWhere("PR.CODFOR"));
            if (FiltroDefinido(Compradores)) condicoesProduto.Add(Compradores.ToSqlWhere("PR.COMPRADOR"));
            if (FiltroDefinido(Disponibilidades)) condicoesProduto.Add(Disponibilidades.ToSqlWhere("PR.DISPONIBILIDADE"));
            // A product matches when its class starts with any chosen class code. Choosing "01"
            // therefore also brings in "0102" and "010203".
            if (FiltroDefinido(Classes))
                condicoesProduto.Add($"EXISTS(SELECT 1 FROM CLASSIFCAD C2 WHERE {Classes.ToSqlWhere("C2.CLASPROD")} AND PR.CLASPROD LIKE (RTRIM(C2.CLASPROD) + '%'))");
            // InvariantCulture writes a dot as the decimal separator, so 10,5 goes into the SQL as
            // 10.5.
            if (CondicaoFiltroSaldoEmEstoque != null)
                condicoesProduto.Add($"ISNULL(EST.QUANTIDADE, 0) {CondicaoFiltroSaldoEmEstoque} {SaldoEmEstoque.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            // Unless the value is "S", products with zero stock and zero sales in the period drop
            // out.
            if (IncluirProdutosNaoMovimentados.Valor != "S")
                condicoesProduto.Add("(ISNULL(EST.QUANTIDADE, 0) <> 0 OR ISNULL(VEN.QUANTIDADEVENDIDA, 0) <> 0)");

            // CLSG looks up the group class by cutting the product class to level×2 characters.
            // Math.Max turns a negative level into a cut of 0 characters.
            return $@"SELECT PR.CODPRO CODIGOPRODUTO, PR.CLASPROD CLASSE, ISNULL(CLS.NOME, '') NOMECLASSE,
                             PR.CODFOR OIDFORNECEDOR, ISNULL(FORN.NOME, '') NOMEFORNECEDOR,
                             ISNULL(EST.QUANTIDADE, 0) QUANTIDADE, PR.PRECOCOMP PRECOCOMPRA, PR.PRECOVEN PRECOVENDA,
                             ISNULL(VEN.QUANTIDADEVENDIDA, 0) QUANTIDADEVENDIDA, ISNULL(VEN.VALORVENDIDO, 0) VALORVENDIDO,
                             CLSG.NOME NOMECLASSEGRUPO
                      FROM PRODUTOCAD PR
                      LEFT JOIN CLASSIFCAD CLS ON CLS.CLASPROD = PR.CLASPROD
                      LEFT JOIN CLASSIFCAD CLSG ON CLSG.CLASPROD = LEFT(RTRIM(PR.CLASPROD), {Math.Max(NivelEstruturaClasses, 0) * TAMANHO_NIVEL_CLASSE})
                      LEFT JOIN ITEM FORN ON FORN.OID = PR.CODFOR
                      LEFT JOIN (SELECT E.CODPRO, SUM(E.QUANT) QUANTIDADE
                                 FROM ITEMFILEST E
                                 WHERE {string.Join(" AND ", condicoesSaldo)}
                                 GROUP BY E.CODPRO) EST ON EST.CODPRO = PR.CODPRO
                      LEFT JOIN (SELECT IFS.CODPRO, SUM(IFS.QUANT) QUANTIDADEVENDIDA, SUM(IFS.PRECOTOTAL) VALORVENDIDO
                                 FROM NFSAIDACAD NF
                                 JOIN ITNFSAICAD IFS ON IFS.NUMORD = NF.NUMORD
                                 WHERE {string.Join(" AND ", condicoesVenda)}
                                 GROUP BY IFS.CODPRO) VEN ON VEN.CODPRO = PR.CODPRO
                      WHERE {string.Join(" AND ", condicoesProduto)}
                      ORDER BY PR.CLASPROD, PR.CODPRO";
        }

        /// <summary>
        /// Agrupa os produtos por classe (código cortado no nível pedido) ou por fornecedor e calcula os totais:
        /// custo = saldo × preço de compra; venda = saldo × preço de venda; vendido = valor das notas do período ou,
        /// com "preço de venda atual", quantidade vendida × preço de venda atual. O percentual é sobre o custo total.
        /// </summary>
        protected List<ObjetoFinalValorTotalDoEstoque> Agrupar(List<ProdutoEstoque> produtos)
        {
            // With "S", the sold total is revalued at today's sale price instead of the invoiced
            // amounts.
            bool precoAtual = PrecoVendaAtualParaCalculoTotalVendido.Valor == "S";
            // When grouping by supplier this value is computed but not used.
            int tamanhoClasse = NivelEstruturaClasses * TAMANHO_NIVEL_CLASSE;

            // Grouping by supplier uses the supplier oid as text. Grouping by class uses the
            // trimmed class cut to tamanhoClasse: at level 2, "010203" becomes "0102", while a
            // shorter "01" stays "01". For the description, a product whose own class equals the
            // key supplies the class name; otherwise the name comes from the CLSG join, and then
            // from the first product's class. The amounts are rounded to 2 places per group.
            // Groups are ordered as text, so supplier 10 comes before 9.
            var grupos = produtos
                .GroupBy(p => PorClasseOuFornecedor == TipoRelatorioValotTotalDeEstoque.PorFornecedor
                    ? p.OidFornecedor.ToString()
                    : (p.Classe ?? "").Trim().Length > tamanhoClasse ? p.Classe.Trim().Substring(0, tamanhoClasse) : (p.Classe ?? "").Trim())
                .Select(g => new ObjetoFinalValorTotalDoEstoque
                {
                    Codigo = g.Key,
                    Descricao = PorClasseOuFornecedor == TipoRelatorioValotTotalDeEstoque.PorFornecedor
                        ? g.First().NomeFornecedor
                        : (g.FirstOrDefault(p => (p.Classe ?? "").Trim() == g.Key)?.NomeClasse ?? g.First().NomeClasseGrupo ?? g.First().NomeClasse),
                    QuantidadeProdutos = g.Count(),
                    Quantidade = g.Sum(p => p.Quantidade),
                    ValorCusto = Math.Round(g.Sum(p => p.Quantidade * p.PrecoCompra), 2),
                    ValorVenda = Math.Round(g.Sum(p => p.Quantidade * p.PrecoVenda), 2),
                    TotalVendido = Math.Round(g.Sum(p => precoAtual ? p.QuantidadeVendida * p.PrecoVenda : p.ValorVendido), 2)
                })
                .OrderBy(g => g.Codigo)
                .ToList();

            // The report totals add up the group values that were already rounded, so they match
            // the sum of the printed lines.
            TotalQuantidade = grupos.Sum(g => g.Quantidade);
            TotalValorCusto = grupos.Sum(g => g.ValorCusto);
            TotalValorVenda = grupos.Sum(g => g.ValorVenda);
            TotalVendido = grupos.Sum(g => g.TotalVendido);

            // With a total cost of zero the share is 0, which avoids dividing by zero. For
            // example, a group cost of 250 out of 1000 gives 25.00.
            foreach (var grupo in grupos)
                grupo.PercentualSobreTotal = TotalValorCusto == 0 ? 0 : Math.Round(grupo.ValorCusto * 100 / TotalValorCusto, 2);

            return grupos;
        }
    }
}
