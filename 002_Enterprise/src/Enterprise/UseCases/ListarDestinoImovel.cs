/*
 * Lists property destinations from the database, with optional filters for id, part of the name
 * and the inactive flag, ordered by name. Executar replaces a null filter object with an empty
 * one, so no filter applies and every record is returned. Any exception is turned into an error
 * result.
 */
using Enterprise.DB;
using Enterprise.Utils;
namespace Enterprise.UseCases.DestinoImovel;

/// <summary>
/// Lista os destinos de imóvel cadastrados (POST api/DestinosImovel/listar),
/// filtrando opcionalmente por parte do nome e pela situação (ativo/inativo), em ordem de nome.
/// </summary>
public class ListarDestinoImovel
{
    public ResultadoOperacao<ListarDestinoImovelOutput> Executar(ListarDestinoImovelInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            filtros = filtros ?? new ListarDestinoImovelInput();

            return new ResultadoOperacao<ListarDestinoImovelOutput>()
            {
                Resultado = new ListarDestinoImovelOutput()
                {
                    DestinosImoveis = _ObterNoBanco(filtros, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        catch (Exception except)
        {
            return ObterResultadoOperacaoParaExcecao<ListarDestinoImovelOutput>.Obter(except);
        }
    }

    /// <summary>
    /// Each filter applies only when it is set. Nome uses Contains, so it matches any part of the
    /// name, and case handling is left to the database. The query does not call AsNoTracking, so
    /// the context tracks the returned entities.
    /// </summary>
    public List<Models.DestinoImovel> _ObterNoBanco(ListarDestinoImovelInput filtros, EnterpriseDBContext dbContext)
    {
        var consulta = dbContext.DestinoImoveis.AsQueryable();

        if (filtros.Id != null)
        {
            consulta = consulta.Where(d => d.Id == filtros.Id);
        }
        if (!string.IsNullOrWhiteSpace(filtros.Nome))
        {
            consulta = consulta.Where(d => d.Nome.Contains(filtros.Nome));
        }
        if (filtros.Inativo != null)
        {
            // Inativo true lists only inactive destinations and false only active ones; null lists
            // both.
            consulta = consulta.Where(d => d.Inativo == filtros.Inativo.Value);
        }

        return consulta.OrderBy(d => d.Nome).ToList();
    }
}

public record ListarDestinoImovelInput
{
    public int? Id { get; set; }
    public string? Nome { get; set; }
    public bool? Inativo { get; set; }
}

public record ListarDestinoImovelOutput
{
    public List<Models.DestinoImovel> DestinosImoveis { get; set; }
}
