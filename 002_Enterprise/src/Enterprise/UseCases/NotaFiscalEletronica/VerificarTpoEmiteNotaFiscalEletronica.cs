/*
 * Decides whether a TPO, given by its hierarchy number, issues an electronic invoice. It first
 * checks that the input is not null, then looks up the TPO's oid. From there it combines the
 * billing-integration flag, the entry or exit electronic-invoice flag, the EntradaSemEmissao
 * option and, for a branch, its EMITE_NFE parameter. The result is Sucesso with an Output, Falha
 * with an E000A error, or a failure result built from an exception.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.CRM;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComercial;
using Enterprise.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using static Enterprise.Utils.Parametros.NucleoComercial.Filial;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
    public class VerificarTpoEmiteNotaFiscalEletronica : IVerificarTpoEmiteNotaFiscalEletronica
    {
        public ResultadoOperacao<Output> Executar (Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // The only validation rule is that the input is not null; empty fields are handled
                // later by _Verificar.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                var output = _ContinuarAposValidacoes(input, dbContext);

                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            var resultadoValidacao = new Validacoes.PipelineValidacoes<Input>(input)
            .Adicionar(dados => dados != null, "Dados de entrada inválidos.")
            .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        { "%mensagem", resultadoValidacao.Mensagem }
                    })
                };

                return false;
            }

            erroSistema = null;

            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var output = new Output
            {
                EmiteNotaFiscalEletronica = _Verificar(input, dbContext)
            };

            return output;
        }

        private static bool _Verificar(Input input, EnterpriseDBContext dbContext)
        {
            // A blank Tpo returns false without querying the database.
            if (string.IsNullOrWhiteSpace(input.Tpo))
            {
                return false;
            }

            // Any oid of 7 or below returns false. This includes the 0 that FirstOrDefault gives
            // when no TPO has this hierarchy number.
            var tpoOid = dbContext.TPOs.Where(p => p.HierarquiaNumero == input.Tpo).Select(p => p.Oid).FirstOrDefault();

            if (tpoOid <= 7)
            {
                return false;
            }

            var isTpoDeposito = false;

            // A TPO starting with "9", together with a branch code found in Depositos, is flagged
            // so that the branch parameter check below is skipped.
            if (input.Tpo.StartsWith("9") && !string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                isTpoDeposito = dbContext.Depositos.Where(p => p.CodigoDeposito == input.CodigoFilial).Any();
            }

            var emiteIntegraFaturamento = _ObterValorIntegracaoTpo(tpoOid, CodigosTpoIntegracao.INTEGRA_FAT, dbContext);
            var nfEletronica = false;
            var emiteEletronica = false;

            // TPOs starting with 1, 6 or 7 use the entry flag and honour EntradaSemEmissao; all
            // others use the exit flag and always emit. For example, Tpo "1..." with
            // EntradaSemEmissao true gives false whatever the flags say.
            if (input.Tpo.StartsWith("1") || input.Tpo.StartsWith("6") || input.Tpo.StartsWith("7"))
            {
                nfEletronica = _ObterValorIntegracaoTpo(tpoOid, CodigosTpoIntegracao.UTILIZA_NF_ENTRADA_ELETRONICA, dbContext);
                emiteEletronica = !input.EntradaSemEmissao;
            }
            else
            {
                nfEletronica = _ObterValorIntegracaoTpo(tpoOid, CodigosTpoIntegracao.UTILIZA_NF_SAIDA_ELETRONICA, dbContext);
                emiteEletronica = true;
            }

            // All three conditions must hold.
            var emiteNotaFiscalEletronica = nfEletronica && emiteIntegraFaturamento && emiteEletronica;

            // The branch parameter can only turn a true result into false, never the reverse.
            if (emiteNotaFiscalEletronica && !isTpoDeposito && !string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                var filialOid = dbContext.Filiais.
                Where(p => p.CodigoFilial == input.CodigoFilial).
                Select(p => p.Oid).
                FirstOrDefault();

                // When the branch is not found, the oid is 0. That value, like any oid of 7 or
                // below, skips the parameter, so the result stays true.
                if (filialOid > 7 && !_ObterParametroEmiteNotaFiscalEletronica(filialOid, dbContext))
                {
                    emiteNotaFiscalEletronica = false;
                }
            }

            return emiteNotaFiscalEletronica;
        }

        /// <summary>
        /// Only the value "S", in any case, counts as true; a null output or any other value gives
        /// false.
        /// </summary>
        private static bool _ObterValorIntegracaoTpo(int tpoOid, CodigosTpoIntegracao tpoIntegracao, EnterpriseDBContext dbContext)
        {
            var input = new ObterValorIntegracaoTpOInput()
            {
                TpoOid = tpoOid,
                OidTpoIntegracao = (int)tpoIntegracao
            };

            var output = new ObterValorIntegracaoTpO().Executar(input, dbContext, true).RBang();

            var valor = output?.Valor;

            if (valor != null && string.Compare(valor, "S", true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same "S" rule to the branch's EMITE_NFE parameter.
        /// </summary>
        private static bool _ObterParametroEmiteNotaFiscalEletronica(int filialOid, EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput()
            {
                NomeInterno = EMITE_NFE,
                OidItem = filialOid
            };

            var output = new UseCases.Parametro.ObterParametros().Executar(input, dbContext, true).RBang();

            var valor = output?.Valor;

            if (valor != null && string.Compare(valor, "S", true) == 0)
            {
                return true;
            }

            return false;
        }

        public record Input
        {
            /// <summary>
            /// The first character of the hierarchy number decides whether the entry or the exit
            /// flag is consulted.
            /// </summary>
            public string Tpo { get; set; }
            public string CodigoFilial { get; set; }
            public bool EntradaSemEmissao { get; set; }
        }
        public record Output
        {
            public bool EmiteNotaFiscalEletronica { get; set; }
        }
    }

}
