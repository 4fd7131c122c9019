/*
 * Returns the online cost rejection history of one production order, grouped by history text. Each
 * group is reduced to its earliest date, the user of the record first in date order and that
 * user's name, listed newest first. Executar runs validation before any query, and only valid
 * input reaches the database. Invalid input yields a failure carrying error code E000A. Any
 * exception thrown along the way becomes a failure result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio;

// ◦ Descrição:
// ◾ Se existir registro de rejeição de custo online na OrdemProdução informada por parâmetro, então retornar a
// lista com os históricos da rejeição de custo online agrupando pela descrição do histórico, retornando os
// seguintes dados:
// ▪ DataPrimeiraOcorrencia = menor valor de data por histórico;
// ▪ UsuarioOid = Usuário do menor valor de data;
// ▪ Descrição do histórico;
// ▪ Sendo exibido no formato decrescente da DataPrimeiraOcorrencia.
// ◾ Validação
// ▪ NumeroOrdem
// • Ser maior que 7

public class ObterHistoricosRejeicaoCustoMedio : IObterHistoricosRejeicaoCustoMedio
{
    public record Input
    {
        /// <summary>
        /// Must be greater than 7; a value of 7 or less fails validation before the database is
        /// queried.
        /// </summary>
        public int NumeroOrdem { get; set; }
    }

    public record Output
    {
        public List<OutputItem> Historico { get; set; }
    }

    public record OutputItem
    {
        /// <summary>
        /// Smallest Data among the rows sharing this history text; it is nullable because the rows'
        /// dates are aggregated with Min.
        /// </summary>
        public DateTime? Data { get; set; }
        public string Historico { get; set; }
        public int? UsuarioOid { get; set; }
        public string Usuario { get; set; }
    }

    public ResultadoOperacao<Output> Executar(Input input,
                                              EnterpriseDBContext dbContext)
    {
        try
        {
            if (!_ExecutarValidacoes(input,
                                     dbContext,
                                     out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input,
                                                                              dbContext));
        }
        catch (Exception exception)
        {
            // Converts any exception from validation or the query into a failure result, so
            // callers always receive a ResultadoOperacao.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(exception);
        }
    }

    private static bool _ExecutarValidacoes(Input input,
                                            EnterpriseDBContext dbContext,
                                            out ErroSistema erroSistema)
    {
        // Rules are registered as non-null input first, then NumeroOrdem above 7; for example,
        // NumeroOrdem 7 produces a message naming the field and the limit 7.
        var validacoes = new PipelineValidacoes<Input>(input)
                        .Adicionar((p) => p != null,
                                   "Dados de entrada inválidos.")
                        .Adicionar((p) => p.NumeroOrdem > 7,
                                   (p) => $"Campo \"{nameof(p.NumeroOrdem)}\" deve ser maior que {7}.")
                        .Executar();

        if (!validacoes.DadosValidos)
        {
            // The E000A message template is filled by replacing the %mensagem placeholder with the
            // combined validation message.
            erroSistema = new()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A",
                                                            new()
                                                            {
                                                                {
                                                                    "%mensagem",
                                                                    validacoes.Mensagem
                                                                }
                                                            })
            };

            return false;
        }

        // The out parameter must be assigned on every path, so it is set to null when validation
        // passes.
        erroSistema = null;
        return true;
    }

    //
    // Pipeline pós-validação.
    //
    private static Output _ContinuarAposValidacoes(Input input,
                                                   EnterpriseDBContext dbContext)
    {
        // Rows whose history is null, empty or whitespace-only are dropped before grouping. For
        // example, two "X" rows dated day 1 by user A and day 3 by user B give one item with day 1
        // and user A.
        var historico = dbContext.RejeicoesCustoOnline.Where(p => p.NumeroOrdem == input.NumeroOrdem)
                                                      .Where(p => !string.IsNullOrWhiteSpace(p.Historico))
                                                      .GroupBy(p => p.Historico)
                                                      .Select(p => new OutputItem
                                                                   {
                                                                       Data = p.Min(q => q.Data),
                                                                       Historico = p.Key,
                                                                       UsuarioOid = p.OrderBy(q => q.Data).First().UsuarioOid,
                                                                       Usuario = p.OrderBy(q => q.Data).First().Usuario.Nome
                                                                   }).OrderByDescending(p => p.Data)
                                                      .ToList();

        // The list may be empty when the order has no rejection rows with non-blank history.
        return new()
               { Historico = historico };
    }
}
