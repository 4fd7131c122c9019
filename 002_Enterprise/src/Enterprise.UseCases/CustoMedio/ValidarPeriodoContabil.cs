/*
 * Decides whether a date falls within the period of the chart of accounts with the latest
 * PeriodoInicial among those linked to a branch or to that branch's company. Executar validates
 * the input first and returns a failure with code E000A when validation fails. Only valid input
 * reaches the database query, and any exception is turned into a failure result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CustoMedio;

public class ValidarPeriodoContabil : IValidarPeriodoContabil
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // The query runs only when validation passes; erroSistema is set whenever this returns
            // false.
            if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
    {
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => p.FilialOid > 7, p => $"Campo \"{nameof(Input.FilialOid)}\" deve ser maior que {7}.")
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's message is inserted into the E000A text through the %mensagem
            // placeholder.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A", 
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    { "%mensagem", resultadoValidacao.Mensagem! },
                })
            };

            return false;
        }

        erroSistema = null;

        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // Keeps plans, other than Oid 7, that have a TpoContabiliza row whose FilialOid is the
        // input branch or that branch's EmpresaOid; the newest PeriodoInicial comes first.
        IOrderedQueryable<PlanoDeContas> listagem = dbContext.PlanosDeContas
            .Where(p => p.Oid != 7)
            .Where(p => dbContext.TpoContabiliza
                .Where(q => q.FilialOid == input.FilialOid || q.FilialOid == dbContext.Filiais.First(r => r.Oid == input.FilialOid).EmpresaOid)
                .Where(q => q.PlanoDeContasOid == p.Oid)
                .Any())
            .OrderByDescending(p => p.PeriodoInicial);

        var consulta = listagem.Select(p => new { p.Oid, Inicio = p.PeriodoInicial, Fim = p.PeriodoFinal }).FirstOrDefault();
        
        // With no matching plan, the date is treated as inside the period.
        var dentroPeriodoContabil = true;

        if (consulta != null)
        {
            // Both bounds are inclusive, so a Data exactly equal to Inicio or Fim counts as
            // inside.
            dentroPeriodoContabil = input.Data >= consulta.Inicio && input.Data <= consulta.Fim;
        }

        return new Output
        {
            DentroPeriodoContabil = dentroPeriodoContabil
        };
    }

    public record Input
    {
        public int FilialOid { get; set; }

        public DateTime Data { get; set; }
    }

    public record Output
    {
        public bool DentroPeriodoContabil { get; set; }
    }
}
