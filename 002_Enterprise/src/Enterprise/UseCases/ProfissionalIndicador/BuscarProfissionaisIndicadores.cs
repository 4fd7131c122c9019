/*
 * Searches people who qualify as referring professionals and maps each one to an output record.
 * Executar delegates to _ObterNoBanco. It turns a non-success result into error E000B with the
 * inner message embedded, and turns any thrown exception into a result through Utils.
 * _ObterNoBanco first reads the commission category oids and uses them in the person filter and
 * again when shaping each row. It loads classifications with their categories so that
 * _GerarProfissionalIndicadorOutput can read category names from the loaded people.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.ProfissionalIndicador;


public class BuscarProfissionaisIndicadores
{
    public ResultadoOperacao<BuscarProfissionaisIndicadoresOutput> Executar(BuscarProfissionaisIndicadoresInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoOperacao = _ObterNoBanco(filtros, dbContext);

            // The inner error message becomes the %mensagem substitution in the E000B text, so the
            // caller gets the E000B code with the original message inside it.
            if(resultadoOperacao.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoOperacao<BuscarProfissionaisIndicadoresOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000B",
                        Mensagem = new ObterMensagemErro().Executar(
                           "E000B",
                            new Dictionary<string, string>{
                                { "%mensagem", resultadoOperacao.Erro.Mensagem }
                        })
                    }
                };
            }

            return resultadoOperacao;

        }catch(Exception excecao)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<BuscarProfissionaisIndicadoresOutput>.Obter(excecao);
        }
    }



    public ResultadoOperacao<BuscarProfissionaisIndicadoresOutput> _ObterNoBanco(BuscarProfissionaisIndicadoresInput filtros, EnterpriseDBContext dbContext)
    {
        // This list is read into memory once and used twice: inside the query as a Contains test
        // on CategoriaOid, and again for each person when choosing the commission type.
        List<int> oidsComissoesProfissionais = dbContext.ComissoesProfissionais
            .Select(x => x.CategoriaOid)
            .ToList();

        // A null filter acts like an empty one: Oid 0 and null strings, which leaves only the
        // fallback conditions below.
        filtros = filtros ?? new BuscarProfissionaisIndicadoresInput();

        var query = dbContext.Pessoas.Select(x => x).AsQueryable();

        // Oid is an exact match only when it is above 7; otherwise it excludes oids of 7 and
        // below. For example, Oid 12 returns only person 12, while Oid 0 or 5 returns every person
        // with an oid above 7.
        query = query.Where(x => filtros.Oid > 7 ? x.Oid == filtros.Oid : x.Oid > 7);
        // When a text filter is empty, a fallback applies. Nome and Identificador must then be
        // non-empty, while RazaoSocial adds no restriction. Names match by substring; CpfCnpj must
        // equal Identificador exactly.
        query = query.Where(x => !string.IsNullOrEmpty(filtros.Nome) ? x.Nome.Contains(filtros.Nome) : !string.IsNullOrEmpty(x.Nome));
        query = query.Where(x => !string.IsNullOrEmpty(filtros.RazaoSocial) ? x.RazaoSocial.Contains(filtros.RazaoSocial) : true);
        query = query.Where(x => !string.IsNullOrEmpty(filtros.CpfCnpj) ? x.Identificador == filtros.CpfCnpj : !string.IsNullOrEmpty(x.Identificador));
        // A person qualifies if any classification is the PROFISSIONAL_INDICADOR category or any
        // category listed in ComissoesProfissionais.
        query = query.Where(x => (x.Classificacoes != null) && 
                                 (x.Classificacoes.Where(y => y.CategoriaOid == Oid.Categoria.PROFISSIONAL_INDICADOR).Count() > 0 || 
                                  (oidsComissoesProfissionais != null && x.Classificacoes.Where(y => oidsComissoesProfissionais.Contains((int)y.CategoriaOid)).Count() > 0)));

        // The included categories are read by _GerarProfissionalIndicadorOutput through
        // Categoria.Nome and Categoria.Oid.
        query = query
            .Include(x => x.Classificacoes)
            .ThenInclude(x => x.Categoria);

        query = query.OrderBy(x => x.Nome);

        var resultado = query.ToList();

        return new ResultadoOperacao<BuscarProfissionaisIndicadoresOutput>() {
            Resultado = new BuscarProfissionaisIndicadoresOutput() 
            { 
                ProfissionaisIndicadores = resultado == null || resultado.Count == 0 ? new List<ProfissionalIndicadorOutput>() : resultado.Select(x => _GerarProfissionalIndicadorOutput(x, oidsComissoesProfissionais)).ToList(),
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }


    public ProfissionalIndicadorOutput _GerarProfissionalIndicadorOutput(Models.Pessoa profissionalIndicador, List<int> oidsComissoesProfissionais)
    {
        // The first commission classification sets the type. With none, OidTipo falls back to
        // PROFISSIONAL_INDICADOR and Tipo takes the name of the person's PROFISSIONAL_INDICADOR
        // classification.
        var oidComissao = profissionalIndicador.Classificacoes.Where(x => oidsComissoesProfissionais.Contains(Convert.ToInt32(x.CategoriaOid))).FirstOrDefault();
        var comissao = oidComissao != null ? oidComissao.Categoria : null;

        return new ProfissionalIndicadorOutput()
        {
            Oid = profissionalIndicador.Oid,
            Nome = profissionalIndicador.Nome,
            CpfCnpj = profissionalIndicador.Identificador,
            OidTipo = comissao != null ? comissao.Oid : Oid.Categoria.PROFISSIONAL_INDICADOR,
            Tipo = comissao != null ? comissao.Nome : profissionalIndicador.Classificacoes.Where(x => x.CategoriaOid == Oid.Categoria.PROFISSIONAL_INDICADOR).SingleOrDefault().Categoria.Nome
        };
    }
}



/// <summary>
/// Default values (0 or empty) select the fallback conditions in _ObterNoBanco instead of narrowing
/// the search.
/// </summary>
public record BuscarProfissionaisIndicadoresInput
{
    public int Oid { get; set; }

    public string Nome { get; set; }

    public string RazaoSocial { get; set; }

    public string CpfCnpj { get; set; }

    public int? UsuarioOid { get; set; }
}


public record ProfissionalIndicadorOutput
{
    public int Oid { get; set; }

    public string Nome { get; set; }

    public string CpfCnpj { get; set; }

    public int OidTipo { get; set; }

    public string Tipo { get; set; }
}


public record BuscarProfissionaisIndicadoresOutput
{
    public List<ProfissionalIndicadorOutput> ProfissionaisIndicadores { get; set; }
}
