/*
 * Creates a new PIX-on-term charge for an existing order installment, in status
 * NA_FILA_PROCESSAMENTO, together with its first history row. Executar wraps validation and
 * insertion in one transaction, returns an E000A error when validation fails, and rolls back on
 * any exception. Insertion generates a 32-character integration id in the database and writes it
 * into the request JSON under IDIntegracao. It then saves the charge and its history in one
 * SaveChanges.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.PixAPrazo.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Enterprise.UseCases.PixAPrazo
{
    public class InserirPixAPrazo
    {
        public ResultadoOperacao<InserirPixAPrazoOutput> Executar(
            InserirPixAPrazoInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validado = _ExecutarValidacoes(dados, dbContext);

                var resultado = validado.DadosValidos
                    ? _ContinuarAposValidacoes(dados, usuario, dbContext)
                    : new ResultadoOperacao<InserirPixAPrazoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                                "E000A",
                                new Dictionary<string, string>()
                                {
                                { "%mensagem", validado.Mensagem }
                                })
                        }
                    };

                // Commit runs even when validation fails; nothing was added on that path.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return Utils.ObterResultadoOperacaoParaExcecao<InserirPixAPrazoOutput>.Obter(ex);
            }
        }
        public Enterprise.Validacoes.ResultadoValidacao<InserirPixAPrazoInput> _ExecutarValidacoes(
            InserirPixAPrazoInput dados,
            EnterpriseDBContext dbContext)
        {
            // NumeroPedido and IDParcela must be positive, and the pair must exist in
            // PrevisoesPedidos, with IDParcela matched against Item. Requisicao and
            // PayloadRequisicao must hold non-whitespace text.
            return new PipelineValidacoes<InserirPixAPrazoInput>(dados)
                .Adicionar(_ => dados.NumeroPedido > 0, _ => "Campo NumeroPedido é obrigatório.")
                .Adicionar(_ => dados.IDParcela > 0, "Campo IDParcela é obrigatório.")
                .Adicionar(a => _VerificarExistenciaPedidoParcela(dbContext, a.NumeroPedido, a.IDParcela), a => $"O pedido {a.NumeroPedido}, Parcela {a.IDParcela} não encontrado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Requisicao), _ => "Campo Requisicao é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.PayloadRequisicao), _ => "Campo PayloadRequisicao é obrigatório.")
                .Executar();
        }
        public ResultadoOperacao<InserirPixAPrazoOutput> _ContinuarAposValidacoes(
            InserirPixAPrazoInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext)
        {
            // The database clock supplies CriadoEm and AtualizadoEm for the charge as well as the
            // history's CriadoEm.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            var idIntegracao = _GerarIdIntegracao(dbContext);

            // PayloadRequisicao must be a JSON object. Anything else makes Deserialize throw, and
            // the literal null makes it return null so the indexer throws; either way Executar
            // rolls back. The key match is case-sensitive, so IDIntegracao is overwritten or added
            // while a differently cased key stays, and other values round-trip as JsonElement.
            var payloadJson = JsonSerializer.Deserialize<Dictionary<string, object>>(dados.PayloadRequisicao);
            payloadJson["IDIntegracao"] = idIntegracao;
            var payloadRequisicao = JsonSerializer.Serialize(payloadJson);

            var cobrancaPixAPrazo = new CobrancaPixAPrazo()
            {
                IDIntegracao = idIntegracao,
                OidUsuario = usuario.OidUsuario.GetValueOrDefault(),
                CriadoEm = dataHoraBD,
                NumeroPedido = dados.NumeroPedido,
                IDParcela = dados.IDParcela,
                Requisicao = dados.Requisicao,
                PayloadRequisicao = payloadRequisicao,
                Status = "NA_FILA_PROCESSAMENTO",
                Observacao = "Na fila de processamento",
                AtualizadoEm = dataHoraBD
            };
            var historicoCobrancaPixAPrazo = new CobrancaPixAPrazoHistorico() {
                IDIntegracaoCobrancaPIXAPrazo= cobrancaPixAPrazo.IDIntegracao,
                CriadoEm = dataHoraBD,
                Status = cobrancaPixAPrazo.Status,
                Observacao = cobrancaPixAPrazo.Observacao,
                OidUsuario = cobrancaPixAPrazo.OidUsuario,
                RetornoRequisicao = string.Empty,
                PayloadWebhook = string.Empty
            };

            // Adding the history through the Historicos navigation lets the following Add and
            // SaveChanges insert both rows, with the history tied to the new charge.
            cobrancaPixAPrazo.Historicos.Add(historicoCobrancaPixAPrazo);

            dbContext.CobrancasPixAPrazo.Add(cobrancaPixAPrazo);
            dbContext.SaveChanges();

            return new ResultadoOperacao<InserirPixAPrazoOutput>()
            {
                Resultado = new InserirPixAPrazoOutput() { CobrancaPix = cobrancaPixAPrazo },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        private bool _VerificarExistenciaPedidoParcela(EnterpriseDBContext dbContext, int numeroPedido, int parcela)
        {
            // AsNoTracking is used because only existence is checked; Any becomes a single
            // EXISTS-style query.
            return dbContext.PrevisoesPedidos.AsNoTracking().Any(p => p.NumeroPedido == numeroPedido && p.Item == parcela);
        }
        private string _GerarIdIntegracao(EnterpriseDBContext dbContext) {
            // SqlQueryRaw of a scalar expects the result column to be named Value. Format N gives
            // 32 hex digits without hyphens, so 3f2504e0-4f89-11d3-9a0c-0305e82c3301 becomes
            // 3f2504e04f8911d39a0c0305e82c3301, and Substring(0, 32) keeps the whole string.
            return dbContext.Database.SqlQueryRaw<Guid>("SELECT NEWID() AS Value").AsEnumerable().First().ToString("N").Substring(0, 32);
        }
    }
}
