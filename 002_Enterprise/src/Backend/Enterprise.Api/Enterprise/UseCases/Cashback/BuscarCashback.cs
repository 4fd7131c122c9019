/*
 * Returns a client's cashback control record after checking that the client exists in Pessoas and
 * has a row in ControleCashbacks. Executar runs the validation pipeline and, only when it passes,
 * reads the record; a failed check becomes error E000A with the pipeline's message. Nothing is
 * written and no transaction is opened. Any exception is converted into an operation result
 * instead of being thrown.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Cashback;

public class BusacarCashback
{
    public ResultadoOperacao<BusacarCashbackOutput> Executar(int oidCliente,           
                             EnterpriseDBContext dbContext)
    {
        try
        {
            var validacoes = this._ExecutarValidacoes(oidCliente, dbContext);

            var retorno = (validacoes.DadosValidos)
            ? this._ContinuarAposValidacoes(oidCliente, dbContext)
            : new ResultadoOperacao<BusacarCashbackOutput>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                }
            };

            return retorno;
        }
        catch (System.Exception ex)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<BusacarCashbackOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<int> _ExecutarValidacoes(int oidCliente, EnterpriseDBContext dbContext)
    {

        // Both checks query the database directly. A client that exists but has no cashback row
        // fails the second rule.
        return new PipelineValidacoes<int>(oidCliente)
                .Adicionar(_ => dbContext.Pessoas.Any(i => i.Oid == oidCliente),
                            $"Cliente [{oidCliente}] não cadastrado.")
                .Adicionar(_ => dbContext.ControleCashbacks.Any(i => i.OidCliente == oidCliente),
                            $"Cliente [{oidCliente}] não possui cashback.")                
                .Executar();

    }

    public ResultadoOperacao<BusacarCashbackOutput> _ContinuarAposValidacoes(int oidCliente,                                                                 
                                                                                   EnterpriseDBContext dbContext)
    {
        // FirstOrDefault returns one matching row. Validation has already required at least one,
        // so the result is not expected to be null unless the row is removed between the check and
        // this read.
        var controleCashback = dbContext.ControleCashbacks.Where(i => i.OidCliente == oidCliente).FirstOrDefault();                
        
        return new ResultadoOperacao<BusacarCashbackOutput>
        {
            Resultado = new BusacarCashbackOutput { ControleCashback = controleCashback },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}

public record BusacarCashbackOutput
{     
    public ControleCashback ControleCashback { get; set; }
}
