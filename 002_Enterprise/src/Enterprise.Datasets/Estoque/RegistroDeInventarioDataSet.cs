/*
 * Builds the R0006 inventory-register report. It validates the input filters, wraps them into
 * filter objects, turns them into header parameters and reads company and filial settings, then
 * loads stock rows with raw SQL. _InicializaParametros must run before _Carregar, because the row
 * builders read ProdutoUsaDV, ParametroOrdemRelatorio and the cost-decimal count that it sets.
 * _Carregar sorts the joined product/deposit rows in memory and walks them to emit, for each
 * product, a product line, its deposit lines and a closing total line; in Classe order it then
 * regroups them under class header lines. For non-Excel output it also fills the in-transit and
 * separate-deposit sub-datasets and advances the filial's current book number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using GalraRo.Core;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Validacoes;
using static Enterprise.Utils.Parametros.NucleoComercial;
using static Enterprise.Utils.Parametros.ControleDeEstoque;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using Enterprise.DB;

namespace Enterprise.Datasets.Estoque
{
    [Relatorio("R0006")]
    public partial class RegistroDeInventarioDataSet : Dataset<RegistroDeInventarioDataSet>
    {
        /// <summary>
        /// Passes null as the last base argument and sets the same menu access code and JSON
        /// serialization for every instance; filters and parameters are filled later by the
        /// overrides below.
        /// </summary>
        public RegistroDeInventarioDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0006 filtros, ParametrosImutaveis parametrosImutaveis)
            :base(dbContext, filtros, parametrosImutaveis, null)
        {
            CodigoMenuAcesso = "10";
            SerializarFormato = FormatoSerializacao.Json;
        }
        
        /// <summary>
        /// Filter wrappers built from the raw input in _InicializaFiltros; their FiltroPreenchido,
        /// Valor and ToSqlWhere calls shape both the SQL text and the display parameters.
        /// </summary>
        public FiltroIgual<string> Filial { get; set; }
        
        public FiltroIgual<int> NumeroPagina { get; set; }

        public FiltroIgual<string> Deposito { get; set; }

        public FiltroIgual<string> PeriodoMesAno { get; set; }

        /// <summary>
        /// Carries an operator as well as a value, so it is built from CondicaoFiltroSaldoDoProduto
        /// and reused against the product, deposit and summed-deposit balance columns.
        /// </summary>
        public Filtro<decimal> SaldoDoProduto { get; set; }

        public FiltroIgual<string> EmiteNomeDaFilial { get; set; }

        /// <summary>
        /// Unlike the other filters, this one is built with the db context; ClausulaWhere applies
        /// it to P.CLASPROD only when it is filled.
        /// </summary>
        public FiltroIn<string[]> Classes { get; set; }

        public FiltroIgual<string> ImprimirNumeroDoLivro { get; set; }

        public FiltroIgual<string> ImprimirProdutosEmTransito { get; set; }

        public FiltroIgual<string> ImprimirQuantidadeEmDepositoEmQuadroSeparado { get; set; }

        public FiltroIgual<string> AgrupaProdutoPorST { get; set; }

        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }

        /// <summary>
        /// Set from the company parameter DIGITOCODPRO in _InicializaParametros; when true, every
        /// built line gets the check digit appended to its displayed product code.
        /// </summary>
        private bool ProdutoUsaDV { get; set; }

        /// <summary>
        /// Name of the selected output format; the value "EXCEL", compared in upper case, turns off
        /// the separate deposit block, the in-transit block and the book-number update.
        /// </summary>
        private string FormatoDeSaida { get; set; }

        /// <summary>
        /// Class mask cached by FormatarClasseProduto on first use; an empty string is cached too,
        /// so the parameter is read at most once per instance.
        /// </summary>
        private string MascaraClasse { get; set; }

        /// <summary>
        /// Display values filled in _InicializaParametros; the text ones hold "Não" when the filter
        /// is missing or empty, and the flag ones hold "Sim" only for the input value "S".
        /// </summary>
        [Parametro]
        public string ParametroFilial { get; set; }

        [Parametro]
        public string ParametroNumeroDePagina { get; set; }

        [Parametro]
        public string ParametroDeposito { get; set; }

        [Parametro]
        public string ParametroMesAno { get; set; }

        [Parametro]
        public string ParametroSaldoDoProduto { get; set; }

        [Parametro]
        public string ParametroEmiteNomeFilial { get; set; }

        [Parametro]
        public string ParametroNomeFilial { get; set; }

        [Parametro]
        public string ParametroCNPJFilial { get; set; }

        [Parametro]
        public string ParametroInscricaoFilial { get; set; }

        [Parametro]
        public string ParametroClasse { get; set; }

        [Parametro]
        public string ParametroImprimirNumeroDoLivro { get; set; }

        [Parametro]
        public string ParametroNumeroDoLivro { get; set; }

        [Parametro]
        public string ParametroImprimirProdutosEmTransito { get; set; }

        [Parametro]
        public string ParametroImprimirQuantidadesEmDepositoEmQuadroSeparado { get; set; }

        [Parametro]
        public string ParametroAgruparProdutosComST { get; set; }

        [Parametro]
        public string ParametroImprimirDescricaoLonga { get; set; }

        [Parametro]
        public string ParametroListaClasse { get; set; }

        /// <summary>
        /// Raw ordering chosen by the user; the strings "Código", "Descrição", "Referência",
        /// "Classe" and "Alíquota" are compared literally throughout, and any other value orders by
        /// product code.
        /// </summary>
        [Parametro]
        public string ParametroOrdemRelatorio { get; set; }

        /// <summary>
        /// Clamped to the range 2..5 by ObterCasasDecimaisCustoInventario and used as the rounding
        /// precision of every unit price.
        /// </summary>
        [Parametro]
        public int ParametroNumeroCasasDecimaisCustoUnitario { get; set; }

        /// <summary>
        /// Filled only for non-Excel output when ImprimirProdutosEmTransito is "S"; otherwise it is
        /// left unassigned.
        /// </summary>
        [SubDataset(Nome = "ProdutosEmTransito")]
        public List<ObjetoFinalRegistroInventarioProdutosEmTransito> ProdutosEmTransito { get; set; }

        /// <summary>
        /// Filled only when deposits go to a separate block; in that mode the main list carries no
        /// deposit lines and no total lines.
        /// </summary>
        [SubDataset(Nome = "QuadroDepositos")]
        public List<ObjetoFinalRegistroInventarioQuadroDepositos> QuadroDepositos { get; set; }

        /// <summary>
        /// Runs the input rules in order and, on failure, wraps the pipeline's message into error
        /// E000A through the %mensagem placeholder of the message template. The month is read from
        /// characters 0-1 and must be in 1..12; the year is read from characters 3-6 and must be in
        /// 2000..2100. The period text is therefore two digits, one separator character and four
        /// digits, and the separator itself is not checked. An empty period skips both checks; a
        /// month of 13 or a year of 1999 fails.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            // The cast reads the base Filtros as the inventory filter type; the first rule reports
            // a null filter object.
            var parametros = (FiltrosRegistroDeInventario)Filtros;

            var resultadoValidacoes = new PipelineValidacoes<FiltrosRegistroDeInventario>(parametros)
                .Adicionar(p => p != null, "Filtros de entrada inválidos.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.Filial), "Filial deve ser informada.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.PeriodoMesAno) ? p.PeriodoMesAno.Substring(0, 2).IsNumeric() && int.Parse(p.PeriodoMesAno.Substring(0, 2)).ValidarIntervalo(1, 12) : true, "Mês inválido.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.PeriodoMesAno) ? p.PeriodoMesAno.Substring(3, 4).IsNumeric() && int.Parse(p.PeriodoMesAno.Substring(3, 4)).ValidarIntervalo(2000, 2100) : true, "Ano inválido.")
                .Adicionar(p => p.ImprimirNumeroDoLivro == "S" ? !string.IsNullOrWhiteSpace(p.FormatoSaidaSelecionado?.Nome) : true, "Formato de Saída do relatório não foi informado.")
                .Executar();

            if (!resultadoValidacoes.DadosValidos)
            {
                erroSistema = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } }) };
            }

            return resultadoValidacoes.DadosValidos;
        }

        /// <summary>
        /// Copies each raw input into its filter wrapper. It must run before _InicializaParametros
        /// and _Carregar, which read only the wrappers and FormatoDeSaida.
        /// </summary>
        protected override void _InicializaFiltros()
        {
            var parametros = (FiltrosRegistroDeInventario)Filtros;
            Filial = new FiltroIgual<string>(parametros.Filial);
            NumeroPagina = new FiltroIgual<int>(parametros.NumeroPagina);
            Deposito = new FiltroIgual<string>(parametros.Deposito);
            PeriodoMesAno = new FiltroIgual<string>(parametros.PeriodoMesAno);
            SaldoDoProduto = new Filtro<decimal>(parametros.CondicaoFiltroSaldoDoProduto, parametros.SaldoDoProduto);
            EmiteNomeDaFilial = new FiltroIgual<string>(parametros.EmiteNomeDaFilial);
            Classes = new FiltroIn<string[]>(parametros.Classes, dbContext);
            ImprimirNumeroDoLivro = new FiltroIgual<string>(parametros.ImprimirNumeroDoLivro);
            ImprimirProdutosEmTransito = new FiltroIgual<string>(parametros.ImprimirProdutosEmTransito);
            ImprimirQuantidadeEmDepositoEmQuadroSeparado = new FiltroIgual<string>(parametros.ImprimirQuantidadeEmDepositoEmQuadroSeparado);
            ImprimirDescricaoLonga = new FiltroIgual<string>(parametros.ImprimirDescricaoLonga);
            AgrupaProdutoPorST = new FiltroIgual<string>(parametros.AgrupaProdutoPorST);
            FormatoDeSaida = parametros.FormatoSaidaSelecionado?.Nome;
        }

        /// <summary>
        /// Derives the header strings from the wrappers and reads the settings the row builders
        /// need: check-digit use and the number of cost decimals.
        /// </summary>
        protected override void _InicializaParametros()
        {
            ParametroFilial = Filial.FiltroPreenchido() && Filial.Valor.Any() ? Filial.Valor : "Não";
            // A page number of 0 counts as not informed, so it shows "Não" just like a missing
            // filter.
            ParametroNumeroDePagina = NumeroPagina.FiltroPreenchido() && NumeroPagina.Valor != 0 ? NumeroPagina.Valor.ToString() : "Não";
            ParametroDeposito = Deposito.FiltroPreenchido() && Deposito.Valor.Any() ? Deposito.Valor : "Não";
            ParametroMesAno = PeriodoMesAno.FiltroPreenchido() && PeriodoMesAno.Valor.Any() ? PeriodoMesAno.Valor : "Não";
            // Shows the operator and the value together; for example, operator ">" with value 10
            // becomes "> 10". A value of 0 shows "Não" even when an operator was chosen.
            ParametroSaldoDoProduto = SaldoDoProduto.FiltroPreenchido() && SaldoDoProduto.Valor != 0 ? $"{SaldoDoProduto.Operador} {SaldoDoProduto.Valor.ToString()}" : "Não";
            ParametroEmiteNomeFilial = EmiteNomeDaFilial.FiltroPreenchido() && EmiteNomeDaFilial.Valor == "S" ? "Sim" : "Não";
            ParametroClasse = Classes.FiltroPreenchido() && Classes.Valor.Any() ? "Sim" : "Não";
            ParametroImprimirNumeroDoLivro = ImprimirNumeroDoLivro.FiltroPreenchido() && ImprimirNumeroDoLivro.Valor == "S" ? "Sim" : "Não";
            ParametroImprimirProdutosEmTransito = ImprimirProdutosEmTransito.FiltroPreenchido() && ImprimirProdutosEmTransito.Valor == "S" ? "Sim" : "Não";
            ParametroImprimirQuantidadesEmDepositoEmQuadroSeparado = ImprimirQuantidadeEmDepositoEmQuadroSeparado.FiltroPreenchido() && ImprimirQuantidadeEmDepositoEmQuadroSeparado.Valor == "S" ? "Sim" : "Não";
            ParametroAgruparProdutosComST = AgrupaProdutoPorST.FiltroPreenchido() && AgrupaProdutoPorST.Valor == "S" ? "Sim" : "Não";
            ParametroImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            // Gives "Não" whenever ParametroFilial is "Não"; otherwise the class names come from
            // MontarListaFiltro for the Classes filter.
            ParametroListaClasse = ParametroFilial == "Não" ? "Não" : MontarListaFiltro.NomesClassesProdutos(dbContext, Classes);

            var parametros = (FiltrosRegistroDeInventario)Filtros;

            // Copied as it is; ConsultaBase, ClausulaOrderBy, the in-memory sort and the row
            // builders all branch on this value.
            ParametroOrdemRelatorio = parametros.OrdemRelatorio;

            if (Filial.FiltroPreenchido())
            {
                // Filial header data: an unknown filial code leaves the CNPJ, name and
                // registration blank instead of failing.
                var filial = dbContext.Filiais.Where(x => x.CodigoFilial == Filial.Valor).FirstOrDefault();

                ParametroCNPJFilial = filial != null ?  filial.Cnpj : "";
                // With EmiteNomeDaFilial "S", the filial's own name is shown; otherwise the
                // RazaoSocial of the Pessoas record sharing the filial Oid is shown, which is null
                // when no such record exists.
                ParametroNomeFilial = filial != null ? (EmiteNomeDaFilial.FiltroPreenchido() && EmiteNomeDaFilial.Valor == "S" ? filial.Nome : dbContext.Pessoas.Where(x => x.Oid == filial.Oid).FirstOrDefault()?.RazaoSocial) : "";

                // The registration text comes from additional-data definition 3009 of the filial
                // item.
                ParametroInscricaoFilial = filial != null ? new ObterValorDadoAdicional().Executar(new ObterValorDadoAdicionalInput { RItem = filial.Oid, RDefinicao = 3009 }, dbContext).RBang().ValorTexto : "";
            }

            if (ImprimirNumeroDoLivro.FiltroPreenchido() && ImprimirNumeroDoLivro.Valor == "S")
            {
                // Reads the filial's current book number; _Carregar later writes this value plus
                // one back, so it has to be read here first.
                ParametroNumeroDoLivro = ObterParametroLivroAtualRegistroInventario(dbContext);
            }

            var parametroProdutoUsaDV = new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "DIGITOCODPRO", OidItem = ParametrosImutaveis.OidEmpresa }, dbContext);
            // Only the value "S", after upper-casing, turns check digits on; a missing value
            // leaves them off.
            ProdutoUsaDV = parametroProdutoUsaDV.RBang().Valor?.ToUpper() == "S";
            ParametroNumeroCasasDecimaisCustoUnitario = ObterCasasDecimaisCustoInventario();
        }

        /// <summary>
        /// Builds the main list. The query yields one row per product and deposit, with the product
        /// columns repeated, or a single row with empty deposit columns when no deposit matches.
        /// The loop treats a change of CODPRO between consecutive rows as the end of a product.
        /// </summary>
        public override ResultadoOperacao<RegistroDeInventarioDataSet> _Carregar()
        {
            // The main query has no ORDER BY; the ordering is applied in memory right after the
            // query runs.
            var query = ConsultaBase() + ' ' + ClausulaWhere();

            var consulta = ExecutarSQL.DictAsObject(query, dbContext);
            consulta = OrdenarResultadoPrincipalEmMemoria(consulta);

            var codPro = "";
            decimal saldoCusto = 0;
            // Excel output never uses the separate deposit block, so in Excel the deposit rows
            // stay inline as D lines.
            var imprimirQuadroSeparadoDepositos = ImprimirQuantidadeEmDepositoEmQuadroSeparado.FiltroPreenchido() && ImprimirQuantidadeEmDepositoEmQuadroSeparado.Valor == "S" && FormatoDeSaida?.ToUpper() != "EXCEL";
            List<ObjetoFinalRegistroInventario> objetos = new List<ObjetoFinalRegistroInventario>();
            List<ObjetoFinalRegistroInventarioQuadroDepositos> objetosQuadroDepositos = new List<ObjetoFinalRegistroInventarioQuadroDepositos>();

            ObjetoFinalRegistroInventario objeto = null;
            // Runs one step past the last row with row set to null, so the total line of the final
            // product is still flushed. Trace with rows A/dep1, A/dep2, B/no deposit: step 0 adds
            // P(A) and D(dep1); step 1 adds D(dep2); step 2 sees CODPRO change after a D line,
            // adds TD(A), then adds P(B); step 3 finds P(B) as the last line, adds nothing and
            // stops.
            for (var i = 0; i <= consulta.Count; i++)
            {
                Dictionary<string, object> row = i < consulta.Count ? consulta[i] : null;

                // A total line is emitted only when the last line built was a deposit line.
                // Products with no deposit rows, or whose deposits go to the separate block,
                // therefore get no TD line.
                if (objeto != null && objeto.TipoLinha == "D")
                {
                    if (row == null || codPro != row["CODPRO"]?.ToString())
                    {
                        // The TD line repeats the product's identifying fields and carries the
                        // accumulated saldoCusto: the P line's Quantidade plus the SaldoCusto of
                        // every deposit line of that product.
                        objeto = new ObjetoFinalRegistroInventario
                        {
                            TipoLinha = "TD",
                            CodPro = objeto.CodPro,
                            CodigoProduto = objeto.CodigoProduto,
                            ClassificacaoFiscal = objeto.ClassificacaoFiscal,
                            ClasProd = objeto.ClasProd,
                            ClasseProduto = objeto.ClasseProduto,
                            TipoClasse = objeto.TipoClasse,
                            Aliquota = objeto.Aliquota,
                            ProdutoST = objeto.ProdutoST,
                            Discriminacao = "Total",
                            SaldoCusto = saldoCusto
                        };
                        // Moves the unit price from the product's P line to its TD line and clears
                        // the P line's prices, so in the class hierarchy the prices are summed
                        // once, through the TD line. The lookup scans all lines built so far.
                        var objetoPrincipal = objetos.Where(x => x.CodPro == objeto.CodPro && x.TipoLinha == "P").FirstOrDefault();
                        if (objetoPrincipal != null)
                        {
                            objeto.PrecoUnitario = objetoPrincipal.PrecoUnitario;
                            // Uses the TD line's own Quantidade and, unlike the total on P lines,
                            // is not rounded here.
                            objeto.PrecoTotal = objeto.Quantidade * objeto.PrecoUnitario;
                            objetoPrincipal.PrecoUnitario = null;
                            objetoPrincipal.PrecoTotal = null;
                        }

                        objetos.Add(objeto);
                    }
                }

                if (row == null)
                {
                    break;
                }

                // A new CODPRO starts a P line; saldoCusto restarts from that line's Quantidade,
                // with null read as 0.
                if (codPro != row["CODPRO"]?.ToString())
                {
                    objeto = MontarObjetoLinhaRelatorio("P", row);
                    objetos.Add(objeto);

                    saldoCusto = objeto.Quantidade ?? 0;
                    codPro = row["CODPRO"]?.ToString();
                }

                // An empty CODPRODEPOSITO marks a row from the unmatched left join on deposits, so
                // that row adds no deposit line.
                bool possuiDeposito = !string.IsNullOrWhiteSpace(row["CODPRODEPOSITO"]?.ToString());

                if (possuiDeposito)
                {
                    if (imprimirQuadroSeparadoDepositos)
                    {
                        ObjetoFinalRegistroInventarioQuadroDepositos objetoQuadroDeposito = MontarObjetoLinhaRelatorioQuadroDeposito(row);
                        objetosQuadroDepositos.Add(objetoQuadroDeposito);
                    }
                    else
                    {
                        objeto = MontarObjetoLinhaRelatorio("D", row);
                        objetos.Add(objeto);
                        saldoCusto += objeto.SaldoCusto;
                    }
                }
            }

            // Only the Classe order wraps lines in class headers. With ST grouping, it builds the
            // "Com" hierarchy first and the "Sem" hierarchy after it, each with its own headers.
            if (ParametroOrdemRelatorio == "Classe")
            {
                if (AgrupaProdutoPorST.FiltroPreenchido() && AgrupaProdutoPorST.Valor == "S")
                {
                    var produtosSubstt = MontarHierarquiaDeClasses(objetos, "Com", dbContext);
                    produtosSubstt.AddRange(MontarHierarquiaDeClasses(objetos, "Sem", dbContext));
                    Dados = produtosSubstt;
                }
                else
                {
                    Dados = MontarHierarquiaDeClasses(objetos, "", dbContext);
                }    
            }    
            else
            {
                // Other orders keep the in-memory sorted lines as they are, without headers.
                Dados = objetos;
            }

            // Sub-datasets and the book-number update are skipped for Excel output, so exporting
            // to Excel never advances the counter.
            if (FormatoDeSaida?.ToUpper() != "EXCEL")
            {
                if (ImprimirProdutosEmTransito.FiltroPreenchido() && ImprimirProdutosEmTransito.Valor == "S")
                {
                    ProdutosEmTransito = BuscarProdutosEmTransito(dbContext);
                }

                if (imprimirQuadroSeparadoDepositos)
                {
                    QuadroDepositos = objetosQuadroDepositos;
                }

                if (ImprimirNumeroDoLivro.FiltroPreenchido() && ImprimirNumeroDoLivro.Valor == "S")
                {
                    // Writes back the book number read in _InicializaParametros plus one, and only
                    // after the main data has been built.
                    AtualizarParametroLivroAtualRegistroInventario(dbContext);
                }
            }

            return ResultadoOperacao<RegistroDeInventarioDataSet>.Sucesso(this);

        }

        /// <summary>
        /// Builds the SELECT and FROM part of the main query; the WHERE part comes from
        /// ClausulaWhere. The column list is the same in both branches, so the row builders work
        /// for either one. Only the source tables differ: monthly closing tables joined on MES/ANO
        /// when a period is given, current stock tables otherwise.
        /// </summary>
        private string ConsultaBase()
        {
            string consulta = string.Empty;
            // Without ST grouping, PRODUTOST is a constant empty string; outside the Alíquota
            // order, ALIQUOTA is a constant 0. Sorting by these columns then has no effect.
            string produtoST = "''";
            string aliquotaIcms = "0";
            string inner = string.Empty;
            string campoDescricao = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "CP.DESCRICAOLONGA" : "P.DESCR";

            // The filial's state is looked up only when ST grouping or the Alíquota order needs
            // it.
            var estado = AgrupaProdutoPorST.FiltroPreenchido() && AgrupaProdutoPorST.Valor == "S" || ParametroOrdemRelatorio == "Alíquota" ? ObterEstadoFilial(dbContext) : string.Empty;

            if (AgrupaProdutoPorST.FiltroPreenchido() && AgrupaProdutoPorST.Valor == "S")
            {
                // A product is "Com" when SubSTrib is positive, or when a SUBSTENTRADA row of type
                // 'P' for the filial's state matches its code or its CF; otherwise it is "Sem".
                // Single quotes in the state are doubled so the value stays inside the SQL
                // literal.
                produtoST = $"(CASE WHEN P.SubSTrib > 0 THEN 'Com' ELSE ISNULL((SELECT TOP 1 'Com' FROM SUBSTENTRADA S WHERE (S.CODPRO = P.CODPRO OR S.CF = P.CF) AND ESTADODESTINO = '{estado?.Replace("'", "''")}' AND S.TIPOSUBSTCOMPRA = 'P'),'Sem') END)";
            }

            if (ParametroOrdemRelatorio == "Alíquota")
            {
                // Fallback rate for the filial's state, read from ESTADOSCAD by SIGLA.
                var aliquotaEstado = ExecutarSQL.ObterColuna<decimal>("ALIQICMS", "ESTADOSCAD", "SIGLA", estado, dbContext);

                inner = @"
                                LEFT JOIN TABMENSCAD TM ON TM.CM = P.CM";

                // Picks the rate per product in this order: 200 when the message table marks
                // USOMENS 'A', 0 when INCICMS is 0, the product's own ALIQICMS when positive, and
                // the state rate otherwise. For example, a product with INCICMS 1, ALIQICMS 0 and
                // no 'A' message gets the state rate.
                aliquotaIcms = @$"
                                        (CASE WHEN TM.USOMENS = 'A' THEN 200 
                                              WHEN P.INCICMS = 0 THEN 0
                                              WHEN P.ALIQICMS > 0 THEN P.ALIQICMS
                                              ELSE {SqlHelper.FormatarNumeroSql(aliquotaEstado)} END)";
            }

            if (PeriodoMesAno.FiltroPreenchido())
            {
                // The subquery total is filtered like the detail join: same filial, period and
                // balance condition and, if given, the same deposit. Month and year are cut from
                // the period text at characters 0-1 and 3-6 and inserted as bare numbers, relying
                // on the numeric check done during validation.
                string clausulaTotalSaldoDeposito = Filial.ToSqlWhere("FILIAL") + " AND MES = " + PeriodoMesAno.Valor.ToString().Substring(0, 2) + " AND ANO = " + PeriodoMesAno.Valor.ToString().Substring(3, 4) + " AND " + SaldoDoProduto.ToSqlWhere("SALDOCUST");
                if (Deposito.FiltroPreenchido())
                {
                    clausulaTotalSaldoDeposito += " AND " + Deposito.ToSqlWhere("DEPOSITO");
                }

                // TOTSALDODEPOSITO is the per-product sum over deposits, defaulting to 0. D adds
                // one row per deposit whose balance meets the SaldoDoProduto condition, and DEP
                // supplies the deposit name.
                consulta = $@"SELECT  CF.CLASFISCAL, I.CODPRO CODPRO, {campoDescricao} DESCRICAO, P.CODINTERNO REFERENCIA, P.UNID1, 
                                        I.SALDOCUST, ISNULL(TDE.TOTSALDODEPOSITO,0) TOTSALDODEPOSITO, 
                                        I.CUSTMEDIO, I.ICMMEDIO, {aliquotaIcms} AS ALIQUOTA, 
                                        P.CLASPROD CLASPROD, P.CF, P.DV, P.CODIGONCM, 
                                        D.CODPRO CODPRODEPOSITO, D.DEPOSITO, D.SALDOCUST SALDODEPOSITO, DEP.NOME NOMEDEPOSITO, 
                                        {produtoST} AS PRODUTOST
                                FROM ITFILCMEST I
                                JOIN PRODUTOCAD P ON I.CODPRO = P.CODPRO
                                JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = P.CODPRO {inner}
                                LEFT JOIN CLAFISCCAD CF ON P.CF = CF.CF AND CF.CF <> ''
                                LEFT JOIN (SELECT CODPRO, FILIAL, SUM(SALDOCUST) TOTSALDODEPOSITO
			                                FROM ITDEPCMEST
			                                WHERE {clausulaTotalSaldoDeposito} 
			                                GROUP BY CODPRO, FILIAL) TDE ON TDE.CODPRO = I.CODPRO AND TDE.FILIAL = I.FILIAL
                                LEFT JOIN ITDEPCMEST D ON D.FILIAL = I.FILIAL AND D.MES = I.MES AND I.ANO = D.ANO AND D.CODPRO = I.CODPRO AND {SaldoDoProduto.ToSqlWhere("D.SALDOCUST")}
                                LEFT JOIN DEPFECHCAD DEP ON DEP.DEPOSITO = D.DEPOSITO ";
            }
            else
            {
                // Same shape as the period branch but without month and year, reading the current
                // stock tables instead of the monthly ones.
                string clausulaTotalSaldoDeposito = Filial.ToSqlWhere("FILIAL") + " AND " + SaldoDoProduto.ToSqlWhere("SALDOCUST");
                if (Deposito.FiltroPreenchido())
                {
                    clausulaTotalSaldoDeposito += " AND " + Deposito.ToSqlWhere("DEPOSITO");
                }

                consulta = $@"SELECT  CF.CLASFISCAL, I.CODPRO CODPRO, {campoDescricao} DESCRICAO, P.CODINTERNO REFERENCIA, P.UNID1, 
                                        I.SALDOCUST, ISNULL(TDE.TOTSALDODEPOSITO,0) TOTSALDODEPOSITO, 
                                        I.CUSTMEDIO, I.ICMMEDIO, {aliquotaIcms} AS ALIQUOTA, 
                                        P.CLASPROD CLASPROD, P.CF, P.DV, P.CODIGONCM, 
                                        D.CODPRO CODPRODEPOSITO, D.DEPOSITO, D.SALDOCUST SALDODEPOSITO, DEP.NOME NOMEDEPOSITO, 
                                        {produtoST} AS PRODUTOST
                                FROM ITEMFILEST I
                                JOIN PRODUTOCAD P ON I.CODPRO = P.CODPRO
                                JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = P.CODPRO {inner}
                                LEFT JOIN CLAFISCCAD CF ON P.CF = CF.CF AND CF.CF <> ''
                                LEFT JOIN (SELECT CODPRO, FILIAL, SUM(SALDOCUST) TOTSALDODEPOSITO
			                                FROM ITEMDEPEST 
			                                WHERE {clausulaTotalSaldoDeposito} 
			                                GROUP BY CODPRO, FILIAL) TDE ON TDE.CODPRO = I.CODPRO AND TDE.FILIAL = I.FILIAL 
                                LEFT JOIN ITEMDEPEST D ON D.FILIAL = I.FILIAL AND D.CODPRO = I.CODPRO AND {SaldoDoProduto.ToSqlWhere("D.SALDOCUST")}
                                LEFT JOIN DEPFECHCAD DEP ON DEP.DEPOSITO = D.DEPOSITO";
            }

            return consulta;
        }

        /// <summary>
        /// Joins the conditions with AND. The balance and filial conditions are always added; the
        /// period, deposit and class conditions are added only when filled.
        /// </summary>
        private string ClausulaWhere()
        {
            List<string> condicoes = new List<string>();

            condicoes.Add(SaldoDoProduto.ToSqlWhere("I.SALDOCUST"));
            condicoes.Add(Filial.ToSqlWhere("I.FILIAL"));

            if (PeriodoMesAno.FiltroPreenchido())
            {
                string mes = PeriodoMesAno.Valor.ToString().Substring(0, 2);
                string ano = PeriodoMesAno.Valor.ToString().Substring(3, 4);
                string periodo = $" I.MES = {mes} AND I.ANO = {ano} ";
                condicoes.Add(periodo);
            }
            
            if (Deposito.FiltroPreenchido())
            {
                // Applied to the left-joined deposit alias D, so the result keeps only rows whose
                // deposit column meets this condition.
                condicoes.Add(Deposito.ToSqlWhere("D.DEPOSITO"));
            }

            if (Classes.FiltroPreenchido())
            {
                condicoes.Add(Classes.ToSqlWhere("P.CLASPROD"));
            }

            return Environment.NewLine + "WHERE " + String.Join(" AND ", condicoes);
        }

        /// <summary>
        /// Builds the ORDER BY text. With produtosEmTransito true, the Alíquota order falls back to
        /// CODPRO and neither NOMEDEPOSITO nor PRODUTOST is added, because the in-transit query
        /// selects none of those columns. "Código" reaches the final else of the second chain and
        /// so also gives CODPRO.
        /// </summary>
        private string ClausulaOrderBy(bool produtosEmTransito = false)
        {
            string orderBy = "";

            if (ParametroOrdemRelatorio == "Código")
            {
                orderBy = "CODPRO";
            }
            if (ParametroOrdemRelatorio == "Descrição")
            {
                orderBy = "DESCRICAO, CODPRO";
            }
            else if (ParametroOrdemRelatorio == "Referência")
            {
                orderBy = "REFERENCIA";
            }
            else if (ParametroOrdemRelatorio == "Classe")
            {
                orderBy = "CLASPROD, CODPRO";
            }
            else if (ParametroOrdemRelatorio == "Alíquota" && !produtosEmTransito)
            {
                orderBy = "ALIQUOTA, CODPRO";
            }
            else
            {
                orderBy = "CODPRO";
            }

            if (!produtosEmTransito)
            {
                orderBy = $"{orderBy}, NOMEDEPOSITO";
                if (AgrupaProdutoPorST.FiltroPreenchido() && AgrupaProdutoPorST.Valor == "S")
                {
                    // With ST grouping, PRODUTOST becomes the leading key; in Classe order, for
                    // example, the result is "PRODUTOST, CLASPROD, CODPRO, NOMEDEPOSITO".
                    orderBy = $"PRODUTOST, {orderBy}";
                }
            }

            return Environment.NewLine + "ORDER BY " + orderBy;
        }

        /// <summary>
        /// Sorts the main rows by the optional PRODUTOST key, then the keys of the chosen order,
        /// then NOMEDEPOSITO; each call after the first adds a ThenBy to the chain. Lists of 0 or 1
        /// rows are returned unchanged; otherwise the switch always leaves a non-null ordering.
        /// Text keys are trimmed and compared case-insensitively in the current culture. ALIQUOTA
        /// is compared as a number, so 7 sorts before 12 instead of after it as text would.
        /// </summary>
        private List<Dictionary<string, object>> OrdenarResultadoPrincipalEmMemoria(List<Dictionary<string, object>> resultado)
        {
            if (resultado.Count <= 1)
            {
                return resultado;
            }

            IOrderedEnumerable<Dictionary<string, object>> ordenado = null;
            if (AgrupaProdutoPorST.FiltroPreenchido() && AgrupaProdutoPorST.Valor == "S")
            {
                ordenado = OrdenarPorTexto(resultado, ordenado, "PRODUTOST");
            }

            switch (ParametroOrdemRelatorio)
            {
                case "Descrição":
                    ordenado = OrdenarPorTexto(resultado, ordenado, "DESCRICAO");
                    ordenado = OrdenarPorTexto(resultado, ordenado, "CODPRO");
                    break;
                case "Referência":
                    ordenado = OrdenarPorTexto(resultado, ordenado, "REFERENCIA");
                    break;
                case "Classe":
                    ordenado = OrdenarPorTexto(resultado, ordenado, "CLASPROD");
                    ordenado = OrdenarPorTexto(resultado, ordenado, "CODPRO");
                    break;
                case "Alíquota":
                    ordenado = OrdenarPorDecimal(resultado, ordenado, "ALIQUOTA");
                    ordenado = OrdenarPorTexto(resultado, ordenado, "CODPRO");
                    break;
                default:
                    ordenado = OrdenarPorTexto(resultado, ordenado, "CODPRO");
                    break;
            }

            ordenado = OrdenarPorTexto(resultado, ordenado, "NOMEDEPOSITO");
            return ordenado.ToList();
        }

        /// <summary>
        /// Starts a new ordering with OrderBy when none exists, or appends ThenBy so the earlier
        /// keys keep priority.
        /// </summary>
        private IOrderedEnumerable<Dictionary<string, object>> OrdenarPorTexto(IEnumerable<Dictionary<string, object>> origem, IOrderedEnumerable<Dictionary<string, object>> ordenado, string nomeCampo)
        {
            if (ordenado != null)
            {
                return ordenado.ThenBy(row => ObterValorTextoOrdenacao(row, nomeCampo), StringComparer.CurrentCultureIgnoreCase);
            }

            return origem.OrderBy(row => ObterValorTextoOrdenacao(row, nomeCampo), StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Numeric counterpart of OrdenarPorTexto, used for ALIQUOTA.
        /// </summary>
        private IOrderedEnumerable<Dictionary<string, object>> OrdenarPorDecimal(IEnumerable<Dictionary<string, object>> origem, IOrderedEnumerable<Dictionary<string, object>> ordenado, string nomeCampo)
        {
            if (ordenado != null)
            {
                return ordenado.ThenBy(row => ObterValorDecimalOrdenacao(row, nomeCampo));
            }

            return origem.OrderBy(row => ObterValorDecimalOrdenacao(row, nomeCampo));
        }

        /// <summary>
        /// Missing or null values sort as an empty string, which comes before any text; leading and
        /// trailing spaces do not affect the order.
        /// </summary>
        private string ObterValorTextoOrdenacao(Dictionary<string, object> row, string nomeCampo)
        {
            if (!row.TryGetValue(nomeCampo, out object valorCampo) || valorCampo == null)
            {
                return "";
            }

            return valorCampo.ToString()?.Trim() ?? "";
        }

        /// <summary>
        /// Missing, null or DBNull values sort as 0.
        /// </summary>
        private decimal ObterValorDecimalOrdenacao(Dictionary<string, object> row, string nomeCampo)
        {
            if (!row.TryGetValue(nomeCampo, out object valorCampo) || valorCampo == null || valorCampo == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToDecimal(valorCampo);
        }

        /// <summary>
        /// Splits the company class mask on dots and uses only each segment's length to cut the
        /// class code into dotted levels. With segments of lengths 2, 3 and 2, class 0102503
        /// becomes 01.025.03, class 0102 becomes 01.02 (a short last piece is kept), and class
        /// 01025 stops after 01.025. An empty mask returns the class unchanged.
        /// </summary>
        protected string FormatarClasseProduto(string classe, EnterpriseDBContext dbContext)
        {
            var clasprod = "";

            MascaraClasse ??= new ObterParametros().Executar(new ObterParametroInput { NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Empresa.ESTR_CLASSEPRODUTO, OidItem = ParametrosImutaveis.OidEmpresa }, dbContext).RBang().Valor ?? "";

            if (MascaraClasse != "")
            {
                var niveis = MascaraClasse.Split(".");

                // j is the start position of level z; the loop ends when the mask levels run out
                // or the class code has been consumed.
                for (int j = 0, z = 0; z < niveis.Length && classe.Length > j; j += niveis[z].Length, z++)
                {
                    clasprod += (clasprod != "" ? "." : "") + (j + niveis[z].Length <= classe.Length ? classe.Substring(j, niveis[z].Length) : classe.Substring(j));
                }
            }
            else
            {
                clasprod = classe;
            }

            return clasprod;
        }

        /// <summary>
        /// Lists products with stock at the filial that appear on both an exit note and an entry
        /// note with the same NUMORD. Both notes must have a type starting with 9, the exit must be
        /// updated and not cancelled, and the entry must belong to the filial or one of its
        /// integrated filials. Entries not yet updated always count; updated entries count only if
        /// emitted after dataInicio. The exit's emission month and year come from the period filter
        /// when present, otherwise from the filial's processing month and year.
        /// </summary>
        protected List<ObjetoFinalRegistroInventarioProdutosEmTransito> BuscarProdutosEmTransito(EnterpriseDBContext dbContext)
        {
            var condicoesProdutosEmTransito = "";

            // Missing processing parameters are read as 0.
            var mesProcessamento = ObterParametroFilial(Enterprise.Utils.Parametros.ControleDeEstoque.Filial.ULTIMO_MES_CUSTO_MEDIO, dbContext)?.ToInt32() ?? 0;
            var anoProcessamento = ObterParametroFilial(Enterprise.Utils.Parametros.ControleDeEstoque.Filial.ANOPROC, dbContext)?.ToInt32() ?? 0;

            DateTime? dataInicio = null;
            if (PeriodoMesAno.FiltroPreenchido())
            {
                int mesFim = 0;
                int anoFim = 0;

                // dataInicio is day 1 of the month after the processing month: month 12 of year N
                // gives month 1 of year N+1, and month 5 gives month 6 of the same year.
                if (mesProcessamento == 12)
                {
                    mesFim = 1;
                    anoFim = anoProcessamento + 1;
                }
                else
                {
                    mesFim = mesProcessamento + 1;
                    anoFim = anoProcessamento;
                }

                condicoesProdutosEmTransito = "AND MONTH(S.DTEMIS) = " + PeriodoMesAno.Valor.ToString().Substring(0, 2) + " AND YEAR(S.DTEMIS) = " + PeriodoMesAno.Valor.ToString().Substring(3, 4);
                dataInicio = new DateTime(anoFim, mesFim, 1);
            }
            else
            {
                // Without a period, dataInicio is the filial's cost-update date, parsed as
                // day/month/two-digit year.
                DateTime? dataAtualizacaoCusto = ObterParametroFilial(Enterprise.Utils.Parametros.ControleDeEstoque.Filial.DATA_ATUALIZACAO_CUSTO, dbContext)?.ToDateTime("dd/MM/yy");
                condicoesProdutosEmTransito = $"AND MONTH(S.DTEMIS) = {mesProcessamento} AND YEAR(S.DTEMIS) = {anoProcessamento}";
                dataInicio = dataAtualizacaoCusto;
            }

            var campoDescricao = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "CP.DESCRICAOLONGA" : "P.DESCR";

            // Entry notes may belong to the report filial or to any filial integrated with its
            // stock.
            string[] filiaisEstoqueDaFilial = MontarFiliaisIntegradas(dbContext);

            // Makes the same table choice as ConsultaBase: the monthly closing table when a period
            // is given, current stock otherwise.
            var tabelaEstoqueFilial = PeriodoMesAno.FiltroPreenchido() ? "ITFILCMEST" : "ITEMFILEST";

            // Unlike the main query, the fiscal classification here is an inner join, so products
            // without a matching CLAFISCCAD row are left out.
            var query = @$"SELECT  CF.CLASFISCAL, I.CODPRO CODPRO, {campoDescricao} DESCRICAO, P.CODINTERNO REFERENCIA, P.UNID1, 
                                I.SALDOCUST, I.CUSTMEDIO, I.ICMMEDIO, 
                                P.CLASPROD CLASPROD, P.CF, P.DV, P.CODIGONCM
                        FROM {tabelaEstoqueFilial} I
                        JOIN PRODUTOCAD P ON I.CODPRO = P.CODPRO
                        JOIN COMPLEMENTOPRODUTO CP ON CP.CODPRO = P.CODPRO
                        JOIN CLAFISCCAD CF ON P.CF = CF.CF AND CF.CF <> ''  
                        WHERE {Filial.ToSqlWhere("I.FILIAL")}  
                        AND P.CODPRO IN (SELECT DISTINCT(IE.CODPRO)	
	                            FROM ITNFENTCAD IE 
	                            JOIN NFENTRACAD E ON E.NUMORD = IE.NUMORD
	                            JOIN NFSAIDACAD S ON E.NUMORD = S.NUMORD
	                            JOIN ITNFSAICAD ITS ON S.NUMORD = ITS.NUMORD 	
	                            WHERE ITS.CODPRO = IE.CODPRO 
	                            AND S.ATUALIZ = 1 AND S.DTCANCEL IS NULL 
	                            AND S.TPO LIKE '9%' 
	                            {condicoesProdutosEmTransito}
	                            AND E.ATUALIZ = 0 
	                            AND E.TPO LIKE '9%' 
	                            AND {SqlHelper.ToSqlWhereIn("E.FILIAL", filiaisEstoqueDaFilial)}
	                            AND E.DTCANCEL IS NULL 	
	                            UNION 
	                            SELECT DISTINCT(IE.CODPRO)
	                            FROM ITNFENTCAD IE
	                            JOIN NFENTRACAD E ON E.NUMORD = IE.NUMORD 	
	                            JOIN NFSAIDACAD S ON E.NUMORD = S.NUMORD
	                            JOIN ITNFSAICAD ITS ON S.NUMORD = ITS.NUMORD 	
	                            WHERE ITS.CODPRO = IE.CODPRO 
	                            AND S.ATUALIZ = 1 AND S.DTCANCEL IS NULL 
	                            AND S.TPO LIKE '9%' 
	                            {condicoesProdutosEmTransito}
	                            AND E.ATUALIZ = 1 AND E.DTCANCEL IS NULL 
	                            AND E.TPO LIKE '9%' 
	                            AND E.DTEMIS > {SqlHelper.FormatarDataSql(dataInicio.Value)} 
                                AND {SqlHelper.ToSqlWhereIn("E.FILIAL", filiaisEstoqueDaFilial)} ) {ClausulaOrderBy(true)}";

            List<ObjetoFinalRegistroInventarioProdutosEmTransito> produtosEmTransito = ExecutarSQL.DictAsObject(query, dbContext).Select(row => MontarObjetoLinhaProdutoEmTransito(row)).ToList();

            // Class headers are added only in Classe order, as in the main list.
            if (ParametroOrdemRelatorio == "Classe")
            {
                produtosEmTransito = MontarHierarquiaDeClassesProdutosEmTransito(produtosEmTransito, dbContext);
            }

            return produtosEmTransito;
        }

        /// <summary>
        /// Interleaves class header lines with the other lines and totals each header. A produtoST
        /// of "Com" or "Sem" restricts the input to that group and stamps the value on the headers;
        /// an empty value takes every line. The SQL returns every class whose trimmed code is a
        /// prefix of some used class, that is, each used class and its ancestors, in code order.
        /// Each header is followed by the lines whose class equals it exactly; a line whose class
        /// the query does not return is left out of the result.
        /// </summary>
        public List<ObjetoFinalRegistroInventario> MontarHierarquiaDeClasses(List<ObjetoFinalRegistroInventario> lista, string produtoST, EnterpriseDBContext dbContext)
        {
            List<ObjetoFinalRegistroInventario> regitroInventario = new List<ObjetoFinalRegistroInventario>();

            List<ObjetoFinalRegistroInventario> filtroProdutoST = string.IsNullOrEmpty(produtoST) ? lista : lista.Where(x => x.ProdutoST == produtoST).ToList();

            // Distinct class codes of the selected lines; when there are none, the result is empty
            // and no query runs.
            var classesStrings = filtroProdutoST.GroupBy(x => x.ClasProd).Select(x => x.Key).ToArray();

            if (classesStrings.Length == 0)
            {
                return regitroInventario;
            }

            // The IN filter is disposed at the end of this block.
            using (var filtroClasse = new FiltroIn<string[]>(classesStrings, dbContext))
            {
                var query = @$"SELECT C.CLASPROD, C.DESCR
                FROM CLASSIFCAD C
                WHERE EXISTS(SELECT 1 FROM CLASSIFCAD C2 WHERE {filtroClasse.ToSqlWhere("C2.CLASPROD")} AND C2.CLASPROD LIKE (RTRIM(C.CLASPROD) + '%'))
                ORDER BY C.CLASPROD";

                var consulta = ExecutarSQL.DictAsObject(query, dbContext);

                foreach (Dictionary<string, object> row in consulta)
                {
                    string clasprod = row["CLASPROD"]?.ToString()?.Trim() ?? "";
                    string descr = row["DESCR"]?.ToString()?.Trim() ?? "";

                    // Headers have no CodPro and start their price sums at 0, because adding to a
                    // null nullable decimal would leave it null.
                    regitroInventario.Add(new ObjetoFinalRegistroInventario
                    {
                        ClasProd = clasprod,
                        ClasseProduto = FormatarClasseProduto(clasprod, dbContext),
                        TipoClasse = "S",
                        NomeClasse = descr,
                        PrecoTotal = 0,
                        PrecoUnitario = 0,
                        ProdutoST = produtoST
                    });
                    // Only lines whose class equals this header exactly follow it; ancestor
                    // classes get just the header line.
                    var produtos = filtroProdutoST.Where(x => x.ClasProd == clasprod).ToList();
                    if (produtos != null && produtos.Count > 0)
                    {
                        foreach (var item in produtos.ToList())
                        {
                            item.NomeClasse = descr;
                            regitroInventario.Add(item);
                        }
                    }
                }

                // Only headers have a null CodPro, since product, deposit and total lines get it
                // from GetStringValue, which never returns null.
                var produtosInexistentes = regitroInventario.Where(x => x.CodPro == null).ToList();

                foreach (var produto in filtroProdutoST)
                {
                    // Every input line is marked "A", so in the output TipoClasse separates
                    // headers ("S") from detail lines.
                    produto.TipoClasse = "A";

                    // Lines with zero balance, zero deposit balance and no unit price would add
                    // nothing, so they are skipped.
                    if (produto.SaldoCusto == 0 && produto.SaldoCustoDeposito == 0 && (produto.PrecoUnitario ?? 0) == 0)
                        continue;

                    // Each header whose code prefixes the line's class receives the line's values;
                    // a line of class 0102503 adds to headers 01, 01025 and 0102503 when all of
                    // them exist.
                    var produtosFiltrados = produtosInexistentes.Where(x => produto.ClasProd.StartsWith(x.ClasProd, StringComparison.Ordinal)).ToList();

                    foreach (var item in produtosFiltrados)
                    {
                        // TD balances are left out because they are built from the P and D lines
                        // of the same product, which are added themselves. Prices are added for
                        // every line; on P lines followed by a TD, _Carregar has already cleared
                        // them.
                        if (produto.TipoLinha != "TD")
                        {
                            item.SaldoCusto += produto.SaldoCusto;
                            item.SaldoCustoDeposito += produto.SaldoCustoDeposito;
                        }

                        item.PrecoUnitario += produto.PrecoUnitario ?? 0;
                        item.PrecoTotal += produto.PrecoTotal ?? 0;
                    }
                }

                return regitroInventario;
            }
        }

        /// <summary>
        /// Builds headers the same way as MontarHierarquiaDeClasses, but for in-transit lines,
        /// which have no ST grouping and no total lines, so the balances and prices of every
        /// non-zero line are added to each prefix header.
        /// </summary>
        public List<ObjetoFinalRegistroInventarioProdutosEmTransito> MontarHierarquiaDeClassesProdutosEmTransito(List<ObjetoFinalRegistroInventarioProdutosEmTransito> lista, EnterpriseDBContext dbContext)
        {
            List<ObjetoFinalRegistroInventarioProdutosEmTransito> produtoEmTransitoHierarquia = new List<ObjetoFinalRegistroInventarioProdutosEmTransito>();

            var classesStrings = lista.GroupBy(x => x.ClasProd).Select(x => x.Key).ToArray();

            if (classesStrings.Length == 0)
            {
                return produtoEmTransitoHierarquia;
            }

            using (var filtroClasse = new FiltroIn<string[]>(classesStrings, dbContext))
            {
                var query = @$"SELECT C.CLASPROD, C.DESCR
                FROM CLASSIFCAD C
                WHERE EXISTS(SELECT 1 FROM CLASSIFCAD C2 WHERE {filtroClasse.ToSqlWhere("C2.CLASPROD")} AND C2.CLASPROD LIKE (RTRIM(C.CLASPROD) + '%'))
                ORDER BY C.CLASPROD";

                var consulta = ExecutarSQL.DictAsObject(query, dbContext);

                foreach (Dictionary<string, object> row in consulta)
                {
                    string clasprod = row["CLASPROD"]?.ToString()?.Trim() ?? "";
                    string descr = row["DESCR"]?.ToString()?.Trim() ?? "";

                    produtoEmTransitoHierarquia.Add(new ObjetoFinalRegistroInventarioProdutosEmTransito
                    {
                        ClasProd = clasprod,
                        ClasseProduto = FormatarClasseProduto(clasprod, dbContext),
                        TipoClasse = "S",
                        NomeClasse = descr,
                        PrecoTotal = 0,
                        PrecoUnitario = 0
                    });

                    var produtos = lista.Where(x => x.ClasProd == clasprod).ToList();
                    if (produtos != null && produtos.Count > 0)
                    {
                        foreach (var produto in produtos)
                        {
                            produto.NomeClasse = descr;
                            produtoEmTransitoHierarquia.Add(produto);
                        }
                    }
                }

                // Headers are picked by TipoClasse "S" before the loop below sets the product
                // lines to "A".
                var produtoInexistente = produtoEmTransitoHierarquia.Where(x => x.TipoClasse == "S").ToList();

                foreach (var produto in lista)
                {
                    produto.TipoClasse = "A";

                    if (produto.SaldoCusto == 0 && produto.SaldoCustoDeposito == 0 && (produto.PrecoUnitario ?? 0) == 0)
                        continue;

                    var produtosFiltrados = produtoInexistente.Where(x => produto.ClasProd.StartsWith(x.ClasProd, StringComparison.Ordinal)).ToList();

                    foreach (var item in produtosFiltrados)
                    {
                        item.SaldoCusto += produto.SaldoCusto;
                        item.SaldoCustoDeposito += produto.SaldoCustoDeposito;
                        item.PrecoUnitario += produto.PrecoUnitario ?? 0;
                        item.PrecoTotal += produto.PrecoTotal ?? 0;
                    }
                }

                return produtoEmTransitoHierarquia;
            }
        }

        /// <summary>
        /// Maps one query row to a P or D line. It reads ParametroOrdemRelatorio, ProdutoUsaDV and
        /// ParametroNumeroCasasDecimaisCustoUnitario, so _InicializaParametros must already have
        /// run.
        /// </summary>
        protected ObjetoFinalRegistroInventario MontarObjetoLinhaRelatorio(string tipoLinha, Dictionary<string, object> row)
        {
            ObjetoFinalRegistroInventario objeto = new ObjetoFinalRegistroInventario
            {
                TipoLinha = tipoLinha,
                CodPro = GetStringValue(row, "CODPRO"),
                CodInterno = GetStringValue(row, "REFERENCIA"),
                Unidade = GetStringValue(row, "UNID1"),
                ClasProd = GetStringValue(row, "CLASPROD"),
                CodigoNcm = GetStringValue(row, "CODIGONCM"),
                ClasFiscal = GetStringValue(row, "CLASFISCAL"),
                CF = GetStringValue(row, "CF"),
                DigitoVerificador = GetStringValue(row, "DV"),
                CustoMedio = GetDecimalValue(row, "CUSTMEDIO"),
                IcmsMedio = GetDecimalValue(row, "ICMMEDIO"),
                ProdutoST = GetStringValue(row, "PRODUTOST"),
                Aliquota = GetDecimalValue(row, "ALIQUOTA")
            };

            if (ParametroOrdemRelatorio == "Classe")
            {
                objeto.ClasseProduto = FormatarClasseProduto(objeto.ClasProd, dbContext);
            }

            // The NCM code is preferred; the fiscal class is used only when the NCM is empty.
            objeto.ClassificacaoFiscal = objeto.CodigoNcm != "" ? objeto.CodigoNcm : objeto.ClasFiscal;
            // In Referência order the displayed code is the internal reference. With check digits
            // on, product 123 with DV 4 shows as 123-4.
            objeto.CodigoProduto = (ParametroOrdemRelatorio == "Referência" ? objeto.CodInterno : objeto.CodPro) + (ProdutoUsaDV ? "-" + objeto.DigitoVerificador : "");

            if (tipoLinha == "P")
            {
                objeto.Discriminacao = GetStringValue(row, "DESCRICAO");

                objeto.SaldoCusto = GetDecimalValue(row, "SALDOCUST");

                objeto.SaldoCustoDeposito = GetDecimalValue(row, "TOTSALDODEPOSITO");

                // The unit price is average cost minus average ICMS, rounded half away from zero;
                // 10.12345 minus 1.1 with 4 decimals gives 9.0235.
                objeto.PrecoUnitario = Math.Round(objeto.CustoMedio - objeto.IcmsMedio, ParametroNumeroCasasDecimaisCustoUnitario, MidpointRounding.AwayFromZero);

                // The total is rounded to 2 decimals and uses .Value, which throws if Quantidade
                // is null.
                objeto.PrecoTotal = Math.Round((objeto.Quantidade * objeto.PrecoUnitario).Value, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Deposit lines carry the deposit name as their text and only that deposit's
                // balance; their prices are not set here.
                objeto.Discriminacao = GetStringValue(row, "NOMEDEPOSITO");
                
                objeto.SaldoCusto = GetDecimalValue(row, "SALDODEPOSITO");
            }

            return objeto;
        }

        /// <summary>
        /// Maps an in-transit row; prices are always computed, since this list has no deposit or
        /// total lines to move them to.
        /// </summary>
        protected ObjetoFinalRegistroInventarioProdutosEmTransito MontarObjetoLinhaProdutoEmTransito(Dictionary<string, object> row)
        {
            ObjetoFinalRegistroInventarioProdutosEmTransito objeto = new ObjetoFinalRegistroInventarioProdutosEmTransito
            {
                CodPro = GetStringValue(row, "CODPRO"),
                CodInterno = GetStringValue(row, "REFERENCIA"),
                Discriminacao = GetStringValue(row, "DESCRICAO"),
                Unidade = GetStringValue(row, "UNID1"),
                ClasProd = GetStringValue(row, "CLASPROD"),
                CodigoNcm = GetStringValue(row, "CODIGONCM"),
                ClasFiscal = GetStringValue(row, "CLASFISCAL"),
                CF = GetStringValue(row, "CF"),
                DigitoVerificador = GetStringValue(row, "DV"),
                SaldoCusto = GetDecimalValue(row, "SALDOCUST"),
                CustoMedio = GetDecimalValue(row, "CUSTMEDIO"),
                IcmsMedio = GetDecimalValue(row, "ICMMEDIO")
            };

            if (ParametroOrdemRelatorio == "Classe")
            {
                objeto.ClasseProduto = FormatarClasseProduto(objeto.ClasProd, dbContext);
            }

            objeto.ClassificacaoFiscal = objeto.CodigoNcm != "" ? objeto.CodigoNcm : objeto.ClasFiscal;
            objeto.CodigoProduto = (ParametroOrdemRelatorio == "Referência" ? objeto.CodInterno : objeto.CodPro) + (ProdutoUsaDV ? "-" + objeto.DigitoVerificador : "");

            objeto.PrecoUnitario = Math.Round(objeto.CustoMedio - objeto.IcmsMedio, ParametroNumeroCasasDecimaisCustoUnitario, MidpointRounding.AwayFromZero);

            objeto.PrecoTotal = Math.Round((objeto.Quantidade * objeto.PrecoUnitario).Value, 2, MidpointRounding.AwayFromZero);

            return objeto;
        }

        /// <summary>
        /// Builds a line of the separate deposit block: the row's deposit code and name together
        /// with the product's description and the deposit balance, priced like a P line. No class
        /// formatting is applied.
        /// </summary>
        protected ObjetoFinalRegistroInventarioQuadroDepositos MontarObjetoLinhaRelatorioQuadroDeposito(Dictionary<string, object> row)
        {
            ObjetoFinalRegistroInventarioQuadroDepositos objeto = new ObjetoFinalRegistroInventarioQuadroDepositos
            {
                CodigoDeposito = GetStringValue(row, "DEPOSITO"),
                NomeDeposito = GetStringValue(row, "NOMEDEPOSITO"),
                CodPro = GetStringValue(row, "CODPRO"),
                CodInterno = GetStringValue(row, "REFERENCIA"),
                Discriminacao = GetStringValue(row, "DESCRICAO"),
                Unidade = GetStringValue(row, "UNID1"),
                CodigoNcm = GetStringValue(row, "CODIGONCM"),
                ClasFiscal = GetStringValue(row, "CLASFISCAL"),
                CF = GetStringValue(row, "CF"),
                DigitoVerificador = GetStringValue(row, "DV"),
                SaldoCusto = GetDecimalValue(row, "SALDODEPOSITO"),
                CustoMedio = GetDecimalValue(row, "CUSTMEDIO"),
                IcmsMedio = GetDecimalValue(row, "ICMMEDIO"),
            };

            objeto.ClassificacaoFiscal = objeto.CodigoNcm != "" ? objeto.CodigoNcm : objeto.ClasFiscal;
            objeto.CodigoProduto = (ParametroOrdemRelatorio == "Referência" ? objeto.CodInterno : objeto.CodPro) + (ProdutoUsaDV ? "-" + objeto.DigitoVerificador : "");

            objeto.PrecoUnitario = Math.Round(objeto.CustoMedio - objeto.IcmsMedio, ParametroNumeroCasasDecimaisCustoUnitario, MidpointRounding.AwayFromZero);

            objeto.PrecoTotal = Math.Round((objeto.Quantidade * objeto.PrecoUnitario).Value, 2, MidpointRounding.AwayFromZero);

            return objeto;
        }

        /// <summary>
        /// Returns the report filial followed by the filials integrated with its stock. The report
        /// filial's code is the first element even when it is empty, and the integration lookup
        /// runs only for a non-empty code.
        /// </summary>
        private string[] MontarFiliaisIntegradas(EnterpriseDBContext dbContext)
        {
            var filialEstoque = new List<string> { Filial.Valor };

            if (!string.IsNullOrEmpty(Filial.Valor))
            {
                var filiaisIntegradas = new ListarFiliaisIntegradasEstoque().Executar(new ListarFiliaisIntegradasEstoqueInput { FilialCodigo = Filial.Valor }, dbContext).RBang();
                foreach (var filial in filiaisIntegradas.Filiais)
                {
                    filialEstoque.Add(filial.Codigo);
                }
            }

            return filialEstoque.ToArray();
        }

        /// <summary>
        /// Reads LIVRO_ATUAL_REGISTRO_INVENTARIO for the filial code given in the filter.
        /// </summary>
        protected string ObterParametroLivroAtualRegistroInventario(EnterpriseDBContext dbContext)
        {
            var parametroInput = new ObterParametroInput { NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.LIVRO_ATUAL_REGISTRO_INVENTARIO, CodigoFilial = Filial.Valor };
            return new ObterParametros().Executar(parametroInput, dbContext).RBang().Valor;
        }

        /// <summary>
        /// Writes ParametroNumeroDoLivro plus one as the new value, so a stored book 15 becomes 16,
        /// and returns whether the output's AditivoOid is above 7.
        /// </summary>
        protected bool AtualizarParametroLivroAtualRegistroInventario(EnterpriseDBContext dbContext)
        {
            var parametroInput = new AlterarParametroInput { NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.LIVRO_ATUAL_REGISTRO_INVENTARIO, NovoValor = (ParametroNumeroDoLivro.ToInt32() + 1).ToString(), CodigoFilial = Filial.Valor};
            var parametroOutput = new AlterarParametro().Executar(parametroInput, dbContext).RBang();
            return parametroOutput.AditivoOid > 7;
        }

        /// <summary>
        /// Reads a filial parameter by internal name and filial code; the callers treat a null
        /// value as missing.
        /// </summary>
        protected string ObterParametroFilial(string nomeInterno, EnterpriseDBContext dbContext)
        {
            var parametroInput = new ObterParametroInput { NomeInterno = nomeInterno, CodigoFilial = Filial.Valor };
            return new ObterParametros().Executar(parametroInput, dbContext).RBang().Valor;
        }

        /// <summary>
        /// Missing keys and null values give an empty string, and text is trimmed, so checks such
        /// as CodigoNcm != "" also treat values made only of spaces as empty.
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";

            return row[key].ToString().Trim();
        }

        /// <summary>
        /// Missing keys and null values give 0; any other value goes through Convert.ToDecimal.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;

            return Convert.ToDecimal(row[key]);
        }

        /// <summary>
        /// Resolves how many decimals unit prices keep. The inventory parameter is read for the
        /// filter's filial code, or by ParametrosImutaveis.OidFilial when no filial was given. When
        /// the parameter is empty, the MOEDA1 parameter of item 1 names a currency, whose
        /// CASASDECIMAIS is used if its Oid is above 7. The result is clamped to 2..5: 6 becomes 5,
        /// a missing value of 0 becomes 2, and 3 stays 3.
        /// </summary>
        private int ObterCasasDecimaisCustoInventario()
        {
            var numeroCasasDecimais = 0;

            var parametroInput = !Filial.FiltroPreenchido() ? new ObterParametroInput { NomeInterno = "NUMERO_CASAS_DECIMAIS_CUSTO_UNITARIO_INVENTARIO", OidItem = ParametrosImutaveis.OidFilial } : new ObterParametroInput { NomeInterno = "NUMERO_CASAS_DECIMAIS_CUSTO_UNITARIO_INVENTARIO", CodigoFilial = Filial.Valor };
            var parametroOutput = new ObterParametros().Executar(parametroInput, dbContext).RBang();

            string numeroCasasDecimaisCusto = parametroOutput.Valor;

            if (numeroCasasDecimaisCusto != "")
            {
                numeroCasasDecimais = numeroCasasDecimaisCusto.ToInt32();
            }
            else
            {
                parametroInput = new ObterParametroInput { NomeInterno = "MOEDA1", OidItem = 1 };
                parametroOutput = new ObterParametros().Executar(parametroInput, dbContext).RBang();
                int oidMoeda1 = parametroOutput.Valor.ToInt32();
                if (oidMoeda1 > 7)
                {
                    numeroCasasDecimais = ExecutarSQL.ObterColuna<int>("CASASDECIMAIS", "MOEDA", "OID", oidMoeda1, dbContext);
                }
            }

            numeroCasasDecimais = Math.Max(Math.Min(numeroCasasDecimais, 5), 2);

            return numeroCasasDecimais;
        }
    }
}
