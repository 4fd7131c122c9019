/*
 * Closes a TecnoSpeed boleto settlement control by hand. Executar opens a transaction on the given
 * context and runs the validations. Only when they pass does it set the control to ENCERRADO and
 * append a matching history row. The validations read the control through a wrapped lookup, called
 * twice with the same key, while the close queries the row itself. A failed validation comes back
 * as error E000A, and an exception rolls the transaction back.
 */
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.DB.TransactionContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Boleto
{
     public class EncerrarLiquidacaoBoletosIntegracaoTecnoSpeed
    {
        /// <summary>
        /// Looks up the control row whose IdIntegracao equals the given id, wrapped in
        /// MemoizeOneArgument and keyed on the (id, context) pair. SingleOrDefault gives null when
        /// no row matches and throws if more than one does.
        /// </summary>
        private Func<(string idIntegracaoBoleto, EnterpriseDBContext dbContext), ControleLiquidacaoBoletoTecnoSpeed> ObterControleLiquidacaoBoletoTecnoSpeed = new MemoizeOneArgument<(string idIntegracaoBoleto, EnterpriseDBContext dbContext), ControleLiquidacaoBoletoTecnoSpeed>(
            input =>
            {
                var controleLiquidacaoBoletoTecnoSpeed = input.dbContext.ControlesLiquidacoesBoletosTecnoSpeed
                    .Where(x => x.IdIntegracao == input.idIntegracaoBoleto)
                    .SingleOrDefault();

                // The found instance, or null, goes to DisposeEntity before it is returned.
                // _EncerrarLiquidacao queries the row again instead of reusing this one.
                input.dbContext.DisposeEntity(controleLiquidacaoBoletoTecnoSpeed);

                return controleLiquidacaoBoletoTecnoSpeed;
            }
        ).Memoize();

        public ResultadoOperacao<bool> Executar(EnterpriseDBContext dbContext, string idIntegracaoBoleto, ITransactionContext transactionContext)
        {
            try
            {

                // The transaction opens before validation so that reads and writes share it.
                // Commit also runs on the validation-failure path, where nothing was changed.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(idIntegracaoBoleto, dbContext);
                ResultadoOperacao<bool> resultado;

                // On failure the validation message fills the %mensagem placeholder of error
                // E000A, and Resultado is false.
                if (resultadoValidacao.DadosValidos)
                    resultado = _EncerrarLiquidacao(idIntegracaoBoleto, dbContext);
                else
                    resultado = new ResultadoOperacao<bool>
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", 
                                new Dictionary<string, string>{
                                    {
                                        "%mensagem",
                                        resultadoValidacao.Mensagem
                                    }
                                }
                            )
                        }
                    };

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception e)
            {
                // Any exception, whether from validation, the update or SaveChanges, discards
                // pending changes and is returned as an error result rather than rethrown.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(string idIntegracaoBoleto, EnterpriseDBContext dbContext)
        {
            // Status is compared as the enum's name string, so only controls in PENDENTE or ERRO
            // pass. For example, a control already in ENCERRADO fails the third rule and is not
            // written again.
            string[] statusAlvo = { StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString(), StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString() };

            return new PipelineValidacoes<string>(idIntegracaoBoleto)

                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(idIntegracaoBoleto),
                    _ => $"O idIntegracaoBoleto não pode ser nulo ou vazio.")

                .Adicionar(
                    _ => ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext)) != null,
                    _ => $"ControleLiquidacaoBoletoTecnoSpeed não encontrado para idIntegracao [{idIntegracaoBoleto}].")

                .Adicionar(
                    _ => statusAlvo.Contains(ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext)).Status),
                    _ => $"ControleLiquidacaoBoletoTecnoSpeed está com status diferente de [{StatusLiquidacaoBoletoTecnoSpeed.PENDENTE}] e de [{StatusLiquidacaoBoletoTecnoSpeed.ERRO}].")

                .Executar();
        }

        private ResultadoOperacao<bool> _EncerrarLiquidacao(string idIntegracaoBoleto, EnterpriseDBContext dbContext)
        {
            // Database time, not the local clock, stamps the control and its history row with the
            // same value.
            var dataHoraAtual = new ObterDataHoraBD().Executar(dbContext);

            string observacao = "Resolvido manualmente";
            string status = StatusLiquidacaoBoletoTecnoSpeed.ENCERRADO.ToString();

            var controleLiquidacao = dbContext.ControlesLiquidacoesBoletosTecnoSpeed.Where(x => x.IdIntegracao == idIntegracaoBoleto).SingleOrDefault();

            // Alterar o status para ENCERRADO
            controleLiquidacao.Status = status;
            controleLiquidacao.Observacao = observacao;
            controleLiquidacao.DataStatus = dataHoraAtual;

            dbContext.Update(controleLiquidacao);

            // Incluir HistoricoControleLiquidacaoBoletoTecnoSpeed para o controleLiquidacao
            var controleLiquidacaoBoletoTecnoSpeedHistorico = new ControleLiquidacaoBoletoTecnoSpeedHistorico
            {
                IdControleLiquidacaoBoletoTecnoSpeed = controleLiquidacao.Id,
                Status = status,
                DataStatus = dataHoraAtual,
                Observacao = observacao
            };

            dbContext.Add(controleLiquidacaoBoletoTecnoSpeedHistorico);

            // One SaveChanges writes both the control update and the new history row inside the
            // transaction begun in Executar, so Commit or Rollback there decides both.
            dbContext.SaveChanges();

            return new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = true
            };

        }


    }
}
