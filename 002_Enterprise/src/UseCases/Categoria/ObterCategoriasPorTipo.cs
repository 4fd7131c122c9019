/*
 * Lists the categories under a given type category, either only its direct children or every
 * category whose parent descends from it. Executar first runs _ExecutarValidacoes, which checks
 * the type id and the logged-in user. If those checks pass, it runs _ContinuarAposValidacoes to
 * query the database. If they fail, it returns an E000A error that carries the validation message.
 * Any exception thrown along the way is turned into an error result by the catch block, so callers
 * always get a ResultadoOperacao back.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;


namespace Enterprise.UseCases.Categoria;

public class ObterCategoriasPorTipo
{

    public ResultadoOperacao<ObterCategoriasPorTipoOutput> Executar (int oidTipo, bool somentePrimeiroNivel,
    UsuarioLogado? usuario, EnterpriseDBContext dbContext)
    {try{
        
        var _ = _ExecutarValidacoes(oidTipo, somentePrimeiroNivel, usuario, dbContext);
        
        ResultadoOperacao<ObterCategoriasPorTipoOutput> resultadoOperacao =
        new (){Resultado = null, Status = StatusOperacao.SUCESSO, Erro = null};

        // Both branches test DadosValidos, so a failed validation leaves Resultado null and only
        // fills Status and Erro.
        if (_.DadosValidos == false){
            resultadoOperacao.Status = StatusOperacao.ERRO;
            resultadoOperacao.Erro = new ErroSistema()
            {CodigoErro = "E000A", Mensagem = new ObterMensagemErro()
            .Executar("E000A", new Dictionary<string, string>(){{"%mensagem", _.Mensagem}})};
        }

        if (_.DadosValidos == true){resultadoOperacao.Resultado =
        _ContinuarAposValidacoes(oidTipo, somentePrimeiroNivel, dbContext);}
        return resultadoOperacao;}
        catch(Exception exception){
        return Utils.ObterResultadoOperacaoParaExcecao<ObterCategoriasPorTipoOutput>.Obter(exception, exception.Message);}
    }

    private ResultadoValidacao<bool> _ExecutarValidacoes(int oidTipo, bool somentePrimeiroNivel,
    UsuarioLogado? usuario, EnterpriseDBContext dbContext)
    {return new PipelineValidacoes<bool>(true)

    .Adicionar(_ => oidTipo > 7, "Oid do tipo não informado.")

    .Adicionar(_ => dbContext.Categorias.Where(x => x.Oid == oidTipo && x.Excluido == false)
    .AsNoTracking().Take(1).Select(x => x.Oid).SingleOrDefault() == oidTipo,
    $"Tipo [{oidTipo}] não encontrado.")

    .Adicionar(_ => usuario != null, "Sessão do usuário é inválida ou não foi logado.")
    .Adicionar(_ => usuario.OidUsuario > 0 && usuario.OidUsuario != 7, "Usuário não logado.")
    .Executar();}

    public ObterCategoriasPorTipoOutput _ContinuarAposValidacoes(int oidTipo,
    bool somentePrimeiroNivel, EnterpriseDBContext dbContext)
    {
        ObterCategoriasPorTipoOutput output = new();

        // The base query leaves out the type itself, deleted rows and rows whose parent id is 7 or
        // below.
        IQueryable<Enterprise.Models.Categoria> categorias = dbContext.Categorias
        .Where(x => x.Oid != oidTipo)
        .Where(x => x.Excluido == false)
        .Where(x => x.CategoriaPaiOid > 7);

        if(somentePrimeiroNivel == true)
        {categorias = categorias.Where(x => x.CategoriaPaiOid == oidTipo);}

        // This keeps a row when Descendencias links the type to the row's parent. For example,
        // with type 10, Descendencias (10, 20) and category 30 whose parent is 20, category 30 is
        // included. Direct children of 10 are included only if Descendencias also has a (10, 10)
        // row.
        if(somentePrimeiroNivel == false)
        {categorias = categorias.Where(x => dbContext.Descendencias
        .Where(d => d.OidCategoriaSuperior == oidTipo && d.OidCategoriaInferior == x.CategoriaPaiOid).Any());}

        // Names are trimmed at the end in the projection, and ThenBy on Oid gives equal names a
        // fixed order.
        List<CategoriaPorTipoOutput> Categorias = categorias.Select(x => new CategoriaPorTipoOutput()
        {Oid = x.Oid, Nome = x.Nome.TrimEnd(), CategoriaPaiOid = x.CategoriaPaiOid})
        .AsNoTracking().OrderBy(x => x.Nome).ThenBy(x => x.Oid).ToList();

        output.Categorias = Categorias;
        return output;
    }
}
