/*
 * Loads a payable origin document from the segment chosen by the caller. The base step runs first.
 * Its segment-specific context and user are then passed to the single-company
 * BuscarDocumentoDeOrigemPagar. The outcome of that call becomes the result, and any exception
 * becomes an error result.
 */
using Enterprise.UseCases.Financeiro.Pagar;
using Enterprise.Web;
using System;

namespace Enterprise.UseCases.InterCompany
{
    public class BuscarDocumentoDeOrigemPagarIntercompany : BaseCasoUsoIntercompany<BuscarDocumentoDeOrigemPagarOutput>
    {
        public ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> Executar(SegmentoAtuacao segmentoAtuacao, int oid, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // Defaults to ERRO so each early exit returns a failure without setting the status
                // again.
                ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> resultado = new ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                // A failing base step stops the use case before any segment is chosen.
                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }

                // SegmentoAtuacao.Atacado maps to the atacado context and user; every other value
                // maps to varejo.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;

                var input = new BuscarDocumentoDeOrigemPagarInput
                {
                    Oid = oid
                };

                // The two middle arguments are passed as null, and only the Oid in the input
                // identifies the document.
                var resultadoDetalhesDestino = new BuscarDocumentoDeOrigemPagar().Executar(input, null, null, usuarioLogadoNoSegmento, dbContextNoSegmento);

                if (resultadoDetalhesDestino.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoDetalhesDestino.Erro;
                    return resultado;
                }

                // Status becomes SUCESSO only after the inner lookup has reported no error; its
                // result is passed through unchanged.
                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoDetalhesDestino.Resultado;

                return resultado;
            }
            catch (Exception ex)
            {
                // Exceptions from the base step or the lookup are wrapped with their message
                // instead of propagating.
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarDocumentoDeOrigemPagarOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
