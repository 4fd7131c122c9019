/*
 * Checks an AlterarParametro request and hands back the matching DadoAdicional definition through
 * the out parameter. The definition is the first one whose category has the given NomeInterno, or
 * null when the name is blank or nothing matches. The lookup runs before the pipeline so that its
 * rules can use the loaded definition. A filial code, when given, must exist in Filiais, and at
 * least OidItem or CodigoFilial must be set.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Parametro
{
    public partial class AlterarParametro
    {
        /// <summary>
        /// Valida a alteração e localiza a definição do parâmetro (DADOADICIONAL cujo tipo
        /// é a categoria com o nome interno informado).
        /// </summary>
        private ResultadoValidacao<AlterarParametroInput> _ExecutarValidacoes(AlterarParametroInput input, EnterpriseDBContext dbContext, out Models.DadoAdicional dadoAdicional)
        {
            Models.DadoAdicional definicao = string.IsNullOrWhiteSpace(input.NomeInterno)
                ? null
                : dbContext.DadoAdicionais
                    .Include(d => d.Categoria)
                    .Where(d => d.Categoria.NomeInterno == input.NomeInterno)
                    .FirstOrDefault();

            // Assigned before validating, so the caller gets the definition, or null, even when a
            // rule fails.
            dadoAdicional = definicao;

            return new PipelineValidacoes<AlterarParametroInput>(input)
                .Adicionar(_ => !string.IsNullOrWhiteSpace(input.NomeInterno), "É obrigatório informar o nome interno do parâmetro.")
                .Adicionar(_ => definicao != null, _ => $"Parâmetro [{input.NomeInterno}] não encontrado.")
                .Adicionar(_ => input.OidItem > 0 || !string.IsNullOrWhiteSpace(input.CodigoFilial),
                    _ => $"Nenhum item foi informado para o parâmetro [{input.NomeInterno}] (OidItem ou CodigoFilial).")
                .Adicionar(_ => string.IsNullOrWhiteSpace(input.CodigoFilial) || dbContext.Filiais.Any(f => f.CodigoFilial == input.CodigoFilial),
                    _ => $"Filial [{input.CodigoFilial}] não cadastrada.")
                .Executar();
        }
    }
}
