/*
 * Creates a new, non-internal messaging event owned by the logged-in user. Executar wraps the work
 * in a transaction. _ExecutarValidacoes checks the user, the fields, the silence hours and name
 * uniqueness. On success, _ContinuarAposValidacao inserts the row, rewrites NomeInterno from the
 * generated Id, and uses _Converter to build the response. Validation failures return an E000A
 * result; exceptions roll back both saves and are turned into a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.EventoMensageria
{
    public class CadastrarEventoMensageria
    {
        public ResultadoOperacao<CadastrarEventoMensageriaOutput> Executar(
            CadastrarEventoMensageriaInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext
        )
        {
            try
            {
                // Both SaveChanges calls in _ContinuarAposValidacao run inside this transaction.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = this._ExecutarValidacoes(dados, usuario, dbContext);
                var resultado = resultadoValidacao.DadosValidos
                    ? this._ContinuarAposValidacao(dados, usuario, dbContext)
                    : new ResultadoOperacao<CadastrarEventoMensageriaOutput>()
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
                // Commit also runs on the validation-failure path, where nothing was written.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception exception)
            {
                // Rolling back here undoes the insert and the NomeInterno rewrite together.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<CadastrarEventoMensageriaOutput>.Obter(exception);
            }
        }

        public ResultadoValidacao<CadastrarEventoMensageriaInput> _ExecutarValidacoes(
            CadastrarEventoMensageriaInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext
        )
        {
            // Computed before the pipeline, so it runs even when dados is null.
            var mensagemHorario = EventoMensageriaUtils.ValidarHorarioSilencio(dados?.HoraSilencioInicio, dados?.HoraSilencioFim);
            // Turns a null input or null name into an empty string and trims it, so the check
            // compares the same text that will be stored. For example, "  Cobrança " is checked as
            // "Cobrança".
            var nomeEvento = dados == null ? string.Empty : (dados.Nome ?? string.Empty).Trim();
            // Runs even for a blank name, which the Nome rule reports separately. There is no Id
            // filter, unlike the update, because no existing row needs excluding.
            var nomeJaCadastrado = dbContext.EventosMensagerias.AsNoTracking().Any(e => e.Nome == nomeEvento);

            // The OidUsuario rule fails for a null user or an id of zero or less. The later
            // usuario.OidUsuario.Value depends on it.
            return new PipelineValidacoes<CadastrarEventoMensageriaInput>(dados)
                .Adicionar(_ => usuario?.OidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(_ => dados != null, _ => "Contrato de dados não foi respeitado. Preencha todos os campos obrigatórios e respeitando os seus respectivos tipos.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados?.Nome), _ => "Nome é obrigatório.")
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

        public ResultadoOperacao<CadastrarEventoMensageriaOutput> _ContinuarAposValidacao(
            CadastrarEventoMensageriaInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext
        )
        {
            // One timestamp feeds both CriadoEm and AtualizadoEm, so a new row starts with equal
            // values.
            var agora = new ObterDataHoraBD().Executar(dbContext);

            // NomeInterno starts as a 32-character uppercase hex GUID so the first insert has a
            // value. Interno is fixed to false, which is why the update use case lets these events
            // be renamed.
            var evento = new Models.EventoMensageria()
            {
                NomeInterno = System.Guid.NewGuid().ToString("N").ToUpperInvariant(),
                Nome = dados.Nome.Trim(),
                EnviarEmail = dados.EnviarEmail.Value,
                EnviarWhatsapp = dados.EnviarWhatsapp.Value,
                Interno = false,
                Ativo = dados.Ativo.Value,
                HoraSilencioInicio = EventoMensageriaUtils.ParseHoraSilencio(dados.HoraSilencioInicio),
                HoraSilencioFim = EventoMensageriaUtils.ParseHoraSilencio(dados.HoraSilencioFim),
                MaximoTentativas = dados.MaximoTentativas.Value,
                OidUsuario = usuario.OidUsuario.Value,
                CriadoEm = agora,
                AtualizadoEm = agora,
            };

            // The first SaveChanges inserts the row and fills evento.Id, which GerarNomeInterno
            // needs.
            dbContext.EventosMensagerias.Add(evento);
            dbContext.SaveChanges();

            // The GUID placeholder is replaced using the new Id and the trimmed name, and the
            // second SaveChanges writes it in the same transaction.
            evento.NomeInterno = EventoMensageriaUtils.GerarNomeInterno(evento.Id, evento.Nome);
            dbContext.SaveChanges();

            return new ResultadoOperacao<CadastrarEventoMensageriaOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Converter(evento),
                Erro = null,
            };
        }

        /// <summary>
        /// Called after both saves, so the response shows the final NomeInterno rather than the
        /// GUID.
        /// </summary>
        private static CadastrarEventoMensageriaOutput _Converter(Models.EventoMensageria evento)
        {
            return new CadastrarEventoMensageriaOutput()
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
            };
        }
    }
}
