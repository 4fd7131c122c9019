/*
 * Lists CIAP credit-control items together with their fixed-asset record, incoming invoice and
 * supplier, narrowed by optional criteria in Input. Executar first runs a validation pipeline, and
 * some of its rules query the database. A failed rule becomes an E000A error. If validation
 * passes, a filtered join is built, projected into OutputItem rows, sorted and materialized. Any
 * exception from either phase is returned as a failed ResultadoOperacao rather than thrown.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Collections.Generic;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AtivoFixo;

public class ObterPatrimoniosProcessadosCiap : IObterPatrimoniosProcessadosCiap
{
    /// <summary>
    /// Validation must come before the query so that an invalid period or code stops the run before
    /// any report rows are read. The catch also covers database errors raised by the validation
    /// rules.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // erroSistema is only filled when this returns false.
            if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            var output = _ContinuarAposValidacoes(input, dbContext);

            return ResultadoOperacao<Output>.Sucesso(output);
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
    {
        // The rules check that Ano has exactly four characters when set (2024 passes, 999 fails)
        // and that Mes lies between 1 and 12. Mes and Ano must be given together, so Mes=5 without
        // Ano yields "Informe o ano.". When a period is given, at least one control header for
        // that month and year must exist. A patrimony code must exist in the asset register. An
        // invoice must match on both NumeroNota and Serie, and the NumeroOrdem of the first
        // matching invoice must appear in the asset register.
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => !p.Ano.HasValue || p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
            .Adicionar(p => !p.Mes.HasValue || p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
            .Adicionar(p => p.Mes.HasValue == p.Ano.HasValue, p => p.Mes.HasValue ? "Informe o ano." : "Informe o mês.")
            .Adicionar(
                p => !p.Ano.HasValue && !p.Mes.HasValue || dbContext.ControleCreditoIcmsAtivoPermanente.Where(q => q.MesAnoCalculo.Value.Month == p.Mes).Where(q => q.MesAnoCalculo.Value.Year == p.Ano).Any(),
                "CIAP não processado para este período.")
            .Adicionar(
                p => string.IsNullOrWhiteSpace(p.CodigoPatrimonio) || dbContext.CadastroItensAtivoFixo.Where(q => q.CodigoPatrimonio == p.CodigoPatrimonio).Any(),
                "Código de patrimônio não cadastrado.")
            .Adicionar(
                p => string.IsNullOrWhiteSpace(p.NumeroNota) || dbContext.NotasFiscaisEntradas.Where(q => q.NumeroNota == p.NumeroNota).Where(q => q.Serie == p.Serie).Any(),
                "Nota informada não encontrada.")
            .Adicionar(
                p => string.IsNullOrWhiteSpace(p.NumeroNota) || dbContext.CadastroItensAtivoFixo.Where(q => q.NumeroOrdem == dbContext.NotasFiscaisEntradas.Where(r => r.NumeroNota == p.NumeroNota).Where(r => r.Serie == p.Serie).Select(r => r.NumeroOrdem).First()).Any(),
                "Nota informada não está relacionada ao cadastro de patrimônio.")
            .Executar();

        // The pipeline's message is passed as the %mensagem value of the E000A message template.
        if (!resultadoValidacao.DadosValidos)
        {
            var mensagem = new ObterMensagemErro().Executar("E000A",
                new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } });

            erroSistema = new ErroSistema() { CodigoErro = "E000A", Mensagem = mensagem };

            return false;
        }

        // A null error signals success to Executar.
        erroSistema = null;

        return true;
    }

    /// <summary>
    /// Inner joins link each item to its asset by CodigoPatrimonio, the asset to its invoice by
    /// NumeroOrdem, and the asset's FornecedorOid to Pessoas.Oid. Items missing any of these links
    /// drop out. Each filter below is added only when its input is set, so an Input with every
    /// field empty returns every joined row.
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        var consulta = dbContext.ControleCreditoIcmsAtivoPermanenteItens
            .Join(dbContext.CadastroItensAtivoFixo, a => a.CodigoPatrimonio, b => b.CodigoPatrimonio, (a, b) => new { ControleCreditoIcmsAtivoPermanenteItem = a, ControleCreditoIcmsAtivoPermanente = a.ControleCreditoIcmsAtivoPermanente, CadastroItemAtivoFixo = b })
            .Join(dbContext.NotasFiscaisEntradas, a => a.CadastroItemAtivoFixo.NumeroOrdem, b => b.NumeroOrdem, (a, b) => new { ControleCreditoIcmsAtivoPermanenteItem = a.ControleCreditoIcmsAtivoPermanenteItem, ControleCreditoIcmsAtivoPermanente = a.ControleCreditoIcmsAtivoPermanente, CadastroItemAtivoFixo = a.CadastroItemAtivoFixo, NotaFiscalEntrada = b })
            .Join(dbContext.Pessoas, a => a.CadastroItemAtivoFixo.FornecedorOid, b => b.Oid, (a, b) => new { ControleCreditoIcmsAtivoPermanenteItem = a.ControleCreditoIcmsAtivoPermanenteItem, ControleCreditoIcmsAtivoPermanente = a.ControleCreditoIcmsAtivoPermanente, CadastroItemAtivoFixo = a.CadastroItemAtivoFixo, NotaFiscalEntrada = a.NotaFiscalEntrada, Fornecedor = b } );

        if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
            consulta = consulta.Where(p => p.ControleCreditoIcmsAtivoPermanente.CodigoFilial == input.CodigoFilial);

        // Both values are required here. Validation already guarantees that they come as a pair.
        if (input.Mes.HasValue && input.Ano.HasValue)
            consulta = consulta.Where(p => p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Month == input.Mes.Value).Where(p => p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Year == input.Ano.Value);

        if (!string.IsNullOrWhiteSpace(input.CodigoPatrimonio))
            consulta = consulta.Where(p => p.ControleCreditoIcmsAtivoPermanenteItem.CodigoPatrimonio == input.CodigoPatrimonio);

        // NumeroNota and Serie filter independently here, unlike validation, where Serie is always
        // matched together with NumeroNota.
        if (!string.IsNullOrWhiteSpace(input.NumeroNota))
            consulta = consulta.Where(p => p.NotaFiscalEntrada.NumeroNota == input.NumeroNota);

        if (!string.IsNullOrWhiteSpace(input.Serie))
            consulta = consulta.Where(p => p.NotaFiscalEntrada.Serie == input.Serie);

        // A null or empty list skips this filter. Otherwise the query keeps only invoices whose
        // TPO is in the list.
        if (input.Tpo?.Count > 0)
            consulta = consulta.Where(p => input.Tpo.Contains(p.NotaFiscalEntrada.TPO));

        // This matches the invoice's OidFornecedor, not the asset's FornecedorOid that the
        // supplier join uses.
        if (input.Fornecedores?.Count > 0)
            consulta = consulta.Where(p => input.Fornecedores.Contains(p.NotaFiscalEntrada.OidFornecedor));

        if (input.ControlePatrimonio.HasValue)
            consulta = consulta.Where(p => p.CadastroItemAtivoFixo.ControlePatrimonio == input.ControlePatrimonio.Value);

        // TrimEnd removes trailing spaces from the stored text columns. MesAno renders the
        // calculation date as MM/yyyy, so March 2024 becomes "03/2024". Sorting by filial, then
        // patrimony, then Ano and Mes lists each asset's installments in date order.
        var saida = consulta.Select(p => new OutputItem()
        {
            CodigoFilial = p.ControleCreditoIcmsAtivoPermanente.CodigoFilial,
            CodigoPatrimonio = p.ControleCreditoIcmsAtivoPermanenteItem.CodigoPatrimonio.TrimEnd(),
            Descricao = p.CadastroItemAtivoFixo.Descricao.TrimEnd(),
            NumeroNota = p.NotaFiscalEntrada.NumeroNota.TrimEnd(),
            Serie = p.NotaFiscalEntrada.Serie.TrimEnd(),
            DataAquisicao = p.CadastroItemAtivoFixo.DataAquisicao,
            Fornecedor = p.Fornecedor.Nome.TrimEnd(),
            ValorAquisicao = p.CadastroItemAtivoFixo.ValorAquisicao,
            ValorIcms = p.CadastroItemAtivoFixo.ValorIcms,
            NumeroParcela = p.ControleCreditoIcmsAtivoPermanenteItem.NumeroParcela,
            ValorIcmsApropriar = p.ControleCreditoIcmsAtivoPermanenteItem.ValorIcmsApropriar,
            CoeficienteAproveitamentoIcms = p.ControleCreditoIcmsAtivoPermanenteItem.CoeficienteAproveitamentoIcms,
            ValorIcmsApropriado = p.ControleCreditoIcmsAtivoPermanenteItem.ValorIcmsApropriado,
            PeriodoEnviado = p.ControleCreditoIcmsAtivoPermanenteItem.PeriodoEnviado,
            Baixado = p.CadastroItemAtivoFixo.BaixaCiap,
            ControlePatrimonio = p.CadastroItemAtivoFixo.ControlePatrimonio,
            CiapItemOid = p.ControleCreditoIcmsAtivoPermanenteItem.CiapItemOid,
            MesAno = string.Format("{0:MM/yyyy}", p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo),
            Mes = p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Month,
            Ano = p.ControleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Year,
        })
        .OrderBy(p => p.CodigoFilial).ThenBy(p => p.CodigoPatrimonio).ThenBy(p => p.Ano).ThenBy(p => p.Mes);

        // The query runs against the database only here, in one round trip.
        var lista = saida.ToList();

        return new Output()
        {
            Patrimonios = lista
        };
    }

    /// <summary>
    /// A null or blank field means that criterion is not applied.
    /// </summary>
    public record Input
    {
        public string CodigoFilial { get; set; }
        public int? Mes { get; set; }
        public int? Ano { get; set; }
        public string CodigoPatrimonio { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public List<string> Tpo { get; set; }
        /// <summary>
        /// These are supplier Oids, compared with NotaFiscalEntrada.OidFornecedor.
        /// </summary>
        public List<int> Fornecedores { get; set; }
        public int? ControlePatrimonio { get; set; }
    }

    public record Output
    {
        public List<OutputItem> Patrimonios { get; set; }
    }

    /// <summary>
    /// One row per credit-control item and calculation period of an asset.
    /// </summary>
    public record OutputItem
    {
        public string CodigoFilial { get; set; }
        public string CodigoPatrimonio { get; set; }
        public string Descricao { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public DateTime? DataAquisicao { get; set; }
        public string Fornecedor { get; set; }
        public decimal? ValorAquisicao { get; set; }
        public decimal ValorIcms { get; set; }
        public int NumeroParcela { get; set; }
        public decimal ValorIcmsApropriar { get; set; }
        public decimal CoeficienteAproveitamentoIcms { get; set; }
        public decimal ValorIcmsApropriado { get; set; }
        public string PeriodoEnviado { get; set; }
        /// <summary>
        /// This is copied from the asset's BaixaCiap flag.
        /// </summary>
        public bool Baixado { get; set; }
        public int? ControlePatrimonio { get; set; }
        public int CiapItemOid { get; set; }
        /// <summary>
        /// MesAno is display text. Mes and Ano hold the same period as numbers and serve as the
        /// sort keys.
        /// </summary>
        public string MesAno { get; set; }
        public int Mes { get; set; }
        public int Ano { get; set; }
    }
}
