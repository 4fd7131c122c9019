/*
 * Checks whether a fiscal note, found by its order number and by whether it is an entry ("E") or
 * exit ("S") note, falls inside the accounting periods of the charts of accounts linked to it.
 * Executar first runs the input validations, which also confirm that the note exists in the
 * matching table. Only after they pass does it query the linked periods and compare a date against
 * them. Validation failures come back as a failed ResultadoOperacao with code E000A, and an
 * exception is turned into a result instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.CustoMedio
{
    public class ValidarNotaDentroPeriodoContabil : IValidarNotaDentroPeriodoContabil
    {
        /// <summary>
        /// The caller supplies dbContext, and both the existence check and the period query read
        /// from it.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // A false return means erroSistema was filled. On true it is null and the period
                // query runs.
                if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
        {
            // The null check is listed first because every later rule dereferences p. The
            // existence rule reads the table chosen by TipoNotaFiscal, so a number that exists
            // only among exit notes fails when the input says "E".
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null,
                    "Dados de entrada inválidos.")
                .Adicionar(p => p.NumeroOrdem > 7,
                    p => $"Campo \"{nameof(Input.NumeroOrdem)}\" deve ser maior que {7}.")
                .Adicionar(p => p.TipoNotaFiscal is "E" or "S",
                    p => $"Campo \"{nameof(Input.TipoNotaFiscal)}\" deve ser \"E\" ou \"S\".")
                .Adicionar(p => p.TipoNotaFiscal == "E"
                    ? dbContext.NotasFiscaisEntradas.Any(q => q.NumeroOrdem == p.NumeroOrdem)
                    : dbContext.NotasFiscaisSaidas.Any(q => q.NumeroOrdem == p.NumeroOrdem),
                    p => $"Numero de Ordem [{p.NumeroOrdem}] não existe.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is inserted into the text for code E000A through the
                // "%mensagem" placeholder.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Both branches build the same query over different tables. Each TpoContabiliza is
            // joined to the notes whose TPO equals its Tpo.HierarquiaNumero, then to the note's
            // filial. A row is kept when FilialOid matches either the filial itself or the
            // filial's EmpresaOid. Plans with Oid 7, deleted plans and deleted Tpo rows are
            // dropped. The date carried along is DataChegada for entry notes and DataEmissao for
            // exit notes. Distinct collapses repeated plan and date combinations.
            var periodosPlanoDeContas = input.TipoNotaFiscal == "E"
               ? dbContext.TpoContabiliza
                    .Join(dbContext.NotasFiscaisEntradas,
                        a => a.Tpo.HierarquiaNumero,
                        b => b.TPO,
                        (a, b) => new
                        {
                            TpoContabiliza = a,
                            NotaFiscalEntrada = b
                        })
                    .Join(dbContext.Filiais,
                        a => a.NotaFiscalEntrada.CodigoFilial,
                        b => b.CodigoFilial,
                        (a, b) => new
                        {
                            a.TpoContabiliza,
                            a.NotaFiscalEntrada,
                            Filial = b,
                        })
                    .Where(p => p.NotaFiscalEntrada.NumeroOrdem == input.NumeroOrdem)
                    .Where(p => p.TpoContabiliza.FilialOid == p.Filial.Oid || p.TpoContabiliza.FilialOid == p.Filial.EmpresaOid)
                    .Where(p => p.TpoContabiliza.PlanoDeContas.Oid != 7)
                    .Where(p => !p.TpoContabiliza.PlanoDeContas.Excluido)
                    .Where(p => !p.TpoContabiliza.Tpo.Excluido)
                    .Select(p => new PeriodoPlanoDeContas
                    {
                        Oid = p.TpoContabiliza.PlanoDeContas.Oid,
                        Inicio = p.TpoContabiliza.PlanoDeContas.PeriodoInicial,
                        Fim = p.TpoContabiliza.PlanoDeContas.PeriodoFinal,
                        DataNotaFiscal = p.NotaFiscalEntrada.DataChegada,
                    })
                    .Distinct()
                    .ToList()
               : dbContext.TpoContabiliza
                    .Join(dbContext.NotasFiscaisSaidas,
                        a => a.Tpo.HierarquiaNumero,
                        b => b.TPO,
                        (a, b) => new
                        {
                            TpoContabiliza = a,
                            NotaFiscalSaida = b
                        })
                    .Join(dbContext.Filiais,
                        a => a.NotaFiscalSaida.CodigoFilial,
                        b => b.CodigoFilial,
                        (a, b) => new
                        {
                            a.TpoContabiliza,
                            a.NotaFiscalSaida,
                            Filial = b,
                        })
                    .Where(p => p.NotaFiscalSaida.NumeroOrdem == input.NumeroOrdem)
                    .Where(p => p.TpoContabiliza.FilialOid == p.Filial.Oid || p.TpoContabiliza.FilialOid == p.Filial.EmpresaOid)
                    .Where(p => p.TpoContabiliza.PlanoDeContas.Oid != 7)
                    .Where(p => !p.TpoContabiliza.PlanoDeContas.Excluido)
                    .Where(p => !p.TpoContabiliza.Tpo.Excluido)
                    .Select(p => new PeriodoPlanoDeContas
                    {
                        Oid = p.TpoContabiliza.PlanoDeContas.Oid,
                        Inicio = p.TpoContabiliza.PlanoDeContas.PeriodoInicial,
                        Fim = p.TpoContabiliza.PlanoDeContas.PeriodoFinal,
                        DataNotaFiscal = p.NotaFiscalSaida.DataEmissao,
                    })
                    .Distinct()
                    .ToList();

            // When Data is given, that one date is tested against every period. Otherwise each
            // row's own note date is used. A row counts as outside only when the date is before
            // Inicio or after Fim. Lifted comparisons with a null operand are false, so a plan
            // with Fim null never fails on its end bound, and a null note date never fails at all.
            // If no rows matched, Any is false and the result is true.
            var dentroPeriodoContabil = input.Data switch 
            {
                not null => !periodosPlanoDeContas.Any(p => input.Data < p.Inicio || input.Data > p.Fim),
                null     => !periodosPlanoDeContas.Any(p => p.DataNotaFiscal < p.Inicio || p.DataNotaFiscal > p.Fim)
            };

            return new Output
            {
                DentroPeriodoContabil = dentroPeriodoContabil
            };
        }
        /// <summary>
        /// Input record for Executar; all three properties are read by the validations or by the
        /// period check.
        /// </summary>
        public record Input
        {
            public int NumeroOrdem { get; set; }
            /// <summary>
            /// Only "E" and "S" pass validation, and the value picks both the existence table and
            /// the query branch.
            /// </summary>
            public string TipoNotaFiscal { get; set; }
            /// <summary>
            /// When set, this date replaces each note's own date in the period comparison.
            /// </summary>
            public DateTime? Data { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// True when no linked period rejects the tested date, including when no period is
            /// linked.
            /// </summary>
            public bool DentroPeriodoContabil { get; set; }
        }

        /// <summary>
        /// One projected row per linked chart of accounts, holding its period bounds and the note
        /// date to test.
        /// </summary>
        private record PeriodoPlanoDeContas
        {
            public int Oid { get; set; }
            public DateTime? Inicio { get; set; }
            public DateTime? Fim { get; set; }
            public DateTime? DataNotaFiscal { get; set; }
        }
    }
}
