/*
 * Looks up client people in the database from a set of optional filters and returns them wrapped
 * in an operation result. Executar is the entry point: it delegates to _ObterNoBanco and turns any
 * thrown exception into a result instead of letting it escape. _ObterNoBanco builds a single EF
 * Core query from the input, then picks one of two projections based on SomenteDadosBasicos.
 * Either projection can, on request, fill each client's vendor list with a further lookup per
 * client.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Pessoa.Conversores;
using Enterprise.Utils;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa
{
    /// <summary>
    /// Filter set for the search. A null or empty string field and a null flag mean that criterion
    /// is not applied.
    /// </summary>
    public record BuscarClientesInput
    {

        public int Oid { get; set; }
        public string? Nome { get; set; }
        public string? RazaoSocial { get; set; }
        public string? CpfCnpj { get; set; }
        public int? UsuarioOid { get; set; }
        public bool? SomenteDadosBasicos { get; set; }
        public bool? IncluirDadosVendedoresVinculados { get; set; }
        public string? Celular { get;  set; }
    }

    public record BuscarClientesOutput
    {
        public List<PessoaOutput> Clientes { get; set; }
    }



    public partial class BuscarClientes
    {
        /// <summary>
        /// Every exception from the query or the per-client vendor lookups is caught here and
        /// reaches the caller only through the returned result.
        /// </summary>
        public ResultadoOperacao<BuscarClientesOutput> Executar(BuscarClientesInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                return _ObterNoBanco(filtros, dbContext);
            }
            catch (Exception exception)
            {
                return ObterResultadoOperacaoParaExcecao<BuscarClientesOutput>.Obter(exception);
            }
        }

        public ResultadoOperacao<BuscarClientesOutput> _ObterNoBanco(BuscarClientesInput filtros, EnterpriseDBContext dbContext)
        {
            // A null input is replaced by an empty one, so the search runs with no optional
            // criteria.
            filtros       = filtros ?? new BuscarClientesInput();
            var query     = dbContext.Pessoas.Select(p => p);
            // With Oid 10, only that record matches. With Oid 0 or any value up to 7, the filter
            // keeps every record whose Oid is above 7.
            query         = query.Where(p => filtros.Oid > 7 ? p.Oid == filtros.Oid : p.Oid > 7);
            // This is a prefix match. For example, Nome "Ana" keeps "Ana Paula" but not "Mariana".
            // RazaoSocial is matched the same way, while CpfCnpj must equal Identificador exactly.
            query         = query.Where(p => !string.IsNullOrEmpty(filtros.Nome)          ? p.Nome.StartsWith(filtros.Nome)                    : true);
            query         = query.Where(p => !string.IsNullOrEmpty(filtros.RazaoSocial)   ? p.RazaoSocial.StartsWith(filtros.RazaoSocial)      : true);
            query         = query.Where(p => !string.IsNullOrEmpty(filtros.CpfCnpj)       ? p.Identificador == filtros.CpfCnpj                 : true);
            // A person passes if any of their communications is in the cellphone category and its
            // value contains the given text anywhere.
            query         = query.Where(p => string.IsNullOrEmpty(filtros.Celular) || p.Comunicacoes
                                                                                          .Any(c=> c.CategoriaOid == Oid.Comunicacao.CELULAR && c.Valor.Contains(filtros.Celular)));
            // These two filters always apply: the person must have a client classification and
            // must not be marked as deleted.
            query         = query.Where(p => p.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.CLIENTE));
            query         = query.Where(p => p.Excluido == false);
            // The related data is eager-loaded only for the full output, because the basic
            // projection reads plain columns and needs none of it.
            query         = filtros.SomenteDadosBasicos.GetValueOrDefault()
                                    ? query 
                                    : query
                                        .Include(p => p.Classificacoes)
                                            .ThenInclude(clasificacao => clasificacao.Categoria)
                                        .Include(p => p.Enderecos)
                                            .ThenInclude(endereco => endereco.Cidade)
                                                .ThenInclude(cidade => cidade.Provincia)
                                        .Include(p => p.Enderecos)
                                            .ThenInclude(endereco => endereco.Classificacoes)
                                                .ThenInclude(classificao => classificao.Categoria)
                                        .Include(p => p.Enderecos)
                                             .ThenInclude(e => e.Aditivos)
                                        .Include(p => p.Aditivos)
                                            .ThenInclude(a=> a.DadoAdicional)

                                        .Include(p=> p.Comunicacoes);

            Func<List<PessoaOutput>> obterDadosBasicos = () =>
            {
                // Only four columns are read from the database. The PessoaOutput objects are built
                // in memory after ToList.
                var clientes = query.Select(p => new { p.Oid, p.Nome, p.RazaoSocial, CpfCnpj = p.Identificador }).ToList().Select(p => new PessoaOutput
                                    {
                                        Oid         = p.Oid,
                                        Nome        = p.Nome,
                                        RazaoSocial = p.RazaoSocial,
                                        CpfCnpj     = p.CpfCnpj,
                                    })
                                    .ToList();
                // When the flag is set, _ObterVendedoresVinculados runs once for each client, so
                // the number of extra lookups grows with the size of the result.
                if (filtros.IncluirDadosVendedoresVinculados.GetValueOrDefault())
                    clientes.ForEach(c => c.Vendedores = _ObterVendedoresVinculados(dbContext, c));
                return clientes;
            };

            Func<List<PessoaOutput>> obterDadosCompletos = () =>
            {
                // Each Pessoa is converted with its included graph through ConversorPessoaOutput.
                var clientes = query.Select(c => ConversorPessoaOutput.ConverterObjetoPessoaEmPessoaOutput(c))
                                    .ToList();
                if (filtros.IncluirDadosVendedoresVinculados.GetValueOrDefault())
                    clientes.ForEach(c => c.Vendedores = _ObterVendedoresVinculados(dbContext, c));
                return clientes;
            };

            // Only the branch chosen by SomenteDadosBasicos runs, and it is at this point that the
            // query is first executed.
            return new ResultadoOperacao<BuscarClientesOutput>()
            {
                Erro      = null,
                Status    = StatusOperacao.SUCESSO,
                Resultado = new BuscarClientesOutput
                {
                    Clientes = filtros.SomenteDadosBasicos.GetValueOrDefault()
                                                    ? obterDadosBasicos()
                                                    : obterDadosCompletos()
                }
            };
        }

    }
}
