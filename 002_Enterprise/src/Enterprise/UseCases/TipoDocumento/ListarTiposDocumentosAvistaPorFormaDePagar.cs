/*
 * Returns the document types allowed for a payment form. It validates the oid, loads the general
 * document-type list through ListarTiposDocumentos, and keeps only the entries whose Oid appears
 * in Agrupamentos rows linked to that payment form. The allowed-oid lookup is used both by the
 * validation checks and by the filtering step. A failed validation comes back as an E000A error
 * result, and any exception is turned into a result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Data;
using Enterprise.Logging;

namespace Enterprise.UseCases.TipoDocumento;

public record TipoDocumentoOutPut
{
    public int Oid { get; set; }
    public int? CategoriaOid { get; set; }
    public int TipoOid { get; set; }
    public string Nome { get; set; }
}

public class ListarTiposDocumentosAvistaPorFormaDePagar
{
    /// <summary>
    /// Validation runs before any filtering. A failed check yields Status ERRO with a null
    /// Resultado, and the pipeline's message is placed into the E000A text under the %mensagem key.
    /// </summary>
    public ResultadoOperacao<ListarTiposDocumentosOutPut> Executar(int formaDePagarOid, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(formaDePagarOid, dbContext);

            if (resultadoValidacao.DadosValidos)
            {
                return _ContinuarAposValidacoes(formaDePagarOid, dbContext);
            }
            else
            {
                return new ResultadoOperacao<ListarTiposDocumentosOutPut>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            ["%mensagem"] = resultadoValidacao.Mensagem
                        })
                    }
                };
            }
        }
        catch (System.Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<ListarTiposDocumentosOutPut>.Obter(excecao);
        }
    }

    /// <summary>
    /// There are three checks: the oid must be positive, the allowed-oid lookup must return a list,
    /// and that list must have at least one item. A payment form with no linked rows is therefore
    /// reported as an error rather than as an empty result.
    /// </summary>
    public ResultadoValidacao<string> _ExecutarValidacoes(int formaDePagarOid, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<string>(null)
            .Adicionar(prmentro => formaDePagarOid > 0,
                    mensagem: $"Oid FormaDePagar precisar ser maior que zero"
                    )
                .Adicionar(prmentro => _ObterListaTiposDocumentosPermitidos(formaDePagarOid, dbContext) != null,
                    mensagem: $"Forma de pagar [{formaDePagarOid}] não existe"
                    )
                .Adicionar(prmentro => _ObterListaTiposDocumentosPermitidos(formaDePagarOid, dbContext).Count > 0,
                    mensagem: $"Nenhum tipo de documento para forma de pagar [{formaDePagarOid}]"
                    )
                .Executar();
    }

    public ResultadoOperacao<ListarTiposDocumentosOutPut> _ContinuarAposValidacoes(int formaDePagarOid, EnterpriseDBContext dbContext)
    {
        var resultado = new ListarTiposDocumentos().Executar(1, dbContext);
        if (resultado.Status == StatusOperacao.SUCESSO)
        {
            var ListaOidsTiposDocumentosPermitidos = _ObterListaTiposDocumentosPermitidos(formaDePagarOid, dbContext);
            // Keeps only entries whose Oid is in the allowed list and replaces TiposDocumentos on
            // the same result object. For example, full-list Oids 10, 20 and 30 with allowed 20
            // and 40 leave only 20. If the inner call did not succeed, its result is returned
            // untouched.
            var tiposDocFiltrado = resultado.Resultado.TiposDocumentos.Where(t => ListaOidsTiposDocumentosPermitidos.Contains(t.Oid)).ToList();
            resultado.Resultado.TiposDocumentos = tiposDocFiltrado;
        }
        return resultado;
    }
    /// <summary>
    /// Reads ItemOid from Agrupamentos rows that have the fixed PapelOid and a GrupoOid equal to
    /// the payment form. The query lambda is wrapped in Memoize, taking the oid and the context as
    /// arguments.
    /// </summary>
    private Func<int, EnterpriseDBContext, List<int>> _ObterListaTiposDocumentosPermitidos =
    new Memoize<int, EnterpriseDBContext, List<int>>
    (
        (formaDePagarOid, dbContext) =>
        {
            var tipodocumentosAVista = dbContext.Agrupamentos
    .Where(d => d.PapelOid == 28996
                && d.GrupoOid == formaDePagarOid)
    .Select(d => d.ItemOid)
    .ToList();

            return tipodocumentosAVista;
        }
    )._();
}

public readonly record struct ObterListaOidsDescendenciaOutput(
    List<int> Oids);
