/*
 * Returns the additional-data values (text, number, date-time, long text) stored as Aditivos rows
 * for one item, which is chosen either directly by ItemOid or through a branch code. Executar can
 * route the call through a static memoized wrapper. _Executar then runs the validation pipeline
 * and queries the database only if that pipeline passes. A failed validation yields an E000A error
 * result, and any thrown exception is turned into a result by ObterResultadoOperacaoParaExcecao. A
 * successful result holds at least one entry per requested DadoAdicionalOid, left blank where
 * nothing is stored.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.DadoAdicional;

public class ObterValorDadosAdicionais
{
    /// <summary>
    /// Static, so one memoized function is shared by every instance of the class; the tuple packs
    /// both arguments into the single argument that MemoizeOneArgument accepts.
    /// </summary>
    private static readonly Func<(ObterValorDadosAdicionaisInput, EnterpriseDBContext), ResultadoOperacao<List<ObterValorDadosAdicionaisOutput>>>
        _ExecutarComCache =
            new MemoizeOneArgument<(ObterValorDadosAdicionaisInput, EnterpriseDBContext),
                ResultadoOperacao<List<ObterValorDadosAdicionaisOutput>>
            >((input) =>
            {
                return _Executar(input.Item1, input.Item2);
            }).Memoize();

    public ResultadoOperacao<List<ObterValorDadosAdicionaisOutput>> Executar(
        ObterValorDadosAdicionaisInput filtros,
        EnterpriseDBContext dbContext,
        bool usarCache = true
    )
    {
        try
        {
            // With usarCache false, validation and query run directly, bypassing the shared
            // memoized function.
            return usarCache ? _ExecutarComCache((filtros, dbContext)) : _Executar(filtros, dbContext);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<List<ObterValorDadosAdicionaisOutput>>.Obter(ex);
        }
    }

    private static ResultadoOperacao<List<ObterValorDadosAdicionaisOutput>> _Executar(
        ObterValorDadosAdicionaisInput input,
        EnterpriseDBContext dbContext
    )
    {
        var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);
        if (resultadoValidacoes.DadosValidos)
        {
            return new ResultadoOperacao<List<ObterValorDadosAdicionaisOutput>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _BuscarNoBanco(input, dbContext),
            };
        }
        // On a validation failure, the pipeline's message is inserted into the E000A template
        // under the %mensagem placeholder.
        return new ResultadoOperacao<List<ObterValorDadosAdicionaisOutput>>()
        {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>()
                    {
                        { "%mensagem", resultadoValidacoes.Mensagem },
                    }
                ),
            },
        };
    }

    public static ResultadoValidacao<ObterValorDadosAdicionaisInput> _ExecutarValidacoes(
        ObterValorDadosAdicionaisInput filtros,
        EnterpriseDBContext dbContext
    )
    {
        // Either a positive ItemOid other than 7 or a non-blank CodigoFilial must be given, but
        // not both. For example, ItemOid 5 with CodigoFilial "X" fails the second rule, while
        // ItemOid 7 with CodigoFilial "X" passes, because 7 counts as not informed. At least one
        // DadoAdicionalOid is required, and the first one must be greater than 7.
        return new PipelineValidacoes<ObterValorDadosAdicionaisInput>(filtros)
            .Adicionar(
                _ => (filtros.ItemOid > 0 && filtros.ItemOid != 7) || !string.IsNullOrWhiteSpace(filtros.CodigoFilial),
                _ => $"Nenhum item para pesquisa foi informado. - DadoAdicionalOid [{string.Join(", ", filtros.DadoAdicionalOid ?? Array.Empty<int>())}] - OidItem [{filtros.ItemOid}] - CodigoFilial [{filtros.CodigoFilial}]"
            )
            .Adicionar(
                _ => (string.IsNullOrWhiteSpace(filtros.CodigoFilial) || (filtros.ItemOid <= 0 || filtros.ItemOid == 7)),
                _ => "Se informou o Código da Filial, o ItemOid não deve ser informado."
            )
            .Adicionar(_ => filtros.DadoAdicionalOid != null && filtros.DadoAdicionalOid.Length > 0, "Nenhum dado adicional foi informado")
            .Adicionar(_ => filtros.DadoAdicionalOid[0] > 7, "OID do dado adicional é inválido")
            .Executar();
    }

    private static List<ObterValorDadosAdicionaisOutput> _BuscarNoBanco(
        ObterValorDadosAdicionaisInput input,
        EnterpriseDBContext dbContext
    )
    {
        var listaResultado = new List<ObterValorDadosAdicionaisOutput>();
        // When a branch code is given, the item OID is read with ExecutarSQL.ObterColuna using
        // that code instead of input.ItemOid; validation ensures only one of the two is set.
        var oidItem = string.IsNullOrWhiteSpace(input.CodigoFilial)
            ? input.ItemOid
            : ExecutarSQL.ObterColuna<int>("OID", "FILIALCAD", "FILIAL", input.CodigoFilial, dbContext);

        // Rows with Oid 7 are excluded. Each matching row becomes its own entry, so a data OID can
        // appear more than once.
        List<Aditivo> listaAditivos = dbContext
            .Aditivos.Where(x => x.Oid != 7 && input.DadoAdicionalOid.Contains(x.DadoAdicionalOid) && x.ItemOid == oidItem)
            .ToList();

        if (listaAditivos != null && listaAditivos.Count > 0)
        {
            foreach (Aditivo aditivo in listaAditivos)
            {
                listaResultado.Add(
                    new ObterValorDadosAdicionaisOutput
                    {
                        ValorTexto = aditivo.ValorTexto,
                        ValorNumerico = aditivo.ValorNumerico,
                        ValorDataHora = aditivo.ValorDataHora,
                        ValorTextoLongo = aditivo.ValorTextoLongo,
                        DadoAdicionalOid = aditivo.DadoAdicionalOid,
                        AditivoOid = aditivo.Oid,
                    }
                );
            }
        }

        // Adds a blank entry (all values null, AditivoOid 0) for each requested OID with no stored
        // row. For example, a request for [10, 11] with two rows for 10 gives two filled entries
        // for 10 and one blank entry for 11. A repeated OID in the request adds no second blank
        // entry.
        foreach (int oidDadoAdicional in input.DadoAdicionalOid)
        {
            if (!listaResultado.Where(x => x.DadoAdicionalOid == oidDadoAdicional).Any())
            {
                listaResultado.Add(new ObterValorDadosAdicionaisOutput { DadoAdicionalOid = oidDadoAdicional });
            }
        }
        return listaResultado;
    }
}

/// <summary>
/// Either ItemOid or CodigoFilial selects the item; DadoAdicionalOid lists the additional-data OIDs
/// to read.
/// </summary>
public record ObterValorDadosAdicionaisInput
{
    public int ItemOid { get; set; }
    public int[] DadoAdicionalOid { get; set; }
    public string CodigoFilial { get; set; }
}
/// <summary>
/// Holds one stored value; blank placeholder entries have only DadoAdicionalOid set.
/// </summary>
public record ObterValorDadosAdicionaisOutput
{
    public double? ValorNumerico { get; set; }
    public string ValorTexto { get; set; }
    public DateTime? ValorDataHora { get; set; }
    public string ValorTextoLongo { get; set; }
    public int DadoAdicionalOid { get; set; }
    public int AditivoOid { get; set; }
}
