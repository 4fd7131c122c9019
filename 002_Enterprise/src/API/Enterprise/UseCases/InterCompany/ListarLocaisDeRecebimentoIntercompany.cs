/*
 * Returns the receiving locations from the wholesale or retail database, chosen by segment, by
 * wrapping ListarLocalDeRecebimento. The steps run in a fixed order: _ExecutarBase first, then the
 * segment's context and user are picked from the base class fields, then the inner use case runs
 * against them. An error from either step is copied into a result whose status is still ERRO, and
 * an exception is turned into a result by Utils instead of propagating.
 */
using Enterprise.Web;
using System;
using Enterprise.UseCases.PessoaBancaria;

namespace Enterprise.UseCases.InterCompany
{
    /// <summary>
    /// Lista os locais de recebimento (pessoas bancárias) no banco do segmento (atacado: contas a receber; varejo: contas a pagar).
    /// </summary>
    public class ListarLocaisDeRecebimentoIntercompany : BaseCasoUsoIntercompany<ListarLocalDeRecebimentoOutput>
    {
        public ResultadoOperacao<ListarLocalDeRecebimentoOutput> Executar(SegmentoAtuacao segmentoAtuacao, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // Starts as ERRO so every early return reports failure; only the final path sets
                // SUCESSO.
                ResultadoOperacao<ListarLocalDeRecebimentoOutput> resultado = new ResultadoOperacao<ListarLocalDeRecebimentoOutput>()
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

                // Any segment other than Atacado falls to the retail context and user.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;

                var resultadoNoSegmento = new ListarLocalDeRecebimento().Executar(usuarioLogadoNoSegmento, dbContextNoSegmento);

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
                return Utils.ObterResultadoOperacaoParaExcecao<ListarLocalDeRecebimentoOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
