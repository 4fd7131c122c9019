/*
 * Validates a payables settlement request. Executar delegates to the inherited _IniciarEValidar,
 * and ValidarContasBuscadas checks the loaded payables in _dadosBaixar against the request in
 * _Dados and two system parameters. It returns an empty string when every check passes; otherwise
 * the messages are concatenated and grouped per payable. PrepararBaixaPagar extends this class and
 * runs this validation before building any records.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.Utils;
using GalraRo.Core;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Enterprise.UseCases.Tesouraria.Pagar
{
    public class ValidarBaixaPagar : BaseBaixa<ContaAPagar>
    {
        /// <summary>
        /// PrepararBaixaPagar declares its own Executar with the same parameters and reaches this
        /// one through base.
        /// </summary>
        public virtual ResultadoOperacao<bool> Executar(BaixaInput dados, EnterpriseDBContext dbContext)
        {
            var result = _IniciarEValidar(dados, dbContext);
            return result;
        }

        /// <summary>
        /// Returns "" when everything is valid. Each failing payable adds a group of the form
        /// "Conta a Pagar: &lt;Codigo&gt; \n-...", and count-mismatch text comes before the groups.
        /// </summary>
        public override string ValidarContasBuscadas(bool intercompany = true)
        {
            if (_dadosBaixar == null || _dadosBaixar.Count <= 0)
            {
                return "Nenhum documento encontrado para baixa.";
            }

            // Each parameter counts as enabled only when its value is exactly "S"; any other
            // value, including "s", turns the check off.
            bool pagamentoSomenteAutorizados = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = Parametros.NucleoComercial.Geral.PAGAMENTO_SOMENTE_AUTORIZADOS,
                OidItem = 1,
            }, _dbContext, true).Resultado.Valor == "S";

            bool exigirAutorizacaoPorC_C = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = Parametros.ContasPagar.Geral.EXIGIR_AUTORIZACAO_DE_PAGAMENTO_POR_CENTRO_DE_CUSTO,
                OidItem = 1,
            }, _dbContext, true).Resultado.Valor == "S";

            string validacao = "";
            // A mismatch names each requested id that was not loaded and then adds a general
            // message. A repeated id in Contas also produces the general message without naming
            // any id.
            if (_Dados.Contas.Count != _dadosBaixar.Count)
            {
                foreach (var doc in _Dados.Contas)
                {
                    var documentoBuscado = _dadosBaixar.Where(x => x.Oid == doc.ContaOid).FirstOrDefault();

                    if (documentoBuscado == null)
                    {
                        validacao += $"Documento {doc.ContaOid} não encontrado para baixa;";
                        continue;
                    }
                }

                validacao += "Quantidade documentos informados é diferente da quantidade de contas a pagar encontrada;";
            }

            decimal totalEmAbertoBaixa = default;
            foreach (var conta in _dadosBaixar)
            {
                ContaAPagar? cp = conta as ContaAPagar;

                // Example: a ValorNaMoeda1 of 1000 with a CreditoAcumulado of 600 leaves 400 open.
                var valorEmAberto = cp.ValorNaMoeda1.Value - cp.CreditoAcumulado.Value;
                totalEmAbertoBaixa += valorEmAberto;

                string errosDocumento = "";

                // Only SituacaoOid 2347 passes this check.
                if (cp.SituacaoOid != 2347)
                {
                    errosDocumento += "\n-Situação diferente de \"Em Aberto\";";
                }

                if (cp.GrupoDeBorderoOid > 7)
                {
                    errosDocumento += "\n-Pertence a um grupo de borderô;";
                }

                if (cp.TipoOid == 23669)
                {
                    errosDocumento += "\n-É do tipo \"Adiantamento\";";
                }

                // Any SituacaoPrevisao whose integer value is 2 or less is rejected.
                if ((int)cp.SituacaoPrevisao.Value <= 2)
                {
                    errosDocumento += "\n-Situação previsão inválida [" + cp.SituacaoPrevisao + "];";
                }

                if (pagamentoSomenteAutorizados && !cp.Autorizado.ToBoolean())
                {
                    errosDocumento += "\n-Não Autorizado;";
                }

                // This check applies only when the parameter is on, the payable is unauthorized,
                // and the TPO integration flag for this rule is "S".
                if (exigirAutorizacaoPorC_C && !cp.Autorizado.ToBoolean() &&
                    _ObterTpoIntegracao(cp.TpoOid, CodigosTpoIntegracao.TPO_EXIGIR_AUTORIZACAO_DE_PAGAMENTO_POR_CENTRO_DE_CUSTO, _dbContext) == "S")
                {
                    errosDocumento += "\nNão Autorizado;";
                }

                if (cp.SituacaoPrevisao == SituacaoPrevisao.Consolidado)
                {
                    errosDocumento += "\n-Consolidado;";
                }

                if (cp.DocumentoDeOrigemAPagarOid == 9)
                {
                    errosDocumento += "\n-De uma consolidação;";
                }

                // FirstOrDefault returns 0 when no filial matches the destinatario and the user's
                // company, and a missing user or list makes the comparison null. Both cases give
                // false.
                bool filialAutorizada = _Dados.Usuario?.FiliaisAutorizadas?
                .Where(x => x.Oid == cp.DestinatarioOid && x.EmpresaOid == _Dados.Usuario?.OidEmpresa)?.Select(x => x.Oid)?.FirstOrDefault() > 7;

                // Only payables whose DestinatarioOid is above 7 need an authorized filial.
                if (cp.DestinatarioOid > 7 && !filialAutorizada)
                {
                    errosDocumento += "\n-Filial não autorizada para o usuário logado;";
                }

                var doc = _Dados.Contas.Where(x => x.ContaOid == cp.Oid).FirstOrDefault();
                if (doc == null)
                {
                    errosDocumento += $"\n-Ocorreu erro inexperado[1] - Documento não encontrado [{cp.Oid}];";
                }

                // Example: with 400 open, a settlement of 450 is rejected and exactly 400 passes.
                if (doc != null && doc.Valor > cp.ValorNaMoeda1 - cp.CreditoAcumulado)
                {
                    errosDocumento += $"\n-Valor em aberto[{valorEmAberto:C}] é menor que o valor da baixa [{doc.Valor:C}];";
                }

                // The encargos and tax-account checks run only for payables with no earlier error,
                // so each of these checks adds at most one message.
                if (string.IsNullOrWhiteSpace(errosDocumento) && VerificarDocumentoPossuiEncargos(doc.ContaOid))
                {
                    errosDocumento += "\n-Conta a Pagar possui encargos/descontos;";
                }


                if (string.IsNullOrWhiteSpace(errosDocumento) && VerificarDocumentoPossuiContaPagarImposto(doc.ContaOid))
                {
                    errosDocumento += "\n-Conta a Pagar possui Contas de Impostos;";
                }

                if (!string.IsNullOrWhiteSpace(errosDocumento))
                {
                    // The trimmed Codigo prefix makes each group name its payable.
                    errosDocumento = "Conta a Pagar: " + conta.Codigo.TrimEnd() + " " + errosDocumento;
                }

                if (!string.IsNullOrWhiteSpace(errosDocumento))
                {
                    // A group that follows earlier text is separated from it by a blank line.
                    validacao += (string.IsNullOrWhiteSpace(validacao) ? "" : "\n\n") + errosDocumento;
                }
            }

            return validacao;
        }

        #region Métodos


        #endregion
    }
}
