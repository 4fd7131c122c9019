/*
 * Confirms an assembly forecast for a set of invoices, writing one history entry of type "5" per
 * invoice and creating or updating its shipment record. Executar runs the validations first, then
 * opens the transaction, does the writes in _ContinuarAposValidacoes, and commits only after they
 * succeed. Any exception rolls back and is turned into a failure result. Each history entry gets
 * its own assembly order number: the highest stored type-5 number plus one, reserved as a unique
 * key and raised by one each time the reservation is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;
using Enterprise.DB.Utils;

namespace Enterprise.UseCases.MontagemMoveis
{
    using Expedicao = Enterprise.Models.Expedicao;

    public class ConfirmarPrevisaoMontagem :
        IConfirmarPrevisaoMontagem
    {
        public ResultadoOperacao<Output> Executar(
            Input input,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IObterDataHoraBD obterDataHoraBD,
            IAlterarChaveUnica alterarChaveUnica)
        {
            try
            {
                // Validation runs before BeginTransaction, so invalid input returns its error
                // without opening a transaction.
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                transactionContext.BeginTransaction(dbContext);

                var output = _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD, alterarChaveUnica);

                // The success result is built before Commit, so a failing commit lands in the
                // catch block and the caller gets a failure.
                var resultado = ResultadoOperacao<Output>.Sucesso(output);
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        private static bool _ExecutarValidacoes(
            Input input,
            EnterpriseDBContext dbContext,
            out ErroSistema erroSistema)
        {
            // Later rules dereference what earlier rules check, so the null check comes first. The
            // user id rule accepts 1 or anything above 7: 5 and 0 fail, while 1 and 8 pass. A
            // duplicate number in NumerosOrdem makes the count rule fail, because the query
            // returns matching rows and not one row per input entry.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.NumerosOrdem != null, p => "Campo \"NumerosOrdem\" é obrigatório.")
                .Adicionar(p => p.NumerosOrdem.Count > 0, "Nenhuma nota fiscal informada.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoMontadora), p => "Campo \"CodigoMontadora\" é obrigatório.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(_ObterNomeUsuario(new(p.UsuarioOid, dbContext))), p => $"Usuário ID [{p.UsuarioOid}] não encontrado.")
                .Adicionar(p => p.NumerosOrdem.Count == _ObterNotasFiscais(new(p.NumerosOrdem, dbContext)).Count, p =>
                {
                    // Builds the message from the input numbers that are missing from the query
                    // results.
                    var encontrados = _ObterNotasFiscais(new(p.NumerosOrdem, dbContext)).Select(q => q.NumeroOrdem);
                    var naoEncontrados = p.NumerosOrdem.Where(q => !encontrados.Contains(q)).Select(q => q.ToString());
                    return $"Notas fiscais [{string.Join(", ", naoEncontrados)}] não encontradas.";
                })
                .Executar();

            // On failure, the pipeline message is placed into the E000A text through its
            // "%mensagem" placeholder.
            erroSistema = resultadoValidacao.DadosValidos ?
                null :
                new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    }),
                };

            return resultadoValidacao.DadosValidos;
        }

        private static Output _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext,
            IObterDataHoraBD obterDataHoraBD,
            IAlterarChaveUnica alterarChaveUnica)
        {
            // One database timestamp is used for every history entry and for the date of any new
            // shipment.
            var dataOperacao = obterDataHoraBD.Executar(dbContext);
            var nomeUsuario = _ObterNomeUsuario(new(input.UsuarioOid, dbContext));
            var notasFiscais = _ObterNotasFiscais(new(input.NumerosOrdem, dbContext));

            foreach (var notaFiscal in notasFiscais)
            {
                // The new histories are only saved at SaveChanges, so they are not stored yet when
                // the next number is looked up. The unique-key reservation keeps two invoices from
                // getting the same number: if the maximum is 41, the first gets 42, the second is
                // refused 42 and gets 43.
                var numeroOrdemMontagem = _ObterProximoNumeroOrdemMontagem(dbContext, alterarChaveUnica);
                var historico = new HistoricoAtendimentoExpedicao()
                {
                    NumeroOrdem = notaFiscal.NumeroOrdem,
                    NumeroNota = notaFiscal.NumeroNota,
                    Serie = notaFiscal.Serie,
                    CodigoFilial = notaFiscal.CodigoFilial,
                    DataHistorico = dataOperacao,
                    Usuario = nomeUsuario[..Math.Min(8, nomeUsuario.Length)].TrimEnd(),
                    DataPrevisaoEntrega = input.DataPrevisaoMontagem,
                    CodigoTransportadora = input.CodigoMontadora,
                    TextoLivre = input.Historico,
                    ResponsavelEntrega = input.Responsavel,
                    TipoHistorico = "5",
                    NumeroOrdemMontagem = numeroOrdemMontagem,
                };

                dbContext.HistoricosAtendimentosExpedicao.Add(historico);

                // Looks for an existing shipment by order number and creates one with default
                // values if none is found.
                var expedicao = dbContext.Expedicoes.FirstOrDefault(p => p.NumeroOrdemNota == notaFiscal.NumeroOrdem);

                if (expedicao == null)
                {
                    expedicao = new Expedicao();
                    expedicao.NumeroOrdemNota = notaFiscal.NumeroOrdem;
                    expedicao.CodigoFilial = notaFiscal.CodigoFilial;
                    // First() throws when the order has no items; the exception reaches the catch
                    // in Executar, which rolls everything back.
                    expedicao.TipoEntrega = dbContext.ItensPedidos
                        .Where(p => p.NumeroPedido == notaFiscal.NumeroPedido)
                        .Select(p => p.TipoEntrega)
                        .First();
                    expedicao.NumeroOrdemVenda = notaFiscal.NumeroOrdem;
                    expedicao.DataEntrega = dataOperacao.Date;
                    expedicao.FlagNotaEmitida = "N";
                    expedicao.NumeroCarga = "A";

                    dbContext.Expedicoes.Add(expedicao);
                }

                // These fields are set on both new and existing shipments, so an existing one
                // takes the invoice's number, series and history type.
                expedicao.NumeroNota = notaFiscal.NumeroNota;
                expedicao.Serie = notaFiscal.Serie;
                expedicao.TipoHistorico = historico.TipoHistorico;
            }

            // A single SaveChanges writes all histories and shipments inside the transaction
            // opened by Executar.
            dbContext.SaveChanges();

            return new Output()
            {
                Concluido = true
            };
        }

        /// <summary>
        /// The first pass starts from the highest stored type-5 number plus one, or 1 when there is
        /// none. Each refused reservation moves on to the next number, and the loop only ends when
        /// a reservation succeeds.
        /// </summary>
        public static int _ObterProximoNumeroOrdemMontagem(
            EnterpriseDBContext dbContext,
            IAlterarChaveUnica alterarChaveUnica)
        {
            var numeroDisponivel = 0;
            var numeroTentativa = 0;

            while (numeroDisponivel == 0)
            {
                if (numeroTentativa == 0)
                {
                    numeroTentativa = dbContext.HistoricosAtendimentosExpedicao
                        .Where(p => p.TipoHistorico == "5")
                        .OrderByDescending(p => p.NumeroOrdemMontagem)
                        .Select(p => (int?)p.NumeroOrdemMontagem)
                        .FirstOrDefault().GetValueOrDefault() + 1;
                }
                else
                {
                    numeroTentativa += 1;
                }

                if (_GravarChaveUnica(numeroTentativa, dbContext, alterarChaveUnica))
                    numeroDisponivel = numeroTentativa;
            }

            return numeroDisponivel;
        }

        private static bool _GravarChaveUnica(
            int numeroOrdemMontagem,
            EnterpriseDBContext dbContext,
            IAlterarChaveUnica alterarChaveUnica)
        {
            // The number is right-aligned to width 10 (42 becomes eight spaces then "42"), and
            // NaoRemoverEspacos keeps that padding in the key.
            var input = new AlterarChaveUnica.Input()
            {
                Prefixo = "##OM##",
                Valor = numeroOrdemMontagem.ToString().PadLeft(10),
                EstadoObjeto = EstadoObjeto.EmCriacao,
                NaoRemoverEspacos = true,
            };
            var output = alterarChaveUnica.Executar(input, dbContext).RBang();

            // Atualizou tells whether the key was written; false sends the caller on to the next
            // number.
            return output.Atualizou;
        }

        /// <summary>
        /// Returns the trimmed name of the row whose Oid matches, or null when there is none, which
        /// the validation reports as user not found. Validation and processing call it with the
        /// same (id, context) pair.
        /// </summary>
        private readonly static Func<(int usuarioOid, EnterpriseDBContext dbContext), string> _ObterNomeUsuario =
            new MemoizeOneArgument<(int usuarioOid, EnterpriseDBContext dbContext), string>(p =>
            {
                var usuarioOid = p.usuarioOid;
                var dbContext = p.dbContext;
                return dbContext.Itens
                    .Where(p => p.Oid == usuarioOid)
                    .Select(p => p.Nome.TrimEnd())
                    .FirstOrDefault();
            }).Memoize();

        /// <summary>
        /// Loads the output invoices whose order numbers are in the list, with number and series
        /// trimmed. Validation and processing call it with the same list instance and context.
        /// </summary>
        private readonly static Func<(List<int> numerosOrdem, EnterpriseDBContext dbContext), List<DadosNotaFiscal>> _ObterNotasFiscais =
            new MemoizeOneArgument<(List<int> numerosOrdem, EnterpriseDBContext dbContext), List<DadosNotaFiscal>>(p =>
            {
                var numerosOrdem = p.numerosOrdem;
                var dbContext = p.dbContext;
                return dbContext.NotasFiscaisSaidas
                    .Where(p => numerosOrdem.Contains(p.NumeroOrdem))
                    .Select(p => new DadosNotaFiscal()
                    {
                        NumeroOrdem = p.NumeroOrdem,
                        CodigoFilial = p.CodigoFilial,
                        NumeroNota = p.NumeroNota.TrimEnd(),
                        Serie = p.Serie.TrimEnd(),
                        NumeroPedido = p.NumeroPedido,
                    })
                    .ToList();
            }).Memoize();

        /// <summary>
        /// DataPrevisaoMontagem is stored as the history's delivery forecast date and
        /// CodigoMontadora as its carrier code.
        /// </summary>
        public record Input
        {
            public List<int> NumerosOrdem { get; set; }
            public string CodigoMontadora { get; set; }
            public DateTime DataPrevisaoMontagem { get; set; }
            public string Historico { get; set; }
            public string Responsavel { get; set; }
            public int UsuarioOid { get; set; }
        }

        public record Output
        {
            public bool Concluido { get; set; }
        }

        /// <summary>
        /// Holds the invoice fields needed to fill the history entry and, for new shipments, to
        /// find the order's delivery type.
        /// </summary>
        private record DadosNotaFiscal
        {
            public int NumeroOrdem { get; set; }
            public string CodigoFilial { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public int NumeroPedido { get; set; }
        }
    }
}
