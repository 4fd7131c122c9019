/*
 * Validates the removal of several product/filial pairs by calling the injected single-pair
 * validator once per pair, in input order, and collecting one result per pair. The first pair
 * whose call fails ends the whole operation with that error, dropping the results gathered so far.
 * A null input or null list returns E000A, and exceptions become a failed result.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto;

/// <summary>
/// Valida a exclusão de uma lista de filiais de produtos (pares produto/filial), item a item,
/// com o caso de uso <see cref="IValidarExclusaoFilialProduto"/>.
/// Um par sem registro na ItemFilEst é devolvido como <see cref="ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoSemConfiguracaoFilial"/>.
/// </summary>
public class ValidarExclusaoFilialProdutoLista : IValidarExclusaoFilialProdutoLista
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IValidarExclusaoFilialProduto validarExclusaoFilialProduto)
    {
        try
        {
            var validacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null && p.Itens != null, "Dados de entrada inválidos.")
                .Executar();

            if (!validacao.DadosValidos)
            {
                return ResultadoOperacao<Output>.Falha(new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                });
            }

            var saida = new Output();

            // An empty list succeeds with an empty output. Pairs are passed as given, with no
            // trimming or removal of duplicates, so a repeated pair is checked and reported twice.
            foreach (var item in input.Itens)
            {
                var resultado = validarExclusaoFilialProduto.Executar(new ValidarExclusaoFilialProduto.Input
                {
                    CodigoProduto = item.CodigoProduto,
                    CodigoFilial = item.CodigoFilial
                }, dbContext);

                if (resultado.Status != StatusOperacao.SUCESSO)
                    return ResultadoOperacao<Output>.Falha(resultado.Erro);

                // A missing ItemFilEst row is reported as ProdutoSemConfiguracaoFilial instead of
                // RegistroInexistente; every other result is copied unchanged.
                var resultadoValidacao = resultado.Resultado.ResultadoValidacao == ValidarExclusaoFilialProduto.ResultadoValidacao.RegistroInexistente
                    ? ValidarExclusaoFilialProduto.ResultadoValidacao.ProdutoSemConfiguracaoFilial
                    : resultado.Resultado.ResultadoValidacao;

                // Each output item repeats the input codes so callers can match each result to its
                // pair.
                saida.Itens.Add(new OutputItem
                {
                    CodigoProduto = item.CodigoProduto,
                    CodigoFilial = item.CodigoFilial,
                    ResultadoValidacao = resultadoValidacao
                });
            }

            return ResultadoOperacao<Output>.Sucesso(saida);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <summary>
    /// Dados de entrada: pares produto/filial a validar.
    /// </summary>
    public record Input
    {
        /// <summary>
        /// Defaults to an empty list, so only an explicit null fails validation.
        /// </summary>
        public List<InputItem> Itens { get; set; } = new();
    }

    public record InputItem
    {
        public string CodigoProduto { get; set; } = null!;
        public string CodigoFilial { get; set; } = null!;
    }

    /// <summary>
    /// Dados de saída: resultado da validação de cada par.
    /// </summary>
    public record Output
    {
        /// <summary>
        /// Filled in the same order as Input.Itens.
        /// </summary>
        public List<OutputItem> Itens { get; set; } = new();
    }

    public record OutputItem
    {
        public string CodigoProduto { get; set; } = null!;
        public string CodigoFilial { get; set; } = null!;
        public ValidarExclusaoFilialProduto.ResultadoValidacao ResultadoValidacao { get; set; }
    }
}
