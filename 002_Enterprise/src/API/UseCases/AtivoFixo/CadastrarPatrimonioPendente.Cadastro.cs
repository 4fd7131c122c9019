/*
 * Builds one asset record for a given quantity of an invoice item: the accounts and values are
 * resolved first, then the record, the complement update and the history are added to the context
 * and committed by the single SaveChanges at the end. The returned value is the record's
 * ControlePatrimonio.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.AtivoFixo;

/// <summary>
/// Cadastro automático de um patrimônio (item do ativo fixo / CIAP) a partir de um item de nota fiscal de entrada
/// pendente: define as contas contábeis, gerenciais e de crédito/débito do CIAP pelo TPO e pela filial, calcula
/// os valores proporcionais à quantidade, grava o cadastro (criação automática), o histórico do período e
/// atualiza a quantidade já patrimoniada do item da nota. Devolve o controle de patrimônio criado.
/// </summary>
public partial class CadastrarPatrimonioPendente
{
    /// <summary>
    /// Installment count given to a record only when its ICMS value is positive; otherwise the
    /// count is 0.
    /// </summary>
    private const int _NUMERO_PARCELAS_CIAP = 48;

    private int? _CadastrarPatrimonio(decimal quantidadePatrimonio, ItemNotaFiscalEntrada item, Input input,
        EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD,
        IDefinirPlanoContaContabil definirPlanoContaContabil,
        IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
        IDefinirPlanoContaGerencial definirPlanoContaGerencial,
        IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
        IDefinirContaCreditoCiap definirContaCreditoCiap,
        IDefinirContaDebitoCiap definirContaDebitoCiap)
    {
        // Database time, not server time, is handed to the history step.
        var dataHoraBD = obterDataHoraBD.Executar(dbContext);

        // The accounting account depends on the plan resolved on this line, so these two calls
        // must keep this order; any account may come back null and is then stored as a null Oid.
        var planoContaContabil = _DefinirPlanoContaContabil((item.TpoOid, item.FilialOid, dbContext, definirPlanoContaContabil));
        var contaPlanoContaContabil = _DefinirContaPlanoContaContabil((item.TpoOid, item.FilialOid, planoContaContabil, dbContext, definirContaPlanoContaContabil));
        var planoContaGerencial = _DefinirPlanoContaGerencial((item.FilialOid, dbContext, definirPlanoContaGerencial));
        var contaPlanoContaGerencial = _DefinirContaPlanoContaGerencial((item.TpoOid, dbContext, definirContaPlanoContaGerencial));
        var contaCreditoCiap = _DefinirContaCreditoCiap((item.TpoOid, dbContext, definirContaCreditoCiap));
        var contaDebitoCiap = _DefinirContaDebitoCiap((item.TpoOid, dbContext, definirContaDebitoCiap));

        // Computed once because it feeds both ValorIcms and the installment choice.
        var valorIcms = _CalcularValorIcms(item, quantidadePatrimonio, dbContext);

        // Sequencial falls back to 0 when item.Item is not an integer; NumeroNotaFiscal becomes
        // 1234/1 for note 1234 with Serie 1, and just 1234 when Serie is blank; both dates take
        // DataChegada.
        var cadastroItemAtivoFixo = new CadastroItemAtivoFixo
        {
            ControlePatrimonio = _ObterProximoNumeroControlePatrimonio(dbContext),
            CodigoPatrimonio = _ObterProximoCodigoPatrimonio(item.CodigoFilial, item.NumeroOrdem, item.NumeroNota, dbContext),
            CodigoFilial = item.CodigoFilial,
            NumeroOrdem = item.NumeroOrdem,
            Sequencial = int.TryParse(item.Item, out var sequencial) ? sequencial : 0,
            CodigoProduto = item.CodigoProduto,
            Descricao = item.Descricao,
            NumeroNotaFiscal = string.IsNullOrWhiteSpace(item.Serie) ? item.NumeroNota : $"{item.NumeroNota}/{item.Serie}",
            FornecedorOid = item.FornecedorOid,
            NomeFornecedor = item.NomeFornecedor,
            DataAquisicao = item.DataChegada,
            DataIncorporacao = item.DataChegada,
            QuantidadeAdquirida = quantidadePatrimonio,
            ValorAquisicao = _CalcularValorAquisicao(item, quantidadePatrimonio, dbContext),
            ValorFreteItem = _CalcularValorFreteItem(item, quantidadePatrimonio, dbContext),
            ValorIcms = valorIcms,
            ValorIcmsSubstituicaoTributaria = _CalcularValorIcmsSubstituicaoTributaria(item, quantidadePatrimonio, dbContext),
            NumeroParcelasCiap = valorIcms > 0 ? _NUMERO_PARCELAS_CIAP : 0,
            UltimaParcelaCiap = 0,
            BaixaCiap = false,
            PatrimonioBaixado = false,
            PlanoContaContabilOid = planoContaContabil?.Oid,
            ContaPlanoContaContabilOid = contaPlanoContaContabil?.Oid,
            PlanoContaGerencialOid = planoContaGerencial?.Oid,
            ContaPlanoContaGerencialOid = contaPlanoContaGerencial?.Oid,
            ContaCreditoCiapOid = contaCreditoCiap?.Oid,
            ContaDebitoCiapOid = contaDebitoCiap?.Oid,
            FlagCriacao = CreditoIcmsAtivoPermanenteFlagCriacao.Automatico
        };
        dbContext.CadastroItensAtivoFixo.Add(cadastroItemAtivoFixo);

        // Matched by NumeroOrdem and Item; the first match is used.
        var complementoItem = dbContext.ItensNotaFiscalEntradaComplemento
            .FirstOrDefault(p => p.NumeroOrdem == item.NumeroOrdem && p.Item == item.Item);

        // Without a complement row nothing is added, and the asset is still saved.
        if (complementoItem != null)
        {
            // A null quantity counts as 0: with 2 already recorded and 3 now it becomes 5; with
            // null it becomes 3.
            complementoItem.QuantidadePatrimonio = (complementoItem.QuantidadePatrimonio ?? 0) + quantidadePatrimonio;
        }

        _InserirHistorico(cadastroItemAtivoFixo, dataHoraBD, input, dbContext);

        dbContext.SaveChanges();

        // Read after the save, from the value set when the record was built.
        return cadastroItemAtivoFixo.ControlePatrimonio;
    }
}
