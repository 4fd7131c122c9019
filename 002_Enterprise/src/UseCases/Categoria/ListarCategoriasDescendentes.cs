/*
 * Lists non-deleted categories below one or more given parent categories. It returns either direct
 * children only or, when the flag is false, every descendant recorded in Descendencias as well.
 * Input is checked first: invalid input gives an E000A failure with a formatted message, and any
 * exception becomes a failure result. The query is built as IQueryable and runs once at ToList,
 * sorted by trimmed name and then Oid.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Categoria;

public record ListarCategoriasDescendentesInput
{
    /// <summary>Categorias de onde partir (ex.: 2481 tipos de cobrança, 10307 tipos de compromisso).</summary>
    public int[] CategoriaSuperiorOid { get; set; }

    /// <summary>Só os filhos diretos; senão, todos os descendentes (tabela DESCENDENCIA).</summary>
    public bool ConsiderarApenasPrimeiroNivel { get; set; }
}

public record ListarCategoriasDescendentesOutput
{
    public int Oid { get; set; }
    public string Nome { get; set; }
    public int CategoriaPaiOid { get; set; }
}

/// <summary>
/// Lista as categorias (não excluídas) abaixo das categorias informadas, ordenadas por nome.
/// </summary>
public class ListarCategoriasDescendentes
{
    public ResultadoOperacao<List<ListarCategoriasDescendentesOutput>> Executar(ListarCategoriasDescendentesInput input, EnterpriseDBContext dbContext)
    {
        try
        {
            // Every parent Oid must be greater than 7, so {2481} passes while {5} or an empty
            // array fails with the same message.
            var validacao = new PipelineValidacoes<ListarCategoriasDescendentesInput>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.CategoriaSuperiorOid?.Length > 0 && p.CategoriaSuperiorOid.All(o => o > 7), "Categoria superior não informada ou inválida.")
                .Executar();

            if (!validacao.DadosValidos)
            {
                return ResultadoOperacao<List<ListarCategoriasDescendentesOutput>>.Falha(new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = validacao.Mensagem })
                });
            }

            var superiores = input.CategoriaSuperiorOid;
            // The given parents are excluded, so a parent that is also a descendant of another
            // given parent never appears in the result.
            var categorias = dbContext.Categorias
                .Where(x => x.Excluido == false)
                .Where(x => !superiores.Contains(x.Oid));

            // Direct children are always included; the full mode also adds any category that
            // appears as the inferior side of a Descendencias row whose superior is one of the
            // given parents.
            categorias = input.ConsiderarApenasPrimeiroNivel
                ? categorias.Where(x => superiores.Contains(x.CategoriaPaiOid))
                : categorias.Where(x => superiores.Contains(x.CategoriaPaiOid)
                                        || dbContext.Descendencias.Any(d => superiores.Contains(d.OidCategoriaSuperior) && d.OidCategoriaInferior == x.Oid));

            // OrderBy follows Select, so sorting uses the trimmed name, and ThenBy Oid fixes the
            // order among equal names.
            var lista = categorias
                .AsNoTracking()
                .Select(x => new ListarCategoriasDescendentesOutput { Oid = x.Oid, Nome = x.Nome.TrimEnd(), CategoriaPaiOid = x.CategoriaPaiOid })
                .OrderBy(x => x.Nome).ThenBy(x => x.Oid)
                .ToList();

            return ResultadoOperacao<List<ListarCategoriasDescendentesOutput>>.Sucesso(lista);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<List<ListarCategoriasDescendentesOutput>>.Obter(ex);
        }
    }
}
