/*
 * Marks delivery orders as out for delivery, or reverses that mark, by copying each order's latest
 * HistEntCad row with a new time, user, text and flag. Executar validates the input and hands off
 * to ContinuarAposValidacoes. That method runs every insert in one transaction on the given
 * context, and rolls back and rethrows on any exception. After the commit, non-reversal runs queue
 * one messaging event for each order that got a row. Any exception that reaches Executar becomes a
 * failure result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Mensageria;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Expedicao
{
    /// <inheritdoc />
    public class RegistrarRotaEntrega : IRegistrarRotaEntrega
    {
        /// <summary>
        /// Event name given to each queued message; messages are only queued when Estorno is false.
        /// </summary>
        private const string _NOME_INTERNO_EVENTO = "NOTA_FISCAL_EM_ROTA_ENTREGA";
        private const string _TEXTO_SINALIZACAO = "Sua mercadoria saiu para entrega";
        private const string _TEXTO_ESTORNO = "Estorno - Sua mercadoria saiu para entrega";
    
        public record Input
        {
            public List<int> NumerosOrdem { get; set; }
            public bool Estorno { get; set; }
            public string Usuario { get; set; }
            /// <summary>
            /// Only used to build the UsuarioLogado passed to messaging; the history row records
            /// Usuario instead.
            /// </summary>
            public int OidUsuario { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// Counts distinct order numbers, so an input of [5, 5, 7] gives 2.
            /// </summary>
            public int TotalSolicitado { get; set; }
            public int TotalGravado { get; set; }
            /// <summary>
            /// Stays false, and MensageriaMensagem null, for reversals or when no row was written.
            /// </summary>
            public bool MensageriaEnfileirada { get; set; }
            public string MensageriaMensagem { get; set; }
            public List<OutputItem> Itens { get; set; }
        }

        public record OutputItem
        {
            public int NumeroOrdem { get; set; }
            public bool Gravado { get; set; }
            public string Mensagem { get; set; }
        }

        /// <inheritdoc />
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                if (!ExecutarValidacoes(input, out ErroSistema erro))
                    return ResultadoOperacao<Output>.Falha(erro);

                return ResultadoOperacao<Output>.Sucesso(ContinuarAposValidacoes(input, dbContext, transactionContext));
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        private static bool ExecutarValidacoes(Input input,
                                                    out ErroSistema erroSistema)
        {
            // Checks that input is present, has at least one order number and has a non-blank
            // user; OidUsuario and the order number values are not checked.
            var validacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.NumerosOrdem != null && p.NumerosOrdem.Count > 0, "Informe pelo menos uma nota fiscal.")
                .Adicionar(p => !String.IsNullOrWhiteSpace(p.Usuario), "O usuário não foi informado.")
                .Executar();

            if (!validacao.DadosValidos)
            {
                // The failing rule's message replaces %mensagem in the template for error E000A.
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                    {
                        { "%mensagem", validacao.Mensagem }
                    })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        private Output ContinuarAposValidacoes(Input input,
                                               EnterpriseDBContext dbContext,
                                               ITransactionContext transactionContext)
        {
            // Taken from the database server through ObterDataHoraBD, so every copied row in this
            // call shares one timestamp.
            DateTime agora = new ObterDataHoraBD().Executar(dbContext);
            string tipohist = input.Estorno ? _TEXTO_ESTORNO : _TEXTO_SINALIZACAO;
            // Written to SaiuParaEntrega: 1 when marking out for delivery, 0 when reversing.
            int saiuParaEntrega = input.Estorno ? 0 : 1;

            var itensResultado = new List<OutputItem>();
            var sinalizadasComSucesso = new List<int>();

            try
            {
                transactionContext.BeginTransaction(dbContext);

                // Distinct keeps a repeated number from getting two copied rows.
                foreach (int numord in input.NumerosOrdem.Distinct())
                {
                    // Copies only the newest row for the order, with ID breaking ties on equal
                    // dthist. The interpolated values are sent as parameters. The chosen text goes
                    // into texto while the tipohist column keeps the source row's value.
                    int linhasAfetadas = dbContext.Database.ExecuteSqlInterpolated($@"
INSERT INTO HistEntCad
    (numord, numnota, serie, filial, dthist, usuario, dtprevent, codtran, texto, respentr, tipohist,
     ordmontagem, CODSEN, OBSERVACAO, RITEMCLI, CODPRO, ITEMNF, CPFMOTORISTA, EnderecoTransbordo,
     QtdeVolumeCD, QtdeVolumeLoja, SaiuParaEntrega)
SELECT TOP 1
    numord, numnota, serie, filial, {agora}, {input.Usuario}, dtprevent, codtran, {tipohist}, respentr, tipohist,
    ordmontagem, CODSEN, OBSERVACAO, RITEMCLI, CODPRO, ITEMNF, CPFMOTORISTA, EnderecoTransbordo,
    QtdeVolumeCD, QtdeVolumeLoja, {saiuParaEntrega}
FROM HistEntCad
WHERE numord = {numord}
ORDER BY dthist DESC, ID DESC");

                    // Zero rows means the order has no history to copy. It is reported on that
                    // item and does not fail the batch.
                    if (linhasAfetadas > 0)
                    {
                        sinalizadasComSucesso.Add(numord);
                        itensResultado.Add(new OutputItem() { NumeroOrdem = numord, Gravado = true });
                    }
                    else
                    {
                        itensResultado.Add(new OutputItem()
                        {
                            NumeroOrdem = numord,
                            Gravado = false,
                            Mensagem = $"A NF [{numord}] não possui histórico de atendimento (HistEntCad) para copiar."
                        });
                    }
                }

                transactionContext.Commit();
            }
            catch
            {
                // Rethrowing lets Executar turn the exception into a failure result after the
                // inserts are undone.
                transactionContext.Rollback();
                throw;
            }

            var resultado = new Output()
            {
                TotalSolicitado = input.NumerosOrdem.Distinct().Count(),
                TotalGravado = sinalizadasComSucesso.Count,
                Itens = itensResultado
            };

            // Only orders that actually got a row are queued.
            if (!input.Estorno && sinalizadasComSucesso.Count > 0)
            {
                var itens = sinalizadasComSucesso
                    .Select(numeroOrdem => new EnfileirarMensagemItemInput()
                    {
                        NomeInternoEvento = _NOME_INTERNO_EVENTO,
                        ContextoOperacao = JObject.FromObject(new { numeroOrdem })
                    })
                    .ToList();

                // Runs after the commit, so a messaging failure is only reported in the output and
                // the inserted rows stay.
                var resultadoEnfileiramento = new EnfileirarMensagens().Executar(
                    itens,
                    new UsuarioLogado() { OidUsuario = input.OidUsuario },
                    dbContext,
                    transactionContext);

                resultado.MensageriaEnfileirada = resultadoEnfileiramento.Status == StatusOperacao.SUCESSO;
                // On success, reports the success and error counts from the queueing result;
                // otherwise uses its error message, which may be null.
                resultado.MensageriaMensagem = resultadoEnfileiramento.Status == StatusOperacao.SUCESSO
                    ? $"Mensageria: {resultadoEnfileiramento.Resultado.ItensComSucesso} item(ns) enfileirado(s), {resultadoEnfileiramento.Resultado.ItensComErro} com erro."
                    : resultadoEnfileiramento.Erro?.Mensagem;
            }

            return resultado;
        }
    }
}
