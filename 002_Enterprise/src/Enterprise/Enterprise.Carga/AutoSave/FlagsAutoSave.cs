using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe {
    /// <summary>
    /// Abertura da sessão do monitor de DANFE.
    ///
    /// O limite conta as sessões do aplicativo ainda em aberto (Inicio preenchido, Termino nulo) cujo
    /// Executavel contém "MONITORIMPDANFE".
    /// Modo Único aceita até 1000 sessões; Modo Vários Monitores até 10.
    ///
    /// No Modo Único, cada filial monitorada recebe uma "chave única": só pode haver um monitor por filial.
    ///
    /// Se o limite estourar, grava a sessão já encerrada (início e término iguais) e retorna o erro E001D.
    /// </summary>
    public class AbrirSessaoMonitorImpressaoDanfe {
        /// <summary>
        /// Both limits are compared with the open sessions counted before the new session is
        /// inserted, so a limit of 10 admits at most 10 open sessions.
        /// </summary>
        public const int LimiteSessoesModoUnico = 1000;
        public const int LimiteSessoesVariosMonitores = 10;
        public const string IdentificadorDoExecutavel = "MONITORIMPDANFE";

        public record Input {
            public List<string>? Filiais { get; set; }
            public bool VariosMonitores { get; set; }
            public List<int>? FaixaNumOrd { get; set; }
            public int UsuarioOid { get; set; }
            public string? Estacao { get; set; }
            public string? Executavel { get; set; }
        }

        public record Output {
            public int SessaoOid { get; set; }
        }

        public ResultadoOperacao<Output> Executar(
            Input input,
            EnterpriseDBContext dbContext,
            ITransactionContext transacao)
        {
            try {
                // Validation runs before the transaction is opened, so invalid input never reaches
                // the database.
                var resultado = _ExecutarValidacoes(input);
                if (!resultado.DadosValidos) {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(resultado);
                }

                transacao.BeginTransaction(dbContext);
                var operacaoBanco = _ContinuarAposValidacoes(input, dbContext);
                // A falha por limite de sessões excedido também é confirmada: a sessão encerrada
                // gravada como registro da tentativa tem de persistir.
                if (operacaoBanco.Status == StatusOperacao.SUCESSO || operacaoBanco.Erro?.CodigoErro == "E001D") {
                    transacao.Commit();
                }
                else {
                    // Any other failure, such as E001E, also undoes the session inserted by
                    // _IncluirSessao and any filial keys reserved earlier in this call.
                    transacao.Rollback();
                }
                return operacaoBanco;
            }
            catch (Exception ex) {
                transacao.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// The executable check matters because _ContarSessoesAbertasDoMonitor matches on that
        /// name. A session without it would never count toward the limit.
        /// </summary>
        public ResultadoValidacao<Input> _ExecutarValidacoes(Input input) =>
            new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null,
                    ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
                .Adicionar(p => p.UsuarioOid > 0,
                    "Usuário da sessão não informado.")
                .Adicionar(p => (p.Executavel ?? string.Empty).Contains(IdentificadorDoExecutavel, StringComparison.OrdinalIgnoreCase),
                    "O nome do executável precisa conter " + IdentificadorDoExecutavel + ": a contagem do limite de sessões depende dele.")
                .Adicionar(p => _ObterFiliais(p).Count > 0,
                    ErrosMonitorImpressaoDanfe.DoCatalogo<Input>("E001A"), "E001A")
                .Adicionar(p => !p.VariosMonitores || (p.FaixaNumOrd?.Count ?? 0) > 0,
                    ErrosMonitorImpressaoDanfe.DoCatalogo<Input>("E001B"), "E001B")
                .Executar();

        private ResultadoOperacao<Output> _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext)
        {
            int limite = input.VariosMonitores ? LimiteSessoesVariosMonitores : LimiteSessoesModoUnico;
            // The new session is not yet inserted, so it is not part of this count.
            int sessoesAbertas = _ContarSessoesAbertasDoMonitor(dbContext);

            // Example: in Vários Monitores mode with 9 open sessions, 9 + 1 > 10 is false and the
            // session becomes the tenth. With 10 open sessions it is rejected. Modo Único works
            // the same way with 1000.
            if (sessoesAbertas + 1 > limite) {
                // Registra a tentativa com a sessão já encerrada e avisa o usuário.
                _IncluirSessao(input, dbContext, encerrada: true);
                return ErrosMonitorImpressaoDanfe.Falha<Output>("E001D",
                    ErrosMonitorImpressaoDanfe.Mensagem("E001D"));
            }

            var sessao = _IncluirSessao(input, dbContext, encerrada: false);

            // No Modo Único só pode existir UM monitor por filial: cada filial recebe sua chave única.
            // No Modo Vários Monitores as chaves não são gravadas.
            if (!input.VariosMonitores) {
                foreach (string filial in _ObterFiliais(input)) {
                    // The first filial that cannot be reserved stops the loop. The E001E result
                    // makes Executar roll back everything done so far.
                    if (!ChaveFilialMonitorImpressaoDanfe.Reservar(filial, dbContext)) {
                        return ErrosMonitorImpressaoDanfe.Falha<Output>("E001E",
                            ErrosMonitorImpressaoDanfe.Mensagem("E001E",
                                ("%filial", filial ?? "")));
                    }
                }
            }

            return ResultadoOperacao<Output>.Sucesso(new Output { SessaoOid = sessao.Oid });
        }

        private static SessaoAplicativo _IncluirSessao(
            Input input,
            EnterpriseDBContext dbContext,
            bool encerrada)
        {
            // A rejected attempt uses this single database timestamp for both Inicio and Termino.
            DateTime agora = new ObterDataHoraBD().Executar(dbContext);

            var sessao = new SessaoAplicativo {
                Oid = new GerarOid().Executar<SessaoAplicativo>(dbContext),
                SessaoDeUsoOid = 7,
                OidAplicativo = Constantes.AplicativosEnterprise.Trade,
                OidUsuario = input.UsuarioOid,
                Estacao = input.Estacao,
                Executavel = input.Executavel,
                Inicio = agora,
                Termino = encerrada ? agora : null,
            };

            dbContext.SessoesAplicativo.Add(sessao);
            // The row is saved at once, inside the caller's transaction. Whether it persists
            // depends on Executar's commit or rollback.
            dbContext.SaveChanges();
            return sessao;
        }

        /// <summary>
        /// Rows with a null Inicio never count, and neither do closed ones.
        /// </summary>
        private static int _ContarSessoesAbertasDoMonitor(EnterpriseDBContext dbContext) =>
            dbContext.SessoesAplicativo.AsNoTracking().Count(s =>
                s.Inicio != null &&
                s.Termino == null &&
                EF.Functions.Like(s.Executavel, "%" + IdentificadorDoExecutavel + "%"));

        /// <summary>
        /// A null input or a null list yields an empty list, which fails validation E001A.
        /// </summary>
        private static List<string> _ObterFiliais(Input input) =>
            ChaveFilialMonitorImpressaoDanfe.NormalizarFiliais(input?.Filiais);
    }
}
