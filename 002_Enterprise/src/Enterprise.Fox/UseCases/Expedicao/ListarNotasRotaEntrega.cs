/*
 * Runs the delivery-route invoice listing use case for a caller that passes plain parameters and
 * an untyped emission date. Executar opens a database context and packs the arguments into the use
 * case's Input. On success it maps each returned invoice to a CursorNotaFiscal row and converts
 * the list with ConverterListaParaCursorFox. Failures reported by the use case pass back with only
 * Status and Erro, and thrown exceptions become a result through ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Expedicao;

public class ListarNotasRotaEntrega
{
    public ResultadoOperacaoFox Executar(
        string? codigoFilial, bool estorno, string? numeroNota, string? serie,
        int numeroCarga, string? chaveAcesso, object? dataEmissao, bool testeUnitario)
    {
        try
        {
            // The using declaration disposes the context when the try block exits, whether by
            // return or by exception.
            using var contextoDB = new Enterprise.DB.ObterDBContext().Obter(testeUnitario);

            var uc = new Enterprise.UseCases.Expedicao.ListarNotasRotaEntrega();
            var input = new Enterprise.UseCases.Expedicao.ListarNotasRotaEntrega.Input
            {
                CodigoFilial = codigoFilial,
                Estorno = estorno,
                NumeroNota = numeroNota,
                Serie = serie,
                NumeroCarga = numeroCarga,
                ChaveAcesso = chaveAcesso,
                DataEmissao = dataEmissao is DBNull or null ? null : (DateTime?) dataEmissao
            };
            var resultado = uc.Executar(input, contextoDB);

            var resultadoOperacao = new ResultadoOperacaoFox
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
            };

            // Resultado stays unset on this path, so callers must check Status first.
            if (resultado.Status != StatusOperacao.SUCESSO)
                return resultadoOperacao;

            resultadoOperacao.Resultado = resultado.Resultado.NotasFiscais.Select(p => new CursorNotaFiscal
            {
                NumOrd = p.NumeroOrdem,
                NumNota = p.NumeroNota,
                Serie = p.Serie,
                NumCarga = p.NumeroCarga,
                NumPed = p.NumeroPedido,
                Filial = p.CodigoFilial,
                DtEmis = p.DataEmissao,
                ValorNf = p.ValorNotaFiscal,
                CodClie = p.ClienteOid,
                NomCliente = p.NomeCliente,
                NordVen = p.NumeroOrdemVenda
            }).ConverterListaParaCursorFox();

            return resultadoOperacao;
        }
        catch (Exception excecao)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
        }
    }

    private record CursorNotaFiscal
    {
        public int NumOrd { get; set; }
        public string? NumNota { get; set; }
        public string? Serie { get; set; }
        public int NumCarga { get; set; }
        public int NumPed { get; set; }
        public string? Filial { get; set; }
        public DateTime DtEmis { get; set; }
        public decimal ValorNf { get; set; }
        public int CodClie { get; set; }
        public string? NomCliente { get; set; }
        public int NordVen { get; set; }
    }
}
