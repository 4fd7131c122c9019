/*
 * Builds the rows of report R0024 by turning the typed filter input into filter objects, deriving
 * display strings for the report header, and then running one or two raw SQL SELECTs whose rows
 * are mapped into ObjetoFinalMapaCarga items. The main query covers invoices whose TPO does not
 * start with '9'. When transfers are requested and the branch parameter allows it, a second query
 * for invoices whose TPO starts with '9' is added with UNION ALL. Two company parameters shape
 * both queries the same way: lot control adds lot columns and joins, and the stock movement key
 * picks CODINTERNO or CODPRO as the product code. After loading, every order number above 7 gets
 * one more query for its delivery-receipt documents, and the formatted text is shared by all of
 * that order's rows.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.UseCases.Parametro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Enterprise.Datasets.Logistica.MapaCarga
{
    /// <summary>
    /// Tags the class with report code R0024, which matches the FiltrosRelatorioR0024 input that
    /// the constructor takes.
    /// </summary>
    [Relatorio("R0024")]
    public class MapaCargaEnderecoEntregaDataSet : Dataset<MapaCargaEnderecoEntregaDataSet>
    {        
        /// <summary>
        /// The constructor only forwards its arguments to the base and sets the menu access code.
        /// Filters and parameters are filled later by the override methods below.
        /// </summary>
        public MapaCargaEnderecoEntregaDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0024 filtros, ParametrosImutaveis parametrosImutaveis) :
            base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "12";
        }

        /// <summary>
        /// These filter objects stay null until _InicializaFiltros runs. _InicializaParametros
        /// dereferences them directly, so it must run after that method. MontarWhere guards them
        /// with null-conditional checks.
        /// </summary>
        public FiltroIgual<string> Filial { get; set; }
        /// <summary>
        /// This is the only filter built with the database context, and _InicializaParametros also
        /// passes it to MontarListaFiltro to produce the carrier names.
        /// </summary>
        public FiltroIn<string[]> ListaTransportadoras { get; set; }
        public FiltroIgual<int?> NumeroDaCarga { get; set; }
        public FiltroIgual<string> Placa { get; set; }
        public FiltroMaiorOuIgual<DateTime?> EmissaoInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> EmissaoFinal { get; set; }
        public FiltroIgual<string> Observacao { get; set; }
        public FiltroIgual<string> ImprimirAlertaRecebimentoEntrega { get; set; }
        public FiltroIgual<string> QuebrarPaginaPorTransportadoraOuNotaFiscal { get; set; }
        public FiltroIgual<string> SelecionarTransferencias { get; set; }
        public FiltroIgual<string> ImprimirObsOrcamento { get; set; }
        public FiltroMaiorOuIgual<DateTime?> PrevisaoEntregaInicial { get; set; }
        public FiltroMenorOuIgual<DateTime?> PrevisaoEntregaFinal { get; set; }
        public FiltroIgual<string> InibirImpressaoPrecos { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLonga { get; set; }
        public FiltroIgual<string> ImprimirDescricaoLocalFisico { get; set; }

        /// <summary>
        /// The [Parametro] properties hold display text only, such as "Sim", "Não", a chosen value
        /// or a period string. None of them is read when the SQL is built.
        /// </summary>
        [Parametro]
        public string ParamSelecionouFilial { get; set; }

        [Parametro]
        public string ParamSelecionouTransportadora { get; set; }

        [Parametro]
        public string ParamSelecionouCarga { get; set; }

        [Parametro]
        public string ParamSelecionouPlaca { get; set; }

        [Parametro]
        public string ParamPeriodoEmissao { get; set; }

        [Parametro]
        public string ParamEmissaoInicial { get; set; }

        [Parametro]
        public string ParamEmissaoFinal { get; set; }

        [Parametro]
        public string ParamNumeroDaCarga { get; set; }

        [Parametro]
        public string ParamObservacao { get; set; }

        [Parametro]
        public string ParamImprimeAlertaRecebimentoEntrega { get; set; }

        [Parametro]
        public string ParamQuebrarPaginaPorTransportadoraOuNotaFiscal { get; set; }

        [Parametro]
        public string ParamSelecionarTransferencias { get; set; }

        [Parametro]
        public string ParamImprimeObsOrcamento { get; set; }

        [Parametro]
        public string ParamPeriodoPrevisao { get; set; }

        [Parametro]
        public string ParamPrevisaoEntregaIncial { get; set; }

        [Parametro]
        public string ParamPrevisaoEntregaFinal { get; set; }

        [Parametro]
        public string ParamInibirImpressaoPrecos { get; set; }

        [Parametro]
        public string ParamImprimirDescricaoLonga { get; set; }

        [Parametro]
        public string ParamImprimirDescricaoLocalFisico { get; set; }

        [Parametro]
        public string ParamListaDeTransportadora { get; set; }
        /// <summary>
        /// Holds one mapped result row. Because of the item joins, a row stands for one invoice
        /// item, and when lot control is on it stands for one lot of that item, so invoice-level
        /// fields repeat across rows. DocumentosRecebimentoEntrega is filled after mapping, per
        /// order number.
        /// </summary>
        public sealed class ObjetoFinalMapaCarga
        {
            internal bool SelecionarTransferencias { get; set; }

            public string? Filial { get; set; }
            public int Carga { get; set; }
            public string? Transportadora { get; set; }
            public string? Placa { get; set; }
            public string? Cliente { get; set; }
            public string? RazaoSocial { get; set; }
            public int OrdemEntrega { get; set; }
            public string? NotaFiscalNumero { get; set; }
            public string? NotaFiscalSerie { get; set; }
            public DateTime? Emissao { get; set; }
            public Decimal ValorNF { get; set; }
            public string? Vendedor { get; set; }
            public int Orcamento { get; set; }
            public decimal PesoTotal { get; set; }
            public string? CodigoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public string? Unidade { get; set; }
            public string? DescricaoProduto { get; set; }
            public decimal Volume { get; set; }
            public decimal PrecoUnit { get; set; }
            public decimal PrecoTotal { get; set; }
            public decimal Descontos { get; set; }
            public string? ObservacaoItem { get; set; }
            public string? DescricaoLocalFisico { get; set; }
            public string? Lote { get; set; }
            public string? Bitola { get; set; }
            public string? Tonalidade { get; set; } 
            public decimal QuantidadeLote { get; set; } 
            public string? Endereco { get; set; }
            public string? Numero { get; set; }
            public string? Complemento { get; set; }
            public string? Bairro { get; set; }
            public string? Cidade { get; set; }
            public string? Estado { get; set; }
            public string? Referencia { get; set; }
            public string? Telefone { get; set; }
            public string? Celular { get; set; }
            public string? ObservacaoOrcamento { get; set; }
            public string? ObservacaoNF { get; set; }
            public string? CondicaoPagamento { get; set; }
            public string? TipoDocumento { get; set; }
            public string? Vencimentos { get; set; }
            public string? DocumentosRecebimentoEntrega { get; set; }
            public string? TransportadoraAnterior { get; set; }
            public bool MudouTransportadora { get; set; }
        }

        /// <summary>
        /// Holds one aggregated row from ObterDocumentosPorNumPed: a document or payer name, how
        /// many installments carry it, and their summed amount. ProcessarDocumentos turns a list of
        /// these into the report text.
        /// </summary>
        private class ObjDocumentoRecebimentoEntrega
        {
            public string Nome { get; set; } = null!;
            public int Quantidade { get; set; }
            public decimal ValorReceber { get; set; }
        }

        /// <summary>
        /// No validation is done. The method always reports success with a null error, so
        /// processing always continues to loading.
        /// </summary>
        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            return true; // continue processando
        }

        /// <summary>
        /// Wraps each field of the typed input in its filter object. MontarWhere later asks each
        /// object whether it is filled and how to render it against a given column.
        /// </summary>
        protected override void _InicializaFiltros()             
        {

            // The base keeps the input under its general type. The cast is needed to reach the
            // report-specific fields and fails if a different filter type was supplied.
            var filtros = (FiltrosRelatorioR0024)Filtros;

            Filial = new FiltroIgual<string>(filtros.Filial);
            // Only the carrier list filter receives dbContext, and it is the filter that later
            // becomes an IN condition on NF.CODTRAN.
            ListaTransportadoras = new FiltroIn<string[]>(filtros.ListaTransportadoras, dbContext);
            NumeroDaCarga = new FiltroIgual<int?>(filtros.NumeroDaCarga);
            Placa = new FiltroIgual<string>(filtros.Placa);
            // The emission and delivery-forecast bounds are separate greater-or-equal and
            // less-or-equal filters. MontarWhere adds each bound only when it is filled, so a
            // range may be open on either side.
            EmissaoInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.EmissaoInicial);
            EmissaoFinal = new FiltroMenorOuIgual<DateTime?>(filtros.EmissaoFinal);
            Observacao = new FiltroIgual<string>(filtros.Observacao);
            ImprimirAlertaRecebimentoEntrega = new FiltroIgual<string>(filtros.ImprimirAlertaRecebimentoEntrega);
            QuebrarPaginaPorTransportadoraOuNotaFiscal = new FiltroIgual<string>(filtros.QuebrarPaginaPorTransportadoraOuNotaFiscal);
            SelecionarTransferencias = new FiltroIgual<string>(filtros.SelecionarTransferencias);
            ImprimirObsOrcamento = new FiltroIgual<string>(filtros.ImprimirObsOrcamento);
            PrevisaoEntregaInicial = new FiltroMaiorOuIgual<DateTime?>(filtros.PrevisaoEntregaInicial);
            PrevisaoEntregaFinal = new FiltroMenorOuIgual<DateTime?>(filtros.PrevisaoEntregaFinal);
            InibirImpressaoPrecos = new FiltroIgual<string>(filtros.InibirImpressaoPrecos);
            ImprimirDescricaoLonga = new FiltroIgual<string>(filtros.ImprimirDescricaoLonga);
            ImprimirDescricaoLocalFisico = new FiltroIgual<string>(filtros.ImprimirDescricaoLocalFisico);
        }

        /// <summary>
        /// Computes the header texts from the filter objects. The carrier list and carga lines at
        /// the end read ParamSelecionouTransportadora and ParamSelecionouCarga, so those two must
        /// be assigned first in this method.
        /// </summary>
        protected override void _InicializaParametros()
        {
            // Filial and Placa show the chosen value itself instead of "Sim". When they are not
            // filled, they show "Não".
            ParamSelecionouFilial = Filial.FiltroPreenchido() ? Filial.Valor : "Não";
            // A filled carrier filter with an empty array still counts as not selected. That also
            // makes ParamListaDeTransportadora fall back to "Não".
            ParamSelecionouTransportadora = ListaTransportadoras.FiltroPreenchido() && ListaTransportadoras.Valor.Any() ? "Sim" : "Não";
            ParamSelecionouCarga = NumeroDaCarga.FiltroPreenchido() ? "Sim" : "Não";
            ParamSelecionouPlaca = Placa.FiltroPreenchido() ? Placa.Valor : "Não";

            // There are four cases. With both bounds the text is "start até end" in dd/MM/yyyy,
            // and a missing bound is shown as the placeholder __/__/____. For example, with only a
            // start date the text is that date followed by " até __/__/____", and with neither
            // bound both sides are placeholders.
            if (FiltroDefinido(EmissaoInicial) && FiltroDefinido(EmissaoFinal))
            {
                ParamPeriodoEmissao = $"{EmissaoInicial.Valor:dd/MM/yyyy} até {EmissaoFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(EmissaoInicial))
            {
                ParamPeriodoEmissao = $"{EmissaoInicial.Valor:dd/MM/yyyy} até {"__/__/____"}";
            }
            else if (FiltroDefinido(EmissaoFinal))
            {
                ParamPeriodoEmissao = $"{"__/__/____"} até {EmissaoFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodoEmissao = $"{"__/__/____"} até {"__/__/____"}";
            }

            // This uses the same four-case layout as the emission period, applied to the
            // delivery-forecast bounds.
            if (FiltroDefinido(PrevisaoEntregaInicial) && FiltroDefinido(PrevisaoEntregaFinal))
            {
                ParamPeriodoPrevisao = $"{PrevisaoEntregaInicial.Valor:dd/MM/yyyy} até {PrevisaoEntregaFinal.Valor:dd/MM/yyyy}";
            }
            else if (FiltroDefinido(PrevisaoEntregaInicial))
            {
                ParamPeriodoPrevisao = $"{PrevisaoEntregaInicial.Valor:dd/MM/yyyy} até {"__/__/____"}";
            }
            else if (FiltroDefinido(PrevisaoEntregaFinal))
            {
                ParamPeriodoPrevisao = $"{"__/__/____"} até {PrevisaoEntregaFinal.Valor:dd/MM/yyyy}";
            }
            else
            {
                ParamPeriodoPrevisao = $"{"__/__/____"} até {"__/__/____"}";
            }

            ParamObservacao = Observacao.FiltroPreenchido() ? Observacao.Valor : "Não";
            // For the yes/no options, only a filled value equal to "S" gives "Sim". Any other
            // value, including lowercase "s", and an unfilled filter give "Não".
            ParamImprimeAlertaRecebimentoEntrega = ImprimirAlertaRecebimentoEntrega.FiltroPreenchido() && ImprimirAlertaRecebimentoEntrega.Valor == "S" ? "Sim" : "Não";
            // "N" maps to "Nota Fiscal" and "T" maps to "Transportadora". Any other filled value
            // is shown as it is, and an unfilled filter shows "Nenhum". MontarOrderBy only acts on
            // "T".
            ParamQuebrarPaginaPorTransportadoraOuNotaFiscal = QuebrarPaginaPorTransportadoraOuNotaFiscal.FiltroPreenchido() 
                ? (QuebrarPaginaPorTransportadoraOuNotaFiscal.Valor == "N" ? "Nota Fiscal" : 
                   QuebrarPaginaPorTransportadoraOuNotaFiscal.Valor == "T" ? "Transportadora" : 
                   QuebrarPaginaPorTransportadoraOuNotaFiscal.Valor) 
                : "Nenhum";
            ParamSelecionarTransferencias = SelecionarTransferencias.FiltroPreenchido() && SelecionarTransferencias.Valor == "S" ? "Sim" : "Não";
            ParamImprimeObsOrcamento = ImprimirObsOrcamento.FiltroPreenchido() && ImprimirObsOrcamento.Valor == "S" ? "Sim" : "Não";
            ParamInibirImpressaoPrecos = InibirImpressaoPrecos.FiltroPreenchido() && InibirImpressaoPrecos.Valor == "S" ? "Sim" : "Não";
            ParamImprimirDescricaoLonga = ImprimirDescricaoLonga.FiltroPreenchido() && ImprimirDescricaoLonga.Valor == "S" ? "Sim" : "Não";
            ParamImprimirDescricaoLocalFisico = ImprimirDescricaoLocalFisico.FiltroPreenchido() && ImprimirDescricaoLocalFisico.Valor == "S" ? "Sim" : "Não";
            // Carrier names are looked up only when a non-empty list was selected. Otherwise the
            // text stays "Não" and no lookup runs.
            ParamListaDeTransportadora = ParamSelecionouTransportadora == "Não" ? "Não" : MontarListaFiltro.NomesTransportadoras(dbContext, ListaTransportadoras);
            // NumeroDaCarga.Valor is only read when the carga filter was filled. A null value is
            // therefore not formatted here.
            ParamNumeroDaCarga = ParamSelecionouCarga == "Não" ? "Não" : NumeroDaCarga.Valor.ToString();
        }
        /// <summary>
        /// Loads the report data. It reads two company parameters, builds the main SELECT and
        /// optionally the transfer SELECT with identical column layouts, unions them, appends one
        /// ORDER BY, runs the result and maps the rows. Then it attaches delivery-receipt documents
        /// per order and stores the list in Dados.
        /// </summary>
        public override ResultadoOperacao<MapaCargaEnderecoEntregaDataSet> _Carregar()
        {
            // The same flag is passed to both query builders, so both union branches either
            // include or omit the five lot columns. UNION ALL needs the same column count on each
            // side.
            var paramControleLoteTonalidade = _ParamControleLoteTonalidade(ParametrosImutaveis.OidEmpresa, dbContext);
            var chaveMovimentacao = ObterParametroChaveDeMovimentacaoDoEstoque(dbContext);

            // Only the key "R" selects CODINTERNO. An empty or missing parameter falls back to
            // CODPRO. The chosen name is both the SQL column alias and the dictionary key read
            // during mapping.
            var codigoProdutoOriginal = chaveMovimentacao == "R" ? "CODINTERNO" : "CODPRO";

            var consultas = new List<string>
            {
                ObterConsultaPrincipal(paramControleLoteTonalidade, codigoProdutoOriginal)
            };  

            // Transfers are added only when the user asked for them with "S" and the
            // EMITIR_UMA_NF_POR_PEDIDO_TRANSFERENCIA parameter of the current branch is not "S".
            if (SelecionarTransferencias.Valor == "S" && !_ParamEmitirUmaNfPorPedidoTransferencia(ParametrosImutaveis.OidFilial, dbContext))
            {    
                consultas.Add(SelecionarTransferenciasNaoEmitirPedidoTrans(paramControleLoteTonalidade, codigoProdutoOriginal));
            }

            // The branches are joined with UNION ALL, so rows from the two queries are not
            // deduplicated against each other. The single ORDER BY goes after the last branch and
            // therefore sorts the combined result.
            var sqlFinal = string.Join(Environment.NewLine + " UNION ALL ", consultas);
            sqlFinal += Environment.NewLine + " " + MontarOrderBy();

            var rows = ExecutarSQL.DictAsObject(sqlFinal, dbContext);

            // Each column is read through the Get*Value helpers, which return empty, zero or null
            // for missing keys. This matters because the lot columns exist only when lot control
            // is on, and those fields simply come out empty or zero otherwise.
            var result = rows.Select(row => new ObjetoFinalMapaCarga
            {
                Filial = GetStringValue(row, "FILIAL"),
                Carga = GetIntValue(row, "CARGA"),
                Transportadora = GetStringValue(row, "TRANSPORTADORA"),
                Placa = GetStringValue(row, "PLACA"),
                Cliente = GetStringValue(row, "CLIENTE"),
                RazaoSocial = GetStringValue(row, "RAZAOSOCIAL"),
                OrdemEntrega = GetIntValue(row, "ORDEMENTREGA"),
                NotaFiscalNumero = GetStringValue(row, "NUMNOTA"),
                NotaFiscalSerie = GetStringValue(row, "SERIE"),
                Emissao = GetDateTimeValue(row, "DTEMIS"),
                ValorNF = GetDecimalValue(row, "VALORNF"),
                Vendedor = GetStringValue(row, "VENDEDOR"),
                Orcamento = GetIntValue(row, "NUMPED"),
                PesoTotal = GetDecimalValue(row, "PESOTOTAL"),
                CodigoProduto = GetStringValue(row, codigoProdutoOriginal),
                Quantidade = GetDecimalValue(row, "QUANT"),
                Unidade = GetStringValue(row, "UNIDADE"),
                DescricaoProduto = ImprimirDescricaoLonga.Valor == "S"
                    ? GetStringValue(row, "DESCRICAOLONGA")
                    : GetStringValue(row, "DESCR"),
                Volume = GetDecimalValue(row, "VOLUME"),
                PrecoUnit = GetDecimalValue(row, "PRECO"),
                PrecoTotal = GetDecimalValue(row, "PRECOTOTAL"),
                Descontos = GetDecimalValue(row, "VALDESC"),
                ObservacaoItem = GetStringValue(row, "OBSERVITEM"),
                DescricaoLocalFisico = ImprimirDescricaoLocalFisico.Valor == "S"
                    ? (!string.IsNullOrWhiteSpace(GetStringValue(row, "DESCR_LOCALF_LOTE"))
                        ? GetStringValue(row, "DESCR_LOCALF_LOTE")
                        : GetStringValue(row, "DESCR_LOCALF"))
                    : "",
                Lote = GetStringValue(row, "LOTE"),
                Bitola = GetStringValue(row, "BITOLA"),
                Tonalidade = GetStringValue(row, "TONALIDADE"),
                QuantidadeLote = GetDecimalValue(row, "QUANTLOTE"),
                Endereco = GetStringValue(row, "ENDERECO"),
                Numero = GetStringValue(row, "NUMERO"),
                Complemento = GetStringValue(row, "COMPLEMENTO"),
                Bairro = GetStringValue(row, "BAIRRO"),
                Cidade = GetStringValue(row, "CIDADE"),
                Estado = GetStringValue(row, "ESTADO"),
                Referencia = GetStringValue(row, "REFERENCIA"),
                Telefone = GetStringValue(row, "TELEFONE"),
                Celular = GetStringValue(row, "CELULAR"),
                ObservacaoOrcamento = GetStringValue(row, "OBSEORC"),
                ObservacaoNF = GetStringValue(row, "OBSNF"),
                CondicaoPagamento = GetStringValue(row, "CONDPAGTO"),
                TipoDocumento = GetStringValue(row, "TIPODOCUMENTO"),
                Vencimentos = GetStringValue(row, "VENCIMENTOS"),
                DocumentosRecebimentoEntrega = string.Empty
            }).ToList();

            // Orders with a number of 7 or less are skipped, and so is every transfer row, since
            // the transfer query requires NUMPED 0 or 7. These rows keep the empty document text
            // set during mapping. Each remaining order number is queried once, however many rows
            // it has.
            var grupos = result.Where(x => x.Orcamento > 7).GroupBy(x => x.Orcamento);

            foreach (var grupo in grupos)
            {
                // This runs one parameterized query per distinct order number, so the number of
                // round trips grows with the number of orders in the result.
                var documentos = ObterDocumentosPorNumPed(grupo.Key);
                var (documentosProcessados, valorTotal) = ProcessarDocumentos(documentos);

                foreach (var item in grupo)
                {
                    // All rows of the same order receive the same formatted document text, which
                    // may be empty when the order has no flagged installments.
                    item.DocumentosRecebimentoEntrega = documentosProcessados;
                }
            }

            Dados = result;

            return ResultadoOperacao<MapaCargaEnderecoEntregaDataSet>.Sucesso(this);
        }

        /// <summary>
        /// Builds the SELECT for regular invoices. It starts from NFSAIDACAD, adds the order
        /// (PEDICLICAD), order items, item complements, billed items (ITEMFATURADO, which supplies
        /// CARGA and ORDEMENTREGA), invoice items and product data, and uses DISTINCT to drop
        /// duplicate combinations. The WHERE comes from MontarWhere, followed by fixed conditions.
        /// </summary>
        public string ObterConsultaPrincipal(bool isLote, string codigoProduto)
        {
            // Both lot fragments are added or left out together. The field fragment uses SLOTE,
            // LOTE, BITOLA, TONALIDADE and TABLOT, which only exist when the join fragment is
            // present.
            string joinConsultaLoteTonalidade = isLote ? AdicionarJoinControleLoteTonalidade() : "";
            string campoConsultaLoteTonalidade = isLote ? AdicionarCamposControleLoteTonalidade() : "";
            // Product aliases here are INF for invoice items and PROD_P for PRODUTOCAD. The
            // transfer query passes P instead, because it names the product table differently.
            string campoCodigoProduto = ObterCampoCodigoProduto(codigoProduto, "INF", "PROD_P");

            // PESOTOTAL sums QUANT times PESOUNIT over every item of the invoice (NUMORD), so each
            // row of an invoice repeats the same total. VOLUME divides QUANT by the minimum sale
            // quantity of the pick-up branch (FILIALRETIRADA, or FILIAL when that is empty). If
            // that is not positive, it uses COMPLEMENTOPRODUTO's minimum when non-zero, and
            // otherwise 0, rounded to 2 places. For example, QUANT 10 with a minimum of 3 gives
            // 3.33. VENCIMENTOS joins every DTPREV of the order as dd/mm/yyyy separated by spaces,
            // STUFF removes the leading space, and COALESCE returns '' when there are none.
            return $@"           
            SELECT DISTINCT
                -- CAPA 
                NF.FILIAL, IFAT.NUMEROLISTA AS CARGA, T.NOME AS TRANSPORTADORA, COMPLNF.PLACA, 
                CLI.NOME AS CLIENTE, PA.RAZAOSOCIAL, IFAT.ORDEMENTREGA, NF.NUMNOTA, NF.SERIE,
                NF.DTEMIS, NF.VALCONTAB AS VALORNF, V.NOME AS VENDEDOR, NF.NUMPED,
                (SELECT SUM(I2.QUANT * P2.PESOUNIT) 
                    FROM ITNFSAICAD I2 
                    INNER JOIN PRODUTOCAD P2 ON I2.CODPRO = P2.CODPRO
                    WHERE I2.NUMORD = INF.NUMORD) AS PESOTOTAL,
                
                -- DADOS (ITENS/PRODUTOS)
                {campoCodigoProduto}, INF.QUANT, INF.UNIDADE, PROD_P.DESCR, PROD_C.DESCRICAOLONGA,
                ROUND(CASE 
                    WHEN ISNULL(PROD_IFE.VENDAMINIMA, 0) > 0 THEN INF.QUANT / PROD_IFE.VENDAMINIMA
                    WHEN PROD_C.VENDAMINIMA <> 0 THEN INF.QUANT / PROD_C.VENDAMINIMA
                    ELSE 0 
                END, 2) AS VOLUME,
                INF.PRECO, (INF.PRECO * INF.QUANT) AS PRECOTOTAL, INF.VALDESC,
                ICLICOMP.OBSERVACAO AS OBSERVITEM, TAB.DESCR AS DESCR_LOCALF,

                {campoConsultaLoteTonalidade}
                
                -- ENDEREÇO
                EN.RUA AS ENDERECO, EN.NUMERO, EN.COMPLEMENTO, EN.BAIRRO, CI.NOME AS CIDADE, PR.NOME AS ESTADO, EN.REFERENCIA,
                                
                -- TELEFONE FIXO
                COM_TEL.VALOR AS TELEFONE,
                                
                -- CELULAR
                COM_CEL.VALOR AS CELULAR,
                
                PC.OBSERV AS OBSEORC, PC.OBS AS OBSNF,
                
                TP_DOC.NOME AS TIPODOCUMENTO,
                
                -- CONDICAO PAGAMENTO 
                FP.NOME AS CONDPAGTO,
                                
                -- VENCIMENTO
                COALESCE(
                STUFF((
                    SELECT ' ' + CONVERT(VARCHAR(10), DTPREV, 103)
                    FROM PREVCLICAD
                    WHERE NUMPED = NF.NUMPED
                    FOR XML PATH('')
                ), 1, 1, ''), '') AS VENCIMENTOS           

                FROM NFSAIDACAD NF 
                JOIN COMPLNFFAT COMPLNF ON NF.NUMORD = COMPLNF.NUMORD
                JOIN PEDICLICAD PC ON NF.NUMPED = PC.NUMPED
                JOIN ITEMCLICAD ICLI ON NF.NUMPED = ICLI.NUMPED -- CONSOLIDANDO ITEMCLICAD
                JOIN ITEMCLICOMPLEMENTO ICLICOMP ON ICLICOMP.RITEM = ICLI.ITEM AND ICLICOMP.NUMPED = ICLI.NUMPED
                JOIN ITEMFATURADO IFAT ON ICLI.NUMPED = IFAT.PEDIDO AND ICLI.ITEM = IFAT.ITEM 
                JOIN VENDEDOCAD V ON NF.CODVEND = V.CODVEND  
                LEFT JOIN TABTRANFAT T ON NF.CODTRAN = T.CODTRAN 
                JOIN ITEM I ON NF.CODCLIE = I.OID  
                JOIN HISTENTCAD H ON NF.NUMORD = H.NUMORD 
                JOIN ITNFSAICAD INF ON NF.NUMORD = INF.NUMORD AND INF.ITEMPEDIDO = ICLI.ITEM
                LEFT JOIN CLIENTECAD CLI ON NF.CODCLIE = CLI.OID
                LEFT JOIN PESSOA_R PA ON NF.CODCLIE = PA.OID
                LEFT JOIN FORMADEPAGAR_R FP ON FP.OID = NF.CONDPAG

                -- JOIN PARA ENDERECO
                LEFT JOIN ENDERECO_R EN ON EN.OID = (CASE WHEN COMPLNF.CODENDENT > 7 AND COMPLNF.CODENDENT <> PC.CODENDENT THEN COMPLNF.CODENDENT ELSE PC.CODENDENT END)
                                        AND EN.RITEM = NF.CODCLIE
                LEFT JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID
                LEFT JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID

                -- JOIN PARA TELEFONE FIXO
                OUTER APPLY (
                    SELECT TOP 1 COM.VALOR
                    FROM COMUNICACAO COM
                    WHERE COM.RITEM = NF.CODCLIE
                    AND COM.RTIPO IN (
                        SELECT OID 
                        FROM CATEGORIA 
                        WHERE NOMEINTERNO = 'COMUNICACAO_TELEFONE'
                    )
                    ORDER BY 
                        CASE 
                            WHEN (CASE 
                                    WHEN COMPLNF.CODENDENT > 7 AND COMPLNF.CODENDENT <> PC.CODENDENT 
                                    THEN COMPLNF.CODENDENT 
                                    ELSE PC.CODENDENT 
                                END) > 7 
                                AND COM.RENDERECO = (CASE 
                                    WHEN COMPLNF.CODENDENT > 7 AND COMPLNF.CODENDENT <> PC.CODENDENT 
                                    THEN COMPLNF.CODENDENT 
                                    ELSE PC.CODENDENT 
                                END)
                            THEN 0
                            ELSE 1
                        END,
                        COM.RTIPO ASC, 
                        COM.OID ASC
                ) COM_TEL
                                                    
                -- JOIN PARA CELULAR
                OUTER APPLY (
                    SELECT TOP 1 COM.VALOR
                    FROM COMUNICACAO COM
                    WHERE COM.RITEM = NF.CODCLIE
                    AND COM.RTIPO IN (
                        SELECT OID 
                        FROM CATEGORIA 
                        WHERE NOMEINTERNO = 'COMUNICACAO_CELULAR'
                    )
                    ORDER BY 
                        CASE 
                            WHEN (CASE 
                                    WHEN COMPLNF.CODENDENT > 7 AND COMPLNF.CODENDENT <> PC.CODENDENT 
                                    THEN COMPLNF.CODENDENT 
                                    ELSE PC.CODENDENT 
                                END) > 7 
                                AND COM.RENDERECO = (CASE 
                                    WHEN COMPLNF.CODENDENT > 7 AND COMPLNF.CODENDENT <> PC.CODENDENT 
                                    THEN COMPLNF.CODENDENT 
                                    ELSE PC.CODENDENT 
                                END)
                            THEN 0 
                            ELSE 1
                        END,
                        COM.RTIPO ASC, 
                        COM.OID ASC
                ) COM_CEL

                -- JOIN PARA TIPODOCUMENTO
                OUTER APPLY (
                    SELECT TOP 1 NOME 
                    FROM (
                        SELECT T.NOME 
                        FROM TIPODEDOCUMENTO_R T
                        INNER JOIN PREVCLICAD P ON P.TIPODOC = T.OID 
                        WHERE P.NUMPED = NF.NUMPED 
                            AND T.RSUPER <> 10307 
                        UNION ALL
                        SELECT A.NOME  
                        FROM ADMINISTRADORA_R A
                        INNER JOIN PREVCLICAD P ON P.OIDCLIENTE = A.OID 
                        WHERE P.NUMPED = NF.NUMPED 
                        UNION ALL
                        SELECT C.NOME 
                        FROM CATEGORIA_R C
                        INNER JOIN PREVCLICAD P ON P.TIPODOC = C.OID AND P.OIDCLIENTE = 7 
                        WHERE P.NUMPED = NF.NUMPED 
                            AND C.RSUPER = 10307 
                        UNION ALL
                        SELECT F.NOME 
                        FROM FINANCEIRA_R F
                        INNER JOIN PREVCLICAD P ON P.OIDCLIENTE = F.OID 
                        WHERE P.NUMPED = NF.NUMPED
                    ) AS DOCS
                ) TP_DOC
                
                -- JOINS PARA OS PRODUTOS
                INNER JOIN PRODUTOCAD PROD_P ON INF.CODPRO = PROD_P.CODPRO
                LEFT JOIN COMPLEMENTOPRODUTO PROD_C ON PROD_P.CODPRO = PROD_C.CODPRO
                LEFT JOIN ITEMFILEST PROD_IFE ON PROD_IFE.CODPRO = INF.CODPRO 
                                            AND PROD_IFE.FILIAL = CASE WHEN ISNULL(ICLI.FILIALRETIRADA, '') = '' 
                                                                THEN ICLI.FILIAL 
                                                                ELSE ICLI.FILIALRETIRADA END
                LEFT JOIN TABLOCACAD TAB ON TAB.CLASLOC = PROD_IFE.LOCALIZ
                
                {joinConsultaLoteTonalidade}
                {MontarWhere()}
                AND LEFT(NF.TPO,1) <> '9'
                AND NF.Atualiz = 1
                AND NF.Flagemit = 1
                AND NF.DtCancel IS NULL
                AND H.TipoHist <> '4'
                AND ICli.SitFat = '1'
                AND IFat.Faturado IS NOT NULL
                AND IFat.Cancelado IS NULL
                AND NOT EXISTS(SELECT 1 FROM HISTENTCAD H1 WHERE H1.NUMORD=NF.NUMORD AND H1.TIPOHIST='4')";
        }
        /// <summary>
        /// Adds the carrier name as the first sort key only when the page-break option is "T".
        /// Every other value, including "N" and an unfilled filter, sorts by invoice number alone.
        /// </summary>
        private string MontarOrderBy()
        {
            var quebrarPagina = QuebrarPaginaPorTransportadoraOuNotaFiscal.Valor;

            if (quebrarPagina == "T")
            {
                return "ORDER BY T.NOME, NF.NUMNOTA";
            }

            return "ORDER BY NF.NUMNOTA";
        }
        /// <summary>
        /// Builds the SELECT for invoices whose TPO starts with '9' and whose NUMPED is 0 or 7. It
        /// starts from ITEMFATURADO and reaches the invoice through ICLI.NUMORDFAT. CLIENTE is the
        /// RAZAOSOCIAL of the branch named in PC.DESTINO. The column list keeps the same count and
        /// order as ObterConsultaPrincipal, because the two are combined with UNION ALL.
        /// </summary>
        private string SelecionarTransferenciasNaoEmitirPedidoTrans(bool isLote, string codigoProduto)
        {
            string campoConsultaLoteTonalidade = isLote ? AdicionarCamposControleLoteTonalidade() : "";
            string joinConsultaLoteTonalidade = isLote ? AdicionarJoinControleLoteTonalidade() : "";
            // Here the product table is aliased P, so the CODINTERNO column comes from P. CODPRO
            // still comes from the invoice item INF.
            string campoCodigoProduto = ObterCampoCodigoProduto(codigoProduto, "INF", "P");
            // Unlike the main query, the address always uses COMPLNFFAT.CODENDENT (alias C). Phone
            // and cell prefer a record linked to that address only when it is above 7, then order
            // by RTIPO and OID. MontarWhere receives "C" so that the plate filter points at this
            // alias.
            return $@"
        SELECT DISTINCT
            --CAPA
            NF.FILIAL, 
            IFAT.NUMEROLISTA AS CARGA, 
            T.NOME AS TRANSPORTADORA, 
            C.PLACA, 
            I.RAZAOSOCIAL AS CLIENTE, 
            PA.RAZAOSOCIAL,
            IFAT.ORDEMENTREGA, 
            NF.NUMNOTA, 
            NF.SERIE,
            NF.DTEMIS, 
            NF.VALCONTAB AS VALORNF, 
            V.NOME AS VENDEDOR, 
            NF.NUMPED,
            (SELECT SUM(I2.QUANT * P2.PESOUNIT)
                FROM ITNFSAICAD I2
                INNER JOIN PRODUTOCAD P2 ON I2.CODPRO = P2.CODPRO
                WHERE I2.NUMORD = INF.NUMORD) AS PESOTOTAL,


            --DADOS(ITENS / PRODUTOS)
            {campoCodigoProduto},
            INF.QUANT, 
            INF.UNIDADE, 
            P.DESCR, 
            CP.DESCRICAOLONGA,
            ROUND(CASE
            WHEN ISNULL(IFE.VENDAMINIMA, 0) > 0 THEN INF.QUANT / IFE.VENDAMINIMA
            WHEN CP.VENDAMINIMA<> 0 THEN INF.QUANT / CP.VENDAMINIMA
            ELSE 0
            END, 2) AS VOLUME,
            INF.PRECO, 
            (INF.PRECO * INF.QUANT) AS PRECOTOTAL,
            INF.VALDESC,
            ICLICOMP.OBSERVACAO AS OBSERVITEM, TAB.DESCR AS DESCR_LOCALF,
            
            {campoConsultaLoteTonalidade}
            
            --ENDEREÇO
            EN.RUA AS ENDERECO, 
            EN.NUMERO, 
            EN.COMPLEMENTO, 
            EN.BAIRRO, 
            CI.NOME AS CIDADE, 
            PR.NOME AS ESTADO, 
            EN.REFERENCIA,
    
            --TELEFONE FIXO
            COM_TEL.VALOR AS TELEFONE,
    
            --CELULAR
            COM_CEL.VALOR AS CELULAR,
    
            --OBSERVAÇÕES
            PC.OBSERV AS OBSEORC, 
            PC.OBS AS OBSNF,
    
            --PAGAMENTO
            TP_DOC.NOME AS TIPODOCUMENTO,
            FP.NOME AS CONDPAGTO,

            COALESCE(
            STUFF((
                SELECT ' ' + CONVERT(VARCHAR(10), DTPREV, 103)
                FROM PREVCLICAD
                WHERE NUMPED = NF.NUMPED
                FOR XML PATH('')
            ), 1, 1, ''), '') AS VENCIMENTOS
            FROM ITEMFATURADO IFAT
                JOIN PEDICLICAD PC ON PC.NUMPED = IFAT.PEDIDO
                JOIN ITEMCLICAD ICLI ON PC.NUMPED = ICLI.NUMPED AND IFAT.ITEM = ICLI.ITEM
                JOIN ITEMCLICOMPLEMENTO ICLICOMP ON ICLI.ITEM = ICLICOMP.RITEM AND ICLICOMP.NUMPED = ICLI.NUMPED
                JOIN NFSAIDACAD NF ON ICLI.NUMORDFAT = NF.NUMORD
                JOIN ITNFSAICAD INF ON NF.NUMORD = INF.NUMORD AND INF.ITEMPEDIDO = ICLI.ITEM
                JOIN COMPLNFFAT C ON NF.NUMORD = C.NUMORD
                JOIN VENDEDOCAD V ON NF.CODVEND = V.CODVEND
                JOIN FILIALCAD F ON F.FILIAL = PC.DESTINO
                JOIN PESSOA_R I ON F.OID = I.OID
                LEFT JOIN TABTRANFAT T ON NF.CODTRAN = T.CODTRAN
                LEFT JOIN CLIENTECAD CLI ON NF.CODCLIE = CLI.OID

                -- JOINS PARA PRODUTOS(NECESSÁRIOS PARA DESCR, DESCRICAOLONGA)
                INNER JOIN PRODUTOCAD P ON ICLI.CODPRO = P.CODPRO
                LEFT JOIN COMPLEMENTOPRODUTO CP ON P.CODPRO = CP.CODPRO
                LEFT JOIN ITEMFILEST IFE ON IFE.CODPRO = INF.CODPRO
                                            AND IFE.FILIAL = CASE WHEN ISNULL(ICLI.FILIALRETIRADA, '') = ''
                                                                THEN ICLI.FILIAL
                                                                ELSE ICLI.FILIALRETIRADA END

                LEFT JOIN TABLOCACAD TAB ON TAB.CLASLOC = IFE.LOCALIZ
                
                 --JOIN PARA ENDERECO
                 LEFT JOIN ENDERECO_R EN ON EN.OID = C.CODENDENT
                 LEFT JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID
                 LEFT JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID

                 LEFT JOIN PESSOA_R PA ON NF.CODCLIE = PA.OID

                -- - JOIN PARA TELEFONE FIXO
                OUTER APPLY (
                    SELECT TOP 1 COM.VALOR
                    FROM COMUNICACAO COM
                    WHERE COM.RITEM = NF.CODCLIE
                    AND COM.RTIPO IN (
                        SELECT OID 
                        FROM CATEGORIA 
                        WHERE NOMEINTERNO = 'COMUNICACAO_TELEFONE'
                    )
                    ORDER BY 
                        CASE 
                            WHEN C.CODENDENT > 7 AND COM.RENDERECO = C.CODENDENT 
                            THEN 0
                            ELSE 1
                        END,
                        COM.RTIPO ASC, 
                        COM.OID ASC
                ) COM_TEL


                 --JOIN PARA CELULAR
                OUTER APPLY (
                    SELECT TOP 1 COM.VALOR
                    FROM COMUNICACAO COM
                    WHERE COM.RITEM = NF.CODCLIE
                    AND COM.RTIPO IN (
                        SELECT OID 
                        FROM CATEGORIA 
                        WHERE NOMEINTERNO = 'COMUNICACAO_CELULAR'
                    )
                    ORDER BY 
                        CASE 
                            WHEN C.CODENDENT > 7 AND COM.RENDERECO = C.CODENDENT 
                            THEN 0
                            ELSE 1
                        END,
                        COM.RTIPO ASC, 
                        COM.OID ASC
                ) COM_CEL

                -- JOIN PARA TIPODOCUMENTO
                OUTER APPLY (
                    SELECT TOP 1 NOME 
                    FROM (
                        SELECT T.NOME 
                        FROM TIPODEDOCUMENTO_R T
                        INNER JOIN PREVCLICAD P ON P.TIPODOC = T.OID 
                        WHERE P.NUMPED = NF.NUMPED 
                            AND T.RSUPER <> 10307 
                        UNION ALL
                        SELECT A.NOME  
                        FROM ADMINISTRADORA_R A
                        INNER JOIN PREVCLICAD P ON P.OIDCLIENTE = A.OID 
                        WHERE P.NUMPED = NF.NUMPED 
                        UNION ALL
                        SELECT C.NOME 
                        FROM CATEGORIA_R C
                        INNER JOIN PREVCLICAD P ON P.TIPODOC = C.OID AND P.OIDCLIENTE = 7 
                        WHERE P.NUMPED = NF.NUMPED 
                            AND C.RSUPER = 10307 
                        UNION ALL
                        SELECT F.NOME 
                        FROM FINANCEIRA_R F
                        INNER JOIN PREVCLICAD P ON P.OIDCLIENTE = F.OID 
                        WHERE P.NUMPED = NF.NUMPED
                    ) AS DOCS
                ) TP_DOC

                {joinConsultaLoteTonalidade}
                LEFT JOIN FORMADEPAGAR_R FP ON FP.OID = NF.CONDPAG
                {MontarWhere("C")}
                AND NF.Atualiz = 1 AND NF.DtCancel IS NULL AND NF.Flagemit = 1 
			    AND NF.TPO LIKE '9%' AND NF.NUMPED IN (0,7) 
			    AND IFat.Cancelado IS NULL 
                AND ICli.SitFat = '1'
			    AND IFat.Faturado IS NOT NULL";
        }

        /// <summary>
        /// The comparison ignores case, so "codinterno" also selects the product's internal code.
        /// Any other input, including an empty string, selects the invoice item's CODPRO. The AS
        /// alias matches the key that _Carregar reads.
        /// </summary>
        private static string ObterCampoCodigoProduto(string codigoProduto, string aliasItemNota, string aliasProduto)
        {
            if (string.Equals(codigoProduto, "CODINTERNO", StringComparison.OrdinalIgnoreCase))
            {
                return $"{aliasProduto}.CODINTERNO AS CODINTERNO";
            }

            return $"{aliasItemNota}.CODPRO AS CODPRO";
        }

        /// <summary>
        /// Uses LEFT JOINs so that invoice items without lot records keep their row, with null lot
        /// columns. An item with several SAIDALOTE rows on the same invoice produces one row per
        /// lot. The fragment refers to INF and NF, which both queries define.
        /// </summary>
        private string AdicionarJoinControleLoteTonalidade()
        {
            return @"
            LEFT JOIN SAIDALOTE SLOTE ON INF.CODPRO = SLOTE.CODPRO AND SLOTE.NUMORD = NF.NUMORD
            LEFT JOIN LOTE ON INF.CODPRO = LOTE.CODPRO AND SLOTE.LOTEINTERNO = LOTE.LOTEINTERNO
            LEFT JOIN ITEM AS BITOLA ON LOTE.BITOLA = BITOLA.OID
            LEFT JOIN ITEM AS TONALIDADE ON LOTE.TONALIDADE = TONALIDADE.OID 
            LEFT JOIN LOCALFISICOLOTE AS LFLOTE ON SLOTE.CODPRO = LFLOTE.CODPRO AND SLOTE.LOTEINTERNO = LFLOTE.LOTEINTERNO
            LEFT JOIN TABLOCACAD TABLOT ON TABLOT.CLASLOC = LFLOTE.CLASLOC";
        }

        /// <summary>
        /// The fragment ends with a trailing comma because it is placed between DESCR_LOCALF and
        /// the address columns of both queries.
        /// </summary>
        private string AdicionarCamposControleLoteTonalidade()
        {
            return @"
            LOTE.LOTE, 
            TONALIDADE.NOME AS TONALIDADE,
            BITOLA.NOME AS BITOLA, 
            SLOTE.QUANT AS QUANTLOTE,
            TABLOT.DESCR AS DESCR_LOCALF_LOTE,";
        }

        /// <summary>
        /// Builds the WHERE from the filled filters, joined with AND. When nothing is filled it
        /// returns "WHERE 1=1", so the fixed "AND ..." lines each query appends still form valid
        /// SQL. The alias argument only affects the plate column.
        /// </summary>
        private string MontarWhere(string aliasComplementoNota = "COMPLNF")
        {
            var whereClauses = new List<string>();

            // The null-conditional with "?? false" treats a filter object that was never created
            // as not filled, so the method works even before _InicializaFiltros has run.
            if (Filial?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(Filial.ToSqlWhere("NF.FILIAL"));
            }

            if (ListaTransportadoras?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(ListaTransportadoras.ToSqlWhere("NF.CODTRAN"));
            }

            if (NumeroDaCarga?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(NumeroDaCarga.ToSqlWhere("IFAT.NUMEROLISTA"));
                // When a carga is filtered, this clause also keeps rows with NUMPED below 8. Other
                // rows must have their invoice order and item match the billed item's order and
                // item.
                whereClauses.Add("(NF.NUMPED < 8 OR (NF.NUMPED = IFAT.PEDIDO AND INF.ITEMPEDIDO = IFAT.ITEM))");
            }

            if (Placa?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(Placa.ToSqlWhere($"{aliasComplementoNota}.PLACA"));
            }

            if (EmissaoInicial?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(EmissaoInicial.ToSqlWhere("NF.DTEMIS"));
            }

            if (EmissaoFinal?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(EmissaoFinal.ToSqlWhere("NF.DTEMIS"));
            }

            if (PrevisaoEntregaInicial?.FiltroPreenchido() ?? false)
            {
                // Both forecast bounds are applied to the order's PC.DTPREVENT, while the emission
                // bounds are applied to NF.DTEMIS.
                whereClauses.Add(PrevisaoEntregaInicial.ToSqlWhere("PC.DTPREVENT"));
            }

            if (PrevisaoEntregaFinal?.FiltroPreenchido() ?? false)
            {
                whereClauses.Add(PrevisaoEntregaFinal.ToSqlWhere("PC.DTPREVENT"));
            }

            if (whereClauses.Count == 0)
            {
                return "WHERE 1=1";
            }

            return "WHERE " + string.Join(Environment.NewLine + " AND ", whereClauses);
        }

        /// <summary>
        /// Reads the installments of one order that have RecDocEntrega = 1 from four sources, each
        /// grouped by name: document types not under 10307, administrators, categories under 10307
        /// with OIDCLIENTE 7, and financial companies. UNION ALL keeps the same name from different
        /// sources as separate rows.
        /// </summary>
        private List<ObjDocumentoRecebimentoEntrega> ObterDocumentosPorNumPed(int numPed)
        {
            var sql = @"
            SELECT nome, Quantidade, ValorReceber 
            FROM (
                SELECT t.nome, COUNT(p.tipodoc) AS Quantidade, SUM(p.ValPrev) AS ValorReceber 
                FROM tipodedocumento_r t
                INNER JOIN prevclicad p ON p.tipodoc = t.oid 
                WHERE p.numped = @numPed 
                    AND t.rsuper <> 10307 
                    AND p.RecDocEntrega = 1 
                GROUP BY t.nome

                UNION ALL

                SELECT a.nome, COUNT(p.tipodoc), SUM(p.ValPrev) 
                FROM administradora_r a
                INNER JOIN prevclicad p ON p.oidcliente = a.oid 
                WHERE p.numped = @numPed 
                    AND p.RecDocEntrega = 1 
                GROUP BY a.nome

                UNION ALL

                SELECT c.nome, COUNT(p.tipodoc), SUM(p.ValPrev) 
                FROM categoria_r c
                INNER JOIN prevclicad p ON p.tipodoc = c.oid AND p.oidcliente = 7 
                WHERE p.numped = @numPed 
                    AND c.rsuper = 10307 
                    AND p.RecDocEntrega = 1 
                GROUP BY c.nome

                UNION ALL

                SELECT f.nome, COUNT(p.tipodoc), SUM(p.ValPrev) 
                FROM financeira_r f
                INNER JOIN prevclicad p ON p.oidcliente = f.oid 
                WHERE p.numped = @numPed 
                    AND p.RecDocEntrega = 1 
                GROUP BY f.nome
            ) AS documentos";

            // The order number is sent as a bound parameter rather than formatted into the SQL
            // text.
            var parameters = new List<ParametroSQL>
            {
                new ParametroSQL { Nome = "@numPed", Valor = numPed }
            };

            var rows = ExecutarSQL.DictAsObject(sql, dbContext, parameters);

            // Column keys use the casing of the SELECT aliases ("nome", "Quantidade",
            // "ValorReceber"). One object is produced per aggregated row.
            return rows.Select(row => new ObjDocumentoRecebimentoEntrega
            {
                Nome = row["nome"].ToString()!,
                Quantidade = Convert.ToInt32(row["Quantidade"]),
                ValorReceber = Convert.ToDecimal(row["ValorReceber"])
            }).ToList();
        }

        /// <summary>
        /// Formats each document as "name (count) = R$ value / ", removes the final " / ", and
        /// appends the total. For example, Cheque (2, 150.00) and Boleto (1, 50.00) give "Cheque
        /// (2) = R$ 150.00 / Boleto (1) = R$ 50.00 / Total a Receber = R$ 200.00". An empty list
        /// gives an empty string and 0.
        /// </summary>
        private (string DocumentosProcessados, decimal ValorTotal) ProcessarDocumentos(List<ObjDocumentoRecebimentoEntrega> documentos)
        {
            if (!documentos.Any())
            {
                return (string.Empty, 0);
            }

            var sb = new StringBuilder();
            var valorTotal = 0m;

            foreach (var item in documentos)
            {
                // Names are cut to their first 30 characters before trimming, so surrounding
                // spaces count toward the limit. Shorter names are only trimmed.
                var nomeFormatado = item.Nome.Length > 30 ? item.Nome.Substring(0, 30).Trim() : item.Nome.Trim();
                sb.Append($"{nomeFormatado} ({item.Quantidade}) = R$ {FormatarValor(item.ValorReceber)} / ");
                valorTotal += item.ValorReceber;
            }

            if (sb.Length > 0)
            {
                // Dropping the last three characters removes the " / " left by the final loop
                // pass, and the total is then appended with its own separator.
                sb.Length -= 3;
                sb.Append($" / Total a Receber = R$ {FormatarValor(valorTotal)}");
            }

            return (sb.ToString(), valorTotal);
        }

        /// <summary>
        /// Uses invariant culture with two decimal places, so 12.5 becomes "12.50" no matter what
        /// the server's culture is.
        /// </summary>
        private string FormatarValor(decimal valor)
        {
            return valor.ToString("N2", CultureInfo.InvariantCulture).Replace(",", ".");
        }

        /// <summary>
        /// Returns an empty string for a missing column or DBNull. Otherwise it returns the trimmed
        /// text, except that a lone "-" after trimming is also turned into an empty string.
        /// </summary>
        private string GetStringValue(IDictionary<string, object?> row, string column)
        {
            if (!row.ContainsKey(column) || row[column] == DBNull.Value) return string.Empty;
            var val = row[column]?.ToString()?.Trim() ?? string.Empty;
            return val.Equals("-", StringComparison.Ordinal) || val.Equals(" - ", StringComparison.Ordinal) ? string.Empty : val;
        }

        /// <summary>
        /// A missing key or a null value gives 0. Any other value goes through Convert.ToDecimal.
        /// </summary>
        private decimal GetDecimalValue(Dictionary<string, object?> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return 0m;
            return Convert.ToDecimal(row[key]);
        }

        /// <summary>
        /// A missing key or a null value gives 0. That 0 is what keeps rows without an order number
        /// out of the document grouping in _Carregar.
        /// </summary>
        private int GetIntValue(Dictionary<string, object?> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return 0;
            return Convert.ToInt32(row[key]);
        }
        /// <summary>
        /// A missing key or a null value gives null, so the Emissao field stays empty instead of
        /// taking a default date.
        /// </summary>
        private DateTime? GetDateTimeValue(Dictionary<string, object?> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null) return null;
            return Convert.ToDateTime(row[key]);
        }

        /// <summary>
        /// Reads the company-level lot control parameter for the given company. Only the exact
        /// value "S" enables it, and a null result at any level counts as disabled.
        /// </summary>
        private static bool _ParamControleLoteTonalidade(int oidEmpresaUsuario, EnterpriseDBContext dbContext)
        {
            var paramsParams = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.CONTROLE_LOTE_TONALIDADE,
                OidItem = oidEmpresaUsuario
            };
            var result = new ObterParametros().Executar(paramsParams, dbContext, true);

            return result?.Resultado?.Valor == "S";
        }

        /// <summary>
        /// Reads the branch-level parameter by its internal name. Only "S" returns true, and in
        /// that case _Carregar leaves the transfer query out.
        /// </summary>
        private static bool _ParamEmitirUmaNfPorPedidoTransferencia(int oidFilial, EnterpriseDBContext dbContext)
        {
            var paramInput = new ObterParametroInput
            {
                NomeInterno = "EMITIR_UMA_NF_POR_PEDIDO_TRANSFERENCIA",
                OidItem = oidFilial
            };
            var result = new ObterParametros().Executar(paramInput, dbContext, true);

            return result?.Resultado?.Valor == "S";
        }

        /// <summary>
        /// Reads the stock movement key of the current company. A null result, result object or
        /// value becomes an empty string, which _Carregar treats as "use CODPRO".
        /// </summary>
        private string ObterParametroChaveDeMovimentacaoDoEstoque(EnterpriseDBContext dbContext)
        {
            ResultadoOperacao<ObterParametroOutput> resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = ParametrosImutaveis.OidEmpresa
            }, dbContext, true);

            if (resultado == null || resultado.Resultado == null || resultado.Resultado.Valor == null)
            {
                return string.Empty;
            }

            return resultado.Resultado.Valor;
        }
    }
}
