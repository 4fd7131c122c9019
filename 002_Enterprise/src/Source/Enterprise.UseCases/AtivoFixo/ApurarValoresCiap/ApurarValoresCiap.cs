/*
 * Computes each requested branch's total output value and taxed output value for one month from
 * invoice data, then stores them in monthly ICMS credit control records. Executar validates the
 * input, opens a transaction on the given context, runs the computation, and then commits or rolls
 * back depending on the result status. Any exception also triggers a rollback and is turned into a
 * failure result. The computation gets a query from an injected service and groups it by branch.
 * It then left-joins the requested branches so that every branch gets totals, and inserts or
 * updates one record per branch before a single SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AtivoFixo;

public class ApurarValoresCiap : IApurarValoresCiap
{
    public record Input
    {
        public int UsuarioOid { get; set; }
        public List<string>? CodigosFiliais { get; set; } = null;
        public int Mes { get; set; }
        public int Ano { get; set; }
    }
    
    public record Output
    {
        public bool Apurou { get; set; }
    }

    public ResultadoOperacao<Output> Executar(Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap,
        IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            // Validation runs before BeginTransaction, so invalid input returns a failure without
            // starting a transaction.
            if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }
            
            transactionContext.BeginTransaction(dbContext);

            var resultado = _ContinuarAposValidacoes(input, 
                dbContext,
                obterQueryNotasFiscaisApuracaoCiap,
                obterDataHoraBD);

            // Only ERRO rolls back. Any other status commits the changes written by SaveChanges
            // inside the computation.
            if (resultado.Status == StatusOperacao.ERRO)
            {
                transactionContext.Rollback();
            }
            else
            {
                transactionContext.Commit();
            }

            return resultado;
        }
        catch (Exception ex)
        {
            // ObterResultadoOperacaoParaExcecao turns the exception into a failure result, so
            // Executar returns a result here instead of rethrowing.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // UsuarioOid is accepted only when it is 1 or greater than 7, so 0 and 2 through 7 fail.
        // The year must be positive and have four digits: 2024 passes and 999 fails. The month
        // must be 1 to 12.
        var resultado = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(p => p.CodigosFiliais != null && p.CodigosFiliais.Count > 0, "Informe ao menos uma filial.")
            .Adicionar(p => p.Ano > 0, "Informe o ano.")
            .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
            .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
            .Executar();

        if (!resultado.DadosValidos)
        {
            // The pipeline's message is placed into the E000A template under the %mensagem key.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        { "%mensagem", resultado.Mensagem }
                    }
                )
            };
            return false;
        }

        erroSistema = null;
        return true;
    }
    
    private static ResultadoOperacao<Output> _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap,
        IObterDataHoraBD obterDataHoraBD)
    {
        var inputObterQuery = new ObterQueryNotasFiscaisApuracaoCiap.Input
        {
            Mes = input.Mes,
            Ano = input.Ano, 
            CodigosFiliais = input.CodigosFiliais
        };
        var resultadoObterQuery = obterQueryNotasFiscaisApuracaoCiap.Executar(
            inputObterQuery,
            dbContext);
        
        if (resultadoObterQuery.Status == StatusOperacao.ERRO)
        {
            return ResultadoOperacao<Output>.Falha(resultadoObterQuery.Erro!);
        }
       
        var query = resultadoObterQuery.Resultado!;
        
        // The grouping and sums run when ToList executes. Each row's taxed amount is the sum of
        // the five BaseCalculoIcms fields of its CFO line, while the total output sums
        // ValorContabil per branch.
        var totais = query
            .GroupBy(p => p.NotaFiscalSaida.CodigoFilial)
            .Select(p => new
            {
                p.Key,
                totalSaidas = p.Sum(q => q.NotaFiscalSaida.ValorContabil),
                totalSaidasTributadas = p.Sum(q =>
                    q.NotaFiscalSaidaCfo.BaseCalculoIcms1 +
                    q.NotaFiscalSaidaCfo.BaseCalculoIcms2 +
                    q.NotaFiscalSaidaCfo.BaseCalculoIcms3 +
                    q.NotaFiscalSaidaCfo.BaseCalculoIcms4 +
                    q.NotaFiscalSaidaCfo.BaseCalculoIcms5)
            })
            .Select(p => new 
            { 
                CodigoFilial = p.Key,
                ValorTotalSaidas = p.totalSaidas,
                ValorTotalSaidasTributadas = p.totalSaidasTributadas
            })
            .ToList();

        // This is a left join from the requested branch codes to the computed totals. A branch
        // with no grouped rows still appears, with both totals set to 0. For example, if branches
        // A and B are requested and only A has invoices, B gets 0 and 0.
        var totaisOriginal = (from filial in input.CodigosFiliais!
            join grupo in totais on filial equals grupo.CodigoFilial into grp
            from total in grp.DefaultIfEmpty()
            select new { CodigoFilial = filial, Totalizador = total } into p
            select new
            {
                CodigoFilial = p.CodigoFilial,
                ValorTotalSaidas = p.Totalizador?.ValorTotalSaidas ?? 0,
                ValorTotalSaidasTributadas = p.Totalizador?.ValorTotalSaidasTributadas ?? 0
            }).ToList();
        
        // The database time is read once, so every record written in this run gets the same
        // DataHoraProcessamento.
        var dataHoraBD = obterDataHoraBD.Executar(dbContext);
        
        foreach (var total in totaisOriginal)
        {
            // Obter existente
            var controleCreditoIcms = dbContext.ControleCreditoIcmsAtivoPermanente
                .Where(p => p.MesAnoCalculo!.Value.Year == input.Ano)
                .Where(p => p.MesAnoCalculo!.Value.Month == input.Mes)
                .FirstOrDefault(p => p.CodigoFilial == total.CodigoFilial);

            if (controleCreditoIcms == null)
            {
                controleCreditoIcms = new ControleCreditoIcmsAtivoPermanente();
                dbContext.ControleCreditoIcmsAtivoPermanente.Add(controleCreditoIcms);
            }

            controleCreditoIcms.CodigoFilial = total.CodigoFilial;
            // The month is always stored as its first day, which matches how the lookup filters by
            // year and month only.
            controleCreditoIcms.MesAnoCalculo = new DateTime(input.Ano, input.Mes, 1);
            controleCreditoIcms.ValorTotalSaidas = total.ValorTotalSaidas;
            controleCreditoIcms.ValorTotalSaidasTributadas = total.ValorTotalSaidasTributadas;
            // Each run resets Processado to false and marks the record as created automatically,
            // even if it was previously processed.
            controleCreditoIcms.Processado = false;
            controleCreditoIcms.FlagCriacao = CreditoIcmsAtivoPermanenteFlagCriacao.Automatico;
            controleCreditoIcms.DataHoraProcessamento = dataHoraBD;
            controleCreditoIcms.UsuarioOid = input.UsuarioOid;
        }
        
        // One SaveChanges writes all inserts and updates inside the transaction opened by
        // Executar.
        dbContext.SaveChanges();

        return ResultadoOperacao<Output>.Sucesso(new Output { Apurou = true });
    }
}
