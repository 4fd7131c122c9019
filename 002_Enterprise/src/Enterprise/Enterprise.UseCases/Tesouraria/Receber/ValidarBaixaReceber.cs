/*
 * Validates a receivable settlement request. Executar delegates to the inherited _IniciarEValidar,
 * and ValidarContasBuscadas compares the loaded receivables in _dadosBaixar with the requested
 * accounts in _Dados. Its message holds an optional note about mismatched counts plus one block
 * per failing receivable, and it stays empty only when no check fails. The intercompany flag turns
 * several checks on. A system parameter that equals "S" makes authorization mandatory.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;
using static Enterprise.Utils.Parametros.NucleoComercial;
using GalraRo.Core;

namespace Enterprise.UseCases.Tesouraria.Receber;

public class ValidarBaixaReceber : BaseBaixa<ContaAReceber>
{
    public virtual new ResultadoOperacao<bool> Executar(BaixaInput dados, EnterpriseDBContext dbContext)
    {
        return _IniciarEValidar(dados, dbContext);
    }

    public override string ValidarContasBuscadas(bool intercompany = true)
    {
        // A null or empty list is rejected before any parameter is read.
        if (_dadosBaixar == null || _dadosBaixar.Count <= 0)
            return "Nenhum documento encontrado para baixa.";

        // Each parameter flag is true only when the stored value is exactly "S".
        var parametroPagarSomenteAutorizados = new ObterParametros().Executar(new ObterParametroInput
        {
            NomeInterno = Geral.PAGAMENTO_SOMENTE_AUTORIZADOS,
            OidItem = 1
        }, _dbContext, true).Resultado.Valor == "S";

        var parametroPagarAutorizacaoPorCentroCusto = new ObterParametros().Executar(new ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.ContasPagar.Geral.EXIGIR_AUTORIZACAO_DE_PAGAMENTO_POR_CENTRO_DE_CUSTO,
            OidItem = 1
        }, _dbContext, true).Resultado.Valor == "S";

        var msg = "";

        // When the counts differ, every requested id absent from the loaded set is listed,
        // followed by a summary, and the loaded accounts are still checked below.
        if (_Dados.Contas.Count != _dadosBaixar.Count)
        {
            foreach (var doc in _Dados.Contas)
            {
                var buscado = _dadosBaixar.Where(x => x.Oid == doc.ContaOid).FirstOrDefault();
                if (buscado is null)
                    msg += $"Documento {doc.ContaOid} não encontrado para baixa;";
            }
            msg += "Quantidade documentos informados é diferente da quantidade de contas a receber encontrada;";
        }

        var totalEmAberto = 0.00M;
        foreach (var cp in _dadosBaixar)
        {
            // The open amount is ValorNaMoeda1 minus CreditoAcumulado; for example, 100 and 60
            // give 40.
            var emAberto = (cp as ContaAReceber).ValorNaMoeda1.Value - (cp as ContaAReceber).CreditoAcumulado.Value;
            totalEmAberto += emAberto;
            var msgContaAtual = "";
            // Each failing condition appends its own line, so one account can report several
            // problems at once.
            if ((cp as ContaAReceber).SituacaoOid != (int)SituacaoContasReceberPagar.EmAberto)
                msgContaAtual += "\n-Situação diferente de \"Em Aberto\";";
            if (intercompany)
            {
                if ((cp as ContaAReceber).BorderoReceberOid > 7)
                    msgContaAtual += "\n-Pertence a um borderô;";
            }
            if ((cp as ContaAReceber).TipoOid == (int)CodigosTipoCompromisso.Adiantamento)
                msgContaAtual += "\n-É do tipo \"Adiantamento\";";
            if ((cp as ContaAReceber).SituacaoPrevisao <= SituacaoPrevisao.Consolidado)
                msgContaAtual += $"\n-Situação previsão inválida [{(cp as ContaAReceber).SituacaoPrevisao}];";
            if (parametroPagarSomenteAutorizados && !(cp as ContaAReceber).Autorizado.ToBoolean())
                msgContaAtual += "\n-Não Autorizado;";
            if ((cp as ContaAReceber).SituacaoPrevisao == SituacaoPrevisao.Consolidado)
                msgContaAtual += "\n-Consolidado;";
            if ((cp as ContaAReceber).DocumentoDeOrigemAReceberOid == 9 && intercompany)
                msgContaAtual += "\n-De uma consolidação;";
            // This finds the user's authorized filial that matches the emitter within the user's
            // company; a missing user or no match yields a default that fails the isEmitente
            // comparison.
            var filialLogada = _Dados.Usuario?.FiliaisAutorizadas?.Where(x => x.Oid == (cp as ContaAReceber).EmitenteOid &&
                                                                              _Dados.Usuario?.OidEmpresa == x.EmpresaOid)
                ?.Select(x => x.Oid).FirstOrDefault();
            var isEmitente = (filialLogada > 7);
            if ((cp as ContaAReceber).DestinatarioOid > 7 && !isEmitente)
                msgContaAtual += "\n-Filial não autorizada para o usuário logado;";

            var contaBaixa = _Dados.Contas.Where(x => x.ContaOid == (cp as ContaAReceber).Oid)
                                .FirstOrDefault();
            if (contaBaixa is null)
                msgContaAtual += $"\n-Ocorreu erro inexperado[1] - Documento não encontrado [{(cp as ContaAReceber).Oid}];";

            if (contaBaixa != null && intercompany)
            {
                // For example, an open amount of 40 with a Valor of 50 is reported, while a Valor
                // of 40 passes.
                if (contaBaixa.Valor > (cp as ContaAReceber).ValorNaMoeda1 - (cp as ContaAReceber).CreditoAcumulado)
                    msgContaAtual += $"\n-Valor em aberto[{emAberto:C}] é menor que o valor da baixa [{contaBaixa.Valor:C}];";
            }

            // The charges check runs only when no earlier problem was found, which also guarantees
            // that contaBaixa is not null at this point.
            if (string.IsNullOrWhiteSpace(msgContaAtual) && intercompany)
            {
                if (VerificarDocumentoPossuiEncargos(contaBaixa.ContaOid))
                    msgContaAtual += "\n-Conta a Receber possui encargos/descontos;";
            }

            // The tax-account check also runs only for accounts with no earlier problem, but it
            // does not depend on intercompany.
            if (string.IsNullOrWhiteSpace(msgContaAtual) && VerificarDocumentoPossuiContaPagarImposto(contaBaixa.ContaOid))
                msgContaAtual += "\n-Conta a Receber possui Contas de Impostos;";

            if (!string.IsNullOrWhiteSpace(msgContaAtual))
                msgContaAtual = "Conta a Receber: " + (cp as ContaAReceber).Codigo.TrimEnd() + " " + msgContaAtual;

            // Account blocks are separated by blank lines; an account that passes adds only the
            // separator once msg already holds text.
            msg += (string.IsNullOrWhiteSpace(msg) ? $"{msgContaAtual}" : $"\n\n{msgContaAtual}");
        }

        return msg;
    }

}
