/*
 * Reads the first sheet of an uploaded workbook of per-branch product stock parameters and turns
 * each data row into a record that combines the sheet's quantities with product and branch data
 * from the database. Executar validates the input, then the header row is scanned to bind known
 * column names to indices kept in the instance's column map, and every data row is read through
 * that map by a typed cell reader. An unknown branch or an unparsable cell aborts the whole import
 * with a message. Product codes or references that find no product are collected in a separate
 * list instead. Database lookups go through delegate fields built with MemoizeOneArgument.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using NPOI.SS.UserModel;
using System.Globalization;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Column positions live in the colunas map and the lookup delegates are instance fields, so
    /// both stay on the instance across Executar calls.
    /// </summary>
    public class ProcessarPlanilhaMixProdutosFilial : IProcessarPlanilhaMixProdutosFilial
    {
        /// <summary>
        /// Maps every outcome to a ResultadoOperacao. Input validation failures carry code E000A,
        /// import errors raised by this class carry an empty code and their own message, and any
        /// other exception is converted by ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // erroSistema is non-null whenever validation returns false, which is why the
                // null-forgiving operator is used on it.
                if (!_ExecutarValidacoes(input, out var erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema!);
                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (ProcessarPlanilhaMixProdutosFilialException ex)
            {
                // Every rejection from the sheet itself (bad header, missing columns, unknown
                // branch, invalid cell) ends here, so no partial Output is returned once a row
                // fails.
                return ResultadoOperacao<Output>.Falha(new ErroSistema() { CodigoErro = string.Empty, Mensagem = ex.Message });
            }
            catch (Exception ex)
            {
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Checks that the input exists and carries a workbook. The failing rule's message is
        /// placed into the E000A error template through the %mensagem placeholder.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.Planilha != null, "Informe uma planilha para processamento.")
                .Executar();
            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro()
                        .Executar(
                            "E000A",
                            new Dictionary<string, string>() { ["%mensagem"] = resultadoValidacao.Mensagem! })
                };
                return false;
            }
            erroSistema = null;
            return true;
        }

        private ProcessarPlanilhaMixProdutosFilial.Output _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext)
        {
            // Only the first worksheet is read; any other sheets in the workbook are ignored.
            var planilha = input.Planilha.GetSheetAt(0);

            // This must run before any cell is read, because _ObterConteudoCelula finds cells
            // through the Posicao values it fills in.
            _DeterminarPosicaoColunas(planilha);

            // All three Obrigatorio columns (Filial, CodPro, CodInterno) must appear in the
            // header, even though CodPro and CodInterno cells may be blank. For example, a header
            // without CodInterno fails with the message listing "CodInterno".
            var colunasObrigatoriasSemConteudo =
                this.colunas.Values
                    .Where(p => p.Obrigatorio)
                    .Where(p => p.Posicao == null)
                    .Select(p => p.Nome)
                    .ToList();
            if (colunasObrigatoriasSemConteudo.Count > 0)
            {
                throw new ProcessarPlanilhaMixProdutosFilialException(
                    $"Arquivo informado não contém as colunas obrigatórias para importação: \"{string.Join("\", \"", colunasObrigatoriasSemConteudo)}\".");
            }

            var output = new Output();
            // Row 0 is the header. LastRowNum is the inclusive zero-based index of the last row,
            // so the loop ends on it rather than before it.
            for (int posicaoLinha = 1; posicaoLinha <= planilha.LastRowNum; posicaoLinha++)
            {
                var linha = planilha.GetRow(posicaoLinha);
                // A row that was never created in the file comes back null and is skipped without
                // error.
                if (linha == null)
                    continue;

                // The branch is read and checked before the product columns, so every non-empty
                // row needs a valid branch even if its product cells are blank. A blank branch
                // cell already throws inside the reader because that column is required and does
                // not accept empty values.
                string codigoFilial = this._ObterConteudoCelula<string>(linha, nameof(RegistroPlanilha.CodigoFilial));
                var dadosFilial = this._VerificarCodigoFilialExiste((codigoFilial, dbContext));
                if (dadosFilial == null)
                    throw new ProcessarPlanilhaMixProdutosFilialException($"Filial {codigoFilial} não cadastrada no sistema.");

                string codigoProduto = this._ObterConteudoCelula<string>(linha, nameof(RegistroPlanilha.CodigoProduto));
                string referencia = this._ObterConteudoCelula<string>(linha, nameof(RegistroPlanilha.Referencia));
                // A row with both product code and reference blank is skipped silently.
                if ((!string.IsNullOrWhiteSpace(codigoProduto)) || (!string.IsNullOrWhiteSpace(referencia)))
                {
                    DadosProduto? dadosProduto = null;
                    // When both are filled in, the product code takes priority and the reference
                    // is not consulted.
                    if (!string.IsNullOrWhiteSpace(codigoProduto))
                        dadosProduto = this._ObterDadosProdutoPeloCodigo((codigoProduto, dadosFilial.CodigoFilial, dbContext));
                    else if (!string.IsNullOrWhiteSpace(referencia))
                        dadosProduto = this._ObterDadosProdutoPelaReferencia((referencia, dadosFilial.CodigoFilial, dbContext));
                    if (dadosProduto != null)
                    {
                        // Only the six quantity columns come from the sheet. Identification,
                        // description and the branch-level flags come from the database rows found
                        // above.
                        var registro = new RegistroPlanilha()
                        {
                            CodigoProduto = dadosProduto.CodigoProduto,
                            Referencia = dadosProduto.Referencia,
                            Descricao = dadosProduto.Descricao,
                            CodigoFilial = dadosFilial.CodigoFilial,
                            NomeFilial = dadosFilial.NomeFilial,
                            EstoqueMinimo = this._ObterConteudoCelula<decimal>(linha, nameof(RegistroPlanilha.EstoqueMinimo)),
                            EstoqueMaximo = this._ObterConteudoCelula<decimal>(linha, nameof(RegistroPlanilha.EstoqueMaximo)),
                            LoteEconomico = this._ObterConteudoCelula<decimal>(linha, nameof(RegistroPlanilha.LoteEconomico)),
                            SaldoMinimoEstoque = this._ObterConteudoCelula<decimal>(linha, nameof(RegistroPlanilha.SaldoMinimoEstoque)),
                            QuantidadeMinimaCompra = this._ObterConteudoCelula<decimal>(linha, nameof(RegistroPlanilha.QuantidadeMinimaCompra)),
                            QuantidadeMinimaVenda = this._ObterConteudoCelula<decimal>(linha, nameof(RegistroPlanilha.QuantidadeMinimaVenda)),
                            Localizacao = dadosProduto.Localizacao,
                            TipoEntrega = dadosProduto.TipoEntrega,
                            ControlaLote = dadosProduto.ControlaLote,
                            ParticipaSugestaoCompras = dadosProduto.ParticipaSugestaoCompras,
                            BloqueiaEntregaFutura = dadosProduto.BloqueiaEntregaFutura,
                            BloqueiaSolicitacaoTransferencia = dadosProduto.BloqueiaSolicitacaoTransferencia,
                            BloquearVenda = dadosProduto.BloquearVenda,
                            BloqueiaReservaLote = dadosProduto.BloqueiaReservaLote,
                            BloqueiaSugestaoAbastecimento = dadosProduto.BloqueiaSugestaoAbastecimento,
                            ControlaValidade = dadosProduto.ControlaValidade,
                            BloquearCompra = dadosProduto.BloquearCompra,
                            BloquearRecebimentoTransferencia = dadosProduto.BloquearRecebimentoTransferencia,
                        };
                        output.Registros.Add(registro);
                    }
                    else
                    {
                        // The reported cell points at whichever column was used for the lookup.
                        // For example, an unknown code "ABC" in zero-based row 4 gives Linha 5 and
                        // Coluna "CodPro", matching what a spreadsheet program shows.
                        var codigoNaoCadastrado = new CodigoNaoCadastrado()
                        {
                            Codigo = !string.IsNullOrWhiteSpace(codigoProduto) ? codigoProduto : referencia!,
                            Linha = linha.RowNum + 1,
                            Coluna = this.colunas[!string.IsNullOrWhiteSpace(codigoProduto) ? nameof(RegistroPlanilha.CodigoProduto) : nameof(RegistroPlanilha.Referencia)].Nome
                        };
                        output.CodigosNaoCadastrados.Add(codigoNaoCadastrado);
                    }
                }
            }
            return output;
        }

        private void _DeterminarPosicaoColunas(ISheet planilha)
        {
            // Row 0 must exist; a sheet without it cannot be mapped to columns.
            var cabecalho = planilha.GetRow(0) ?? throw new ProcessarPlanilhaMixProdutosFilialException("A planilha não contém um cabeçalho válido.");

            // LastCellNum is one past the last cell index, so the strict less-than visits every
            // header cell.
            for (int i = 0; i < cabecalho.LastCellNum; i++)
            {
                var celula = cabecalho.GetCell(i);
                if (celula == null)
                    continue;

                // Header text is matched to a column name ignoring case, so "filial" binds the
                // Filial column. Headers with no match are ignored.
                var coluna = this.colunas.Values.FirstOrDefault(p => String.Compare(p.Nome, celula.StringCellValue, ignoreCase: true) == 0);
                if (coluna == null)
                    continue;

                // Finding the same column name at a second index throws, and the message reports
                // the first index as 1-based. Seeing it again at the index already stored is
                // accepted.
                if (coluna.Posicao != null)
                {
                    if (coluna.Posicao.Value != i)
                        throw new ProcessarPlanilhaMixProdutosFilialException($"A coluna \"{coluna.Nome}\" já está definida na posição {coluna.Posicao.Value + 1}.");
                }
                coluna.Posicao = i;
            }
        }

        /// <summary>
        /// Reads one cell as the column's declared type and returns the result as dynamic. Strings
        /// come back trimmed at the end only. Numbers come back as decimal. A missing column,
        /// missing cell or other cell type leaves default(T).
        /// </summary>
        private dynamic _ObterConteudoCelula<T>(IRow linha, string campoCursor)
        {
            var coluna = this.colunas[campoCursor];

            // default(T) is null for the string columns and 0 for the decimal columns. The
            // required-content check at the end compares against this default.
            dynamic resultado = default(T)!;
            if (coluna.Posicao != null)
            {
                var celula = linha.GetCell(coluna.Posicao.Value);
                if (celula != null)
                {
                    // For formula cells the type of the cached result is used, so a formula
                    // producing a number is read like a numeric cell.
                    var tipoCelula = celula.CellType == CellType.Formula ? celula.CachedFormulaResultType : celula.CellType;
                    // When the cell type matches the column type, the value is taken directly; a
                    // whitespace-only string stays at default. A numeric cell in a string column
                    // is instead formatted with the invariant culture, so a product code typed as
                    // the number 1001 becomes "1001".
                    if (tipoCelula == coluna.Tipo)
                    {
                        if (coluna.Tipo == CellType.Numeric)
                            resultado = (decimal)celula.NumericCellValue;
                        else if (coluna.Tipo == CellType.String)
                        {
                            if (!string.IsNullOrWhiteSpace(celula.StringCellValue))
                                resultado = celula.StringCellValue.TrimEnd();
                        }
                    }
                    else if ((coluna.Tipo == CellType.String) && (tipoCelula == CellType.Numeric))
                        resultado = celula.NumericCellValue.ToString(CultureInfo.InvariantCulture);
                    else if ((coluna.Tipo == CellType.Numeric) && (tipoCelula == CellType.String))
                    {
                        // A text cell in a numeric column is parsed as en-US first, then pt-BR. A
                        // candidate is accepted only if formatting it back in that culture
                        // reproduces the text, with or without group separators; trailing zeros
                        // are ignored in the grouped form.
                        if (!string.IsNullOrWhiteSpace(celula.StringCellValue))
                        {
                            // For example, "1,234.50" parses as 1234.50. Its plain form "1234.50"
                            // differs, but the "N" form "1,234.50" trimmed of zeros is "1,234.5",
                            // which equals the trimmed text, so it is accepted.
                            if (decimal.TryParse(celula.StringCellValue, NumberStyles.Number, new CultureInfo("en-US"), out decimal valorDecimalEN) &&
                                (String.Compare(celula.StringCellValue.Trim(), valorDecimalEN.ToString(new CultureInfo("en-US"))) == 0) ||
                                (String.Compare(celula.StringCellValue.Trim().TrimEnd('0'), valorDecimalEN.ToString("N", new CultureInfo("en-US")).TrimEnd('0')) == 0))
                            {
                                resultado = valorDecimalEN;
                            }
                            else if (decimal.TryParse(celula.StringCellValue, NumberStyles.Number, new CultureInfo("pt-BR"), out decimal valorDecimalBR) &&
                                ((String.Compare(celula.StringCellValue.Trim(), valorDecimalBR.ToString(new CultureInfo("pt-BR"))) == 0) ||
                                (String.Compare(celula.StringCellValue.Trim().TrimEnd('0'), valorDecimalBR.ToString("N", new CultureInfo("pt-BR")).TrimEnd('0')) == 0)))
                            {
                                // For example, "12,5" parses in en-US as 125, but "125" and
                                // "125.00" do not reproduce it, so the en-US reading is rejected.
                                // pt-BR parses it as 12.5 and formats it back as "12,5", so 12.5
                                // is used.
                                resultado = valorDecimalBR;
                            }
                            else
                            {
                                // Text that neither culture reproduces stops the import, reporting
                                // the 1-based row and the column header.
                                throw new ProcessarPlanilhaMixProdutosFilialException($"Conteúdo inválido na linha {linha.RowNum + 1}, coluna \"{coluna.Nome}\": \"{celula.ToString()}\"");
                            }
                        }
                    }
                }
            }

            // Only columns that are required and do not accept empty values enforce content, which
            // is only the branch column. There a null result (a missing cell, a blank cell or a
            // non-text cell) throws. Quantity columns may stay at 0.
            if ((coluna.Obrigatorio && (!coluna.AceitaVazio)) && (resultado == default(T)))
                throw new ProcessarPlanilhaMixProdutosFilialException($"Conteúdo inválido na linha {linha.RowNum + 1}, coluna \"{coluna.Nome}\"");
            return resultado;
        }

        /// <summary>
        /// Keyed by RegistroPlanilha property name and holding the expected header text, the cell
        /// type and the rules. Posicao starts null and is filled in from the header row.
        /// </summary>
        private readonly Dictionary<string, Coluna> colunas = new()
        {
            [nameof(RegistroPlanilha.CodigoFilial)] = new() { Nome = "Filial", Tipo = CellType.String, Obrigatorio = true },
            [nameof(RegistroPlanilha.CodigoProduto)] = new() { Nome = "CodPro", Tipo = CellType.String, Obrigatorio = true, AceitaVazio = true },
            [nameof(RegistroPlanilha.Referencia)] = new() { Nome = "CodInterno", Tipo = CellType.String, Obrigatorio = true, AceitaVazio = true },
            [nameof(RegistroPlanilha.EstoqueMinimo)] = new() { Nome = "EstMinimo", Tipo = CellType.Numeric },
            [nameof(RegistroPlanilha.EstoqueMaximo)] = new() { Nome = "EstMaximo", Tipo = CellType.Numeric },
            [nameof(RegistroPlanilha.LoteEconomico)] = new() { Nome = "LoteEconomico", Tipo = CellType.Numeric },
            [nameof(RegistroPlanilha.SaldoMinimoEstoque)] = new() { Nome = "SaldoEstoque", Tipo = CellType.Numeric },
            [nameof(RegistroPlanilha.QuantidadeMinimaCompra)] = new() { Nome = "QtMinCompr", Tipo = CellType.Numeric },
            [nameof(RegistroPlanilha.QuantidadeMinimaVenda)] = new() { Nome = "VendaMinima", Tipo = CellType.Numeric },
        };

        /// <summary>
        /// Finds the branch by its exact code and trims trailing spaces from its name. Null means
        /// the branch is not registered. The whole tuple, including the context, is the single
        /// argument given to MemoizeOneArgument.
        /// </summary>
        private readonly Func<(string CodigoFilial, DB.EnterpriseDBContext DBContext), DadosFilial?> _VerificarCodigoFilialExiste = new MemoizeOneArgument<(string CodigoFilial, DB.EnterpriseDBContext DBContext), DadosFilial?>((input) =>
        {
            var (codigoFilial, dbContext) = input;
            return
                dbContext.Filiais
                    .Where(p => p.CodigoFilial == codigoFilial)
                    .Select(p => new DadosFilial { CodigoFilial = p.CodigoFilial, NomeFilial = p.Nome.TrimEnd() })
                    .FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Left-joins products to branch stock items on product code and the requested branch.
        /// DefaultIfEmpty keeps a product even when that branch has no stock item row. The first
        /// match for the exact product code is returned, or null when none exists.
        /// </summary>
        private readonly Func<(string CodigoProduto, string CodigoFilial, DB.EnterpriseDBContext DBContext), DadosProduto?> _ObterDadosProdutoPeloCodigo = new MemoizeOneArgument<(string CodigoProduto, string CodigoFilial, DB.EnterpriseDBContext DBContext), DadosProduto?>((input) =>
        {
            var (codigoProduto, codigoFilial, dbContext) = input;
            return
                dbContext.Produtos
                    .GroupJoin(
                        dbContext.ItensFiliaisEstoque, a => new { CodigoProduto = a.Codigo, CodigoFilial = codigoFilial }, b => new { CodigoProduto = b.CodigoProduto, CodigoFilial = b.CodigoFilial },
                        (a, b) => new { Produto = a, ItemFilialEstoque = b })
                    .SelectMany(a => a.ItemFilialEstoque.DefaultIfEmpty(), (a, b) => new { Produto = a.Produto, ItemFilialEstoque = b })
                    .Where(p => p.Produto.Codigo == codigoProduto)
                    .Select(p => new DadosProduto
                    {
                        CodigoProduto = p.Produto.Codigo,
                        Referencia = p.Produto.Referencia.TrimEnd(),
                        Descricao = p.Produto.Complemento!.DescricaoLonga,
                        Localizacao = p.ItemFilialEstoque!.Localizacao.TrimEnd(),
                        TipoEntrega = p.ItemFilialEstoque!.TipoEntrega.TrimEnd(),
                        ControlaLote = p.ItemFilialEstoque!.ControlaLote,
                        ParticipaSugestaoCompras = p.ItemFilialEstoque!.ParticipaSugestaoCompras,
                        BloqueiaEntregaFutura = p.ItemFilialEstoque!.BloqueiaEntregaFutura,
                        BloqueiaSolicitacaoTransferencia = p.ItemFilialEstoque!.BloqueiaSolicitacaoTransferencia,
                        BloquearVenda = p.ItemFilialEstoque!.BloquearVenda,
                        BloqueiaReservaLote = p.ItemFilialEstoque!.BloqueiaReservaLote,
                        BloqueiaSugestaoAbastecimento = p.ItemFilialEstoque!.BloqueiaSugestaoAbastecimento,
                        ControlaValidade = p.ItemFilialEstoque!.ControlaValidade,
                        BloquearCompra = p.ItemFilialEstoque!.BloquearCompra,
                        BloquearRecebimentoTransferencia = p.ItemFilialEstoque!.BloquearRecebimentoTransferencia
                    })
                    .FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Same join as the code lookup, but it filters on the product reference. The comparison
        /// uses the stored reference as it is, while the result trims trailing spaces from it.
        /// </summary>
        private readonly Func<(string Referencia, string CodigoFilial, DB.EnterpriseDBContext DBContext), DadosProduto?> _ObterDadosProdutoPelaReferencia = new MemoizeOneArgument<(string Referencia, string CodigoFilial, DB.EnterpriseDBContext DBContext), DadosProduto?>((input) =>
        {
            var (referencia, codigoFilial, dbContext) = input;
            return
                dbContext.Produtos
                    .GroupJoin(
                        dbContext.ItensFiliaisEstoque, pr_input => new { CodigoProduto = pr_input.Codigo, CodigoFilial = codigoFilial }, iFe => new { CodigoProduto = iFe.CodigoProduto, CodigoFilial = iFe.CodigoFilial },
                        (pr_input, iFe) => new { Produto = pr_input, ItemFilialEstoque = iFe })
                    .SelectMany(itemProdutoFilialEstoque => itemProdutoFilialEstoque.ItemFilialEstoque.DefaultIfEmpty(), (itemProdutoFilialEstoque, itemFilialEstoque) => new { Produto = itemProdutoFilialEstoque.Produto, ItemFilialEstoque = itemFilialEstoque })
                    .Where(itemProdutoFilialEstoque => itemProdutoFilialEstoque.Produto.Referencia == referencia)
                    .Select(itemProdutoFilialEstoque => new DadosProduto
                    {
                        CodigoProduto = itemProdutoFilialEstoque.Produto.Codigo,
                        Referencia = itemProdutoFilialEstoque.Produto.Referencia.TrimEnd(),
                        Descricao = itemProdutoFilialEstoque.Produto.Complemento!.DescricaoLonga,
                        Localizacao = itemProdutoFilialEstoque.ItemFilialEstoque!.Localizacao.TrimEnd(),
                        TipoEntrega = itemProdutoFilialEstoque.ItemFilialEstoque!.TipoEntrega.TrimEnd(),
                        ControlaLote = itemProdutoFilialEstoque.ItemFilialEstoque!.ControlaLote,
                        ParticipaSugestaoCompras = itemProdutoFilialEstoque.ItemFilialEstoque!.ParticipaSugestaoCompras,
                        BloqueiaEntregaFutura = itemProdutoFilialEstoque.ItemFilialEstoque!.BloqueiaEntregaFutura,
                        BloqueiaSolicitacaoTransferencia = itemProdutoFilialEstoque.ItemFilialEstoque!.BloqueiaSolicitacaoTransferencia,
                        BloquearVenda = itemProdutoFilialEstoque.ItemFilialEstoque!.BloquearVenda,
                        BloqueiaReservaLote = itemProdutoFilialEstoque.ItemFilialEstoque!.BloqueiaReservaLote,
                        BloqueiaSugestaoAbastecimento = itemProdutoFilialEstoque.ItemFilialEstoque!.BloqueiaSugestaoAbastecimento,
                        ControlaValidade = itemProdutoFilialEstoque.ItemFilialEstoque!.ControlaValidade,
                        BloquearCompra = itemProdutoFilialEstoque.ItemFilialEstoque!.BloquearCompra,
                        BloquearRecebimentoTransferencia = itemProdutoFilialEstoque.ItemFilialEstoque!.BloquearRecebimentoTransferencia
                    })
                    .FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// The workbook to import; only its first sheet is read.
        /// </summary>
        public record Input
        {
            public IWorkbook Planilha { get; set; }
        }

        /// <summary>
        /// Registros holds rows matched to a product, and CodigosNaoCadastrados holds rows whose
        /// code or reference found none. Rows with both product cells blank appear in neither list.
        /// </summary>
        public record Output
        {
            public List<RegistroPlanilha> Registros { get; set; } = new();
            public List<CodigoNaoCadastrado> CodigosNaoCadastrados { get; set; } = new();
        }

        /// <summary>
        /// One imported row. The quantities come from the sheet and the remaining fields are copied
        /// from DadosProduto and DadosFilial.
        /// </summary>
        public record RegistroPlanilha
        {
            public string CodigoProduto { get; set; }
            public string Referencia { get; set; }
            public string Descricao { get; set; }
            public string CodigoFilial { get; set; }
            public string NomeFilial { get; set; }
            public decimal EstoqueMinimo { get; set; }
            public decimal EstoqueMaximo { get; set; }
            public decimal LoteEconomico { get; set; }
            public decimal SaldoMinimoEstoque { get; set; }
            public decimal QuantidadeMinimaCompra { get; set; }
            public decimal QuantidadeMinimaVenda { get; set; }
            public string Localizacao { get; set; }
            public string TipoEntrega { get; set; }
            public bool? ControlaLote { get; set; }
            public bool? ParticipaSugestaoCompras { get; set; }
            public bool? BloqueiaEntregaFutura { get; set; }
            public bool? BloqueiaSolicitacaoTransferencia { get; set; }
            public bool? BloquearVenda { get; set; }
            public bool? BloqueiaReservaLote { get; set; }
            public bool? BloqueiaSugestaoAbastecimento { get; set; }
            public bool? ControlaValidade { get; set; }
            public bool? BloquearCompra { get; set; }
            public bool? BloquearRecebimentoTransferencia { get; set; }
        }

        /// <summary>
        /// Linha is the 1-based sheet row and Coluna the header name of the column whose value was
        /// not found.
        /// </summary>
        public record CodigoNaoCadastrado
        {
            public string Codigo { get; set; }
            public int Linha { get; set; }
            public string Coluna { get; set; }
        }

        /// <summary>
        /// Describes one expected sheet column. Obrigatorio requires the header to exist, while
        /// AceitaVazio lets its cells be blank.
        /// </summary>
        private record Coluna
        {
            public string Nome { get; set; }
            public CellType Tipo { get; set; }
            public bool Obrigatorio { get; set; }
            public bool AceitaVazio { get; set; }
            public int? Posicao { get; set; }
        }

        /// <summary>
        /// Product data projected by the two lookup delegates, including the flags of the branch
        /// stock item.
        /// </summary>
        private record DadosProduto
        {
            public string CodigoProduto { get; set; }
            public string Referencia { get; set; }
            public string Descricao { get; set; }
            public string Localizacao { get; set; }
            public string TipoEntrega { get; set; }
            public bool? ControlaLote { get; set; }
            public bool? ParticipaSugestaoCompras { get; set; }
            public bool? BloqueiaEntregaFutura { get; set; }
            public bool? BloqueiaSolicitacaoTransferencia { get; set; }
            public bool? BloquearVenda { get; set; }
            public bool? BloqueiaReservaLote { get; set; }
            public bool? BloqueiaSugestaoAbastecimento { get; set; }
            public bool? ControlaValidade { get; set; }
            public bool? BloquearCompra { get; set; }
            public bool? BloquearRecebimentoTransferencia { get; set; }
        }

        /// <summary>
        /// Branch code and trimmed name returned by the branch lookup.
        /// </summary>
        private record DadosFilial
        {
            public string CodigoFilial { get; set; }
            public string NomeFilial { get; set; }
        }

        /// <summary>
        /// Marks errors whose message is meant for the caller. Executar turns them into a failure
        /// with that message and an empty error code.
        /// </summary>
        private class ProcessarPlanilhaMixProdutosFilialException : Exception
        {
            public ProcessarPlanilhaMixProdutosFilialException(string message) : base(message) { }
            public ProcessarPlanilhaMixProdutosFilialException(string message, Exception innerException) : base(message, innerException) { }
        }
    }
}
