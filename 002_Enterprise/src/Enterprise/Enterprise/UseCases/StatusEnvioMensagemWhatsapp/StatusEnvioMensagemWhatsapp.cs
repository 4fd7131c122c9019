/*
 * Records the result of sending a WhatsApp message for an order as an entry in that order's
 * history. Executar begins a transaction on the caller's context and then runs a validation
 * pipeline. The pipeline checks the user id, the order number, that the order exists, the status
 * and the error text. Only when every check passes does _ContinuarAposValidacao hand off to
 * _IncluirHistoricoOrcamento, which writes the entry through GerarHistoricoPedido. A validation
 * failure becomes an E000A error result that wraps the pipeline message, and an exception rolls
 * back and is converted by ObterResultadoOperacaoParaExcecao.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using Enterprise.Models;
using System.Reflection;
using System.Linq;
using Enterprise.Validacoes;
using System.Reflection.Metadata.Ecma335;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Pedido;
using Enterprise.Utils;
using Enterprise.Logging;
using Microsoft.Data.SqlClient;
using Enterprise.DB;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.HistoricoPedido;

namespace Enterprise.UseCases.StatusEnvioMensagemWhatsapp
{
    public class StatusEnvioMensagemWhatsapp
    {        
        public ResultadoOperacao<AdiconarEventoSucessoOutput> Executar(
            int numeroPedido,
            statusEnvioMensagemWhatsappInput dados,
            int OidUsuario,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction is opened before validation, so the order lookup and the history
                // write run inside the same transaction.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<statusEnvioMensagemWhatsappInput> dadosValidacao =
                _ExecutarValidacoes(numeroPedido, dados, OidUsuario, dbContext);

                ResultadoOperacao<AdiconarEventoSucessoOutput> resultadoOperacao;

                if (dadosValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacao(
                    numeroPedido, dados, OidUsuario, dbContext, transactionContext);
                }
                else
                {
                    // A validation failure is returned as a result rather than thrown, so the
                    // transaction below is still committed even though this class has written
                    // nothing.
                    resultadoOperacao = new ResultadoOperacao<AdiconarEventoSucessoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", dadosValidacao.Mensagem }
                            })
                        }
                    };
                }

                // Commit runs on both branches, including when GerarHistoricoPedido reported an
                // error status instead of throwing.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Any exception raised by the validation queries or the history write is caught
                // here, rolled back, and turned into an error result, so Executar does not throw
                // for it.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<AdiconarEventoSucessoOutput>.Obter(e);
            }

        }

        public ResultadoValidacao<statusEnvioMensagemWhatsappInput> _ExecutarValidacoes(
            int numeroPedido, statusEnvioMensagemWhatsappInput dados, int OidUsuario, EnterpriseDBContext dbContext)
        {

            // The status rule calls Enum.IsDefined with a string, so it matches StatusWhatsapp
            // member names exactly and is case-sensitive: "SUCESSO" passes and "sucesso" fails.
            var resultadoValidacao = new PipelineValidacoes<statusEnvioMensagemWhatsappInput>(dados)
           .Adicionar(_ => OidUsuario > 0,
               _ =>
               $"Não foi possível obter o OidUsuario através do Token.")
               .Adicionar(_ => numeroPedido > 0, _ => $"O numero do pedido deve ser informado e ter valor diferente de 0.")

                .Adicionar(_ => _ValidarOrcamento(numeroPedido, dbContext),
               _ => $"Pedido [{numeroPedido}] Invalido"
               )

               .Adicionar(_ => Enum.IsDefined(typeof(StatusWhatsapp), dados.status),
               _ =>
               $"O status da mensagem deve ser informado como 'SUCESSO' ou 'ERRO'")

               .Adicionar(_ => _validarMensagemDeErro(dados.status, dados.mensagemErro),
               _ => _RespostaMensagemErroInvalida(dados.status, dados.mensagemErro)
               )

            .Executar();

            return resultadoValidacao;
        }

        /// <summary>
        /// Builds the failure text for the same three cases that _validarMensagemDeErro rejects,
        /// tested in the same order, so the suffix names the rule that failed. When no case
        /// matches, only the base text "Mensagem de Erro invalida" is returned.
        /// </summary>
        public string _RespostaMensagemErroInvalida(string status, string mensagemErro)
        {
            string texto = "Mensagem de Erro invalida";
            // The untyped Array is copied into a typed TipoErroWhatsapp array so that string.Join
            // prints each member by name, separated by ", ".
            var values = Enum.GetValues(typeof(TipoErroWhatsapp));
            var enumValues = new TipoErroWhatsapp[values.Length];
            Array.Copy(values, enumValues, values.Length);
            string mensagem = string.Join(", ", enumValues);

            if (status == StatusWhatsapp.SUCESSO.ToString() && !string.IsNullOrEmpty(mensagemErro))
            {
                texto += " - Mensagem de de Erro deve ser vazio ou nula quando o Status=SUCESSO";
            }
            else if (status == StatusWhatsapp.ERRO.ToString() && string.IsNullOrEmpty(mensagemErro))
            {
                texto += " - Mensagem de de Erro não deve ser vazio ou nula quando o Status=ERRO";
            }
            else if (status == StatusWhatsapp.ERRO.ToString() && !Enum.IsDefined(typeof(TipoErroWhatsapp), mensagemErro))
            {
                texto += $" - Mensagem [{mensagemErro}] não é uma mensagem valida.Valores validos = [ {mensagem} ]";
            }
            return texto;

        }

        /// <summary>
        /// Returns true when exactly one order has this number. SingleOrDefault throws if more than
        /// one matches, and that exception ends in the catch block of Executar.
        /// </summary>
        public bool _ValidarOrcamento(int NumeroPedido, EnterpriseDBContext dbContext)
        {

            var validacaoNumeroPedido = dbContext.Pedidos.Where(x => x.NumeroPedido == NumeroPedido)
                        .SingleOrDefault();

            return validacaoNumeroPedido != null;
        }

        /// <summary>
        /// SUCESSO needs a null or empty error text, while ERRO needs a non-empty text that equals
        /// a TipoErroWhatsapp member name. For example, ERRO with "" returns false. Any other
        /// status returns true here and is left for the status rule to reject.
        /// </summary>
        public bool _validarMensagemDeErro(string status, string mensagemErro)
        {
            if (status == StatusWhatsapp.SUCESSO.ToString() && !string.IsNullOrEmpty(mensagemErro))
            {
                return false;
            }
            else if (status == StatusWhatsapp.ERRO.ToString() && string.IsNullOrEmpty(mensagemErro))
            {
                return false;
            }
            else if (status == StatusWhatsapp.ERRO.ToString() && !Enum.IsDefined(typeof(TipoErroWhatsapp), mensagemErro))
            {
                return false;
            }
            return true;
        }

        public ResultadoOperacao<AdiconarEventoSucessoOutput> _ContinuarAposValidacao(
            int numeroPedido,statusEnvioMensagemWhatsappInput dados, int OidUsuario
             , EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var incluirHistoricoPedido = _IncluirHistoricoOrcamento(numeroPedido, dados, OidUsuario, dbContext);

            return incluirHistoricoPedido;

        }

        /// <summary>
        /// Builds the history text from the status. For ERRO with error X the text is "Falha no
        /// envio da mensagem para WhatsApp X | versão: " followed by ObterVersao._(). Validation
        /// has already limited the status to these two values, so the empty initial text is always
        /// replaced.
        /// </summary>
        public ResultadoOperacao<AdiconarEventoSucessoOutput> _IncluirHistoricoOrcamento(int numeroPedido, statusEnvioMensagemWhatsappInput dados, int oidUsuario, EnterpriseDBContext dbContext)
        {
            string gerarHistoricoPedido = "";

            if (dados.status == StatusWhatsapp.SUCESSO.ToString())
            {
                gerarHistoricoPedido += "Mensagem enviada com sucesso para WhatsApp | versão: " + ObterVersao._();
            }
            else if (dados.status == StatusWhatsapp.ERRO.ToString())
            {
                gerarHistoricoPedido += "Falha no envio da mensagem para WhatsApp " + dados.mensagemErro + " | versão: " + ObterVersao._();
            }
            var gerarRet = new GerarHistoricoPedido().Executar(new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = gerarHistoricoPedido,
                OidUsuario = oidUsuario,
                DbContext = dbContext
            });

            // Passes GerarHistoricoPedido's status through unchanged. Sucesso is true only when
            // that status is SUCESSO, and any error keeps its code while its message gets the
            // prefix "Erro ao gravar histórico pedido: ".
            return new ResultadoOperacao<AdiconarEventoSucessoOutput>
            {
                Resultado = new AdiconarEventoSucessoOutput
                {
                    Sucesso = gerarRet.Status == StatusOperacao.SUCESSO
                },
                Status = gerarRet.Status,
                Erro =
                    gerarRet.Erro == null
                        ? null
                        : new ErroSistema
                        {
                            CodigoErro = gerarRet.Erro.CodigoErro,
                            Mensagem = "Erro ao gravar histórico pedido: " + gerarRet.Erro.Mensagem
                        }
            };



        }

    }

}
