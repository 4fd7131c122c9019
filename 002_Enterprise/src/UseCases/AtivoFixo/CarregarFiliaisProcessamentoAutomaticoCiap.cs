/*
 * Validates a request holding branch codes, a month and a year, then lists those branches with two
 * flags: whether each takes part in automatic CIAP processing, and whether its CIAP credit control
 * for that month is marked processed. Executar runs validation first and queries the database only
 * when validation passes. Failed checks become an E000A error, and exceptions become a failure
 * result instead of propagating. Participation comes from the branch's own additive when one
 * exists; otherwise it comes from a general additive whose item id is 1.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Enterprise.UseCases.AtivoFixo
{
    public class CarregarFiliaisProcessamentoAutomaticoCiap : ICarregarFiliaisProcessamentoAutomaticoCiap
    {
        #region Metodos publicos

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation must come first because _ContinuarAposValidacoes reads
                // input.CodigosFiliais, Mes and Ano without checking them again.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                // This also covers exceptions raised while the query runs, since the query only
                // executes at ToList inside _ContinuarAposValidacoes.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        #endregion Metodos publicos

        #region Validações

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // The year needs both checks: -123 has four characters but fails Ano > 0, while 999 is
            // positive but fails the length check; 2024 passes both.
            var validacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p is not null, "Dados de entrada inválidos.")
                .Adicionar(p => p.CodigosFiliais != null && p.CodigosFiliais.Count > 0, "Informe ao menos uma filial.")
                .Adicionar(p => p.Ano > 0, "Informe o ano.")
                .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
                .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
                .Executar();

            if (!validacao.DadosValidos)
            {
                // The pipeline's message is placed into the E000A template through the %mensagem
                // placeholder.
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        ["%mensagem"] = validacao.Mensagem
                    })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // This is a left join of each branch to its own additive in the participation
            // category. Only values "S" or "N" are kept before the join, so any other value counts
            // as no branch setting, and the general setting applies.
            var filiaisCiap = from filial in dbContext.Filiais
                              join participaCiapAditivo in (from aditivo in dbContext.Aditivos where new string[] { "S", "N" }.Contains(aditivo.ValorTexto) select aditivo)
                                    on new { a = filial.Oid, b = "ATIVO_FIXO_PARTICIPA_AUTOMACAO_CIAP" } equals
                                       new { a = participaCiapAditivo.ItemOid, b = participaCiapAditivo.DadoAdicional.Categoria.NomeInterno } into filialCiap
                              from participaCiapFilial in filialCiap.DefaultIfEmpty()
                              select new { Filial = filial, ParticipaProcessamentoAutomaticoCIAPFilial = participaCiapFilial };

            // The general participation additive (ItemOid 1) is left-joined onto every branch row.
            // It is not restricted to "S"/"N", so only an exact "S" counts as participating.
            var filiaisCiapGeral = from filial in filiaisCiap
                                   join participaCiapGeralAditivo in dbContext.Aditivos
                                        on new { a = 1, b = "ATIVO_FIXO_PARTICIPA_AUTOMACAO_CIAP" } equals
                                           new { a = participaCiapGeralAditivo.ItemOid, b = participaCiapGeralAditivo.DadoAdicional.Categoria.NomeInterno } into filialCiapGeral
                                   from participaCiapGeral in filialCiapGeral.DefaultIfEmpty()
                                   select new 
                                   { 
                                       Filial = filial.Filial, 
                                       ParticipaProcessamentoAutomaticoCIAPFilial = filial.ParticipaProcessamentoAutomaticoCIAPFilial, 
                                       ParticipaProcessamentoAutomaticoCIAPGeral = participaCiapGeral 
                                   };

            // Control rows match on branch code plus the month and year of MesAnoCalculo, so Mes 3
            // and Ano 2024 match any date in March 2024. The day is ignored.
            var filiaisCiapGeralCiapFilial = from filial in filiaisCiapGeral
                                             join controleCreditoIcmsAtivoPermanente in dbContext.ControleCreditoIcmsAtivoPermanente
                                                on new { a = filial.Filial.CodigoFilial, b = input.Mes, c = input.Ano } equals
                                                       new { a = controleCreditoIcmsAtivoPermanente.CodigoFilial, b = controleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Month, c = controleCreditoIcmsAtivoPermanente.MesAnoCalculo.Value.Year } into filialCiapGeralCiapFilial
                                             from controleCreditoIcmsAtivoPermanente in filialCiapGeralCiapFilial.DefaultIfEmpty()
                                             select new
                                             {
                                                 Filial = filial.Filial,
                                                 ParticipaProcessamentoAutomaticoCIAPFilial = filial.ParticipaProcessamentoAutomaticoCIAPFilial,
                                                 ParticipaProcessamentoAutomaticoCIAPGeral = filial.ParticipaProcessamentoAutomaticoCIAPGeral,
                                                 ControleCreditoIcmsAtivoPermanente = controleCreditoIcmsAtivoPermanente
                                             };

            // The branch filter is applied to the composed query, so it runs in the same database
            // query rather than in memory.
            var filiaisSelecionadas = filiaisCiapGeralCiapFilial
                .Where(p => input.CodigosFiliais.Contains(p.Filial.CodigoFilial));

            return new Output()
            {
                Filiais = filiaisSelecionadas.Select(p => new OutputItem()
                {
                     CodigoFilial = p.Filial.CodigoFilial,
                     Nome = p.Filial.Nome,
                     ParticipaProcessamentoAutomaticoCiap = p.ParticipaProcessamentoAutomaticoCIAPFilial == null
                        ? p.ParticipaProcessamentoAutomaticoCIAPGeral.ValorTexto == "S"
                        : p.ParticipaProcessamentoAutomaticoCIAPFilial.ValorTexto == "S",
                     CiapProcessado = p.ControleCreditoIcmsAtivoPermanente != null
                        ? p.ControleCreditoIcmsAtivoPermanente.Processado
                        : false
                })
                .OrderBy(p => p.CodigoFilial)
                .ToList()
            };
        }
        #endregion Validações

        #region Records

        /// <summary>
        /// Executar accepts this only when CodigosFiliais is non-empty, Mes is 1 to 12, and Ano is
        /// positive with four digits.
        /// </summary>
        public record Input
        {
            public List<string> CodigosFiliais { get; set; }
            public int Mes { get; set; }
            public int Ano { get; set; }
        }

        public record Output
        {
            public List<OutputItem> Filiais { get; set; }
        }

        public record OutputItem
        {
            public string CodigoFilial { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// This is true when the branch additive is "S", or when there is no branch additive
            /// and the general additive is "S".
            /// </summary>
            public bool ParticipaProcessamentoAutomaticoCiap { get; set; }
            /// <summary>
            /// This is false when no control row exists for the branch in the requested month and
            /// year.
            /// </summary>
            public bool CiapProcessado { get; set; }
        }
        #endregion Records
    }
}
