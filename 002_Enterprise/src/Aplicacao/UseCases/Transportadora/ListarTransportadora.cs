/*
 * Lists carriers (Transportadoras) as code and name pairs sorted by code, optionally restricted to
 * a single code. Executar converts any exception into a failed ResultadoOperacao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.Transportadora;

public class ListarTransportadora
{
    public ResultadoOperacao<ListarTransportadoraOutput> Executar(string? codigoTransportadora, EnterpriseDBContext dbContext)
    {
        try
        {
            return _ObterTransportadoras(codigoTransportadora, dbContext);
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<ListarTransportadoraOutput>.Obter(excecao);
        }
    }

    public ResultadoOperacao<ListarTransportadoraOutput> _ObterTransportadoras(string? codigoTransportadora, EnterpriseDBContext dbContext)
    {
        // A null or empty code disables the filter, so "" returns all carriers. Otherwise
        // CodigoTran must match exactly. Sorting is applied after the projection, on the CodTran
        // value.
        System.Collections.Generic.List<TransportadoraOutput> transportadoras = dbContext.Transportadoras
            .Where(t => (string.IsNullOrEmpty(codigoTransportadora) ||
                         t.CodigoTran == codigoTransportadora))
            .Select(t => new TransportadoraOutput()
            {
                CodTran = t.CodigoTran,
                Nome = t.Nome
            }).OrderBy(t => t.CodTran).ToList();

        return new ResultadoOperacao<ListarTransportadoraOutput>()
        {
            Resultado = new ListarTransportadoraOutput()
            {
                Transportadoras = transportadoras
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// The null! initializers only silence nullable warnings. The values are always assigned when
    /// _ObterTransportadoras builds the output.
    /// </summary>
    public record ListarTransportadoraOutput
    {
        public List<TransportadoraOutput> Transportadoras { get; set; } = null!;
    }

    /// <summary>
    /// Each instance holds one projected carrier row. CodTran takes CodigoTran and Nome is copied
    /// as is.
    /// </summary>
    public class TransportadoraOutput
    {
        public string Nome { get; set; } = null!;
        public string CodTran { get; set; } = null!;
    }
}
