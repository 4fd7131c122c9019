/*
 * Builds an Entity Framework query over the Obras set from optional filters, can page it, eagerly
 * loads the relationship collections, and converts each entity to an ObraOutput. Executar runs
 * _ObterNoBanco, turns an empty result for a requested IdObra into error E000D, and maps any
 * exception to a failed ResultadoOperacao. _ObterNoBanco catches nothing itself, so its exceptions
 * reach that handler.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Obra.Contratos;
using Enterprise.UseCases.Obra.Conversores;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Obra;

public class BuscarObras
{
    public ResultadoOperacao<BuscarObrasOutput> Executar(BuscarObrasInput filtros, int? pagina, int? tamanhoPagina, EnterpriseDBContext dbContext)
    {
        try
        {
            // An empty list counts as an error only when IdObra was supplied; a general search
            // with no matches returns success with an empty list.
            return _ObterNoBanco(filtros, pagina, tamanhoPagina, dbContext).Pipe(resultadoBusca =>
                ((resultadoBusca.Resultado.Obras?.Count ?? 0) == 0 && filtros.IdObra != null)
                ?
                new ResultadoOperacao<BuscarObrasOutput>()
                {
                    Resultado = null!,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000D",
                        Mensagem =  new ObterMensagemErro().Executar("E000D", new Dictionary<string, string>(){{ "%mensagem", $"Obra {filtros.IdObra} não encontrada" }}),
                    },
                    Status = StatusOperacao.ERRO
                }
                :
                resultadoBusca
            );
        }
        catch (Exception e)
        {
            // Exceptions from the query, the includes or the conversion end up here rather than
            // reaching the caller.
            return ObterResultadoOperacaoParaExcecao<BuscarObrasOutput>.Obter(e);
        }
    }

    /// <summary>
    /// Always reports SUCESSO; only Executar turns an empty result into a not-found error.
    /// </summary>
    public ResultadoOperacao<BuscarObrasOutput> _ObterNoBanco(BuscarObrasInput filtros, int? pagina, int? tamanhoPagina, EnterpriseDBContext dbContext)
    {
        var log = new Log("BuscarObras", null);
        filtros = filtros ?? new BuscarObrasInput();

        var resultadoQuery = dbContext.Obras.Select(o => o);
        // An IdObra that is null or not positive applies no id filter, but rows with Id of 0 or
        // less are still left out.
        resultadoQuery = resultadoQuery.Where(o => (filtros.IdObra ?? 0) > 0 ? o.Id == filtros.IdObra : o.Id > 0);
        // The owner filter applies only above 7. For example, 5 or null is ignored, and all rows
        // with ClienteOid above 7 are kept.
        resultadoQuery = resultadoQuery.Where(o => (filtros.OidClienteProprietario ?? 7) > 7 ? o.ClienteOid == filtros.OidClienteProprietario : o.ClienteOid > 7);
        // Prefix match, so "Ca" matches an Apelido of "Casa".
        resultadoQuery = string.IsNullOrEmpty(filtros.Apelido) ? resultadoQuery : resultadoQuery.Where(x => x.Apelido.StartsWith(filtros.Apelido));
        resultadoQuery = string.IsNullOrEmpty(filtros.CodigoVendedor)
                            ? resultadoQuery
                            : resultadoQuery.Where(x => x.CodigoVendedor == filtros.CodigoVendedor);
        // A null or 0 IdTipoImovel applies no filter.
        resultadoQuery = filtros.IdTipoImovel.GetValueOrDefault() == 0 ? resultadoQuery : resultadoQuery.Where(x => x.TipoImovelId == filtros.IdTipoImovel);
        resultadoQuery = string.IsNullOrEmpty(filtros.StatusCadastro)
                        ? resultadoQuery
                        : resultadoQuery.Where(x => x.StatusCadastro == filtros.StatusCadastro);
        // Only the date part of DataCriacao is compared, so the lower bound is inclusive for the
        // whole day; the paging and final ordering replace this OrderBy.
        resultadoQuery = filtros.DataInicial == null
                            ? resultadoQuery
                            : resultadoQuery
                                .Where(x => x.DataCriacao.Date >= Convert.ToDateTime(filtros.DataInicial))
                                .OrderBy(x => x.DataCriacao);
        // Inclusive on the date, so records made at any time on DataFinal's day are kept.
        resultadoQuery = filtros.DataFinal == null
                            ? resultadoQuery
                            : resultadoQuery
                                .Where(x => x.DataCriacao.Date <= Convert.ToDateTime(filtros.DataFinal))
                                .OrderBy(x => x.DataCriacao);
        // Paging needs both values and counts pages from 1. For example, page 3 of size 20 skips
        // 40 rows and takes 20. Ordering by DataCriacao, then Id, keeps pages stable.
        resultadoQuery = pagina == null || tamanhoPagina == null ? resultadoQuery : resultadoQuery.OrderBy(x => x.DataCriacao).ThenBy(x => x.Id).Skip(tamanhoPagina.Value * (pagina.Value - 1)).Take(tamanhoPagina.Value);
        var resultado = resultadoQuery.Include(x => x.RelacionamentoObrasDestinoImoveis).ThenInclude(x => x.DestinoImovel)
                                        .Include(x => x.RelacionamentoObrasIndicadores).ThenInclude(x => x.ProfissionalIndicador)
                                        .Include(x => x.RelacionamentoObrasLojasCompra).ThenInclude(x => x.LojaCompra)
                                        .Include(x => x.RelacionamentoObrasMotivosPerdaVenda).ThenInclude(x => x.Motivo)
                                        .Include(x => x.RelacionamentoObrasTecnicos).ThenInclude(x => x.Tecnico)
                                        .Include(x => x.RelacionamentoObrasStatus).ThenInclude(x => x.Status)
                                        .Include(x => x.RelacionamentoObrasFases).ThenInclude(x => x.FaseObra).OrderBy(x => x.DataCriacao).ToList();

        return new ResultadoOperacao<BuscarObrasOutput>(){
            Erro = null,
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarObrasOutput(){
                Obras = resultado.Pipe(obras => {
                        // Logs the number of rows loaded, which is the page size at most when
                        // paging is used.
                        log.Tap($"numero de obras encontradas: {obras.Count}", obras);
                        return obras;
                    })
                    .Pipe(obras => obras.Select(o => ConversorObraOutput.ConverterObjetoObraEmObraOutput(o, dbContext)).ToList())
            }
        };
    }

}

/// <summary>
/// A null or empty field applies no filter, except that IdObra and OidClienteProprietario still
/// keep their threshold conditions.
/// </summary>
public record BuscarObrasInput{
    public int? IdObra { get; set; }
    public int? OidClienteProprietario { get; set; }
    public string? Apelido { get; set; }
    public string? CodigoVendedor { get; set; }
    public int? IdTipoImovel { get; set; }
    public int? IdFaseObra { get; set; }
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }
    public string? StatusCadastro { get; set; }
    public int? UsuarioOid { get; set; }
}

public record BuscarObrasOutput
{
    /// <summary>
    /// Set to null only through Executar's error result; a successful search sets it, even when the
    /// list is empty.
    /// </summary>
    public IList<ObraOutput>? Obras { get; set; }
}
