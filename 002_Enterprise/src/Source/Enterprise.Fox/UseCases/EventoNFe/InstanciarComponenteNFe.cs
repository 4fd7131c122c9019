/*
 * Checks that the NF-e ActiveX component is registered on the machine and, if so, returns a new
 * ComponenteNFe wrapped in a success result. The check runs through a validation pipeline with a
 * single rule. A failed check becomes a Falha carrying an ErroSistema, and any exception becomes
 * an exception result. The send and cancel wrappers call this before opening the database.
 */
#region Usings de interoperação com o Fox
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.EventoNFe;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
#endregion

namespace Enterprise.Fox.UseCases.EventoNFe
{
    /// <summary>
    /// Classe que verifica a instalação do componente ActiveX de NF-e e o instancia.
    /// </summary>
    [SupportedOSPlatformAttribute("windows")]
    public class InstanciarComponenteNFe
    {
        #region Públicos

        /// <summary>
        /// Executa o método principal para execução do caso de uso
        /// </summary>
        /// <returns>O <see cref="ResultadoOperacao{IComponenteNFe}"/>.</returns>
        public ResultadoOperacao<IComponenteNFe> Executar()
        {
            try
            {                
                // Validation runs first; on failure erroSistema holds the error to return.
                if (!_ExecutarValidacoes(out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<IComponenteNFe>.Falha(erroSistema);
                }

                // A new component is created on every call; nothing is cached between calls.
                return ResultadoOperacao<IComponenteNFe>.Sucesso(new ComponenteNFe());
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<IComponenteNFe>.Obter(excecao);
            }
        }

        #endregion Públicos

        #region Privados

        /// <summary>
        /// Returns true with a null error when the component is registered. Otherwise it returns
        /// false with error code E000A, whose message is built by replacing %mensagem with the
        /// pipeline's message.
        /// </summary>
        private static bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            // Type.GetTypeFromProgID returns null when the ProgID is not registered, so the rule
            // fails exactly when the component is missing.
            var resultado = new PipelineValidacoes<IComponenteNFe>()
                .Adicionar(p=>Type.GetTypeFromProgID("NFeX.spdNFeX") != null, "Componente \"NF-e\" da TecnoSpeed não instalado.")
                .Executar();
            if (!resultado.DadosValidos)
            {
                erroSistema = new ErroSistema{ CodigoErro="E000A", Mensagem=new ObterMensagemErro().Executar("E000A",
                    new Dictionary<string, string> {{ "%mensagem", resultado.Mensagem } }
                    ) };
                return false;
            }

            erroSistema = null;
            return true;
        }

        #endregion Privados
    }
}
