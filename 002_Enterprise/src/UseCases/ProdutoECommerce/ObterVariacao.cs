/*
 * Looks up one SKU of an e-commerce product, either by its Id or by reference plus platform, and
 * converts it into the complete variation output. Executar swaps a null input for an empty one and
 * runs the checks in _ExecutarValidacoes, including a database check that the product exists. Only
 * then does it run the query. A validation failure becomes E000A, a SKU that isn't found becomes a
 * validation error, and exceptions become a failed result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.UseCases.ProdutoECommerce.Conversores;
using Enterprise.Validacoes;
using Enterprise.Utils;

namespace Enterprise.UseCases.ProdutoECommerce;

/// <summary>
/// Obtém uma variação (SKU) de um produto do e-commerce, pelo Id da variação ou pela referência
/// (GET ProdutosECommerce/{id}/variacao/{idVariacao} e .../variacao/porReferencia/{referencia}).
/// </summary>
public class ObterVariacao
{
    public ResultadoOperacao<ObterVariacaoOutput> Executar(ObterVariacaoInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            filtros ??= new ObterVariacaoInput();

            var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

            return resultadoValidacao.DadosValidos
                ? _ContinuarAposValidacoes(filtros, dbContext)
                : new ResultadoOperacao<ObterVariacaoOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A",
                            new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<ObterVariacaoOutput>.Obter(excecao);
        }
    }

    public ResultadoValidacao<ObterVariacaoInput> _ExecutarValidacoes(ObterVariacaoInput filtros, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<ObterVariacaoInput>(filtros)
            .Adicionar(_ => filtros.IdProdutoECommerce > 0, _ => "É obrigatório informar o Id do ProdutoECommerce (valor maior que 0).")
            .Adicionar(_ => filtros.Id.GetValueOrDefault() > 0 || !string.IsNullOrWhiteSpace(filtros.Referencia), _ => "É obrigatório informar o Id da variação ou a Referência.")
            .Adicionar(_ => filtros.Id.GetValueOrDefault() > 0 || filtros.OidPlataforma.GetValueOrDefault() > 7, _ => "É obrigatório informar o OidPlataforma para buscar a variação pela Referência.")
            .Adicionar(_ => dbContext.ProdutosECommerce.Any(x => x.Id == filtros.IdProdutoECommerce), _ => $"ProdutoECommerce não encontrado para o Id [{filtros.IdProdutoECommerce}].")
            .Executar();
    }

    private ResultadoOperacao<ObterVariacaoOutput> _ContinuarAposValidacoes(ObterVariacaoInput filtros, EnterpriseDBContext dbContext)
    {
        // The includes load the SKU together with its product, that product's two variation
        // characteristics and the platform, ready for the conversion.
        var query = dbContext.SkusProdutosECommerce
            .Include(x => x.ProdutoECommerce).ThenInclude(x => x.CaracteristicaVariacaoUm)
            .Include(x => x.ProdutoECommerce).ThenInclude(x => x.CaracteristicaVariacaoDois)
            .Include(x => x.PlataformaECommerce)
            .Where(x => x.ProdutoECommerceId == filtros.IdProdutoECommerce);

        // A positive Id takes precedence even when a Referencia is also sent; otherwise the
        // trimmed reference and the platform oid must both match.
        query = filtros.Id.GetValueOrDefault() > 0
            ? query.Where(x => x.Id == filtros.Id)
            : query.Where(x => x.Referencia == filtros.Referencia.Trim() && x.PlataformaECommerceOid == filtros.OidPlataforma);

        SkuProdutoECommerce? sku = query.FirstOrDefault();

        if (sku == null)
        {
            // The message names the key actually used for the search, and it shows the reference
            // as received, untrimmed.
            string chave = filtros.Id.GetValueOrDefault() > 0 ? $"Id [{filtros.Id}]" : $"Referência [{filtros.Referencia}]";
            return ResultadoOperacao<ObterVariacaoOutput>.ErroValidacao($"Variação não encontrada para o {chave} no ProdutoECommerce [{filtros.IdProdutoECommerce}].");
        }

        VariacaoProdutoECommerceCompletoOutput variacao = new ConversorSkuProdutoECommerceOutput().Converter(sku);
        // Set after the conversion, so this value replaces whatever the converter put in
        // DataHoraConsulta.
        variacao.DataHoraConsulta = new ObterDataHoraBD().Executar(dbContext);
        // The SKU's own EAN wins when filled; otherwise the converted EAN is kept, and a null
        // becomes an empty string.
        variacao.Ean = !string.IsNullOrWhiteSpace(sku.CodigoEan) ? sku.CodigoEan : variacao.Ean ?? string.Empty;

        return new ResultadoOperacao<ObterVariacaoOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new ObterVariacaoOutput { Variacao = variacao }
        };
    }
}

/// <summary>
/// Saída de ObterVariacao.
/// </summary>
public record ObterVariacaoOutput
{
    public VariacaoProdutoECommerceCompletoOutput? Variacao { get; set; }
}
