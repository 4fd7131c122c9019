/*
 * Fetches the note and document details of an origin document for one intercompany segment. The
 * base step runs first. The segment then picks the database context, the user and the master class
 * used in the lookup. The work is handed to the single-company
 * BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigem. Its error or result is copied into this
 * class's own result. Any exception is turned into an error result rather than rethrown.
 */
using Enterprise.UseCases.Financeiro.Comum;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Receber;
using Enterprise.Web;
using System;

namespace Enterprise.UseCases.InterCompany
{
    public class BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigemIntercompany : BaseCasoUsoIntercompany<DetalheDeNotaDocumentoDeOrigemOutput>
    {
        public ResultadoOperacao<DetalheDeNotaDocumentoDeOrigemOutput> Executar(SegmentoAtuacao segmentoAtuacao, int oid, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // The result starts as ERRO with no payload, so every early return reports failure
                // by default; only the final step flips it to SUCESSO.
                ResultadoOperacao<DetalheDeNotaDocumentoDeOrigemOutput> resultado = new ResultadoOperacao<DetalheDeNotaDocumentoDeOrigemOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                // If the base step fails, its error is returned and no segment query runs.
                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }

                // Atacado picks the atacado context, user and ContaAReceber; any other segment
                // value, such as Varejo, picks the varejo context, user and ContaAPagar.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;
                var classeMaster = segmentoAtuacao == SegmentoAtuacao.Atacado ? ClassesMasterEn.ContaAReceber : ClassesMasterEn.ContaAPagar;

                var input = new BuscarContaAReceberInput
                {
                    Oid = oid
                };
                // The lookup runs with the segment's own user and context, not the caller's
                // usuarioLogado and dbContext, which are only given to the base step.
                var resultadoDetalhesDestino = new BuscarDetalhesDeNotaDocumentosDoDocumentoDeOrigem().Executar(oid, classeMaster, usuarioLogadoNoSegmento, dbContextNoSegmento);

                if (resultadoDetalhesDestino.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoDetalhesDestino.Erro;
                    return resultado;
                }

                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoDetalhesDestino.Resultado;

                return resultado;
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<DetalheDeNotaDocumentoDeOrigemOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
