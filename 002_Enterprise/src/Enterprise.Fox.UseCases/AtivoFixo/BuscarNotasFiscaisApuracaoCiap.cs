/*
 * Adapts the CIAP assessment invoice search for a Fox caller. Executar builds the input from the
 * branch, month and year, and passes the use case a database context together with a query
 * builder. It copies the status and error into a ResultadoOperacaoFox. On success it returns an
 * Output that bundles the invoice rows, converted into a Fox cursor, with the two totals.
 * Exceptions are returned as an error result from ResultadoOperacaoFox.ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.AtivoFixo;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo;

public class BuscarNotasFiscaisApuracaoCiap
{
    public ResultadoOperacaoFox Executar(string codigoFilial, Int32 mes, Int32 ano, bool testeUnitario)
    {
        try
        {
            using EnterpriseDBContext db = new ObterDBContext().Obter(testeUnitario);
            Enterprise.UseCases.AtivoFixo.BuscarNotasFiscaisApuracaoCiap useCase = new Enterprise.UseCases.AtivoFixo.BuscarNotasFiscaisApuracaoCiap();
            // Month and year arrive as plain Int32 values, so unlike the inconsistency search no
            // DBNull handling is needed.
            Enterprise.UseCases.AtivoFixo.BuscarNotasFiscaisApuracaoCiap.Input input = new Enterprise.UseCases.AtivoFixo.BuscarNotasFiscaisApuracaoCiap.Input()
            {
                CodigoFilial = codigoFilial,
                Mes = mes,
                Ano = ano
            };

            ObterQueryNotasFiscaisApuracaoCiap obterQuery = new ObterQueryNotasFiscaisApuracaoCiap();

            ResultadoOperacao<Enterprise.UseCases.AtivoFixo.BuscarNotasFiscaisApuracaoCiap.Output> resultado = useCase.Executar(input, db, obterQuery);
            ResultadoOperacaoFox resultadoFox = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            // Outside success Resultado is not set, so the caller must check Status before reading
            // it.
            if(resultado.Status == StatusOperacao.SUCESSO)
                resultadoFox.Resultado = new Output()
                {
                    NotasFiscais = CursorFox.ConverterListaParaCursorFox<CursorNotasFiscais>(resultado.Resultado.NotasFiscais.Select(p => new CursorNotasFiscais()
                    {
                        Filial = p.CodigoFilial,
                        DataEmissao = p.DataEmissao,
                        NumeroSerieNF = p.NumeroNota + (!String.IsNullOrWhiteSpace(p.Serie) ? "/" + p.Serie : String.Empty),
                        Modelo = p.Modelo,
                        Tpo = p.TpoCodigo + " - " + p.TpoDescricao,
                        ValorSaida = p.ValorSaida,
                        ValorTributado = p.ValorSaidaTributada
                    })),
                    ValorTotalSaida = resultado.Resultado.ValorTotalSaidas,
                    ValorTotalTributado = resultado.Resultado.ValorTotalSaidasTributadas
                };
            
            return resultadoFox;
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }

    /// <summary>
    /// Wraps the cursor and both totals in a single object, so the Fox side receives everything in
    /// one Resultado.
    /// </summary>
    private record Output
    {
        public CursorFox NotasFiscais { get; set; }
        public Decimal ValorTotalSaida { get; set; }
        public Decimal ValorTotalTributado { get; set; }
    }

    private record CursorNotasFiscais
    {
        public String Filial { get; set; }
        public DateTime DataEmissao { get; set; }
        public String NumeroSerieNF { get; set; }
        public String Modelo { get; set; }
        public String Tpo { get; set; }
        public Decimal ValorSaida { get; set; }
        public Decimal ValorTributado { get; set; }
    }
}
