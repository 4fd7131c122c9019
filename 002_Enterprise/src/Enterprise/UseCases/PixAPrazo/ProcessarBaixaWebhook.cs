/*
 * Settles receivables from a bank PIX webhook payload: Executar opens a transaction on the given
 * context, validates the batch of PixTransacao items, then writes a settlement for each item
 * through RealizarBaixaDeContaAReceber. Validation and settlement both find the CobrancaPixAPrazo
 * for each Txid through the memoized _ObterCobranca, keyed on the Txid and the context. Failures
 * are recorded in the "MuLogErroWebHook" log with the payload or the Txid.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.PixAPrazo.Contratos;
using Enterprise.UseCases.Tesouraria;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.PixAPrazo
{
    public class ProcessarBaixaWebhook
    {
        Log log = new("MuLogErroWebHook");


        /// <summary>
        /// Looks up the charge whose IDIntegracao equals the Txid. Its histories are loaded in the
        /// same projection. The lookup is wrapped in MemoizeOneArgument and kept in an instance
        /// field, so any cache lives with this object and is shared between validation and
        /// settlement calls made with the same pair.
        /// </summary>
        private Func<(string idIntegracao, EnterpriseDBContext dbContext), CobrancaPixAPrazo?>
            _ObterCobranca = new MemoizeOneArgument<(string idIntegracao, EnterpriseDBContext dbContext), CobrancaPixAPrazo?>(entrada => entrada.dbContext.CobrancasPixAPrazo.Where(c => c.IDIntegracao == entrada.idIntegracao)
                .Select(c => new {
                    Cobranca = c,
                    Historicos = c.Historicos.ToList<CobrancaPixAPrazoHistorico>()
                })
                .AsEnumerable()
                .Select(x => {
                    // AsEnumerable moves this step into memory, since a statement lambda cannot
                    // become SQL. The projected histories are attached to the entity here so
                    // ProcessarBaixas can read cobranca.Historicos directly.
                    x.Cobranca.Historicos = x.Historicos;
                    return x.Cobranca;
                }).FirstOrDefault()).Memoize();

        public ResultadoOperacao<List<PixTransacao>> Executar(CobrancaPix dadosRetornoBanco, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
            {
                try
                {
                    // The transaction starts before the lookups, so validation reads run inside it
                    // too.
                    transactionContext.BeginTransaction(dbContext);

                    var resultadoValidacao = _ExecutarValidacoes(dadosRetornoBanco, dbContext);

                    // When validation fails, nothing is settled, and error E000A carries the
                    // pipeline's message in place of "%mensagem".
                    var resultado = resultadoValidacao.DadosValidos
                        ? _ContinuarAposValidacoes(dadosRetornoBanco, dbContext, transactionContext)
                        : new ResultadoOperacao<List<PixTransacao>>
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{
                                { "%mensagem", resultadoValidacao.Mensagem }})
                            }
                        };

                    // Commit runs whether validation passed or failed. Errors are logged only
                    // after it.
                    transactionContext.Commit();
                    
                    if(resultado.Status == StatusOperacao.ERRO)
                    {
                        log.Error($"Erro ao processar baixa via webhook PIX a prazo. JSON: {System.Text.Json.JsonSerializer.Serialize(dadosRetornoBanco.Pix)} Mensagem: {resultado.Erro.Mensagem}");
                    }
                    return resultado;
                }
                catch (Exception e)
                {
                    // Any exception, from validation or settlement, rolls back the whole batch and
                    // is turned into an error result instead of being rethrown.
                    transactionContext.Rollback();
           
                    var mensagemErro = Utils.ObterResultadoOperacaoParaExcecao<List<PixTransacao>>.Obter(e);

                    log.Error($"Erro ao processar baixa via webhook PIX a prazo. JSON: {System.Text.Json.JsonSerializer.Serialize(dadosRetornoBanco.Pix)} Mensagem: {mensagemErro.Erro.Mensagem}");

                    return mensagemErro;
                }
            }
        private ResultadoValidacao<CobrancaPix> _ExecutarValidacoes(CobrancaPix dados, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<CobrancaPix>(dados);

            // Grouping by Txid catches repeats. For example, two items with Txid "A" form a group
            // of two, so this rule fails.
            pipeline.Adicionar(
                _ => dados.Pix.GroupBy(x => x.Txid).All(y => y.Count() == 1),
                _ => $"Existem transações duplicadas no retorno do webhook."
            );

            // Two rules are added for each item, in order: a non-blank Txid, then an existing
            // charge for that Txid.
            dados.Pix.ForEach(pix => {

                pipeline.Adicionar(
                    _ => !string.IsNullOrWhiteSpace(pix.Txid),
                    _ => $"Identificador de pagamento não informado."
                );

                pipeline.Adicionar(
                    _ => _ObterCobranca((pix.Txid, dbContext)) is not null,
                    _ => $"Cobrança não encontrada para o identificador de pagamento {pix.Txid}."
                );


            });

            return pipeline.Executar();
        }

        private ResultadoOperacao<List<PixTransacao>> _ContinuarAposValidacoes(CobrancaPix dadosRetornoBanco, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var resultado = new ResultadoOperacao<List<PixTransacao>>
            {
                Erro = null,
                Resultado = null,
                Status = StatusOperacao.SUCESSO,
            };

            // A failed settlement is only logged, and the loop moves on to the next item. The
            // overall status stays SUCESSO.
            foreach(var pix in dadosRetornoBanco.Pix){
                var resultadoBaixa = ProcessarBaixas(dadosRetornoBanco, dbContext, transactionContext,pix);
                if (resultadoBaixa.Status == StatusOperacao.ERRO)
                {
                    log.Error($"Erro ao processar baixa via webhook PIX a prazo. Txid: {pix.Txid} Mensagem: {resultadoBaixa.Erro.Mensagem}");
                }
            }

            // The result is the incoming Pix list as received, not the settlement outputs.
            resultado.Resultado = dadosRetornoBanco.Pix;

            return resultado;
        }

        private ResultadoOperacao<BaixaContaAReceberOutput> ProcessarBaixas(CobrancaPix dadosRetornoBanco, EnterpriseDBContext dbContext, ITransactionContext transactionContext, PixTransacao pix)
        {
            // Validation has already checked that this Txid maps to a charge.
            var cobranca = _ObterCobranca.Invoke((pix.Txid, dbContext));

            // The user on the newest history entry, by CriadoEm, is recorded as the author of the
            // settlement.
            var historico = cobranca.Historicos.OrderByDescending(h => h.CriadoEm).FirstOrDefault();

            // The serialized item is passed as the raw payload, and this class's type identifies
            // where the settlement came from.
            var resultadoBaixa = new RealizarBaixaDeContaAReceber().Executar(
                        cobranca,
                        historico.OidUsuario,
                        System.Text.Json.JsonSerializer.Serialize(pix),
                        pix,
                        typeof(ProcessarBaixaWebhook),
                        dbContext,
                        transactionContext,
                        new ObterDadosUsuario()
                    );

            return resultadoBaixa;
        }

    }
}
