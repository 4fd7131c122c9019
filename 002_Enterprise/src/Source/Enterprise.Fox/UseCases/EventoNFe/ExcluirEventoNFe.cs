/*
 * Bridges Fox to the NF-e event deletion use case. No NF-e component is needed, so a database
 * context is opened directly. The use case runs with the event and user ids, a new transaction
 * context, a database date and time reader and the event history writer. The outcome is collapsed
 * to one boolean in Resultado, and exceptions become an exception result.
 */
#region Usings de interoperação com o Fox
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.EventoNFe;
using System;
using System.Runtime.Versioning;
using Enterprise.DB.Utils;
#endregion

namespace Enterprise.Fox.UseCases.EventoNFe
{
    /// <summary>
    /// Classe empacotadora para possibilitar a interface entre o Fox e os Use Cases do Enterprise.
    /// </summary>
    public class ExcluirEventoNFe
    {                
        #region Métodos públicos
        /// <summary>
        /// Método principal para execução do caso de uso de exclusão do evento da nota fiscal.
        /// </summary>
        public ResultadoOperacaoFox Executar(int eventoId, int usuarioOid, bool testeUnitario)
        {
            try
            {                

                using (EnterpriseDBContext contexto = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new global::Enterprise.UseCases.EventoNFe.ExcluirEventoNFe();
                    var input = new global::Enterprise.UseCases.EventoNFe.ExcluirEventoNFe.Input()
                    {
                        EventoId = eventoId,
                        UsuarioOid = usuarioOid
                    };
                    
                    var transactionContext = new TransactionContext();
                    // Unlike the send and cancel wrappers, the date reader comes before the
                    // history writer here, matching this use case's own parameter order.
                    var resultadoOperacao = useCase.Executar(
                        input,
                        contexto,
                        transactionContext,
                        new global::Enterprise.UseCases.ObterDataHoraBD(),
                        new GravarHistoricoEventoNFe()
                        );

                    // Resultado is true only for SUCESSO with Excluiu set. Short-circuit
                    // evaluation keeps a failed status from reading the use case Resultado.
                    var retorno = new ResultadoOperacaoFox { 
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro, 
                        Resultado = (resultadoOperacao.Status == StatusOperacao.SUCESSO && resultadoOperacao.Resultado.Excluiu)
                    }; 

                    return retorno;
                }
            }
            catch (Exception excecao)
            {
                // Context, use case and conversion exceptions all end here.
                return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
            }
        }
        #endregion
    }
}
