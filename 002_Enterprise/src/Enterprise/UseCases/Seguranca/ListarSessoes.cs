/*
 * Lists the application sessions known to a connection tracker and splits them into active and
 * possibly zombie sessions. Executar opens a transaction, runs the validations, and only then
 * calls _ContinuarAposValidacoes. That method reads the session timeout in seconds from
 * LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS and asks the tracker which sessions have gone quiet for
 * that long. A failed validation or a thrown exception is returned as an error result instead of
 * being propagated to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Microsoft.EntityFrameworkCore;
using Enterprise.Validacoes;
using GalraRo.Core;
using Enterprise.Utils.Licenciamento;
using Enterprise.Utils;

namespace Enterprise.UseCases.Seguranca
{
    public class ListarSessoes
    {

        public record ListarSessoesInput
        {

        }

        public record SessaoResumo
        {
            public int OidSessaoAplicativo { get; set; }
            public DateTime UltimoContato { get; set; }
        }

        public record SessaoResumoZumbi
        {
            public int OidSessaoAplicativo { get; set; }
            public DateTime UltimoContato { get; set; }
        }


        public record ListarSessoesOutput
        {
            public int QuantidadeAtivas { get; set; }
            public int QuantidadeZumbis { get; set; }
            public List<SessaoResumo> Ativas { get; set; }
            public List<SessaoResumoZumbi> Zumbis { get; set; }
        }

        /// <summary>
        /// Returns an ERRO result with code E000A when validation fails, and otherwise the tracker
        /// snapshot with status SUCESSO.
        /// </summary>
        public ResultadoOperacao<ListarSessoesOutput> Executar(ListarSessoesInput dados, EnterpriseDBContext _dbContext
            , ITransactionContext _transactionContext
            , ISessaoAplicativoConexaoTracker _tracker)
        {
            try
            {
                // The transaction is opened before validation so the same Commit or Rollback
                // closes it on every path.
                _transactionContext.BeginTransaction(_dbContext);
                var validacoes = _ExecutarValidacoes(dados, _dbContext);
                // The validation message is placed into the E000A text through the %mensagem
                // placeholder.
                var resultadoOperacao = validacoes.DadosValidos ? _ContinuarAposValidacoes(dados, _dbContext, _tracker) : new ResultadoOperacao<ListarSessoesOutput> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema {CodigoErro = "E000A", Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })} };
                _transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Any exception rolls the transaction back, and the exception is turned into a
                // ResultadoOperacao instead of being rethrown.
                _transactionContext.Rollback();
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<ListarSessoesOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<ListarSessoesInput> _ExecutarValidacoes(ListarSessoesInput dados, EnterpriseDBContext dbContext)
        {
            // Passes when running as a DLL; otherwise the variable must be non-blank, parse as an
            // int, and be greater than zero, so "0", "-5" or "abc" all fail.
            var resultadoObrigatoriedadeTimeout = new PipelineValidacoes<ListarSessoesInput>(dados)
                .Adicionar(_ => Enterprise.Utils.ObterAmbienteDeExecucao._() == Ambiente.DLL || (!string.IsNullOrWhiteSpace(Enterprise.Utils.Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS")) && int.TryParse(Enterprise.Utils.Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS"), out var timeoutTmp) && timeoutTmp > 0), _ => "A variável de ambiente 'LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS' é obrigatória e deve ser um inteiro maior que zero.")
                .Executar();

            return resultadoObrigatoriedadeTimeout;
        }

        public ResultadoOperacao<ListarSessoesOutput> _ContinuarAposValidacoes(ListarSessoesInput dados, EnterpriseDBContext dbContext, ISessaoAplicativoConexaoTracker tracker)
        {
            // Read again here because the validation pipeline does not hand the parsed value
            // forward.
            int timeoutTmp = Enterprise.Utils.Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS").ToInt32();
            TimeSpan timeoutSessao = TimeSpan.FromSeconds(timeoutTmp);
            var oidsTodas = tracker.ObterTodasSessoes();
            var oidsZumbi = tracker.ObterSessoesPossivelmenteZumbis(timeoutSessao);
            // Active sessions are all tracker sessions minus the zombies, e.g. all {1,2,3} and
            // zombies {3} give active {1,2}; Except also drops duplicate ids.
            var oidsAtivas = oidsTodas.Except(oidsZumbi).ToList();

            return new ResultadoOperacao<ListarSessoesOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new ListarSessoesOutput
                {
                    QuantidadeAtivas = oidsAtivas.Count,
                    QuantidadeZumbis = oidsZumbi.Count,
                    Ativas = oidsAtivas.Select(x => new SessaoResumo
                    {
                        OidSessaoAplicativo = x,
                        UltimoContato = tracker.ObterUltimaAtualizacao(x)
                    }).ToList(),
                    Zumbis = oidsZumbi.Select(x => new SessaoResumoZumbi
                    {
                        OidSessaoAplicativo = x,
                        UltimoContato = tracker.ObterUltimaAtualizacao(x)
                    }).ToList()
                },
                Erro = null
            };
        }
    }
}
