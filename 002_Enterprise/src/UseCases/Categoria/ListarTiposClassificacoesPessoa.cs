using Enterprise.DB;
using Enterprise.Oids;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Categoria;

/// <summary>
/// Lista os tipos de classificação de pessoa: as categorias logo abaixo da classificação PESSOA
/// (cliente, fornecedor, vendedor...), sem as naturezas física e jurídica.
/// </summary>
public class ListarTiposClassificacoesPessoa
{
    public ResultadoOperacao<List<CategoriaOutput>> Executar(EnterpriseDBContext dbContext)
    {
        try
        {
            var tipos = dbContext.Categorias
                .Where(x => x.CategoriaPaiOid == Oid.Classificacao.PESSOA && x.Excluido == false)
                .Where(x => x.Oid != Oid.Classificacao.Pessoa.FISICA && x.Oid != Oid.Classificacao.Pessoa.JURIDICA)
                .AsNoTracking()
                .OrderBy(x => x.Nome).ThenBy(x => x.Oid)
                .Select(x => new CategoriaOutput { Oid = x.Oid, Descricao = x.Nome.TrimEnd() })
                .ToList();

            return new ResultadoOperacao<List<CategoriaOutput>> { Status = StatusOperacao.SUCESSO, Resultado = tipos };
        }
        catch (Exception exception)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<List<CategoriaOutput>>.Obter(exception, exception.Message);
        }
    }
}
