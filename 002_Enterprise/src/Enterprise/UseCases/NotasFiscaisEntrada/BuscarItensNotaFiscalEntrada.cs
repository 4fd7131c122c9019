/*
 * Fetches the items of an incoming invoice identified by its order number. Executar first runs a
 * validation pipeline that checks the invoice exists. If it passes, the same input and context go
 * to _ContinuarAposValidacoes; if not, it returns an ERRO result with code E000A that embeds the
 * validation message. _CalcularQuantidade converts a quantity based on which alternate unit
 * matches the invoice's unit.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using static Enterprise.UseCases.NotasFiscaisEntrada.BuscarItensNotaFiscalEntrada;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public partial class BuscarItensNotaFiscalEntrada : IBuscarItensNotaFiscalEntrada
{
    public ResultadoOperacao<List<Output>> Executar(Input input, EnterpriseDBContext dbContext)
    {
        // Exceptions from validation, the follow-up step or the message lookup are turned into a
        // failed result object instead of propagating to the caller.
        try
        {
            // Validating first means a missing order number yields error E000A rather than an
            // empty item list.
            ResultadoValidacao<Input> resultadoValidacoes = _ExecutarValidacoes(input, dbContext);
            var resultado = resultadoValidacoes.DadosValidos
                ? _ContinuarAposValidacoes(input, dbContext)
                : new ResultadoOperacao<List<Output>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                            new Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } })
                    }
                };
            return resultado;
        }
        catch (Exception ex) { return Utils.ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(ex); }
    }
    public ResultadoValidacao<Input> _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // Has a single rule: it passes when any invoice has the given NumeroOrdem, and otherwise
        // reports the message below.
        var validacoes = new Enterprise.Validacoes.PipelineValidacoes<Input>(input)
             .Adicionar(p => dbContext.NotasFiscaisEntradas.Any(n => n.NumeroOrdem == p.NumeroOrdem),
                        "Nota fiscal não encontrada.")
             .Executar();

        return validacoes;
    }

    /// <summary>
    /// unidade2 is checked before unidade3, so if both equal unidadeNota, fatorConversao wins. For
    /// example, quantity 2 with a matching unidade2 and factor 12 gives 24. With no match, the
    /// quantity is returned unchanged.
    /// </summary>
    public decimal _CalcularQuantidade(decimal quantidade, string unidadeNota, string unidade2, string unidade3, decimal fatorConversao, decimal fatorConversao3)
    {
        if (unidadeNota.Equals(unidade2))
        {
            return quantidade * fatorConversao;
        }
        else if (unidadeNota.Equals(unidade3))
        {
            return quantidade * fatorConversao3;
        }
        else
        {
            return quantidade;
        }
    }

    public record Input
    {
        /// <summary>
        /// Matched against NotasFiscaisEntradas.NumeroOrdem during validation.
        /// </summary>
        public int NumeroOrdem { get; set; }
        public bool NotasConfirmadas { get; set; }
        public bool IntegracaoComEstoque { get; set; }
    }

    public record Output
    {
        public string CodigoProduto { get; set; }
        public string DescricaoCurta { get; set; }
        public string DescricaoLonga { get; set; }
        public decimal QuantNotaFiscal { get; set; }
        public decimal? QuantidadeConferida { get; set; }
        public decimal? QuantidadeDivergente { get; set; }
        public bool? ConfereProduto { get; set; }
        public string CodigoFilial { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public string Tpo { get; set; }
        public string CodigoTpo { get; set; }
        public string NomeTpo { get; set; }
        public int FornecedorOid { get; set; }
        public string Fornecedor { get; set; }
    }
}
