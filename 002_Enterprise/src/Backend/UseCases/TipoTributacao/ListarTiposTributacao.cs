/*
 * Lists every tax-type row ordered by its Tipo value and maps each to an Id plus a display name
 * built as Tipo-Descricao. Executar wraps the query so that any exception becomes a failed result
 * from ObterResultadoOperacaoParaExcecao instead of propagating to the caller.
 */
using Enterprise.Utils;

namespace Enterprise.UseCases.TipoTributacao;

public class ListarTiposTributacao
{
    public ResultadoOperacao<List<Output>> Executar(DB.EnterpriseDBContext dbContext)
    {
        try
        {
            return _ObterNoBanco(dbContext);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex);
        }
    }

    private ResultadoOperacao<List<Output>> _ObterNoBanco(DB.EnterpriseDBContext dbContext) 
    {
        var tipoTributacaoModels =
            dbContext.TiposTributacao.OrderBy(x => x.Tipo).ToList();

        return new ResultadoOperacao<List<Output>>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado =
                tipoTributacaoModels != null
                    ? tipoTributacaoModels.Select(x => { return _ConverterTipoTributacaoParaOutput(x); }).ToList()
                    : null,
            Erro = null

        };
    }

    private Output _ConverterTipoTributacaoParaOutput(Models.TipoTributacao tipoTributacaoModel)
    {
        return new Output
        {
            Id = tipoTributacaoModel.Id,
            Nome = FormatarTexto.TruncarTexto($"{tipoTributacaoModel.Tipo}-{tipoTributacaoModel.Descricao}", 250)
        };
    }


    public class Output
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
