/*
 * Looks up one account receivable by oid, always in the wholesale database: after _ExecutarBase
 * succeeds it runs BuscarContaAReceber with the atacado user and context from the base class. The
 * result starts as ERRO; errors from either step are copied into it, and exceptions come back as a
 * result built by Utils instead of propagating.
 */
using Enterprise.Web;
using System;
using Enterprise.UseCases.Financeiro.Receber;

namespace Enterprise.UseCases.InterCompany
{
    /// <summary>
    /// Conta a receber (oid) no banco de contas a receber (atacado).
    /// </summary>
    public class ObterContaReceberIntercompany : BaseCasoUsoIntercompany<BuscarContaAReceberOutput>
    {
        public ResultadoOperacao<BuscarContaAReceberOutput> Executar(int oid, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoOperacao<BuscarContaAReceberOutput> resultado = new ResultadoOperacao<BuscarContaAReceberOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                // Runs first; on error the atacado fields are never read.
                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }


                // The segment is fixed to atacado here, so the caller's own user and context serve
                // only the base step.
                var resultadoNoSegmento = new BuscarContaAReceber().Executar(new BuscarContaAReceberInput { Oid = oid }, null, null, _usuarioLogadoAtacado, _dbContextAtacado);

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
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarContaAReceberOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
