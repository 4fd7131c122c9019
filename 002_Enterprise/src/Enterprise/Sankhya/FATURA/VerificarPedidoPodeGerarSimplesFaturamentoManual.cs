/*
 * Decides whether an order number passes validation. Executar runs _ExecutarValidacoes first. If
 * the data pass, _ContinuarAposValidacoes returns a success result that echoes the order number.
 * Otherwise the validation message is wrapped in error E000A. Any exception becomes a failed
 * ResultadoOperacao instead of propagating.
 */
using System.Collections.Generic;
using Enterprise.UseCases.Erros;
using System;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Pedido
{
    public class VerificarPedidoPodeGerarSimplesFaturamentoManual
    {
        /// <summary>
        /// Wrapped by Memoize. The second validation rule treats an empty returned string as
        /// success and uses the string's text as that rule's failure message.
        /// </summary>
        private Func<int, EnterpriseDBContext, string> _RealizarValidacoes = new Memoize<int, EnterpriseDBContext, string>((numeroPedido, dbContext) => 
        {
		    return "";
	    }).Memoize();

        public ResultadoOperacao<VerificarPedidoPodeGerarSimplesFaturamentoManualOutput> Executar(VerificarPedidoPodeGerarSimplesFaturamentoManualInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                if (resultadoValidacao.DadosValidos)
                {
                    return _ContinuarAposValidacoes(input, dbContext);
                }

                // The validation message fills the %mensagem key of the E000A template, and the
                // same code is set on the returned ErroSistema.
                var mensagemErro = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{{"%mensagem", resultadoValidacao.Mensagem}});
                return new ResultadoOperacao<VerificarPedidoPodeGerarSimplesFaturamentoManualOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema {CodigoErro = "E000A", Mensagem = mensagemErro}
                };
            }
            catch (Exception ex)
            {
                // Failures in validation, message lookup or result building all end here, so
                // callers receive a result rather than an exception.
                return ObterResultadoOperacaoParaExcecao<VerificarPedidoPodeGerarSimplesFaturamentoManualOutput>.Obter(ex)
;            }
        }

        public ResultadoValidacao<VerificarPedidoPodeGerarSimplesFaturamentoManualInput> _ExecutarValidacoes(VerificarPedidoPodeGerarSimplesFaturamentoManualInput input, EnterpriseDBContext dbContext)
	    {
		    var validacoes = new PipelineValidacoes<VerificarPedidoPodeGerarSimplesFaturamentoManualInput>(input)
                           .Adicionar(p => input.NumeroPedido > 0, "Informe o número do pedido")
                           .Adicionar(p => _RealizarValidacoes(input.NumeroPedido, dbContext).Length == 0, _RealizarValidacoes(input.NumeroPedido, dbContext));

		    return validacoes.Executar();
	    }

        private ResultadoOperacao<VerificarPedidoPodeGerarSimplesFaturamentoManualOutput> _ContinuarAposValidacoes(VerificarPedidoPodeGerarSimplesFaturamentoManualInput input, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<VerificarPedidoPodeGerarSimplesFaturamentoManualOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new VerificarPedidoPodeGerarSimplesFaturamentoManualOutput
                {
                    NumeroPedido = input.NumeroPedido
                }
            };
        }
    }

    public record VerificarPedidoPodeGerarSimplesFaturamentoManualInput
    {
        public int NumeroPedido { get; set; }
    }
        
    public record VerificarPedidoPodeGerarSimplesFaturamentoManualOutput
    {
        public int NumeroPedido { get; set; }
    }
}
