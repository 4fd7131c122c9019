/*
 * Lists the branches the user may access in the current company, read from the wholesale or retail
 * database by segment. It first runs _ExecutarBase, then takes the segment's context and user from
 * the base class and passes that user's OidUsuario and OidEmpresa to
 * ListarFiliaisAutorizadasPorUsuario. Errors are copied into a result that stays ERRO, and
 * exceptions are turned into a result by Utils.
 */
using Enterprise.Web;
using System;
using Enterprise.UseCases.Filial;

namespace Enterprise.UseCases.InterCompany
{
    /// <summary>
    /// Filiais autorizadas ao usuário na empresa corrente, no banco do segmento.
    /// </summary>
    public class ObterFiliaisAutorizadasEmpresaCorrenteIntercompany : BaseCasoUsoIntercompany<ListarFiliaisAutorizadasOutput>
    {
        public ResultadoOperacao<ListarFiliaisAutorizadasOutput> Executar(SegmentoAtuacao segmentoAtuacao, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoOperacao<ListarFiliaisAutorizadasOutput> resultado = new ResultadoOperacao<ListarFiliaisAutorizadasOutput>()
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

                // Atacado picks the wholesale pair, anything else the retail one.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;

                // Both ids come from the segment user rather than the caller's usuarioLogado; a
                // null OidUsuario or OidEmpresa is sent as 0 by GetValueOrDefault.
                var resultadoNoSegmento = new ListarFiliaisAutorizadasPorUsuario().Executar(usuarioLogadoNoSegmento.OidUsuario.GetValueOrDefault(), dbContextNoSegmento, usuarioLogadoNoSegmento.OidEmpresa.GetValueOrDefault());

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
                return Utils.ObterResultadoOperacaoParaExcecao<ListarFiliaisAutorizadasOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
