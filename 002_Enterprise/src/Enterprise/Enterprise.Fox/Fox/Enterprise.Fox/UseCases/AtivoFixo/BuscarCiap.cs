/*
 * Wraps the core CIAP lookup so callers get a ResultadoOperacaoFox. It opens a database context
 * chosen by the unit-test flag and passes branch, month and year to the core use case. On success
 * it flattens each CIAP item into a CursorCiap row and converts the list to cursor form. Errors
 * from the use case pass through as status and error, and any exception becomes an exception
 * result.
 */
namespace Enterprise.Fox.UseCases.AtivoFixo;
using Enterprise.UseCases.AtivoFixo;

public class BuscarCiap
{
    public ResultadoOperacaoFox Executar(string codigoFilial, int mes, int ano, bool testeUnitario)
    {
        try
        {
            using Enterprise.DB.EnterpriseDBContext? dbContext = Enterprise.DB.Utils.ObterDBContextExtensions.Obter(new Enterprise.DB.ObterDBContext(), testeUnitario);
            Enterprise.UseCases.AtivoFixo.BuscarCiap? useCase = new Enterprise.UseCases.AtivoFixo.BuscarCiap();

            Enterprise.UseCases.AtivoFixo.BuscarCiap.Input? input = new Enterprise.UseCases.AtivoFixo.BuscarCiap.Input()
            {
                CodigoFilial = codigoFilial,
                Mes = mes,
                Ano = ano
            };

            ResultadoOperacao<Enterprise.UseCases.AtivoFixo.BuscarCiap.Output>? resultado = useCase.Executar(input, dbContext);

            ResultadoOperacaoFox? retorno = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            // Resultado is set only on success; on any other status the caller gets just status
            // and error.
            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // Fields are renamed on the way, for example ValorTotalSaidasTributadas becomes
                // ValorTributadoSaida.
                retorno.Resultado = CursorFox.ConverterListaParaCursorFox<CursorCiap>(
                    resultado.Resultado.Ciap.Select(p => new CursorCiap()
                    {
                        Filial = p.CodigoFilial,
                        MesAno = p.MesAno,
                        ValorTributadoSaida = p.ValorTotalSaidasTributadas,
                        ValorTotalSaida = p.ValorTotalSaidas,
                        DataProcessamento = p.DataHoraProcessamento,
                        Mes = p.Mes,
                        Ano = p.Ano,
                        Oid = p.Oid
                    })
                );
            }

            return retorno;
        }
        catch (Exception ex)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }

    private record CursorCiap
    {
        public string? Filial { get; set; }
        public string? MesAno { get; set; }
        public decimal ValorTributadoSaida { get; set; }
        public decimal ValorTotalSaida { get; set; }
        public DateTime? DataProcessamento { get; set; }
        public int Mes { get; set; }
        public int Ano { get; set; }
        public int Oid { get; set; }
    }
}
