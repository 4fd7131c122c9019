/*
 * Loads a spreadsheet file as an NPOI workbook and passes it to the domain use case of the same
 * name, under a database context chosen by the test flag. Opening tries legacy binary XLS first,
 * then XLSX, then CSV, which is tried only for a .csv extension and is rebuilt into an in-memory
 * XLSX sheet. On success, the use case's product records and unregistered codes become two
 * CursorFox cursors, with nullable flags flattened to 1 or 0. The private exception carries
 * messages meant for the user and becomes an ERRO result; any other exception goes through
 * ResultadoOperacaoFox.ObterResultadoExcecao.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Produto;
using Microsoft.Extensions.DependencyInjection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using CsvHelper;
using System.Globalization;
using System.Text;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Produto
{
    /// <summary>
    /// Adapts the domain use case to the CursorFox result shape; file parsing happens here, and the
    /// use case only receives a ready IWorkbook.
    /// </summary>
    public class ProcessarPlanilhaMixProdutosFilial
    {
        public ProcessarPlanilhaMixProdutosFilial()
        {
            // Necessário para abrir a planilha.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Failures from opening, the database or the use case are caught below and returned as a
        /// result, so callers read Status instead of catching.
        /// </summary>
        public ResultadoOperacaoFox Executar(string nomeArquivo, bool testeUnitario)
        {
            ResultadoOperacaoFox Resultado;

            try
            {
                // Each helper returns null when the content does not match its format, so the
                // chain falls through. An empty .csv file produces no workbook and ends as
                // "Formato inválido.", as does any non-.csv file that neither NPOI reader accepts.
                // The file is reopened by each attempt.
                var Planilha = _TentarAbrirComoXls(nomeArquivo) ??
                                _TentarAbrirComoXlsx(nomeArquivo) ??
                                _TentarAbrirComoCsv(nomeArquivo) ??
                                throw new ProcessarPlanilhaMixProdutosFilialException("Formato inválido.");

                using (var DB = new ObterDBContext().Obter(testeUnitario))
                {
                    // Fully qualified because, inside this class, the simple name would resolve to
                    // this adapter rather than to the use case.
                    var UseCase = new Enterprise.UseCases.Produto.ProcessarPlanilhaMixProdutosFilial();
                    var Parametros = new Enterprise.UseCases.Produto.ProcessarPlanilhaMixProdutosFilial.Input()
                    {
                        Planilha = Planilha
                    };
                    var ResultadoUseCase = UseCase.Executar(Parametros, DB);
                    // Status and Erro are copied whatever the outcome; Resultado.Resultado stays
                    // unset unless the use case reports SUCESSO.
                    Resultado = new ResultadoOperacaoFox()
                    {
                        Status = ResultadoUseCase.Status,
                        Erro = ResultadoUseCase.Erro
                    };
                    if (ResultadoUseCase.Status == StatusOperacao.SUCESSO)
                    {
                        // Numeric and text fields are copied as they are; each nullable flag
                        // treats null as false, so true gives 1 and null or false gives 0.
                        Resultado.Resultado = new Cursores()
                        {
                            Produtos = CursorFox.ConverterListaParaCursorFox(ResultadoUseCase.Resultado.Registros.Select(p => new CursorProduto()
                            {
                                Codigo = p.CodigoProduto,
                                Referencia = p.Referencia,
                                Descricao = p.Descricao,
                                Filial = p.CodigoFilial,
                                NomeFilial = p.NomeFilial,
                                EstoqueMinimo = p.EstoqueMinimo,
                                EstoqueMaximo = p.EstoqueMaximo,
                                LoteEconomico = p.LoteEconomico,
                                SaldoMinimoEstoque = p.SaldoMinimoEstoque,
                                QuantidadeMinimaCompra = p.QuantidadeMinimaCompra,
                                QuantidadeMinimaVenda = p.QuantidadeMinimaVenda,
                                Localizacao = p.Localizacao,
                                TipoEntrega = p.TipoEntrega,
                                ControlaLote = (p.ControlaLote ?? false) ? 1 : 0,
                                ParticipaSugestaoCompras = (p.ParticipaSugestaoCompras ?? false) ? 1 : 0,
                                BloqueiaEntregaFutura = (p.BloqueiaEntregaFutura ?? false) ? 1 : 0,
                                BloqueiaSolicitacaoTransferencia = (p.BloqueiaSolicitacaoTransferencia ?? false) ? 1 : 0,
                                BloquearVenda = (p.BloquearVenda ?? false) ? 1 : 0,
                                BloqueiaReservaLote = (p.BloqueiaReservaLote ?? false) ? 1 : 0,
                                BloqueiaSugestaoAbastecimento = (p.BloqueiaSugestaoAbastecimento ?? false) ? 1 : 0,
                                ControlaValidade = (p.ControlaValidade ?? false) ? 1 : 0,
                                BloquearCompra = (p.BloquearCompra ?? false) ? 1 : 0,
                                BloquearRecebimentoTransferencia = (p.BloquearRecebimentoTransferencia ?? false) ? 1 : 0
                            })),
                            CodigosNaoCadastrados = CursorFox.ConverterListaParaCursorFox(ResultadoUseCase.Resultado.CodigosNaoCadastrados.Select(p => new CursorCodigoNaoCadastrado()
                            { 
                                Codigo = p.Codigo, 
                                Linha = p.Linha,
                                Coluna = p.Coluna
                            }))
                        };
                    }
                }
            }
            catch (ProcessarPlanilhaMixProdutosFilialException EX)
            {
                // Only the message reaches the caller; no error code is filled in and the inner
                // exception is not passed on.
                Resultado = new ResultadoOperacaoFox()
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = string.Empty,
                        Mensagem = EX.Message
                    }
                };
            }
            catch (Exception EX)
            {
                // Reached for anything not raised as the private exception, such as database or
                // use case errors.
                Resultado = ResultadoOperacaoFox.ObterResultadoExcecao(EX);
            }

            return Resultado;
        }

        /// <summary>
        /// Opens the file read-only and lets HSSFWorkbook try to parse it; any parse error is
        /// swallowed and yields null so the next format can be tried. A missing file also lands in
        /// the IOException handler, since FileNotFoundException derives from IOException.
        /// </summary>
        private static IWorkbook? _TentarAbrirComoXls(string nomeArquivo)
        {
            IWorkbook? Planilha = null;
            try
            {
                using (var ArquivoStream = new FileStream(nomeArquivo, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        //Esta tentativa pode falhar se o arquivo for algum outro (ex. pdf)
                        Planilha = new HSSFWorkbook(ArquivoStream);
                    }
                    catch { }
                }
            }
            catch (IOException EX)
            {
                throw new ProcessarPlanilhaMixProdutosFilialException("Não foi possível ler a planilha. Verifique se ela não está em uso por outro aplicativo.", EX);
            }
            return Planilha;
        }

        /// <summary>
        /// Same pattern as the XLS attempt, with the OOXML reader; reached only after the XLS
        /// reader returned null.
        /// </summary>
        private static IWorkbook? _TentarAbrirComoXlsx(string nomeArquivo)
        {
            IWorkbook? Planilha = null;
            try
            {
                using (var ArquivoStream = new FileStream(nomeArquivo, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        //Esta tentativa pode falhar se o arquivo for algum outro (ex. pdf)
                        Planilha = new XSSFWorkbook(ArquivoStream);
                    }
                    catch { }
                }
            }
            catch (IOException EX)
            {
                throw new ProcessarPlanilhaMixProdutosFilialException("Não foi possível ler a planilha. Verifique se ela não está em uso por outro aplicativo.", EX);
            }
            return Planilha;
        }

        /// <summary>
        /// Only runs for a .csv extension, compared case-insensitively, so "DADOS.CSV" qualifies.
        /// Text is decoded as Windows-1252 and parsed with invariant culture. Every record becomes
        /// one row and every field a string cell. For example, "A1,10" then "B2,20" gives rows 0
        /// and 1, each with two text cells; numbers are not typed.
        /// </summary>
        private static IWorkbook? _TentarAbrirComoCsv(string nomeArquivo)
        {
            IWorkbook? WorkBook = null;
            var Extensao = Path.GetExtension(nomeArquivo);
            if (string.Compare(Extensao, ".csv", StringComparison.OrdinalIgnoreCase) == 0)
            {
                using var Reader = new StreamReader(nomeArquivo, Encoding.GetEncoding(1252));

                using var CsvReader = new CsvReader(Reader, CultureInfo.InvariantCulture, false);

                int linha = 0;
                ISheet? planilha = null;
                while (CsvReader.Read())
                {
                    // The workbook is created lazily on the first record, so a file with no
                    // records returns null instead of an empty sheet.
                    if (WorkBook is null)
                    {
                        WorkBook = new XSSFWorkbook();
                        planilha = WorkBook.CreateSheet();
                    }
                    // The null-forgiving operator holds because planilha is assigned in the same
                    // step as WorkBook on the first pass.
                    var Linha = planilha!.CreateRow(linha);
                    int Coluna = 0;
                    // The loop runs over the field count of the current record, so rows of
                    // different lengths keep their own widths; Coluna always equals i.
                    for (int i = 0; i < CsvReader.Context.Parser.Count; i++)
                    {
                        var Item = CsvReader.GetField(i);
                        Linha.CreateCell(Coluna).SetCellValue(Item);
                        Coluna++;
                    }
                    linha++;
                }
            }
            return WorkBook;
        }

        /// <summary>
        /// Pair of cursors assigned to Resultado.Resultado on success.
        /// </summary>
        private record Cursores
        {
            public CursorFox Produtos { get; set; }
            public CursorFox CodigosNaoCadastrados { get; set; }
        }

        /// <summary>
        /// Flat row shape for the product cursor; the flags are integers so the cursor receives 0
        /// or 1 rather than booleans.
        /// </summary>
        private record CursorProduto
        {
            public string Codigo { get; set; }
            public string Referencia { get; set; }
            public string Descricao { get; set; }
            public string Filial { get; set; }
            public string NomeFilial { get; set; }
            public decimal EstoqueMinimo { get; set; }
            public decimal EstoqueMaximo { get; set; }
            public decimal LoteEconomico { get; set; }
            public decimal SaldoMinimoEstoque { get; set; }
            public decimal QuantidadeMinimaCompra { get; set; }
            public decimal QuantidadeMinimaVenda { get; set; }
            public string Localizacao { get; set; }
            public string TipoEntrega { get; set; }
            public int ControlaLote { get; set; }
            public int ParticipaSugestaoCompras { get; set; }
            public int BloqueiaEntregaFutura { get; set; }
            public int BloqueiaSolicitacaoTransferencia { get; set; }
            public int BloquearVenda { get; set; }
            public int BloqueiaReservaLote { get; set; }
            public int BloqueiaSugestaoAbastecimento { get; set; }
            public int ControlaValidade { get; set; }
            public int BloquearCompra { get; set; }
            public int BloquearRecebimentoTransferencia { get; set; }
        }

        /// <summary>
        /// Location of a code the use case did not find registered, with the row as a number and
        /// the column as text.
        /// </summary>
        private record CursorCodigoNaoCadastrado
        {
            public string Codigo { get; set; }
            public int Linha { get; set; }
            public string Coluna { get; set; }
        }

        /// <summary>
        /// Marks failures whose message is meant for the user; Executar catches it before the
        /// general handler.
        /// </summary>
        private class ProcessarPlanilhaMixProdutosFilialException : System.Exception
        {
            public ProcessarPlanilhaMixProdutosFilialException(string message) : base(message) { }
            public ProcessarPlanilhaMixProdutosFilialException(string message, Exception innerException) : base(message, innerException) { }
        }
    }
}
