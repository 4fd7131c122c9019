/*
 * Returns a client's cashback balance as JSON. It lists the client's cashback controls, filtered
 * by the balance and expired-validity flags, and sums their Saldo values.
 */
using Enterprise.DB;
using Enterprise.UseCases.Cashback;
using Enterprise.Utils;
using Newtonsoft.Json;

namespace Enterprise.Fox.UseCases.Cashback;

public class ObterSaldoCashbackCliente
{
    public string Executar(int oidCliente, bool temSaldo, bool validadeVencida)
    {
        try
        {
            decimal saldo = default;
            // Page 1 with a page size of int.MaxValue asks for every matching control in a single
            // page, so the sum covers them all.
            var input = new ListarCashbackInput
                        {
                            OidCliente = oidCliente,
                            TemSaldo = temSaldo,
                            ValidadeVencida = validadeVencida,
                            NumeroPagina = 1,
                            TamanhoPagina = int.MaxValue
                        };
            
            using var enterpriseDBContext = new ObterDBContext().Obter();
            var resultado = new ListarCashback().Executar(input, enterpriseDBContext);

            // If the listing fails, the balance stays 0 and the use case's status and error are
            // returned. For example, controls with Saldo 10.50 and 4.25 give 14.75.
            if (resultado.Status == StatusOperacao.SUCESSO)
               foreach (var controle in resultado.Resultado.ControleCashback.Entities)
                   saldo += controle.Saldo;

            return new ResultadoOperacao<decimal>
                   {
                       Erro = resultado.Erro,
                       Resultado = saldo,
                       Status = resultado.Status
                   }
                   .Pipe(JsonConvert.SerializeObject);
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<string>.Obter(e).Pipe(JsonConvert.SerializeObject);
        }
    }
}
