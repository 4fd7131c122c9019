/*
 * Finds people (PessoasFisicas) classified under any category listed in Descendencias below the
 * TRABALHADOR_TECNICO category, narrowed by optional id, name and CPF filters. _ObterNoBanco first
 * loads those category ids and then builds one EF Core query over PessoasFisicas that includes
 * Classificacoes and their Categoria. _GerarTrabalhadorTecnicoOutput reuses the same id list to
 * turn each person's matching categories into specializations. Executar converts any exception
 * into a failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.TrabalhadorTecnico;

public class BuscarTrabalhadoresTecnicos
{
    public ResultadoOperacao<BuscarTrabalhadoresTecnicosOutput> Executar(BuscarTrabalhadoresTecnicosInput filtros, 
        EnterpriseDBContext dbContext)
    {
        try
        {
            return _ObterNoBanco(filtros, dbContext);
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<BuscarTrabalhadoresTecnicosOutput>.Obter(excecao);
        }
    }
    
    public ResultadoOperacao<BuscarTrabalhadoresTecnicosOutput> _ObterNoBanco(BuscarTrabalhadoresTecnicosInput filtros,
        EnterpriseDBContext dbContext)
    {   
        // ToList runs this query at once, so the later query filters against an in-memory id list.
        // If the list is empty, no person passes the classification filter and the result is an
        // empty list.
        var oidsDescendeciaTrabalhadoresTecnicos = dbContext.Descendencias
            .Where(d => d.OidCategoriaSuperior == Oid.Categoria.TRABALHADOR_TECNICO)
            .Select(d => d.OidCategoriaInferior).ToList();
        
        // A null input becomes defaults (Oid 0, Nome and Cpf null), so each filter below falls
        // back to its broad branch.
        filtros ??= new BuscarTrabalhadoresTecnicosInput();

        var result = dbContext.PessoasFisicas.Select(p => p);
        
        // The Oid filter acts as a switch. For example, filtros.Oid 12 matches only Oid 12, while
        // 0 or 5 return every person whose Oid is above 7.
        result = result.Where(p => (filtros.Oid > 7) ? p.Oid == filtros.Oid : p.Oid > 7);
        // Nome is a substring match. With no name filter, people whose Nome is null or empty are
        // excluded.
        result = result.Where(p => (!string.IsNullOrEmpty(filtros.Nome)) ? (p.Nome.Contains(filtros.Nome)) : !string.IsNullOrEmpty(p.Nome) );
        // CPF is compared exactly against Identificador, and only when a value was given.
        result = (!string.IsNullOrEmpty(filtros.Cpf)) ? result.Where(p => p.Identificador == filtros.Cpf) : result;
        // Keeps only people with at least one classification whose CategoriaOid is in the
        // descendant id list.
        result = result.Where(p => p.Classificacoes != null &&
                             oidsDescendeciaTrabalhadoresTecnicos != null &&
                             p.Classificacoes.Where(y => oidsDescendeciaTrabalhadoresTecnicos.Contains((int)y.CategoriaOid)).Count() > 0);
        // The Include is needed because _GerarTrabalhadorTecnicoOutput reads Classificacoes and
        // Categoria after the query has run.
        result = result.Include(p => p.Classificacoes).ThenInclude(x => x.Categoria);

        var listaBase = result.ToList();

        return new ResultadoOperacao<BuscarTrabalhadoresTecnicosOutput>()
        {
            Resultado = new BuscarTrabalhadoresTecnicosOutput()
            {
                TrabalhadoresTecnicos = listaBase.Select(t => _GerarTrabalhadorTecnicoOutput(t, oidsDescendeciaTrabalhadoresTecnicos)).ToList()
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// Builds one output entry whose Especializacoes hold the person's categories from the
    /// descendant id list.
    /// </summary>
    public TrabalhadorTecnicoOutput _GerarTrabalhadorTecnicoOutput(PessoaFisica trabalhadorTecnico, List<int> oidsDescendeciaTrabalhadoresTecnicos)
    {
        // Filters again because Include loads all of the person's classifications, not only those
        // that matched the query.
        var classificacoesTrabalhadoresTecnicos = trabalhadorTecnico.Classificacoes
            .Where(x => oidsDescendeciaTrabalhadoresTecnicos.Contains(Convert.ToInt32(x.CategoriaOid))).ToList();
        
        var categoriasTrabalhadoresTecnicos = new List<Models.Categoria>();
        classificacoesTrabalhadoresTecnicos?.ForEach(x =>
        {
            categoriasTrabalhadoresTecnicos.Add(x.Categoria);
        });
        
        var trabalhadorTecnicoOutput = new TrabalhadorTecnicoOutput()
        {
            Oid = trabalhadorTecnico.Oid,
            Nome = trabalhadorTecnico.Nome,
            Cpf = trabalhadorTecnico.Identificador,
            Especializacoes = new List<EspecializacoesTrabalhadorTecnico>()
        };

        // Classifications whose Categoria is null are skipped. Each remaining category becomes a
        // specialization holding its Oid and Nome.
        categoriasTrabalhadoresTecnicos
            ?.Where(x => x != null).ToList()
            .ForEach(x => {trabalhadorTecnicoOutput.Especializacoes.Add(new EspecializacoesTrabalhadorTecnico(x.Oid, x.Nome));});

        return trabalhadorTecnicoOutput;
    }
}

public record BuscarTrabalhadoresTecnicosInput
{
    /// <summary>
    /// Values of 7 or below, including the default 0, turn the Oid filter off.
    /// </summary>
    public int Oid { get; set; }
    public string Nome { get; set; }
    public string Cpf { get; set; }
    public int? UsuarioOid { get; set; }
};

public record TrabalhadorTecnicoOutput
{
    public int Oid { get; set; }
    public string Nome { get; set; }
    public string Cpf { get; set; }
    public List<EspecializacoesTrabalhadorTecnico> Especializacoes { get; set; }
}

public record EspecializacoesTrabalhadorTecnico
{
    public int OidTipo { get; set; }
    public string Tipo { get; set; }

    public EspecializacoesTrabalhadorTecnico(int oidTipo, string tipo)
    {
        OidTipo = oidTipo;
        Tipo = tipo;
    }
}
    
public record BuscarTrabalhadoresTecnicosOutput
{
    public List<TrabalhadorTecnicoOutput>? TrabalhadoresTecnicos { get; set; }
}
