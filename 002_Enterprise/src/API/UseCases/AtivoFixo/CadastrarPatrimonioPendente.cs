/*
 * Creates fixed-asset records for entry invoice items received in the input month at the chosen
 * branches. The items must come from updated, uncancelled notes, belong to a TPO that qualifies
 * through its ancestor configuration, and still have quantity not yet turned into assets.
 * Depending on a per-TPO integration flag, an item is registered either one unit at a time or as a
 * single record of its whole remaining quantity. Each registration and its inconsistency check run
 * in a transaction of their own. An optional progress monitor is started with an expected count
 * and advanced after each commit.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Progresso;

namespace Enterprise.UseCases.AtivoFixo;

public partial class CadastrarPatrimonioPendente : ICadastrarPatrimonioPendente
{
    /// <summary>
    /// Builds the candidate list with one query and then loops over it. The definir* services are
    /// only passed on to the registration and inconsistency helpers. A registration failure is
    /// rethrown after rollback, so Processado = true is returned only when every item went through.
    /// </summary>
    private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IMonitorProgresso? monitorProgresso, IObterDataHoraBD obterDataHoraBD, IDefinirPlanoContaContabil definirPlanoContaContabil, IDefinirContaPlanoContaContabil definirContaPlanoContaContabil, IDefinirPlanoContaGerencial definirPlanoContaGerencial, IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial, IDefinirContaCreditoCiap definirContaCreditoCiap, IDefinirContaDebitoCiap definirContaDebitoCiap, IVerificarInconsistenciasCadastroAutomaticoPatrimonio verificarInconsistenciasCadastroAutomaticoPatrimonio)
    {
        // For each TPO, takes the ancestor rows in DescendenciasTpo where the TPO is the lower
        // end. It keeps those whose upper TPO has an interference row for integration 41792, and
        // finds the lowest Nivel among them.
        var maximoNivel = dbContext.TPOs.Join(dbContext.DescendenciasTpo, a => a.Oid, b => b.TpoInferior, (a, b) => new { Tpo = a, DescendenciaTpo = b })
            .Join(dbContext.TpoInterferencias, a => new { TpoOid = a.DescendenciaTpo.TpoSuperior, TpoIntegracaoOid = 41792 }, b => new { b.TpoOid, b.TpoIntegracaoOid }, (a, b) => new { a.Tpo, a.DescendenciaTpo, TpoInterferencia = b })
            .GroupBy(p => p.Tpo.Oid).Select(p => new { Oid = p.Key, Nivel = p.Min(q => q.DescendenciaTpo.Nivel) });

        // Repeats the same joins but keeps only the interference rows at that lowest Nivel, so
        // deeper rows are ignored. The TPO qualifies when such a row has Valor "S" and the TPO Oid
        // is above 7. Example: with "N" at level 0 and "S" at level 2, only the level 0 "N" counts
        // and the TPO is dropped.
        var maximoNivelGerencial = dbContext.TPOs.Join(dbContext.DescendenciasTpo, a => a.Oid, b => b.TpoInferior, (a, b) => new { Tpo = a, DescendenciaTpo = b })
            .Join(dbContext.TpoInterferencias, a => new { TpoOid = a.DescendenciaTpo.TpoSuperior, TpoIntegracaoOid = 41792 }, b => new { b.TpoOid, b.TpoIntegracaoOid }, (a, b) => new { a.Tpo, a.DescendenciaTpo, TpoInterferencia = b })
            .Join(maximoNivel, a => new { a.Tpo.Oid, a.DescendenciaTpo.Nivel }, b => new { b.Oid, b.Nivel }, (a, b) => new { a.Tpo, a.TpoInterferencia })
            .Where(p => p.Tpo.Oid > 7)
            .Where(p => p.TpoInterferencia.Valor == "S")
            .Select(p => new { Oid = p.Tpo.Oid, HierarquiaNumero = p.Tpo.HierarquiaNumero, HierarquiaMascara = p.Tpo.HierarquiaMascara });

        // Month bounds for the DataChegada filter. DaysInMonth supplies the last day, for example
        // 30 for Mes 4. An invalid Mes or Ano makes the DateTime constructor throw.
        var primeiroDiaMes = new DateTime(input.Ano, input.Mes, 1);
        var ultimoDiaMes = new DateTime(input.Ano, input.Mes, DateTime.DaysInMonth(input.Ano, input.Mes));

        // Inner joins drop items with no matching branch, supplier, or qualifying TPO (the note's
        // TPO is matched against HierarquiaNumero). The setting, standard text and product joins
        // are left joins, so those values may be null. A branch setting (ItemOid = branch Oid)
        // overrides the general one under ItemOid 1. An item passes when its asset quantity is
        // below its quantity and either the effective setting is "S" or a standard text exists.
        // The standard text then supplies the code and description. Example: Quantidade 5 with
        // QuantidadePatrimonio 2 passes with QuantidadeRestante 3.
        var itensNotasFiscaisEntradas = dbContext.ItensNotasFiscaisEntradas.Join(dbContext.Filiais, a => a.Nota.CodigoFilial, b => b.CodigoFilial, (a, b) => new { ItemNotaFiscalEntrada = a, Filial = b })
            .Join(maximoNivelGerencial, a => a.ItemNotaFiscalEntrada.Nota.TPO, b => b.HierarquiaNumero, (a, b) => new { a.ItemNotaFiscalEntrada, a.Filial, TPO = b })
            .Join(dbContext.PessoasJuridicas, a => a.ItemNotaFiscalEntrada.Nota.OidFornecedor, b => b.Oid, (a, b) => new { a.ItemNotaFiscalEntrada, a.Filial, a.TPO, Fornecedor = b })
            .GroupJoin(dbContext.Aditivos.Where(p => new string[] { "S", "N" }.Contains(p.ValorTexto)),
            a => new { ItemOid = a.Filial.Oid, NomeInterno = "ATIVO_FIXO_PERMITE_PRODUTOS_COMO_PATRIMONIO" },
            b => new { ItemOid = b.ItemOid, NomeInterno = b.DadoAdicional.Categoria.NomeInterno },
            (a, b) => new { a.ItemNotaFiscalEntrada, a.Filial, a.TPO, a.Fornecedor, AtivoFixoPermiteProdutosComoPatrimonioFilial = b })
            .SelectMany(p => p.AtivoFixoPermiteProdutosComoPatrimonioFilial.DefaultIfEmpty(), (p, q) => new { p.ItemNotaFiscalEntrada, p.Filial, p.TPO, p.Fornecedor, AtivoFixoPermiteProdutosComoPatrimonioFilial = q })
            .GroupJoin(dbContext.Aditivos.Where(p => new string[] { "S", "N" }.Contains(p.ValorTexto)),
            a => new { ItemOid = 1, NomeInterno = "ATIVO_FIXO_PERMITE_PRODUTOS_COMO_PATRIMONIO" },
            b => new { ItemOid = b.ItemOid, NomeInterno = b.DadoAdicional.Categoria.NomeInterno },
            (a, b) => new { a.ItemNotaFiscalEntrada, a.Filial, a.TPO, a.Fornecedor, a.AtivoFixoPermiteProdutosComoPatrimonioFilial, AtivoFixoPermiteProdutosComoPatrimonioGeral = b }).SelectMany(p => p.AtivoFixoPermiteProdutosComoPatrimonioGeral.DefaultIfEmpty(), (p, r) => new { p.ItemNotaFiscalEntrada, p.Filial, p.TPO, p.Fornecedor, p.AtivoFixoPermiteProdutosComoPatrimonioFilial, AtivoFixoPermiteProdutosComoPatrimonioGeral = r })
            .GroupJoin(dbContext.TextosPadrao, a => a.ItemNotaFiscalEntrada.CodigoProduto, b => b.CodigoProduto, (a, b) => new { a.ItemNotaFiscalEntrada, a.Filial, a.TPO, a.Fornecedor, a.AtivoFixoPermiteProdutosComoPatrimonioFilial, a.AtivoFixoPermiteProdutosComoPatrimonioGeral, TextoPadrao = b })
            .SelectMany(p => p.TextoPadrao.DefaultIfEmpty(), (p, s) => new { p.ItemNotaFiscalEntrada, p.Filial, p.TPO, p.Fornecedor, p.AtivoFixoPermiteProdutosComoPatrimonioFilial, p.AtivoFixoPermiteProdutosComoPatrimonioGeral, TextoPadrao = s })
            .GroupJoin(dbContext.Produtos, a => a.ItemNotaFiscalEntrada.CodigoProduto, b => b.Codigo, (a, b) => new { a.ItemNotaFiscalEntrada, a.Filial, a.TPO, a.Fornecedor, a.AtivoFixoPermiteProdutosComoPatrimonioFilial, a.AtivoFixoPermiteProdutosComoPatrimonioGeral, a.TextoPadrao, Produto = b }).SelectMany(p => p.Produto.DefaultIfEmpty(), (p, t) => new { p.ItemNotaFiscalEntrada, p.Filial, p.TPO, p.Fornecedor, p.AtivoFixoPermiteProdutosComoPatrimonioFilial, p.AtivoFixoPermiteProdutosComoPatrimonioGeral, p.TextoPadrao, Produto = t }).Where(p => p.ItemNotaFiscalEntrada.Nota.Atualizado == true).Where(p => p.ItemNotaFiscalEntrada.Nota.DataCancelamento == null).Where(p => p.ItemNotaFiscalEntrada.Nota.DataChegada >= primeiroDiaMes).Where(p => p.ItemNotaFiscalEntrada.Nota.DataChegada <= ultimoDiaMes).Where(p => input.CodigosFiliais.Contains(p.ItemNotaFiscalEntrada.Nota.CodigoFilial))
            .Where(p => (p.ItemNotaFiscalEntrada.Complemento.QuantidadePatrimonio ?? 0) - (decimal?)p.ItemNotaFiscalEntrada.Quantidade < 0 && ((p.AtivoFixoPermiteProdutosComoPatrimonioFilial == null ? p.AtivoFixoPermiteProdutosComoPatrimonioGeral.ValorTexto : p.AtivoFixoPermiteProdutosComoPatrimonioFilial.ValorTexto) == "S" || p.TextoPadrao != null))
            .Select(p => new ItemNotaFiscalEntrada
            {
                NumeroOrdem = p.ItemNotaFiscalEntrada.Nota.NumeroOrdem,
                TpoOid = p.TPO.Oid,
                HierarquiaMascara = p.TPO.HierarquiaMascara.TrimEnd(),
                CodigoFilial = p.ItemNotaFiscalEntrada.Nota.CodigoFilial,
                FilialOid = p.Filial.Oid,
                NumeroNota = p.ItemNotaFiscalEntrada.Nota.NumeroNota.TrimEnd(),
                Serie = p.ItemNotaFiscalEntrada.Nota.Serie.TrimEnd(),
                FornecedorOid = p.ItemNotaFiscalEntrada.Nota.OidFornecedor,
                NomeFornecedor = p.Fornecedor.Nome.TrimEnd(),
                DataChegada = p.ItemNotaFiscalEntrada.Nota.DataChegada,
                CodigoProduto = p.TextoPadrao != null ? p.TextoPadrao.CodigoProduto : p.Produto.Codigo,
                Descricao = (p.TextoPadrao != null ? p.TextoPadrao.Descricao : p.Produto.DescricaoCurta).TrimEnd(),
                Item = p.ItemNotaFiscalEntrada.Item,
                Quantidade = p.ItemNotaFiscalEntrada.Quantidade,
                FatorConversao = p.ItemNotaFiscalEntrada.FatorConversao,
                PrecoTotal = p.ItemNotaFiscalEntrada.PrecoTotal,
                ValorIpi = p.ItemNotaFiscalEntrada.ValorIpi,
                ValorDespesasInclusas = p.ItemNotaFiscalEntrada.Complemento.ValorDespesasInclusas ?? 0,
                ValorFrete = p.ItemNotaFiscalEntrada.Complemento.ValorFrete ?? 0,
                ValorSubstituicaoTributaria = p.ItemNotaFiscalEntrada.ValorSubstituicaoTributaria,
                ValorDesconto = p.ItemNotaFiscalEntrada.Complemento.ValorDesconto ?? 0,
                ValorIcms = p.ItemNotaFiscalEntrada.Complemento.ValorICMS ?? 0,
                BaseIcms = p.ItemNotaFiscalEntrada.BaseIcms ?? 0,
                AliquotaIcms = p.ItemNotaFiscalEntrada.AliquotaIcms,
                QuantidadePatrimonio = p.ItemNotaFiscalEntrada.Complemento.QuantidadePatrimonio ?? 0,
                QuantidadeRestante = p.ItemNotaFiscalEntrada.Quantidade - (p.ItemNotaFiscalEntrada.Complemento.QuantidadePatrimonio ?? 0)
            }).OrderBy(p => p.NumeroOrdem).ToList();

        // Expected progress total, mirroring the loop below. A TPO whose per-unit flag is "S"
        // contributes its remaining quantity cast to int; any other TPO contributes 1.
        var quantidadeTotal = itensNotasFiscaisEntradas.Sum(p => { var integracoesTpo = _ObterIntegracoesTpo.Invoke((p.TpoOid, dbContext)).Resultado; if (string.Compare(integracoesTpo[CodigosTpoIntegracao.ATIVO_FIXO_CADASTRO_PATRIMONIO_POR_UNIDADE], "S") == 0) return (int)p.QuantidadeRestante; else return 1; });
        var contador = 0;

        if (monitorProgresso != null)
            monitorProgresso.Iniciar(quantidadeTotal);

        // Items arrive sorted by NumeroOrdem.
        foreach (var item in itensNotasFiscaisEntradas)
        {
            var integracoesTpo = _ObterIntegracoesTpo.Invoke((item.TpoOid, dbContext)).Resultado;
            // Size of each registration: 1 when the per-unit flag is "S", otherwise the whole
            // remaining quantity, so the while loop runs once. Example: remaining 3 per unit gives
            // three registrations of 1 each.
            var quantidadePatrimonio = string.Compare(integracoesTpo[CodigosTpoIntegracao.ATIVO_FIXO_CADASTRO_PATRIMONIO_POR_UNIDADE], "S") == 0 ? 1 : item.QuantidadeRestante;
            var quantidadeRestante = item.QuantidadeRestante;

            while (quantidadeRestante > 0)
            {
                // Each registration gets its own transaction, so records already committed stay
                // even if a later one fails.
                var transactionContext = new Enterprise.DB.TransactionContext.TransactionContext();

                try
                {
                    transactionContext.BeginTransaction(dbContext);

                    var mes = _CadastrarPatrimonio(quantidadePatrimonio, item, input, dbContext, obterDataHoraBD, definirPlanoContaContabil, definirContaPlanoContaContabil, definirPlanoContaGerencial, definirContaPlanoContaGerencial, definirContaCreditoCiap, definirContaDebitoCiap);

                    // The helper returns a nullable value. Null or non-positive skips the check;
                    // otherwise the check runs inside the same transaction, before the commit.
                    if (mes > 0)
                    {
                        _VerificarInconsistencias(mes.Value, input.UsuarioOid, input.Mes, input.Ano, dbContext, transactionContext, obterDataHoraBD, definirPlanoContaContabil, definirContaPlanoContaContabil, definirPlanoContaGerencial, definirContaPlanoContaGerencial, definirContaCreditoCiap, definirContaDebitoCiap, verificarInconsistenciasCadastroAutomaticoPatrimonio);
                    }

                    transactionContext.Commit();
                }
                catch
                {
                    // Undoes only the current registration and rethrows, which stops the remaining
                    // items and progress updates.
                    transactionContext.Rollback();
                    throw;
                }

                // Progress advances only after a successful commit.
                if (monitorProgresso != null)
                    monitorProgresso.ReportarProgresso(++contador);

                // Zero or below ends the loop. For items that are not per unit, this single
                // subtraction always reaches zero.
                quantidadeRestante = quantidadeRestante - quantidadePatrimonio;
            }
        }

        // Reached only if no registration threw.
        return new Output() { Processado = true };
    }
}
