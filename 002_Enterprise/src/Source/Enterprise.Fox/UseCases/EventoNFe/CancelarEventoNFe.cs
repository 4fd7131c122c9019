/*
 * Bridges Fox to the NF-e event cancellation use case. The NF-e component is checked and
 * instantiated first, before any database work. If that step reports ERRO, its status and error
 * are returned and no context is opened. Otherwise the use case gets the input, the context, a new
 * transaction context and the component. It also gets collaborators that configure the component,
 * write event history, read the database date and time, and supply the UTC offset. On SUCESSO,
 * only the success flag and Sefaz rejection reason go back to Fox.
 */
#region Usings de interoperação com o Fox
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.EventoNFe;
using Enterprise.UseCases.Filial;
using System;
using System.Runtime.Versioning;
using Enterprise.DB.Utils;
#endregion

namespace Enterprise.Fox.UseCases.EventoNFe
{
    /// <summary>
    /// Classe empacotadora para possibilitar a interface entre o Fox e os Use Cases do Enterprise.
    /// </summary>
    [SupportedOSPlatformAttribute("windows")]
    public class CancelarEventoNFe
    {
        /// <summary>
        /// Flat shape handed to Fox in Resultado, exposing only the two fields copied from the use
        /// case result.
        /// </summary>
        private record ResultadoCancelamentoEventoNFe
        {
            public bool Sucesso { get; set; }
            public string MotivoRejeicaoSefaz { get; set; }
        }
        #region Métodos públicos
        /// <summary>
        /// Método principal para execução do caso de uso de cancelamento do evento da nota fiscal.
        /// </summary>
        public ResultadoOperacaoFox Executar(int eventoId, int usuarioOid, bool testeUnitario)
        {
            try
            {
                var resultadoComponenteNFe = new InstanciarComponenteNFe().Executar();
                // Failing here means the component check failed, so the database is never touched.
                if (resultadoComponenteNFe.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacaoFox() { Status = resultadoComponenteNFe.Status, Erro = resultadoComponenteNFe.Erro };
                }

                using (EnterpriseDBContext contexto = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new global::Enterprise.UseCases.EventoNFe.CancelarEventoNFe();
                    var input = new global::Enterprise.UseCases.EventoNFe.CancelarEventoNFe.Input()
                    {
                        EventoId = eventoId,
                        UsuarioOid = usuarioOid                        
                    };

                    var transactionContext = new TransactionContext();
                    // Collaborators are passed in the order the use case signature expects; the
                    // component instance comes from the earlier check.
                    var resultadoOperacao = useCase.Executar(
                        input,
                        contexto,
                        transactionContext,
                        resultadoComponenteNFe.Resultado,
                        new ConfigurarComponenteNFe(),
                        new GravarHistoricoEventoNFe(),
                        new global::Enterprise.UseCases.ObterDataHoraBD(),
                        new ObterFusoHorarioUTC());

                    var retorno = new ResultadoOperacaoFox { Status = resultadoOperacao.Status, Erro = resultadoOperacao.Erro };

                    // The use case Resultado is read only on SUCESSO. For any other status,
                    // retorno.Resultado stays unset and Fox sees only Status and Erro.
                    if (resultadoOperacao.Status == StatusOperacao.SUCESSO)
                    {
                        retorno.Resultado = new ResultadoCancelamentoEventoNFe()
                        {
                            Sucesso = resultadoOperacao.Resultado.Sucesso,
                            MotivoRejeicaoSefaz = resultadoOperacao.Resultado.MotivoRejeicaoSefaz
                        };
                    }

                    return retorno;
                }
            }
            catch (Exception excecao)
            {
                // Exceptions from the component check or the use case both end here.
                return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
            }
        }
        #endregion
    }
}
