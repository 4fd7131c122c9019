/*
 * Lists e-commerce characteristics that match optional filters, using only reads and no
 * transaction. Executar runs a validation pipeline first. If it passes, the query result is mapped
 * one by one into CaracteristicaECommerceOutput and returned with SUCESSO. If it fails, the result
 * is ERRO with code E000A and the pipeline's message. Any exception is converted by
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CaracteristicaECommerce;

public class ListarCaracteristicasECommerce
{
    public ResultadoOperacao<ListarCaracteristicasECommerceOutput> Executar(
        ListarCaracteristicasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);
            return resultadoValidacao.DadosValidos
                ? _ContinuarAposValidacoes(filtros, dbContext)
                : new()
                {
                    Resultado = default,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A",
                        new() { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };
        }
        catch (Exception ex)
        {
            // Catches failures from validation, the query or the mapping.
            return ObterResultadoOperacaoParaExcecao<ListarCaracteristicasECommerceOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<ListarCaracteristicasECommerceInput> _ExecutarValidacoes(
        ListarCaracteristicasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        // The platform lookup is only invoked from the second rule when no positive Id was given,
        // because the || short-circuits. For example, with Id = 5 neither rule touches
        // OidPlataforma, so a search by Id alone passes validation.
        var ObterPlataformaECommerce =
            new Func<PlataformaECommerce>(() =>
                dbContext.PlataformasECommerce.Where(x => x.Oid == filtros.OidPlataforma).SingleOrDefault())
            .Memoize();

        return new PipelineValidacoes<ListarCaracteristicasECommerceInput>(filtros)
            .Adicionar(_ => filtros.Id > 0 || filtros.OidPlataforma > 7 ,
            $"É obrigatório informar o OidPlataforma.")
            .Adicionar(_ => filtros.Id > 0 || ObterPlataformaECommerce() != null ,
            $"Plataforma ECommerce não encontrada para o OidPlataforma ({filtros.OidPlataforma}) informado.")
            .Executar();
    }

    private ResultadoOperacao<ListarCaracteristicasECommerceOutput> _ContinuarAposValidacoes(
        ListarCaracteristicasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        var caracteristicasECommerce = _ObterDadosNoBanco(filtros, dbContext);

        return new()
        {
            Resultado = new()
            {
                CaracteristicasECommerce = _MontarListaOutput(caracteristicasECommerce, dbContext),
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
    private List<CaracteristicaECommerceOutput> _MontarListaOutput(
        List<Models.CaracteristicaECommerce> caracteristicasECommerce, EnterpriseDBContext dbContext)
    {
        var dataHoraAtualBD = new ObterDataHoraBD().Executar(dbContext);

        var listaOutput = new List<CaracteristicaECommerceOutput>();
        // Keeps the Id order of the query; an empty list gives an empty output list.
        caracteristicasECommerce.ForEach(caracteristicaECommerce => 
        {
            var output = new CaracteristicaECommerceOutput()
            {
                Id = caracteristicaECommerce.Id,
                OidPlataforma = caracteristicaECommerce.PlataformaECommerceOid,
                Codigo = caracteristicaECommerce.Codigo,
                Nome = caracteristicaECommerce.Nome
            };
            listaOutput.Add(output);
        });
        return listaOutput;
    }

    private List<Models.CaracteristicaECommerce> _ObterDadosNoBanco(ListarCaracteristicasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        // Filters are combined with AND. A null or non-positive OidPlataforma makes
        // !(OidPlataforma > 0) true, so every platform is kept.
        var resultado = dbContext.CaracteristicasECommerce
            .Where(x => !(filtros.OidPlataforma > 0) || x.PlataformaECommerceOid == filtros.OidPlataforma);

        // A null Id compares false with > 0, so the filter is skipped and .Value is never read.
        resultado = filtros.Id > 0 ? resultado.Where(x => x.Id == filtros.Id.Value) : resultado;

        resultado = filtros.Codigo > 0 ? resultado.Where(x => x.Codigo == filtros.Codigo.Value) : resultado;

        // With Nome "abc" both this equality and the prefix check below apply, so only exact "abc"
        // matches. With Nome "  " the equality is skipped but StartsWith("  ") still applies.
        resultado = !string.IsNullOrWhiteSpace(filtros.Nome) ? resultado.Where(x => x.Nome == filtros.Nome) : resultado;

        resultado = resultado.Where(x => !string.IsNullOrEmpty(filtros.Nome) ? x.Nome.StartsWith(filtros.Nome) : true);

        // Sorted by Id ascending before the query runs at ToList.
        resultado = resultado.OrderBy(x => x.Id);

        return resultado.ToList();
    }
}
