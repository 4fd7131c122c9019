/*
 * Lists the accounts generated from an origin document in the database of the chosen segment.
 * After _ExecutarBase succeeds, the segment picks the context and user from the base class and
 * also the account class passed to BuscarListaDocumentosDoDocumentoDeOrigem. Errors from either
 * step are copied into a result that stays ERRO, and exceptions become a result through Utils.
 */
using Enterprise.Web;
using System;
using Enterprise.UseCases.Financeiro.Comum;

namespace Enterprise.UseCases.InterCompany
{
    /// <summary>
    /// Contas do documento de origem (oid) no banco do segmento: contas a receber no atacado, contas a pagar no varejo.
    /// </summary>
    public class ObterContasDoDocumentosOrigemIntercompany : BaseCasoUsoIntercompany<BuscarListContasDoDocumentoDeOrigemOutput>
    {
        public ResultadoOperacao<BuscarListContasDoDocumentoDeOrigemOutput> Executar(SegmentoAtuacao segmentoAtuacao, int oid, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // Defaults to ERRO so each early return fails without further setup.
                ResultadoOperacao<BuscarListContasDoDocumentoDeOrigemOutput> resultado = new ResultadoOperacao<BuscarListContasDoDocumentoDeOrigemOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }

                // Atacado selects the wholesale pair; any other value, Varejo included, selects
                // the retail pair.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;

                // The same segment test picks the class: Atacado searches ContaAReceber, anything
                // else ContaAPagar, so the database and the account type chosen here always match.
                var resultadoNoSegmento = new BuscarListaDocumentosDoDocumentoDeOrigem().Executar(oid, segmentoAtuacao == SegmentoAtuacao.Atacado ? ClassesMasterEn.ContaAReceber : ClassesMasterEn.ContaAPagar, usuarioLogadoNoSegmento, dbContextNoSegmento);

                if (resultadoNoSegmento.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoNoSegmento.Erro;
                    return resultado;
                }

                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoNoSegmento.Resultado;

                return resultado;
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarListContasDoDocumentoDeOrigemOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
