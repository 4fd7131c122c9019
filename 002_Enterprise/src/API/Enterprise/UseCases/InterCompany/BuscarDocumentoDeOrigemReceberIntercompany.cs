/*
 * Loads a receivable origin document from one intercompany segment. It runs the base step, then
 * chooses the atacado or varejo context and user from segmentoAtuacao. It delegates to the
 * single-company BuscarDocumentoDeOrigemReceber and returns that call's result or error.
 * Exceptions are converted to an error result.
 */
using Enterprise.UseCases.Financeiro.Pagar;
using Enterprise.UseCases.Financeiro.Receber;
using Enterprise.Web;
using System;

namespace Enterprise.UseCases.InterCompany
{
    public class BuscarDocumentoDeOrigemReceberIntercompany : BaseCasoUsoIntercompany<BuscarDocumentoDeOrigemReceberOutput>
    {
        public ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput> Executar(SegmentoAtuacao segmentoAtuacao, int oid, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // Initialised as ERRO with empty payload so the early returns below only need to
                // fill in Erro.
                ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput> resultado = new ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                // If the base step reports an error, that error is returned and the receivable is
                // never queried.
                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }

                // Atacado selects the atacado context and user; any other segment falls through to
                // varejo.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;

                var input = new BuscarDocumentoDeOrigemReceberInput
                {
                    Oid = oid
                };

                // The query uses the segment's context and user rather than the caller's, with the
                // two middle arguments passed as null.
                var resultadoDetalhesDestino = new BuscarDocumentoDeOrigemReceber().Executar(input, null, null, usuarioLogadoNoSegmento, dbContextNoSegmento);

                if (resultadoDetalhesDestino.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoDetalhesDestino.Erro;
                    return resultado;
                }

                // Success is reported only when the inner lookup did not return ERRO.
                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoDetalhesDestino.Resultado;

                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception raised above is turned into an error result carrying the exception
                // message.
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarDocumentoDeOrigemReceberOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
