/*
 * Builds, without saving, the list of "sale without available quantity" settings per product and
 * filial. The list holds the settings already found for the products plus a blank entry for each
 * considered filial that a product lacks. The existing settings come from the injected search use
 * case. The database is then asked which of the requested filiais stock any of the products in
 * ItensFiliaisEstoque, which splits the filiais into considered and not considered. Invalid input
 * returns E000A, a failed search returns its own error, and exceptions become a failed result.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto;

/// <summary>
/// Monta a inclusão da configuração "venda sem quantidade disponível" por filial para uma lista de produtos:
/// devolve as configurações já existentes dos produtos mais um item novo (sem valor definido) para cada filial
/// informada que o produto ainda não tem configurada. A gravação é feita por SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel.
/// Filiais informadas em que nenhum dos produtos está cadastrado (ItemFilEst) não são consideradas e voltam em FiliaisNaoConsideradas.
/// </summary>
public class IncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel : IIncluirConfiguracaoFilialProdutoSemQuantidadeDisponivel
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IBuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial buscarConfiguracaoProdutoSemQuantidadeDisponivelFilial)
    {
        try
        {
            var validacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.CodigosProdutos != null && p.CodigosProdutos.Count > 0, "Informe ao menos um produto.")
                .Adicionar(p => p.CodigosFiliais != null && p.CodigosFiliais.Count > 0, "Informe ao menos uma filial.")
                .Executar();

            if (!validacao.DadosValidos)
            {
                return ResultadoOperacao<Output>.Falha(new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                });
            }

            var busca = buscarConfiguracaoProdutoSemQuantidadeDisponivelFilial.Executar(new BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial.Input
            {
                CodigosProdutos = input.CodigosProdutos
            }, dbContext);

            if (busca.Status != StatusOperacao.SUCESSO)
                return ResultadoOperacao<Output>.Falha(busca.Erro);

            // Blank codes are dropped and the rest are trimmed and de-duplicated, so " 01" and
            // "01" count as one filial.
            var codigosFiliais = input.CodigosFiliais.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => f.Trim()).Distinct().ToList();

            // Filiais em que algum dos produtos está cadastrado
            var filiaisComProdutos = dbContext.ItensFiliaisEstoque
                .Where(i => input.CodigosProdutos.Contains(i.CodigoProduto) && codigosFiliais.Contains(i.CodigoFilial))
                .Select(i => i.CodigoFilial)
                .Distinct()
                .ToList()
                .Select(f => f.Trim())
                .ToHashSet();

            // Database codes were trimmed after ToList so they compare with the trimmed input. A
            // filial is considered when at least one of the products is stocked there, even if the
            // others aren't.
            var filiaisNaoConsideradas = codigosFiliais.Where(f => !filiaisComProdutos.Contains(f)).ToList();
            var filiaisConsideradas = codigosFiliais.Where(f => filiaisComProdutos.Contains(f)).ToList();

            // Names are fetched only for the filiais reported back as not considered.
            var nomesFiliais = dbContext.Filiais
                .Where(f => filiaisNaoConsideradas.Contains(f.CodigoFilial))
                .Select(f => new { f.CodigoFilial, f.Nome })
                .ToList();

            var itens = new List<BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial.OutputItem>();

            // Only products that appear in the search result are grouped; a product the search
            // returned nothing for gets no entries.
            foreach (var produto in busca.Resultado.Itens.GroupBy(i => i.CodigoProduto))
            {
                var existentes = produto.Where(i => !string.IsNullOrWhiteSpace(i.CodigoFilial)).ToList();
                itens.AddRange(existentes);

                // The first item of the group is the template for new entries. Each new entry
                // copies its product data and clears the Id, the filial and the setting value.
                var modelo = produto.First();
                // Example: product P is already set for filial 01, and the considered filiais are
                // 01 and 02. The existing 01 entry is kept and one new entry for 02 is added.
                // Every product without a setting for a considered filial gets a new entry,
                // including a product not stocked there.
                foreach (var filial in filiaisConsideradas.Where(f => !existentes.Any(e => e.CodigoFilial.Trim() == f)))
                {
                    itens.Add(modelo with
                    {
                        IdProdutoSemDisponibilidade = null,
                        CodigoFilial = filial,
                        VendaSemQuantidadeDisponivelFilial = null
                    });
                }
            }

            // Sorted by product and then by filial, so each product's existing and new entries
            // appear together. A not-considered filial whose code isn't in Filiais gets a null
            // name.
            return ResultadoOperacao<Output>.Sucesso(new Output
            {
                Itens = itens.OrderBy(i => i.CodigoProduto).ThenBy(i => i.CodigoFilial).ToList(),
                FiliaisNaoConsideradas = filiaisNaoConsideradas.Select(f => new FilialNaoConsiderada
                {
                    CodigoFilial = f,
                    Nome = nomesFiliais.FirstOrDefault(n => n.CodigoFilial.Trim() == f)?.Nome?.Trim()
                }).ToList()
            });
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    public record Input
    {
        public List<string> CodigosProdutos { get; set; } = new();
        public List<string> CodigosFiliais { get; set; } = new();
    }

    public record Output
    {
        public List<BuscarConfiguracaoProdutoSemQuantidadeDisponivelFilial.OutputItem> Itens { get; set; } = new();
        public List<FilialNaoConsiderada> FiliaisNaoConsideradas { get; set; } = new();
    }

    public record FilialNaoConsiderada
    {
        public string CodigoFilial { get; set; } = null!;
        public string? Nome { get; set; }
    }
}
