/*
 * Updates an existing messaging event. Executar opens a transaction on the given context and then
 * calls _ExecutarValidacoes, which checks the input against the stored row. If the checks pass,
 * _ContinuarAposValidacao copies the accepted values onto the tracked entity and saves. Executar
 * then commits or, on any exception, rolls back. Both helpers look the row up through _ObterEvento
 * with the same (id, dbContext) pair, so they work on the entity the context tracks. A failed
 * validation becomes an E000A result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.EventoMensageria
{
    public class AlterarEventoMensageria
    {
        /// <summary>
        /// Looks the event up by key with SingleOrDefault, so an unknown id yields null. The query
        /// tracks the entity, which is what lets _ContinuarAposValidacao change its properties and
        /// persist them with SaveChanges.
        /// </summary>
        private Func<(int Id, EnterpriseDBContext dbContext), Enterprise.Models.EventoMensageria> _ObterEvento = new Utils.MemoizeOneArgument<(int Id, EnterpriseDBContext dbContext), Enterprise.Models.EventoMensageria>(
            input => input.dbContext.EventosMensagerias.SingleOrDefault(e => e.Id == input.Id)
        ).Memoize();

        public ResultadoOperacao<AlterarEventoMensageriaOutput> Executar(
            int id,
            AlterarEventoMensageriaInput dados,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext
        )
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = this._ExecutarValidacoes(id, dados, dbContext);
                var resultado = resultadoValidacao.DadosValidos
                    ? this._ContinuarAposValidacao(id, dados, dbContext)
                    : new ResultadoOperacao<AlterarEventoMensageriaOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro()
                                .Executar("E000A", new Dictionary<string, string>()
                                {
                                    { "%mensagem", resultadoValidacao.Mensagem }
                                }),
                        },
                    };
                // Commit also runs when validation fails; nothing has been written on that path,
                // so it only closes the transaction.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception exception)
            {
                // An exception from validation, the update or the commit lands here, so saved
                // changes are undone and the exception is turned into a result instead of
                // escaping.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<AlterarEventoMensageriaOutput>.Obter(exception);
            }
        }

        public ResultadoValidacao<AlterarEventoMensageriaInput> _ExecutarValidacoes(
            int id,
            AlterarEventoMensageriaInput dados,
            EnterpriseDBContext dbContext
        )
        {
            // This lookup and the values below are computed before the pipeline runs, so each runs
            // even when dados is null. The null-conditional operators keep these lines from
            // throwing in that case.
            var evento = this._ObterEvento((id, dbContext));
            // True when the event is missing or not internal (null != true is true, leaving the
            // missing case to the ID rule), or when the trimmed new name equals the stored one
            // ordinally. For example, an internal event named "Aviso" accepts " Aviso " but
            // rejects "aviso".
            var podeAlterarNomeEventoInterno = evento?.Interno != true || string.Equals(evento.Nome, dados?.Nome?.Trim(), StringComparison.Ordinal);
            var mensagemHorario = EventoMensageriaUtils.ValidarHorarioSilencio(dados?.HoraSilencioInicio, dados?.HoraSilencioFim);
            // The && skips the query when the name is blank. The Id filter excludes this event, so
            // resubmitting its current name is not reported as a duplicate.
            var nomeJaCadastrado = !string.IsNullOrWhiteSpace(dados?.Nome)
                && dbContext.EventosMensagerias.AsNoTracking().Any(e => e.Id != id && e.Nome == dados.Nome.Trim());

            // A null MaximoTentativas fails both the null rule and the > 0 rule, since a lifted
            // comparison with null is false.
            return new PipelineValidacoes<AlterarEventoMensageriaInput>(dados)
                .Adicionar(_ => dados != null, _ => "Contrato de dados não foi respeitado. Preencha todos os campos obrigatórios e respeitando os seus respectivos tipos.")
                .Adicionar(_ => evento != null, _ => $"ID [{id}] não cadastrado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados?.Nome), _ => "Nome é obrigatório.")
                .Adicionar(_ => podeAlterarNomeEventoInterno, _ => $"ID [{id}] é um evento interno e o nome não pode ser alterado.")
                .Adicionar(_ => dados?.EnviarEmail != null, _ => "EnviarEmail é obrigatório.")
                .Adicionar(_ => dados?.EnviarWhatsapp != null, _ => "EnviarWhatsapp é obrigatório.")
                .Adicionar(_ => dados?.EnviarEmail == true || dados?.EnviarWhatsapp == true, _ => "Obrigatório marcar pelo menos um canal de envio (EnviarEmail ou EnviarWhatsapp).")
                .Adicionar(_ => dados?.Ativo != null, _ => "Ativo é obrigatório.")
                .Adicionar(_ => dados?.MaximoTentativas != null, _ => "MaximoTentativas é obrigatório.")
                .Adicionar(_ => dados?.MaximoTentativas > 0, _ => "MaximoTentativas deve ser maior que 0.")
                .Adicionar(_ => mensagemHorario == null, _ => mensagemHorario ?? string.Empty)
                .Adicionar(_ => !nomeJaCadastrado, _ => $"Nome [{dados?.Nome}] já cadastrado.")
                .Executar();
        }

        /// <summary>
        /// Relies on validation having passed. With a missing event or a null flag, the
        /// dereferences and .Value calls below would throw, and Executar would roll back.
        /// </summary>
        public ResultadoOperacao<AlterarEventoMensageriaOutput> _ContinuarAposValidacao(
            int id,
            AlterarEventoMensageriaInput dados,
            EnterpriseDBContext dbContext
        )
        {
            var evento = this._ObterEvento((id, dbContext));
            var agora = new ObterDataHoraBD().Executar(dbContext);

            // Internal events keep their stored name; validation already required the submitted
            // name to match it.
            if (!evento.Interno)
            {
                evento.Nome = dados.Nome.Trim();
            }
            evento.EnviarEmail = dados.EnviarEmail.Value;
            evento.EnviarWhatsapp = dados.EnviarWhatsapp.Value;
            evento.Ativo = dados.Ativo.Value;
            evento.HoraSilencioInicio = EventoMensageriaUtils.ParseHoraSilencio(dados.HoraSilencioInicio);
            evento.HoraSilencioFim = EventoMensageriaUtils.ParseHoraSilencio(dados.HoraSilencioFim);
            evento.MaximoTentativas = dados.MaximoTentativas.Value;
            // Only AtualizadoEm changes among the audit fields; CriadoEm, OidUsuario and
            // NomeInterno are left as stored. SaveChanges then writes the tracked changes inside
            // the open transaction.
            evento.AtualizadoEm = agora;
            dbContext.SaveChanges();

            // The output is read back from the entity after saving, so it carries the trimmed name
            // and the parsed silence times.
            return new ResultadoOperacao<AlterarEventoMensageriaOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new AlterarEventoMensageriaOutput()
                {
                    Id = evento.Id,
                    NomeInterno = evento.NomeInterno,
                    Nome = evento.Nome,
                    EnviarEmail = evento.EnviarEmail,
                    EnviarWhatsapp = evento.EnviarWhatsapp,
                    Interno = evento.Interno,
                    Ativo = evento.Ativo,
                    HoraSilencioInicio = evento.HoraSilencioInicio,
                    HoraSilencioFim = evento.HoraSilencioFim,
                    MaximoTentativas = evento.MaximoTentativas,
                    OidUsuario = evento.OidUsuario,
                    CriadoEm = evento.CriadoEm,
                    AtualizadoEm = evento.AtualizadoEm,
                },
                Erro = null,
            };
        }
    }
}
