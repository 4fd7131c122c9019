/*
 * Saves an NF-e event and its detail lines sent from Fox. The Fox array in detalhes is converted
 * into a list of use case input items using a fixed list of field names. The use case then runs
 * with a new transaction context and a database date and time reader. On SUCESSO, the saved event
 * id is returned together with a Fox cursor. That cursor pairs each detail id from the use case
 * with the temporary identifier it was sent with.
 */
#region Usings de interoperação com o Fox
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.EventoNFe;
using System;
using System.Linq;
using System.Runtime.Versioning;
using Enterprise.DB.Utils;
#endregion

namespace Enterprise.Fox.UseCases.EventoNFe
{
    /// <summary>
    /// Classe empacotadora para possibilitar a interface entre o Fox e os Use Cases do Enterprise.
    /// </summary>
    public class GravarEventoNFe
    {
        #region Estruturas internas
        /// <summary>
        /// Result handed to Fox: the event id plus a cursor of detail id and temporary identifier
        /// pairs.
        /// </summary>
        private record Output
        {
            public int EventoId { get; set; }
            public CursorFox DetalhesId { get; set; }
        }
        /// <summary>
        /// One cursor row; IdentificadorTemporario is copied from the use case output so Fox can
        /// match each new DetalheId to its row.
        /// </summary>
        private record CursorDetalhesId
        {
            public int DetalheId { get; set; }
            public string IdentificadorTemporario { get; set; }
        }
        #endregion

        /// <summary>
        /// Método principal para execução do caso de uso de guarda dos dados da nota fiscal.
        /// </summary>
        public ResultadoOperacaoFox Executar(TipoEventoNotaFiscalEletronica eventoOid, int usuarioOid, ref object detalhes, bool testeUnitario)
        {
            try
            {                

                using (EnterpriseDBContext contexto = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new global::Enterprise.UseCases.EventoNFe.GravarEventoNFe();
                    var input = new global::Enterprise.UseCases.EventoNFe.GravarEventoNFe.Input()
                    {
                        // The thirteen names are given, in this order, to the conversion that
                        // builds InputItem objects from the Fox array, so changing the array's
                        // fields means changing this list. The detalhes parameter is taken by ref
                        // but is not reassigned in this method.
                        EventoOid = eventoOid,
                        UsuarioOid = usuarioOid,
                        Detalhes = CursorFox.ConverterArrayFoxParaLista<global::Enterprise.UseCases.EventoNFe.GravarEventoNFe.InputItem>(detalhes,
                            "EventoId",
                            "DetalheId",
                            "IdentificadorTemporario",
                            "Selecionado",
                            "NumeroOrdem",
                            "DataPrevisaoEntregaNova",
                            "Item",
                            "Quantidade",
                            "Unidade",
                            "ValorCBS",
                            "ValorIBS",
                            "ChaveAcessoNotaReferenciada",
                            "ItemNotaReferenciada").ToList()
                    };
                    
                    var transactionContext = new TransactionContext();
                    var resultadoOperacao = useCase.Executar(
                        input,
                        contexto,
                        transactionContext,
                        new global::Enterprise.UseCases.ObterDataHoraBD()
                        );

                    var retorno = new ResultadoOperacaoFox { Status = resultadoOperacao.Status, Erro = resultadoOperacao.Erro };
                    // Output is built only on SUCESSO; otherwise Resultado stays unset and only
                    // Status and Erro reach Fox.
                    if (resultadoOperacao.Status == StatusOperacao.SUCESSO)
                    {
                        // Each DetalhesId entry is projected into a CursorDetalhesId and the list
                        // is turned into a CursorFox. An empty list gives a cursor with no rows.
                        retorno.Resultado = new Output()
                        {
                            EventoId = resultadoOperacao.Resultado.EventoId,
                            DetalhesId = CursorFox.ConverterListaParaCursorFox<CursorDetalhesId>(resultadoOperacao.Resultado.DetalhesId.Select(p => new CursorDetalhesId()
                            {
                                DetalheId = p.DetalheId, IdentificadorTemporario = p.IdentificadorTemporario
                            }).ToList())
                        };
                    }       

                    return retorno;
                }
            }
            catch (Exception excecao)
            {
                // Conversion failures on the Fox array also land here, since they happen inside
                // the try.
                return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
            }
        }
    }
}
