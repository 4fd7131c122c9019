/*
 * Finds the order number of an order whose complement's comanda number matches the input comanda
 * and whose sale situation is one of the given situations. Executar first runs the validation
 * pipeline. On success it runs the query, and on failure it wraps the validation message in error
 * E000A. Any exception thrown along the way becomes an error result instead of propagating. The
 * result is 0 when the comanda is blank or no order matches.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Pedido
{
    public class ObterPedidoPelaComanda
    {
        public ResultadoOperacao<ObterPedidoPelaComandaOutput> Executar(ObterPedidoPelaComandaInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<ObterPedidoPelaComandaInput> resultadoValidacao = this._ExecutarValidacoes(input, dbContext);

                if (resultadoValidacao.DadosValidos)
                    return this._ContinuarAposValidacoes(input, dbContext);
                else
                {
                    // The validation message replaces the "%mensagem" placeholder in the text for
                    // error E000A.
                    ErroSistema erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } }) };
                    ResultadoOperacao<ObterPedidoPelaComandaOutput> resultadoOperacao = new ResultadoOperacao<ObterPedidoPelaComandaOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = erro
                    };
                    return resultadoOperacao;
                }
            }
            catch(Exception excecao)
            {
                // Exceptions from validation or from the query end up here.
                return ObterResultadoOperacaoParaExcecao<ObterPedidoPelaComandaOutput>.Obter(excecao);
            }
        }

        public ResultadoValidacao<ObterPedidoPelaComandaInput> _ExecutarValidacoes(ObterPedidoPelaComandaInput input, EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<ObterPedidoPelaComandaInput> pipeline = new PipelineValidacoes<ObterPedidoPelaComandaInput>(input)
            .Adicionar(p => input.Situacoes.Count > 0, "Situacoes inválido");

            ResultadoValidacao<ObterPedidoPelaComandaInput> resultadoValidacao = pipeline.Executar();

            return resultadoValidacao;
        }

        private ResultadoOperacao<ObterPedidoPelaComandaOutput> _ContinuarAposValidacoes(ObterPedidoPelaComandaInput input, EnterpriseDBContext dbContext)
        {
            // 0 is the answer for both a blank comanda and no matching order.
            ObterPedidoPelaComandaOutput resultado = new ObterPedidoPelaComandaOutput
            {
                NumeroPedido = 0
            };

            // IsNullOrWhiteSpace alone already covers null and empty. A blank comanda skips the
            // query and still succeeds with 0.
            if (!String.IsNullOrEmpty(input.Comanda) && !String.IsNullOrWhiteSpace(input.Comanda))
            {
                // The read is untracked. FirstOrDefault yields 0 when no row matches, and with no
                // ordering, which of several matching orders is returned is not fixed.
                resultado.NumeroPedido = dbContext.Pedidos
                .AsNoTracking()
                .Where(p => input.Situacoes.Contains(p.SituacaoVenda))
                .Where(p => p.ComplementoPedidoVenda.NumeroComanda == input.Comanda)
                .Select(p => p.NumeroPedido)
                .FirstOrDefault();
            }

            // Success is reported even when nothing was found, so callers must test NumeroPedido
            // for 0.
            ResultadoOperacao<ObterPedidoPelaComandaOutput> resultadoOperacao = new ResultadoOperacao<ObterPedidoPelaComandaOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = resultado
            };

            return resultadoOperacao;
        }
    }

    public record ObterPedidoPelaComandaInput
    {
        public string Comanda { get; set; }
        public List<string> Situacoes { get; set; }
    }

    public record ObterPedidoPelaComandaOutput
    {
        public int NumeroPedido { get; set; }
    }
}
