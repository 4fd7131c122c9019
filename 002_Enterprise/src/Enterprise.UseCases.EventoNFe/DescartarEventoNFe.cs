/*
 * Discards an NF-e event by first checking that input was given and that an event with the
 * requested id exists, then deleting the event row together with its detail and history rows. The
 * deletes run inside a transaction that is opened only after validation passes. A validation
 * failure returns a failure result with error code E000A. Any exception triggers a rollback and is
 * turned into a failure result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.OpenApi.Any;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.EventoNFe
{
    public class DescartarEventoNFe : IDescartarEventoNFe
    {
        public record Input
        {
            public int EventoId { get; set; }
        }

        public record Output
        {
            public bool Descartou { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Validation runs before BeginTransaction, so a failed check returns without
                // opening a transaction.
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                transactionContext.BeginTransaction(dbContext);

                // Commit is reached only after all three deletes finish; an exception from any of
                // them jumps to the catch instead.
                var resultado = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // Rollback is also called when the exception comes from validation, before
                // BeginTransaction has run.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
        {
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                //Verifica se os dados de entrada são válidos
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)) is not null, p => $"ID do evento [{p.EventoId}] não localizado.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's combined message is inserted into the E000A template through the
                // "%mensagem" key.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    }),
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // ExecuteDelete sends a set-based DELETE straight to the database without loading
            // entities. For EventoId 7, the three statements remove the event with Id 7 and every
            // detail and history row whose IdEventoNotaFiscalEletronica is 7.
            dbContext.EventosNotaFiscalEletronica.Where(p => p.Id == input.EventoId).ExecuteDelete();

            dbContext.DetalhesEventoNotaFiscalEletronica.Where(p => p.IdEventoNotaFiscalEletronica == input.EventoId).ExecuteDelete();

            dbContext.HistoricosEventoNotaFiscalEletronica.Where(p => p.IdEventoNotaFiscalEletronica == input.EventoId).ExecuteDelete();

            // Descartou is true on every path that reaches here; a missing event is reported by
            // validation, not by this flag.
            return new Output()
            {
                Descartou = true,
            };
        }

        /// <summary>
        /// The lookup uses AsNoTracking, so the checked event is not attached to the context that
        /// later runs the deletes.
        /// </summary>
        private readonly Func<(int eventoId, EnterpriseDBContext dbContext), EventoNotaFiscalEletronica?> _ObterEventoNotaFiscalEletronica = new MemoizeOneArgument<(int eventoId, EnterpriseDBContext dbContext), EventoNotaFiscalEletronica?>((p) => p.dbContext.EventosNotaFiscalEletronica.AsNoTracking().FirstOrDefault(e => e.Id == p.eventoId)).Memoize();
    }
}
