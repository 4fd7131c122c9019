/*
 * Lists the payment methods flagged for use in purchasing, as id and trimmed-name pairs. Executar
 * wraps the query in a ResultadoOperacao with SUCESSO status, and an exception thrown while
 * querying becomes an error result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Oids;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.ColetaPrecos;


public class ObterFormaDePagamento
{
    public ResultadoOperacao<List<ObterFormaDePagamentoOutput>> Executar(
        EnterpriseDBContext dbContext)
    {
        try
        {
            return new ResultadoOperacao<List<ObterFormaDePagamentoOutput>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _ObterFormaDePagamento(dbContext),
                Erro = null
            };
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<List<ObterFormaDePagamentoOutput>>.Obter(ex);
        }
    }


		public List<ObterFormaDePagamentoOutput> _ObterFormaDePagamento (
        EnterpriseDBContext dbContext)
    {
        var query = dbContext.FormasDePagar
            .Select(x => x)
            .Include(x => x.Aditivos)
        ;
       
        // A method qualifies only if one of its Aditivos entries is the UTILIZADO_NA_COMPRA field
        // with text "S", it is not marked excluded, and its Oid is not 7.
        var formaDePagamento = query
            .Where(x => x.Aditivos.Any(y => y.DadoAdicionalOid == Oid.DadoAdicional.FormaDePagar.UTILIZADO_NA_COMPRA
               && y.ValorTexto == "S") && x.Oid!=7 && x.Excluido==false)
            .Select(x => new ObterFormaDePagamentoOutput
            {
                Oid = x.Oid,
                Nome = x.Nome.Trim(),
            })
            .ToList();

        return formaDePagamento;
    }

    
}





public record ObterFormaDePagamentoOutput
{
    public int Oid { get; set; }
    public required string Nome { get; set; }
}
