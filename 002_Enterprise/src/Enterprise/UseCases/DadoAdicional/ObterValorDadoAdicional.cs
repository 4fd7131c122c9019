/*
 * Looks up one stored additional-data value (numeric, text, date-time or long text) for an item,
 * or for the row found by a branch code, under a given definition. Executar calls either the
 * memoized delegate or _Executar directly. Both paths validate first and query only when
 * validation passes, and any exception becomes an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using static Enterprise.DB.ExecutarSQL;
using Enterprise.Utils;

namespace Enterprise.UseCases.DadoAdicional;

/// <summary>
/// Only what the matched Aditivos row holds is copied in; when no row matches, every property stays
/// null.
/// </summary>
public record ObterValorDadoAdicionalOutput {
    public double? ValorNumerico { get; set; }
    public string ValorTexto { get; set; }
    public DateTime? ValorDataHora { get; set; }
    public string ValorTextoLongo { get; set; }
}

public record ObterValorDadoAdicionalInput {
    /// <summary>
    /// Either RItem (positive and not 7) or CodigoFilial names the target, never both, and
    /// RDefinicao must exceed 7.
    /// </summary>
    public double RItem { get; set; }
    public double RDefinicao { get; set; }
    public string TipoDado { get; set; }
    public string CodigoFilial { get; set; }
}

public class ObterValorDadoAdicional {
    public ResultadoOperacao<ObterValorDadoAdicionalOutput> Executar(ObterValorDadoAdicionalInput filtros, EnterpriseDBContext dbContext, bool usarCache = true) {
        try {
            // With usarCache false, stored results are bypassed and the database is queried. The
            // memoized path is keyed by the (input, context) pair, and since the input is a
            // record, inputs with equal property values form equal keys.
            var resultado = usarCache ? _ExecutarComCache((filtros, dbContext)) : _Executar(filtros, dbContext);
            return resultado;
        }
        catch (Exception err) {
            return ObterResultadoOperacaoParaExcecao<ObterValorDadoAdicionalOutput>.Obter(err);
        }
    }

    /// <summary>
    /// Static, so its stored results are shared by every instance.
    /// </summary>
    private static Func<(ObterValorDadoAdicionalInput, EnterpriseDBContext), ResultadoOperacao<ObterValorDadoAdicionalOutput>> _ExecutarComCache =
        new MemoizeOneArgument<(ObterValorDadoAdicionalInput, EnterpriseDBContext), ResultadoOperacao<ObterValorDadoAdicionalOutput>>(
            input => {
                var resultado = _Executar(input.Item1, input.Item2);
                return resultado;
            }
    ).Memoize();

    private static ResultadoOperacao<ObterValorDadoAdicionalOutput> _Executar(ObterValorDadoAdicionalInput input, EnterpriseDBContext dbContext) {

        ResultadoValidacao<ObterValorDadoAdicionalInput> validacao = _ExecutarValidacoes(input, dbContext);
        if (!validacao.DadosValidos) {
            // On failed validation the result has status ERRO, a null Resultado, and the E000A
            // message with the pipeline's text in place of %mensagem.
            return new ResultadoOperacao<ObterValorDadoAdicionalOutput>() {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                }
            };
        }

        return new ResultadoOperacao<ObterValorDadoAdicionalOutput>() {
            Status = StatusOperacao.SUCESSO,
            Resultado = _BuscarNoBanco(input, dbContext)
        };
    }

    public static ResultadoValidacao<ObterValorDadoAdicionalInput> _ExecutarValidacoes(ObterValorDadoAdicionalInput filtros, EnterpriseDBContext dbContext) {

        var validacao =
            new PipelineValidacoes<ObterValorDadoAdicionalInput>(filtros)
                .Adicionar(
                    (ObterValorDadoAdicionalInput _) => filtros.RItem > 0 && filtros.RItem != 7 || !String.IsNullOrWhiteSpace(filtros.CodigoFilial),
                    (ObterValorDadoAdicionalInput _) => $"Nenhum item para pesquisa foi informado. - RDefinicao [{filtros.RDefinicao}] - rItem [{filtros.RItem}] - CodigoFilial [{filtros.CodigoFilial}]"
                )
                .Adicionar(
                    (ObterValorDadoAdicionalInput _) => (String.IsNullOrWhiteSpace(filtros.CodigoFilial)) || (!(filtros.RItem > 0) || filtros.RItem == 7),
                    (ObterValorDadoAdicionalInput _) => "Se informou o Código da Filial, o RItem não deve ser informado."
                )
                .Adicionar(
                    (ObterValorDadoAdicionalInput _) => filtros.RDefinicao > 7,
                    "RDefinicao deve ser maior do que 7"
                )
                .Executar()
        ;

        return validacao;
    }

    protected static ObterValorDadoAdicionalOutput _BuscarNoBanco(ObterValorDadoAdicionalInput input, EnterpriseDBContext dbContext) {

        // When a branch code is given, the item id comes from the OID column read by ObterColuna,
        // not from RItem.
        double oidItem = String.IsNullOrWhiteSpace(input.CodigoFilial) ? input.RItem : ObterColuna<int>("OID", "FILIALCAD", "FILIAL", input.CodigoFilial, dbContext);

        // Takes the first row for this definition and item, skipping Oid 7. No ordering is
        // applied, so among several matches this code does not fix which one is returned.
        var aditivo = dbContext.Aditivos.Where(x => x.Oid != 7 && x.DadoAdicionalOid == input.RDefinicao && x.ItemOid == oidItem).FirstOrDefault();
        if (aditivo == null) return new ObterValorDadoAdicionalOutput();

        return new ObterValorDadoAdicionalOutput() {
            ValorTexto = aditivo.ValorTexto,
            ValorNumerico = aditivo.ValorNumerico,
            ValorDataHora = aditivo.ValorDataHora,
            ValorTextoLongo = aditivo.ValorTextoLongo
        };
    }
}
