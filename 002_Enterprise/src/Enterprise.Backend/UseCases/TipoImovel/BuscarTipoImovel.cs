/*
 * Loads one property type by id, together with its FaseObra, and copies the fields into a
 * BuscarTipoImovelOutput. Executar catches any exception from the query or mapping and returns the
 * result built by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.TipoImovel;

public class BuscarTipoImovel
{
    public ResultadoOperacao<BuscarTipoImovelOutput> Executar(int id, DB.EnterpriseDBContext dbContext)
    {
        try
        {
            return _ObterNoBanco(id, dbContext);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<BuscarTipoImovelOutput>.Obter(ex);
        }
    }

    public ResultadoOperacao<BuscarTipoImovelOutput> _ObterNoBanco(int id, DB.EnterpriseDBContext dbContext)
    {
        var tabelaConsulta = dbContext.TiposImoveis.Select(x => x);
        tabelaConsulta = tabelaConsulta.Where(x => x.Id == id);
        // Include eager-loads the FaseObra navigation so that Output.FaseObra is filled in the
        // same query.
        tabelaConsulta = tabelaConsulta.Include(x => x.FaseObra);

        // When no row has this id, FirstOrDefault yields null, the property reads below throw, and
        // Executar's catch turns that into the exception result.
        var tipoImovelModel = tabelaConsulta.FirstOrDefault();

        var resultado = new BuscarTipoImovelOutput
        {
            Id = tipoImovelModel.Id,
            Nome = tipoImovelModel.Nome,
            IdFase = tipoImovelModel.IdFase,
            FaseObra = tipoImovelModel.FaseObra,
            ValorM2 = tipoImovelModel.ValorM2,
            Inativo = tipoImovelModel.Inativo
        };
        return new ResultadoOperacao<BuscarTipoImovelOutput>
        {
            Resultado = resultado,
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
    
}
