/*
 * Searches sellers using optional name, code and commission-type filters and returns them ordered
 * by name. Executar wraps the query so that any exception becomes an error result. A null filter
 * object, or filters that are all empty, returns every seller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Vendedor
{
    public class BuscarVendedores
    {
        public ResultadoOperacao<BuscarVendedoresOutput> Executar(BuscarVendedoresInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                return _ObterNoBanco(filtros, dbContext);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<BuscarVendedoresOutput>.Obter(e);
            }
        }

        public ResultadoOperacao<BuscarVendedoresOutput> _ObterNoBanco(BuscarVendedoresInput filtros, EnterpriseDBContext dbContext)
        {
            // A null input is replaced with an empty record, so each filter condition below
            // evaluates to true.
            filtros ??= new BuscarVendedoresInput();

            IQueryable<Models.Vendedor> vendedoresQueryable = dbContext.Vendedores.Select(v => v);

            // If the name contains "_" or "%", it is passed to SQL LIKE as a pattern exactly as
            // given, so "JO%" matches names starting with JO. Otherwise the name is a plain
            // substring match, and the StartsWith test is already covered by Contains. Code
            // matches by prefix and commission type by equality.
            vendedoresQueryable = vendedoresQueryable
                .Where(v => (!string.IsNullOrEmpty(filtros.Nome) ? (filtros.Nome.Contains("_") || filtros.Nome.Contains("%") ? EF.Functions.Like(v.Nome, filtros.Nome) : v.Nome.StartsWith(filtros.Nome) || v.Nome.Contains(filtros.Nome)) : true)
                    && (!string.IsNullOrEmpty(filtros.Codigo) ? v.Codigo.StartsWith(filtros.Codigo) : true)
                    && (!string.IsNullOrEmpty(filtros.TipoComissao) ? v.TipoComissao == filtros.TipoComissao : true)
                )
               .OrderBy(v => v.Nome);

            return new ResultadoOperacao<BuscarVendedoresOutput>()
            {
                Erro = null,

                Status = StatusOperacao.SUCESSO,

                Resultado = new BuscarVendedoresOutput()
                {
                    Vendedores = vendedoresQueryable
                    .Select(v => new VendedorOutput
                    {
                        Codigo = v.Codigo,
                        Nome = v.Nome.Trim(),
                        Oid = v.PessoaOid,
                        TipoComissao = v.TipoComissao
                    })
                    .ToList(),
                }
            };

        }

    }

    /// <summary>
    /// Every field is optional, and a null or empty value turns off that field's filter.
    /// </summary>
    public record BuscarVendedoresInput
    {
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string TipoComissao { get; set; }
    }

    public record BuscarVendedoresOutput
    {
        public List<VendedorOutput> Vendedores { get; set; }
    }

    public record VendedorOutput
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int Oid { get; set; }
        public string TipoComissao { get; set; }
    }

}
