/*
 * Bridges Fox to the NF-e event discard use case. Unlike sending or cancelling, it needs no NF-e
 * component, so it goes straight to opening a database context. It runs the use case with the
 * event id and a new transaction context. It then reduces the outcome to a single boolean in
 * Resultado, alongside the copied status and error. Exceptions are turned into an exception
 * result.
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
    public class DescartarEventoNFe
    {                
        #region Métodos públicos
        /// <summary>
        /// Método principal para execução do caso de uso de descarte do evento da nota fiscal.
        /// </summary>
        public ResultadoOperacaoFox Executar(int eventoId, bool testeUnitario)
        {
            try
            {
                using (EnterpriseDBContext contexto = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new global::Enterprise.UseCases.EventoNFe.DescartarEventoNFe();
                    var input = new global::Enterprise.UseCases.EventoNFe.DescartarEventoNFe.Input()
                    {
                        EventoId = eventoId                                               
                    };

                    var transactionContext = new TransactionContext();
                    var resultadoOperacao = useCase.Executar(
                        input,
                        contexto,
                        transactionContext
                        );

                    // Resultado is true only when the status is SUCESSO and Descartou is set.
                    // Because && short-circuits, the use case Resultado is never dereferenced on a
                    // failed status.
                    var retorno = new ResultadoOperacaoFox { 
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro, 
                        Resultado = (resultadoOperacao.Status == StatusOperacao.SUCESSO && resultadoOperacao.Resultado.Descartou)
                    };                   

                    return retorno;
                }
            }
            catch (Exception excecao)
            {
                // Any exception from context creation or the use case is reported here.
                return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
            }
        }
        #endregion
    }
}
