/*
 * Builds one observation text for an order from its separation and conference history entries.
 * Executar runs the input validations first; on failure it returns a failed result with error
 * E000A wrapping the validation message. Otherwise it queries and formats the history, and any
 * exception becomes a result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Separacao;

public class ObterObservacaoSeparacaoConferencia : IObterObservacaoSeparacaoConferencia
{
    #region IObterObservacaoSeparacaoConferencia
    public record Input
    {
        public int NumeroPedido { get; set; }
    }
    public record Output
    {
        public string? Observacao { get; set; }
    }
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // erroSistema is set to non-null whenever the validations return false, so the
            // null-forgiving operator holds here.
            if (!_ExecutarValidacoes(input, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema!);

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }
    #endregion IObterObservacaoSeparacaoConferencia

    #region Private
    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // The null check is added before the rule that reads NumeroPedido; an order number of 7 or
        // less is rejected.
        ResultadoValidacao<Input?> resultadoValidacao =
            new PipelineValidacoes<Input?>(input)
           .Adicionar(p => p is not null, "Dados de entrada inválidos.")
           .Adicionar(p => p.NumeroPedido > 7, "Número do pedido precisa ser maior do que 7.")
           .Executar();
        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { ["%mensagem"] = resultadoValidacao.Mensagem })
            };
            return false;
        }
        erroSistema = null;
        return true;
    }
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // Keeps only entries whose text starts with either prefix, newest first, loading just date
        // and text.
        var lista = dbContext.HistoricosPedidos.Where(p => p.NumeroPedido == input.NumeroPedido && (p.Historico.StartsWith(UtilsProjeto.SeparacaoPrefixo) || p.Historico.StartsWith(UtilsProjeto.ConferenciaPrefixo))).Select(p => new { p.Data, p.Historico }).OrderByDescending(p => p.Data).ToList();
        StringBuilder retorno = new();
        foreach (var item in lista)
        {
            // Every entry after the first gets an extra blank line, so two entries read header,
            // text, blank line, header, text.
            if (retorno.Length > 0)
                retorno.AppendLine();
            // Replace removes every occurrence of both prefixes, not only the leading one, before
            // trimming.
            retorno.AppendLine($"{item.Data:dd/MM/yyyy HH:mm} [{(item.Historico.StartsWith(UtilsProjeto.SeparacaoPrefixo) ? "Separação" : "Conferência")}]:{Environment.NewLine}{item.Historico.Replace(UtilsProjeto.SeparacaoPrefixo, string.Empty).Replace(UtilsProjeto.ConferenciaPrefixo, string.Empty).Trim()}");
        }
        // Drops the line break left by the last AppendLine; with no entries the result is an empty
        // string, not null.
        if (retorno.Length > 0)
            retorno.Length = retorno.Length - Environment.NewLine.Length;
        return new Output
        {
            Observacao = retorno.ToString()
        };
    }
    #endregion Private
}
