/*
 * Validates a request naming an invoice by order number and type ("E" entry or "S" exit), plus a
 * rejection status and a reason code, then lists that invoice's items that have a matching
 * average-cost rejection record. Executar runs the validation pipeline first and queries items
 * only after it passes. A validation failure becomes an E000A error carrying the pipeline's
 * message, and any exception becomes a failure result. Items come from the entry or exit item
 * table according to the type, sorted by item.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio;

public class ObterItensNotaFiscalComRejeicaoCustoMedio : IObterItensNotaFiscalComRejeicaoCustoMedio
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // Validation must succeed before _ContinuarAposValidacoes runs, because that method
            // assumes the type is "E" or "S" and that the order exists. When this returns false,
            // erroSistema is set, which is why the null-forgiving operator is used.
            if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception ex)
        {
            // Exceptions from the queries or validations are turned into a result instead of
            // propagating, so callers always receive a ResultadoOperacao.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <returns>False se a validação falhar, e devolve o erro de sistema correspondente no parâmetro "erroSistema".</returns>
    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
    {
        // The null check comes first because every later rule dereferences p. The order number
        // must be strictly greater than 7, so 7 itself fails. The existence rule picks its table
        // by type: type "S" with order 10 is looked up only in NotasFiscaisSaidas.
        var resultadoValidacoes = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(
                p => p.NumeroOrdem > 7,
                p => $"Campo \"{nameof(p.NumeroOrdem)}\" deve ser maior que {7}.")
            .Adicionar(
                p => p.TipoNotaFiscal is "E" or "S",
                p => $"Campo \"TipoNotaFiscal\" deve ser \"E\" ou \"S\".")
            .Adicionar(
                p => p.TipoNotaFiscal == "E" ?
                    dbContext.NotasFiscaisEntradas
                        .Any(q => q.NumeroOrdem == p.NumeroOrdem) :
                    dbContext.NotasFiscaisSaidas
                        .Any(q => q.NumeroOrdem == p.NumeroOrdem),
                p => $"Numero de Ordem [{p.NumeroOrdem}] não existe.")
            .Adicionar(
                // https://learn.microsoft.com/en-us/dotnet/standard/design-guidelines/enum
                p => Enum.IsDefined(p.Situacao),
                p => $"Campo \"{nameof(p.Situacao)}\" com valor inválido.")
            .Adicionar(
                p => dbContext.MotivosRejeicaoCustoMedio.Any(q => q.Id == (int)p.CodigoMotivo),
                p => $"Código do motivo de ID [{p.CodigoMotivo}] inexistente.")
            .Executar();

        if (!resultadoValidacoes.DadosValidos)
        {
            // The pipeline's message is passed as the %mensagem parameter, so it is embedded in
            // the E000A error text.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    codigoErro: "E000A",
                    parametros: new Dictionary<string, string>
                    {
                        { "%mensagem", resultadoValidacoes.Mensagem! }
                    })
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// O pré-requisito para chegar nesse método é que as validações devem ter ocorrido antes e
    /// todas elas devem ter sido bem-sucedidas.
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // This query is not executed here. It is composed into the item queries below as a
        // Contains subquery, and it yields the distinct item codes for this order with the
        // requested status and reason. The stored status is compared as a nullable int, so rows
        // with no status never match.
        var rejeicao = dbContext.RejeicoesCustoOnline
            .Where(p => p.NumeroOrdem == input.NumeroOrdem)
            .Where(p => (int?)p.Situacao == (int)input.Situacao && p.CodigoMotivo == (int)input.CodigoMotivo)
            .Select(p => p.Item)
            .Distinct();

        List<OutputItem> itens;

        // Any other value can only be "S" here, because validation has already run.
        if (input.TipoNotaFiscal == "E")
        {
            // For entry items, the cost values come from the item's Complemento. A null
            // CustoMedioAtualizado is reported as false.
            itens = dbContext.ItensNotasFiscaisEntradas
                .Where(p => p.NumeroOrdem == input.NumeroOrdem)
                .Where(p => rejeicao.Contains(p.Item))
                .Select(p => new OutputItem
                {
                    Item = p.Item,
                    CodigoProduto = p.CodigoProduto,
                    Descricao = p.Produto.Complemento.DescricaoLonga,
                    Quantidade = p.Quantidade,
                    Unidade = p.Unidade,
                    Preco = p.Preco,
                    Cst = p.Cst,
                    CustoMedioAtualizado = p.CustoMedioAtualizado ?? false,
                    ValorCustoMedioAtualizado = p.Complemento.ValorCustoMedioAtualizado,
                    ValorICMSCustoMedioAtualizado = p.Complemento.ValorICMSCustoMedioAtualizado
                })
                .OrderBy(p => p.Item)
                .ToList();
        }
        else
        {
            // Exit items read ValorCustoMedio and ValorICMSCustoMedio directly but fill the same
            // output fields, so both invoice types return one shape.
            itens = dbContext.ItensNotasFiscaisSaidas
                .Where(p => p.NumeroOrdem == input.NumeroOrdem)
                .Where(p => rejeicao.Contains(p.Item))
                .Select(p => new OutputItem
                {
                    Item = p.Item,
                    CodigoProduto = p.CodigoProduto,
                    Descricao = p.Produto.Complemento.DescricaoLonga,
                    Quantidade = p.Quantidade,
                    Unidade = p.Unidade,
                    Preco = p.Preco,
                    Cst = p.Cst,
                    CustoMedioAtualizado = p.CustoMedioAtualizado ?? false,
                    ValorCustoMedioAtualizado = p.ValorCustoMedio,
                    ValorICMSCustoMedioAtualizado = p.ValorICMSCustoMedio
                })
                .OrderBy(p => p.Item)
                .ToList();
        }

        // When no item has a matching rejection, the list is empty and the operation still
        // succeeds.
        var output = new Output
        {
            Itens = itens
        };

        return output;
    }

    public record Input
    {
        public int NumeroOrdem { get; set; }
        /// <summary>
        /// "E" ou "S".
        /// </summary>
        public string TipoNotaFiscal { get; set; } = null!;
        public SituacaoRejeicaoCustoOnline Situacao { get; set; }
        /// <summary>
        /// Cast to int and compared against the reason ids in MotivosRejeicaoCustoMedio, both in
        /// validation and in the rejection filter.
        /// </summary>
        public CodigoMotivoRejeicaoCustoMedio CodigoMotivo { get; set; }
    }

    public record Output
    {
        public List<OutputItem> Itens { get; set; } = null!;
    }

    public record OutputItem
    {
        public string Item { get; set; } = null!;
        public string CodigoProduto { get; set; } = null!;
        public string Descricao { get; set; } = null!;
        public decimal Quantidade { get; set; }
        public string Unidade { get; set; } = null!;
        public decimal Preco { get; set; }
        public string Cst { get; set; } = null!;
        public bool CustoMedioAtualizado { get; set; }
        /// <summary>
        /// Null when no cost value is stored for the item.
        /// </summary>
        public decimal? ValorCustoMedioAtualizado { get; set; }
        public decimal? ValorICMSCustoMedioAtualizado { get; set; }
    }
}
