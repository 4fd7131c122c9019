/*
 * Looks up one account payable by oid, always in the retail database, by running BuscarContaAPagar
 * with the retail user and context taken from the base class after _ExecutarBase succeeds. The
 * result starts as ERRO, errors from the base step or from the lookup are copied into it, and
 * exceptions are turned into a result by Utils rather than rethrown.
 */
using Enterprise.Web;
using System;
using Enterprise.UseCases.Financeiro.Pagar;

namespace Enterprise.UseCases.InterCompany
{
    /// <summary>
    /// Conta a pagar (oid) no banco de contas a pagar (varejo).
    /// </summary>
    public class ObterContaPagarIntercompany : BaseCasoUsoIntercompany<BuscarContaAPagarOutput>
    {
        public ResultadoOperacao<BuscarContaAPagarOutput> Executar(int oid, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoOperacao<BuscarContaAPagarOutput> resultado = new ResultadoOperacao<BuscarContaAPagarOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                // Runs before the varejo fields are read; an error here ends the call without
                // touching them.
                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }


                // Only the varejo fields are used, whatever the caller's own segment.
                var resultadoNoSegmento = new BuscarContaAPagar().Executar(new BuscarContaAPagarInput { Oid = oid }, null, null, _usuarioLogadoVarejo, _dbContextVarejo);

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
                return Utils.ObterResultadoOperacaoParaExcecao<BuscarContaAPagarOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
