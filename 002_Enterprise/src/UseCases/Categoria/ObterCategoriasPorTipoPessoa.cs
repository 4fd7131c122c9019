/*
 * Lists the person categories for a person type, "PF" or "PJ". Executar validates the string and,
 * if it is valid, calls _ContinuarAposValidacoes, which queries the categories and maps them
 * through _ConverterEmCategoriaOutput. A failed validation becomes an E000A error with the
 * validation message, and exceptions become an error result.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.Oids;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Categoria;

public class ObterCategoriasPorTipoPessoa
{
    public ResultadoOperacao<ObterCategoriasPorTipoPessoaOutput> Executar(string tipoPessoa, EnterpriseDBContext dbContext)
    {try{
        
        var validacoes = _ExecutarValidacoes(tipoPessoa, dbContext);
        ResultadoOperacao<ObterCategoriasPorTipoPessoaOutput> output = validacoes.DadosValidos == true
        ? _ContinuarAposValidacoes(tipoPessoa, dbContext) : new ResultadoOperacao<ObterCategoriasPorTipoPessoaOutput>()
        {Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem =
        new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })}};
        return output;}
        catch(Exception exception){
        return Utils.ObterResultadoOperacaoParaExcecao<ObterCategoriasPorTipoPessoaOutput>.Obter(exception);}
    }

    public ResultadoValidacao<string> _ExecutarValidacoes(string tipoPessoa, EnterpriseDBContext dbContext)
    {return new PipelineValidacoes<string>(tipoPessoa)
    .Adicionar(_ => tipoPessoa != null && tipoPessoa != "", "É obrigatório informar o tipoPessoa.")
    .Adicionar(_ => tipoPessoa == "PF" || tipoPessoa == "PJ", "Valor inválido para tipo pessoa (valores aceitos: PF ou PJ).")
    .Executar();}

    /// <summary>
    /// For PF, the query keeps categories whose parent is PESSOA or FISICA; for PJ, those whose
    /// parent is PESSOA or JURIDICA. In both cases it drops the FISICA and JURIDICA nodes
    /// themselves and any category whose own Atributos contain an entry pointing back to it.
    /// Results are ordered by Nome.
    /// </summary>
    public ResultadoOperacao<ObterCategoriasPorTipoPessoaOutput> _ContinuarAposValidacoes(string tipoPessoa, EnterpriseDBContext dbContext)
    {List<Enterprise.Models.Categoria> categorias = tipoPessoa == "PF" ?
    dbContext.Categorias.Include(x => x.Atributos)
    .Where(x => (x.CategoriaPaiOid == Oid.Classificacao.PESSOA || x.CategoriaPaiOid == Oid.Classificacao.Pessoa.FISICA)
    && x.Oid != Oid.Classificacao.Pessoa.FISICA && x.Oid != Oid.Classificacao.Pessoa.JURIDICA && x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid) == false)
    .OrderBy(x => x.Nome).ToList() : dbContext.Categorias.Include(x => x.Atributos)
    .Where(x => (x.CategoriaPaiOid == Oid.Classificacao.PESSOA || x.CategoriaPaiOid == Oid.Classificacao.Pessoa.JURIDICA)
    && x.Oid != Oid.Classificacao.Pessoa.FISICA && x.Oid != Oid.Classificacao.Pessoa.JURIDICA && x.Atributos.Select(y => y.CategoriaOid).Contains(x.Oid) == false)
    .OrderBy(x => x.Nome).ToList();

    return new ResultadoOperacao<ObterCategoriasPorTipoPessoaOutput>()
    {Erro = null, Status = StatusOperacao.SUCESSO, Resultado = new ObterCategoriasPorTipoPessoaOutput(){Categorias = _ConverterEmCategoriaOutput(categorias)}};}

    /// <summary>
    /// Copies Nome into Descricao and keeps the incoming order.
    /// </summary>
    public List<CategoriaOutput> _ConverterEmCategoriaOutput(List<Enterprise.Models.Categoria> categorias)
    {
        List<CategoriaOutput> output = new();

        categorias.ForEach(categoria => 
        {
            var categoriaOutput = new CategoriaOutput() {Oid = categoria.Oid, Descricao = categoria.Nome};
            output.Add(categoriaOutput);
            return;
        });

        return output;
    }
}
