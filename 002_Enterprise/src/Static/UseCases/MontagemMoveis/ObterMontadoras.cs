/*
 * Reads the transport records flagged for assembly and returns each one's code and name, sorted by
 * code and wrapped in a success or failure operation result.
 */
namespace Enterprise.UseCases.MontagemMoveis;

using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;

public class ObterMontadoras : IObterMontadoras
{
    public ResultadoOperacao<ObterMontadoras.Output> Executar(EnterpriseDBContext dbContext)
    {
        // Any exception from the query is caught and turned into a failure result instead of
        // reaching the caller.
        try
        {
            return ResultadoOperacao<ObterMontadoras.Output>.Sucesso(_ContinuarAposValidacoes(dbContext));
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<ObterMontadoras.Output>.Obter(ex);
        }
    }

    private static ObterMontadoras.Output _ContinuarAposValidacoes(
        EnterpriseDBContext dbContext)
    {
        // Only rows whose flag equals true are kept, and code and name lose trailing spaces, so
        // "A1  " becomes "A1". The list is sorted by that trimmed code.
        var montadoras = dbContext.Transportadoras
            .Where(p => p.FazMontagem == true)
            .Select(p => new ObterMontadoras.OutputItem()
            {
                Codigo = p.CodigoTran.TrimEnd(),
                Nome = p.Nome.TrimEnd(),
            })
            .OrderBy(p => p.Codigo)
            .ToList();

        return new ObterMontadoras.Output()
        {
            Montadoras = montadoras,
        };
    }
    
    public record Output
    {
        public List<ObterMontadoras.OutputItem> Montadoras { get; set; } = null!;
    }
    
    public record OutputItem
    {
        public string Codigo { get; set; } = null!;

        public string Nome { get; set; } = null!;
    }
}
