/*
 * Settles a bank slip (boleto) in the receivables ledger when a PlugBoleto (TecnoSpeed) webhook
 * reports it as paid. Executar checks a per-IdIntegracao control record so a slip already settled
 * is not processed again. Otherwise it validates the webhook token and a chain of business rules,
 * fetches the full paid-slip data from the provider's API, posts the receivable write-off with
 * interest, fine or discount, and marks the control record LIQUIDADO_INTEGRACAO. Any failure is
 * written to the same control record as PENDENTE (when the message carries the reprocessing
 * marker) or ERRO, plus a history row. Settings and lookups come from memoized delegates keyed by
 * an item oid or IdIntegracao together with the DbContext.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.InterCompany;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Seguranca;
using Enterprise.UseCases.Seguranca.Contratos;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Enterprise.UseCases.Boleto
{
    /// <summary>
    /// Entry point is Executar; every other public member is called from it in a fixed order
    /// (validate, fetch, settle, record), though they are public and can be invoked directly.
    /// </summary>
    public class LiquidarBoletoIntegracaoTecnoSpeed : ILiquidarBoletoIntegracaoTecnoSpeed
    {
        private readonly Log log = new Log(nameof(LiquidarBoletoIntegracaoTecnoSpeed));

        #region Campo
        /// <summary>
        /// True only when an Aditivo for UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED exists for the
        /// given item oid and its ValorTexto is exactly "S"; a missing row gives null, which is not
        /// equal to "S", so the result is false.
        /// </summary>
        private Func<(int, EnterpriseDBContext), bool> _UtilizaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>((input) =>
                                                                          {
                                                                              return input.Item2.Aditivos.FirstOrDefault(a => a.DadoAdicionalOid == Oid
                                                                                                                                                       .DadoAdicional
                                                                                                                                                       .UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED &&
                                                                                                                              a.ItemOid == input.Item1)
                                                                                                                       ?.ValorTexto == "S";
                                                                          }).Memoize();

        /// <summary>
        /// Returns the configured test-slip IdIntegracao for the given item oid, or null when no
        /// such Aditivo exists; a blank or null value disables the test-slip check in
        /// _ExecutarValidacoes.
        /// </summary>
        private Func<(int,
                      EnterpriseDBContext),
                     string> _UtilizaBoletoTesteParaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico = new MemoizeOneArgument<(int, EnterpriseDBContext), string>((input) =>
                                                                          {
                                                                              return input.Item2.Aditivos
                                                                                          .FirstOrDefault(a => a.DadoAdicionalOid == Oid
                                                                                                                                       .DadoAdicional
                                                                                                                                       .INDENTIFICADOR_BOLETO_TESTE_LIQUIDACAO_AUTOMATICA_TECNOSPEED &&
                                                                                                               a.ItemOid == input.Item1)?.ValorTexto;
                                                                          }).Memoize();


        /// <summary>
        /// Reads the MOEDA_1 parameter stored for item 1, converts its ValorTexto to an int and
        /// loads that Moeda. SingleOrDefault throws if more than one Aditivo matches. The result
        /// feeds MoedaOid on the write-off and is also checked for null in the validation pipeline.
        /// </summary>
        private Func<EnterpriseDBContext, Moeda> _ObterMoedaPadrao = new MemoizeOneArgument<EnterpriseDBContext, Moeda>((dbContext) =>
                                                                     {
                                                                         var dados = dbContext.Aditivos.Select(x => x)
                                                                                              .Include(x => x.DadoAdicional)
                                                                                              .SingleOrDefault(x => x.DadoAdicional.CategoriaOid ==
                                                                                                                   Oid.Categoria.Parametro.MOEDA_1 &&
                                                                                                                   x.ItemOid == 1);
                                                                         dbContext.DisposeEntity(dados);

                                                                         var moeda = dbContext.Moedas.SingleOrDefault(x => x.Oid ==
                                                                                                                       Convert.ToInt32(dados.ValorTexto));
                                                                         dbContext.DisposeEntity(moeda);

                                                                         return moeda;
                                                                     }).Memoize();


        /// <summary>
        /// Reads the filial parameter ENCARGO_JUROS_DIARIO for the given item oid through
        /// ObterParametros, with the security rule turned off so the call works for the
        /// token-authenticated webhook caller as well as for a logged-in user.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<
           global::Enterprise.UseCases.Parametro.ObterParametroOutput>> _ObterParametroEncargoJuros =
               new MemoizeOneArgument<(int, EnterpriseDBContext),
                                      ResultadoOperacao<
                                        global::Enterprise.UseCases.Parametro.ObterParametroOutput>>((input) =>
                   {
                       var entrada = new ObterParametroInput()
                       {
                           NomeInterno = "ENCARGO_JUROS_DIARIO",
                           OidItem = input.Item1
                       };

                       return new Enterprise.UseCases.Parametro.ObterParametros()
                      .Executar(entrada, input.Item2, _naoAplicarRegraSeguranca: true);
                   }).Memoize();

        /// <summary>
        /// Same lookup as the interest parameter but for ENCARGO_MULTA_DIARIO; _obterEncargos uses
        /// its ValorTexto as the oid of the fine charge.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<
            global::Enterprise.UseCases.Parametro.ObterParametroOutput>> _ObterParametroEncargoMulta =
                new MemoizeOneArgument<(int, EnterpriseDBContext),
                                       ResultadoOperacao<
                                         global::Enterprise.UseCases.Parametro.ObterParametroOutput>>((input) =>
                    {
                        var entrada = new ObterParametroInput()
                        {
                            NomeInterno = "ENCARGO_MULTA_DIARIO",
                            OidItem = input.Item1
                        };
                        return new Enterprise.UseCases.Parametro.ObterParametros()
                        .Executar(entrada, input.Item2, _naoAplicarRegraSeguranca: true);
                    }).Memoize();

        /// <summary>
        /// Reads DESCONTO_COBRANCA_ESCRITURAL for the item oid it is given; _obterDescontos passes
        /// the emitter's EscopoOid, not the EmitenteOid used for the charge parameters.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<
            global::Enterprise.UseCases.Parametro.ObterParametroOutput>> _ObterParametroDescontoCobrancaEscritural =
                new MemoizeOneArgument<(int,
                                            EnterpriseDBContext),
                                       ResultadoOperacao<global::Enterprise.UseCases.Parametro.
                                                                     ObterParametroOutput>>((input) =>
                    {
                        var entrada = new ObterParametroInput()
                        {
                            NomeInterno = Parametros.SistemaVendas.Empresa.DESCONTO_COBRANCA_ESCRITURAL,
                            OidItem = input.Item1
                        };
                        return new Enterprise.UseCases.Parametro.ObterParametros()
                       .Executar(entrada, input.Item2, _naoAplicarRegraSeguranca: true);
                    }).Memoize();


        /// <summary>
        /// Finds the tracking row for a slip by IdIntegracao. It accepts a row whose operation is
        /// GERADO_COBRANCA_BANCARIA, or a CONFIRMADO row whose RetornoTX2 text contains "Situacao:
        /// EMITIDO" or "Situacao: REGISTRADO". CaixaBancaria and ContaReceber.Emitente are eagerly
        /// loaded because the write-off reads the cash account name and the emitter oid, name and
        /// scope. Returns null when nothing matches.
        /// </summary>
        public Func<(string,
                     EnterpriseDBContext),
                    AcompanhamentoBoleto> _ObterAcompanhamentoBoletoGeracaoCobrancaBancaria =
                        new MemoizeOneArgument<(string, EnterpriseDBContext), AcompanhamentoBoleto>((input) =>
                        {
                            var acompanhamentoBoletoGeracaoCobrancaBancaria =
                            input.Item2.AcompanhamentoBoletos.Include(i => i.CaixaBancaria).Include(i => i.ContaReceber)
                            .ThenInclude(i => i.Emitente)
                            .FirstOrDefault(i => i.IdIntegracao == input.Item1 &&
                                                 (i.OidOperacao == Oid.Classificacao.Financeiro.Operacao
                                                                      .GERADO_COBRANCA_BANCARIA ||
                                                  (i.OidOperacao == Oid.Classificacao.Financeiro.Operacao.CONFIRMADO &&
                                                   (i.RetornoTX2.Contains("Situacao: EMITIDO") || i.RetornoTX2.Contains("Situacao: REGISTRADO"))
                                                  )));

                            return acompanhamentoBoletoGeracaoCobrancaBancaria;
                        }
                                    ).Memoize();

        /// <summary>
        /// Returns the emitter's PlugBoleto token (TOKEN_PLUGBOLETO_TECNOSPEED) or an empty string
        /// when absent; rows with Oid 7 are excluded from the search. The value is sent as the
        /// token-cedente header and must be non-blank to pass validation.
        /// </summary>
        public Func<(int,
                     EnterpriseDBContext),
                    string> _ObterTokenTecnoSpeed =
                        new MemoizeOneArgument<(int,
                                                EnterpriseDBContext), string>((input) =>
                                     {
                                         var aditivo = input.Item2.Aditivos
                                                            .FirstOrDefault(x => x.Oid != 7 &&
                                                                                 x.DadoAdicionalOid ==
                                                                                 Oid.DadoAdicional
                                                                                    .TOKEN_PLUGBOLETO_TECNOSPEED &&
                                                                                 x.ItemOid == input.Item1);
                                         return aditivo != null ? aditivo.ValorTexto : "";
                                     }).Memoize();


        /// <summary>
        /// Returns the emitter's PlugBoleto CNPJ, excluding Aditivo Oid 7, or an empty string when
        /// absent. The caller strips punctuation before sending it as the cnpj-cedente header.
        /// </summary>
        public Func<(int,
                     EnterpriseDBContext),
                     string> _ObterCnpjTecnoSpeed =
                        new MemoizeOneArgument<(int,
                                                EnterpriseDBContext), string>((input) =>
                                    {
                                        var aditivo = input.Item2.Aditivos
                                                           .FirstOrDefault(x => x.Oid != 7 &&
                                                                                x.DadoAdicionalOid ==
                                                                                Oid.DadoAdicional
                                                                                   .CNPJ_PLUGBOLETO_TECNOSPEED &&
                                                                                x.ItemOid == input.Item1);
                                        return aditivo != null ? aditivo.ValorTexto : "";
                                    }).Memoize();
        #endregion


        /// <summary>
        /// When ignorarToken is true, the token is not validated and usuarioLogado becomes the user
        /// recorded on the write-off; otherwise the user comes from the validated token.
        /// </summary>
        public ResultadoOperacao<bool> Executar(BoletoLiquidadoSimplificadoInput input,
                                                string token,
                                                EnterpriseDBContext dbContext,
                                                ITransactionContext transactionContext,
                                                bool ignorarToken = false,
                                                UsuarioLogado usuarioLogado = null)
        {
            try
            {
                // A missing input, Titulo or blank Idintegracao is raised as an exception, so it
                // is recorded through the catch block rather than through the validation pipeline.
                if (input == null || input?.Titulo == null ||
                    string.IsNullOrWhiteSpace(input?.Titulo?.Idintegracao))
                {
                    throw new ArgumentNullException("Parâmetros de entrada para liquidação ou reprocessamento de " +
                                                    "liquidação não podem ser nulos.");
                }

                log.Info($"Liquidar boleto via integração TecnoSpeed. IdIntegracao: {input?.Titulo?.Idintegracao}");


                // Idempotency guard: a control row for this IdIntegracao already in
                // LIQUIDADO_INTEGRACAO status means the slip was settled earlier, so success is
                // returned without opening a transaction. Status is trimmed before comparing so
                // padded stored values still match. SingleOrDefault throws if two such rows exist.
                var controleLiquidacaoBoletoTecnoSpeed =
                    dbContext.ControlesLiquidacoesBoletosTecnoSpeed
                             .SingleOrDefault(x => x.IdIntegracao == input.Titulo.Idintegracao &&
                                                   x.Status.Trim() ==
                                                   StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString());
                log.Info("Controle 1");

                if (controleLiquidacaoBoletoTecnoSpeed != null)
                {
                    return new ResultadoOperacao<bool>()
                    {
                        Resultado = true,
                        Status = StatusOperacao.SUCESSO
                    };
                }

                // Everything from here to Commit (the settlement and the control record updates)
                // runs in one transaction, so a failure rolls back any partial write-off.
                transactionContext.BeginTransaction(dbContext);

                log.Info("Validação token");

                // With ignorarToken the token result is left null; every later use of
                // validacaoToken is guarded by an ignorarToken check first.
                ResultadoOperacao<DadosTokenIntegracaoPlugBoleto> validacaoToken = ignorarToken ? null :
                    new ValidarTokenIntegracaoPlugBoleto().Executar(token, dbContext);
                log.Info("Controle 2");

                var resultadoValidacao = _ExecutarValidacoes(input, ignorarToken, validacaoToken, dbContext);
                log.Info("Controle 3");

                // Valid data goes on to fetch, settle and record success; invalid data is not an
                // exception but is recorded as ERRO or PENDENTE and returned as an error result,
                // and both paths commit.
                ResultadoOperacao<bool> resultadoOperacao = resultadoValidacao.DadosValidos ? _ContinuarAposValidacoes(input,
                                                               ignorarToken ? usuarioLogado : validacaoToken.Resultado.Usuario,
                                                               dbContext,
                                                               transactionContext) :
                                                               _TratarRetornoDadosInvalidos(resultadoValidacao, dbContext);
               
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Rollback discards partial settlement work; a fresh TransactionContext then opens
                // a separate transaction that only writes the error to the control and history
                // tables, so the failure is recorded even though the settlement was undone.
                log.Error($"Erro ao liquidar boleto via integração TecnoSpeed. IdIntegracao: {input?.Titulo?.Idintegracao}: {ex.Message}");
                transactionContext.Rollback();
                transactionContext = new TransactionContext();

                transactionContext.BeginTransaction(dbContext);
                _GravarErroLiquidacao(input, ex.Message, dbContext);
                transactionContext.Commit();


                // The caller receives an error result built from the exception instead of the
                // exception itself.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        #region Liquidação

        /// <summary>
        /// Records a failure caused by an exception. Status is PENDENTE when the message contains
        /// "Permite Reprocessamento da Liquidação" and ERRO otherwise. For example, a missing
        /// ENCARGO_JUROS_DIARIO parameter gives PENDENTE, while an HTTP failure from the provider
        /// gives ERRO. It creates or updates the single control row for the IdIntegracao and always
        /// appends a history row with the same status and message.
        /// </summary>
        public void _GravarErroLiquidacao(BoletoLiquidadoSimplificadoInput input, string mensagem, EnterpriseDBContext dbContext)
        {
            var dataAtual = new ObterDataHoraBD().Executar(dbContext);

            // Looks up the control row regardless of status, so a row left PENDENTE or ERRO by an
            // earlier attempt is updated in place rather than duplicated.
            var controleLiquidacaoBoletoTecnoSpeed =
                dbContext.ControlesLiquidacoesBoletosTecnoSpeed
                         .SingleOrDefault(x => x.IdIntegracao == input.Titulo.Idintegracao);

            bool permiteReprocessar = mensagem?.Contains("Permite Reprocessamento da Liquidação") ?? false;

            if (controleLiquidacaoBoletoTecnoSpeed == null)
            {
                // Unlike the memoized lookup, this one only accepts GERADO_COBRANCA_BANCARIA rows.
                // It is used to link the new control row and to take the customer name, which is
                // left as "" when not found.
                var acompanhamentoBoleto = dbContext.AcompanhamentoBoletos
                                                    .Where(i => i.IdIntegracao == input.Titulo.Idintegracao && i.OidOperacao ==
                                                                Oid.Classificacao.Financeiro.Operacao.GERADO_COBRANCA_BANCARIA)
                                                     .FirstOrDefault();
                controleLiquidacaoBoletoTecnoSpeed = new ControleLiquidacaoBoletoTecnoSpeed()
                {
                    IdIntegracao = input.Titulo.Idintegracao,
                    OidAcompanhamentoBoleto = acompanhamentoBoleto?.Oid,
                    Data = dataAtual,
                    JSON = JsonConvert.SerializeObject(input),
                    Cliente = acompanhamentoBoleto?.ContaReceber?.Emitente?.Nome ?? "",
                    CodigoBanco = "",
                    Status = permiteReprocessar ? StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString() :
                                                  StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString(),
                    Observacao = mensagem,
                    DataStatus = dataAtual
                };

                dbContext.Add(controleLiquidacaoBoletoTecnoSpeed);
                // Saved immediately so the new row's Id is available for the history row created
                // below.
                dbContext.SaveChanges();
            }
            else
            {
                controleLiquidacaoBoletoTecnoSpeed.Status = permiteReprocessar ? StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString() :
                                                            StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString();
                controleLiquidacaoBoletoTecnoSpeed.Observacao = mensagem;
                controleLiquidacaoBoletoTecnoSpeed.DataStatus = dataAtual;

                // The existing row keeps its original JSON, Data and link; only status, message
                // and status date change. The SaveChanges at the end of the method persists this
                // update together with the history row.
                dbContext.Update(controleLiquidacaoBoletoTecnoSpeed);
            }

            var controleLiquidacaoBoletoTecnoSpeedHistorico = new ControleLiquidacaoBoletoTecnoSpeedHistorico()
            {
                IdControleLiquidacaoBoletoTecnoSpeed = controleLiquidacaoBoletoTecnoSpeed.Id,
                Status = permiteReprocessar ? StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString() : StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString(),
                DataStatus = dataAtual,
                Observacao = mensagem
            };

            dbContext.Add(controleLiquidacaoBoletoTecnoSpeedHistorico);
            dbContext.SaveChanges();

        }

        /// <summary>
        /// Records a validation failure and turns it into an error result. New control rows store
        /// the message without its "Erro na validação dos dados:" prefix. The customer name and
        /// tracking link come from the memoized lookup.
        /// </summary>
        public ResultadoOperacao<bool> _TratarRetornoDadosInvalidos(ResultadoValidacao<BoletoLiquidadoSimplificadoInput> resultadoValidacao, EnterpriseDBContext dbContext)
        {
            log.Info("Controle _TratarRetornoDadosInvalidos 1");

            var dataAtual = new ObterDataHoraBD().Executar(dbContext);

            log.Info("Controle _TratarRetornoDadosInvalidos 2");

            var controleLiquidacaoBoletoTecnoSpeed =
                dbContext.ControlesLiquidacoesBoletosTecnoSpeed
                         .SingleOrDefault(x => x.IdIntegracao == resultadoValidacao.Dados.Titulo.Idintegracao);

            // The same reprocessing marker decides PENDENTE versus ERRO. The marker is embedded in
            // several validation messages in _ExecutarValidacoes, so the wording of those messages
            // drives the status.
            bool permiteReprocessar = resultadoValidacao.Mensagem
                                                        ?.Contains("Permite Reprocessamento da Liquidação") ??
                                      false;

            if (controleLiquidacaoBoletoTecnoSpeed == null)
            {
                controleLiquidacaoBoletoTecnoSpeed = new ControleLiquidacaoBoletoTecnoSpeed()
                {
                    IdIntegracao = resultadoValidacao.Dados.Titulo.Idintegracao,
                    Data = dataAtual,
                    JSON = JsonConvert.SerializeObject(resultadoValidacao.Dados),
                    Cliente = _ObterAcompanhamentoBoletoGeracaoCobrancaBancaria((resultadoValidacao.Dados.Titulo.Idintegracao, dbContext))
                              ?.ContaReceber
                              ?.Emitente
                              ?.Nome ?? "",
                    CodigoBanco = "",
                    Status = permiteReprocessar ? StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString() : StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString(),
                    Observacao = resultadoValidacao.Mensagem?
                                                   .Replace("Erro na validação dos dados:", "", StringComparison.OrdinalIgnoreCase)
                                                   .Trim(),
                    DataStatus = dataAtual,
                    OidAcompanhamentoBoleto = _ObterAcompanhamentoBoletoGeracaoCobrancaBancaria((resultadoValidacao.Dados.Titulo.Idintegracao, dbContext))
                                              ?.Oid
                };

                dbContext.Add(controleLiquidacaoBoletoTecnoSpeed);
                dbContext.SaveChanges();
            }
            else
            {
                controleLiquidacaoBoletoTecnoSpeed.Status = permiteReprocessar ? StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString() :
                                                          StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString();
                // On update the raw message is stored with its prefix; only new rows and history
                // rows get the trimmed text.
                controleLiquidacaoBoletoTecnoSpeed.Observacao = resultadoValidacao.Mensagem;
                controleLiquidacaoBoletoTecnoSpeed.DataStatus = dataAtual;
                // A non-reprocessable failure clears the link to the tracking row; a PENDENTE one
                // keeps whatever link was already stored.
                controleLiquidacaoBoletoTecnoSpeed.OidAcompanhamentoBoleto =
                    permiteReprocessar ? controleLiquidacaoBoletoTecnoSpeed.OidAcompanhamentoBoleto : null;

                dbContext.Update(controleLiquidacaoBoletoTecnoSpeed);
            }

            var controleLiquidacaoBoletoTecnoSpeedHistorico = new ControleLiquidacaoBoletoTecnoSpeedHistorico()
            {
                IdControleLiquidacaoBoletoTecnoSpeed = controleLiquidacaoBoletoTecnoSpeed.Id,
                Status = permiteReprocessar ? StatusLiquidacaoBoletoTecnoSpeed.PENDENTE.ToString() : StatusLiquidacaoBoletoTecnoSpeed.ERRO.ToString(),
                DataStatus = dataAtual,
                Observacao = resultadoValidacao.Mensagem?
                                               .Replace("Erro na validação dos dados:", "", StringComparison.OrdinalIgnoreCase)
                                               .Trim()
            };

            // A history row is appended on every failed attempt, so repeated webhooks for the same
            // slip build up a trail of status changes under one control row.
            dbContext.Add(controleLiquidacaoBoletoTecnoSpeedHistorico);
            dbContext.SaveChanges();

            log.Error($"Erro ao liquidar boleto via integração TecnoSpeed. " +
                      $"IdIntegracao: {resultadoValidacao.Dados.Titulo.Idintegracao}: {resultadoValidacao.Mensagem}");

            // The result carries error code E000A, while its text is built from message template
            // E000C with %mensagem replaced by the trimmed validation message.
            return new ResultadoOperacao<bool>()
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000C", new()
                                                                              {
                                                                                  {
                                                                                      "%mensagem",
                                                                                      resultadoValidacao.Mensagem?.Replace("Erro na validação dos dados:",
                                                                                                                           "",
                                                                                                                           StringComparison.OrdinalIgnoreCase).Trim()
                                                                                  }
                                                                              })
                }
            };

        }

        /// <summary>
        /// Builds an ordered validation pipeline over the webhook input. Each step pairs a
        /// predicate with the message to report when it is false. The order matters: checks that
        /// dereference validacaoToken.Resultado come after the token status check, and checks that
        /// read acompanhamentoBoleto come after its null check. Messages ending in "[Permite
        /// Reprocessamento da Liquidação]" make the resulting control status PENDENTE instead of
        /// ERRO.
        /// </summary>
        public ResultadoValidacao<BoletoLiquidadoSimplificadoInput> _ExecutarValidacoes(BoletoLiquidadoSimplificadoInput input,
                                                                                        bool ignorarToken,
                                                                                        ResultadoOperacao<DadosTokenIntegracaoPlugBoleto> validacaoToken,
                                                                                        EnterpriseDBContext dbContext)
        {
            // The tracking row is looked up once here, and the same memoized lookup is called
            // again in _ContinuarAposValidacoes.
            var acompanhamentoBoleto = _ObterAcompanhamentoBoletoGeracaoCobrancaBancaria((input.Titulo.Idintegracao, dbContext));

            var pipelineValidacoes = new PipelineValidacoes<BoletoLiquidadoSimplificadoInput>(input)
            .Adicionar(_ => ignorarToken || validacaoToken.Status == StatusOperacao.SUCESSO, _ => validacaoToken.Erro.Mensagem ?? "")
            .Adicionar(_ => ignorarToken || _UtilizaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((validacaoToken.Resultado
                                                                                                                            .OidPessoaBancaria,
                                                                                                             dbContext)),
                       _ => "Parâmetro 'Utiliza liquidação automática Tecnospeed' não está habilitado para o banco vinculado ao Token informado.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(input.Titulo.Idintegracao), _ => "IdIntegracao (TecnoSpeed) não informado.")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(input.TipoWH) && input.TipoWH == "notifica_liquidou",
                       _ => "Tipo informação WebHook (TipoWH) diferente de 'notifica_liquidou': [" + input.TipoWH + "].")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(input.Titulo.Situacao) && input.Titulo.Situacao == "LIQUIDADO",
                       _ => "Situação do boleto enviado via WebHook diferente de 'LIQUIDADO': [" + input.Titulo.Situacao + "].")
            .Adicionar(_ => acompanhamentoBoleto != null,
                       _ => "Não foi encontrado registro na tabela AcompanhamentoBoleto para o IdIntegracao (TecnoSpeed) informado [" +
                            input.Titulo.Idintegracao + "].")
            .Adicionar(_ => acompanhamentoBoleto.OidEstorno.GetValueOrDefault(7) == 7,
                       _ => "O Boleto foi estornado no sistema.")
            .Adicionar(_ => acompanhamentoBoleto.ContaReceber.SituacaoPrevisao.GetValueOrDefault() == SituacaoPrevisao.Confirmado,
                       _ => "Situação Previsão diferente de CONFIRMADO [3].")
            .Adicionar(_ => acompanhamentoBoleto.ContaReceber.SituacaoOid == 2347,
                       _ => $"O Título [{acompanhamentoBoleto.ContaReceber.Codigo}] não encontra-se na situação 'EM ABERTO' " +
                            "[2347].")
            //Quando estiver no ambiente de produção para homologação do cliente, enviar IdIntegracao de teste na chamada
            .Adicionar(_ => ignorarToken || string.IsNullOrWhiteSpace(_UtilizaBoletoTesteParaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico(
                           (validacaoToken.Resultado.OidPessoaBancaria, dbContext))) ||
                            _UtilizaBoletoTesteParaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico(
                           (validacaoToken.Resultado.OidPessoaBancaria, dbContext)) == input.Titulo.Idintegracao,
                       _ => $"IdIntegracao (TecnoSpeed) informado " +
                            $"[{input.Titulo.Idintegracao}] é diferente do Dado Adicional 'Identificador do Boleto de Teste para liquidação automática Tecnospeed' " +
                            $"que está configurado [{_UtilizaBoletoTesteParaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico(
                           (validacaoToken.Resultado.OidPessoaBancaria, dbContext))}] [Permite Reprocessamento da Liquidação].")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterTokenTecnoSpeed((acompanhamentoBoleto.ContaReceber.EmitenteOid, dbContext))),
                       _ => "Dado adicional 'Token para PlugBoleto da Tecnospeed' não definido [Permite Reprocessamento da Liquidação].")
            .Adicionar(_ => !string.IsNullOrWhiteSpace(_ObterCnpjTecnoSpeed((acompanhamentoBoleto.ContaReceber.EmitenteOid, dbContext))),
                       _ => "Dado adicional 'CNPJ para PlugBoleto da Tecnospeed' não definido [Permite Reprocessamento da Liquidação].")
            .Adicionar(_ => _ObterMoedaPadrao(dbContext) != null,
                       "Não foi encontrada a moeda padrão (Moeda1) configurada [Permite Reprocessamento da Liquidação].");
            return pipelineValidacoes.Executar();
        }

        /// <summary>
        /// Runs only after validation passes. It fetches the provider's full record for the slip,
        /// blocking on the async call, posts the write-off, then marks the control row settled. Any
        /// exception thrown here reaches the catch in Executar, which rolls back and records the
        /// error.
        /// </summary>
        public ResultadoOperacao<bool> _ContinuarAposValidacoes(BoletoLiquidadoSimplificadoInput input,
                                                                UsuarioLogado usuario,
                                                                EnterpriseDBContext dbContext,
                                                                ITransactionContext transactionContext)
        {
            var acompanhamentoBoleto = _ObterAcompanhamentoBoletoGeracaoCobrancaBancaria((input.Titulo.Idintegracao, dbContext));

            var TecnospeedBoletoLiquidado = _ObterBoletoLiquidadoCompletoTecnoSpeedAsync(input.Titulo.Idintegracao,
                                                                                         acompanhamentoBoleto,
                                                                                         dbContext).Result;

            // An empty provider response is raised as an exception without the reprocessing
            // marker, so it ends as ERRO rather than PENDENTE.
            if (TecnospeedBoletoLiquidado == null || TecnospeedBoletoLiquidado.Dados == null ||
                TecnospeedBoletoLiquidado.Dados.Count == 0)
            {
                throw new Exception($"Boleto liquidado completo não encontrado na TecnoSpeed para o" +
                                    $" IdIntegracao [{input.Titulo.Idintegracao}].");
            }

            _LiquidarBoleto(TecnospeedBoletoLiquidado, acompanhamentoBoleto, usuario, dbContext, transactionContext);

            return _FinalizarRegistroLiquidacaoBoleto(TecnospeedBoletoLiquidado, acompanhamentoBoleto.Oid, dbContext);
        }

        #region Liquidar

        /// <summary>
        /// Builds a receivable write-off from the first entry of the provider data. The receivable
        /// is cleared for the slip's face value (TituloValor), while the cash document records the
        /// amount actually paid. The difference between the two decides the adjustment: a surplus
        /// becomes interest and fine charges, a shortfall becomes a discount. When the amounts are
        /// equal, Encargos is an empty list and Desconto is null.
        /// </summary>
        public void _LiquidarBoleto(BoletoLiquidadoCompletoInput boletoCompletoTecnoSpeed,
                                    AcompanhamentoBoleto acompanhamentoBoleto,
                                    UsuarioLogado usuario,
                                    EnterpriseDBContext dbContext,
                                    ITransactionContext transactionContext)
        {
            decimal valorBoletoFormatado = _FormatarValorDecimal(boletoCompletoTecnoSpeed.Dados[0].TituloValor);
            decimal valorTotalPagoFormatado = _FormatarValorDecimal(boletoCompletoTecnoSpeed.Dados[0].PagamentoValorPago);
            string formatoData = "dd/MM/yyyy HH:mm:ss";
            DateTime dataPagamento;

            try
            {
                // The payment date is tried first with time ("dd/MM/yyyy HH:mm:ss"); if that
                // fails, it is parsed as a date only. If both formats fail, the second parse
                // throws out of the method.
                dataPagamento = DateTime.ParseExact(boletoCompletoTecnoSpeed.Dados[0].PagamentoData, formatoData, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                dataPagamento = DateTime.ParseExact(boletoCompletoTecnoSpeed.Dados[0].PagamentoData, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }

            var entradaBaixa = new BaixaInput()
            {
                Intercompany = false,
                Tipo = ClassesMasterEn.ContaAReceber,
                Usuario = usuario,
                Origem = OrigemBaixa.TecnoSpeed,
                DataPagamento = dataPagamento,
                DocumentosFatoFinanceiro = new List<DocumentoFatoFinanceiroBaixaInput> {
                    new  DocumentoFatoFinanceiroBaixaInput {
                        // The cash account comes from the tracking row, and the document number is
                        // the cash account's name, which is why CaixaBancaria is eagerly loaded.
                        ContaCaixaOid = acompanhamentoBoleto.OidCaixaBancaria,
                        TipoDocumentoOid = 16993,
                        Numero = acompanhamentoBoleto.CaixaBancaria.Nome,
                        Data = dataPagamento,
                        Valor = valorTotalPagoFormatado,
                        MoedaOid = _ObterMoedaPadrao(dbContext).Oid,
                        TpoOid = acompanhamentoBoleto.ContaReceber.TpoOid,
                        Encargos = valorTotalPagoFormatado - valorBoletoFormatado > 0 ? _obterEncargos(boletoCompletoTecnoSpeed,
                                                                                                 valorBoletoFormatado,
                                                                                                 acompanhamentoBoleto,
                                                                                                 valorTotalPagoFormatado,
                                                                                                 dbContext) :
                                                                                                 new List<EncargoInput>(),
                        Desconto = valorTotalPagoFormatado - valorBoletoFormatado < 0 ? _obterDescontos(boletoCompletoTecnoSpeed,
                                                                                                  acompanhamentoBoleto,
                                                                                                  dbContext) :
                                                                                                  null,
                        ContaReceberOid =  acompanhamentoBoleto.ContaReceber.Oid
                    }
                },
                Contas = new List<ContasBaixaInput> {
                    new ContasBaixaInput {
                        // The account is cleared for the face value, not the paid amount; the gap
                        // is covered by the charges or discount on the document.
                        ContaOid = acompanhamentoBoleto.ContaReceber.Oid,
                        Valor = valorBoletoFormatado
                    }
                }
            };

            // The write-off runs in the same transaction context as the caller, so it commits or
            // rolls back together with the control record updates.
            new BaixarContaReceberIntercompany().Executar(entradaBaixa, usuario, dbContext, transactionContext)
                                                .RBang();
        }

        /// <summary>
        /// Returns discount data only when the provider reports a positive PagamentoValorDesconto;
        /// a blank or zero discount returns null, even when less than face value was paid.
        /// </summary>
        private DescontoInput _obterDescontos(BoletoLiquidadoCompletoInput boletoCompletoTecnoSpeed,
                                              AcompanhamentoBoleto acompanhamentoBoleto,
                                              EnterpriseDBContext dbContext)
        {
            var valor = !string.IsNullOrWhiteSpace(boletoCompletoTecnoSpeed.Dados[0].PagamentoValorDesconto)
                ? _FormatarValorDecimal(boletoCompletoTecnoSpeed.Dados[0].PagamentoValorDesconto)
                : 0;
            if (valor > 0)
            {
                // The variable named parametroEncargoJuros holds the DESCONTO_COBRANCA_ESCRITURAL
                // parameter, looked up by the emitter's EscopoOid; its ValorTexto becomes the
                // discount oid.
                var parametroEncargoJuros = _ObterParametroDescontoCobrancaEscritural((acompanhamentoBoleto.ContaReceber.Emitente.EscopoOid.Value,
                                                                                       dbContext))
                                         .RBang();

                // A missing parameter is thrown with the reprocessing marker, so the slip is
                // recorded as PENDENTE and the settlement is rolled back.
                if (string.IsNullOrWhiteSpace(parametroEncargoJuros?.ValorTexto))
                {
                    throw new Exception("Parâmetro de EMPRESA: 'Desconto tratado na cobrança escritural' " +
                                        "(DESCONTO_COBRANCA_ESCRITURAL) não definido [Permite Reprocessamento da Liquidação].");
                }


                return new DescontoInput()
                {
                    Valor = valor,
                    OidDescontoCobrancaEscritural = Convert.ToInt32(parametroEncargoJuros.ValorTexto)
                };
            }

            return null;
        }

        /// <summary>
        /// Splits the surplus paid into a fine and interest. The fine is the provider's fine rate
        /// as a percentage of face value, and interest (mora) is whatever remains of the surplus.
        /// For example, face 200,00, rate "2,00" and paid 210,00 give a fine of 2/100*200 = 4,00
        /// and interest of 210 - 200 - 4 = 6,00.
        /// </summary>
        private List<EncargoInput> _obterEncargos(BoletoLiquidadoCompletoInput boletoCompletoTecnoSpeed,
                                                  decimal valorBoletoFormatado,
                                                  AcompanhamentoBoleto acompanhamentoBoleto,
                                                  decimal valorTotalPagoFormatado,
                                                  EnterpriseDBContext dbContext)
        {
            var valorMultaFormatado = _FormatarValorDecimal(boletoCompletoTecnoSpeed.Dados[0].TituloValorMultaTaxa) / 100
                                  * valorBoletoFormatado;

            var valorMora = valorTotalPagoFormatado - valorBoletoFormatado - valorMultaFormatado;

            List<EncargoInput> EncargosInput = new List<EncargoInput>();

            // Both charge parameters are read by EmitenteOid and both must be present; whichever
            // is missing is thrown with the reprocessing marker, with interest checked first.
            var parametroEncargoJuros = _ObterParametroEncargoJuros((acompanhamentoBoleto.ContaReceber.EmitenteOid, dbContext))
                                     .RBang();
            var parametroEncargoMulta = _ObterParametroEncargoMulta((acompanhamentoBoleto.ContaReceber.EmitenteOid, dbContext)).RBang();
            if (string.IsNullOrWhiteSpace(parametroEncargoJuros?.ValorTexto))
            {
                throw new Exception("Parâmetro de Filial: 'Encargo de Juros diário' " +
                                    "(ENCARGO_JUROS_DIARIO) não definido [Permite Reprocessamento da Liquidação].");
            }

            if (string.IsNullOrWhiteSpace(parametroEncargoMulta?.ValorTexto))
            {
                throw new Exception("Parâmetro de Filial: 'Encargo de Multa diária' " +
                                    "(ENCARGO_MULTA_DIARIO) não definido [Permite Reprocessamento da Liquidação].");
            }

            // Both entries are always added, interest first and then fine; a zero fine rate still
            // produces a fine entry of 0.
            EncargosInput.Add(new EncargoInput()
            {
                Valor = valorMora,
                OidEncargoCobrancaEscritural = Convert.ToInt32(parametroEncargoJuros.ValorTexto)
            });

            EncargosInput.Add(new EncargoInput()
            {
                Valor = valorMultaFormatado,
                OidEncargoCobrancaEscritural = Convert.ToInt32(parametroEncargoMulta.ValorTexto)
            });
            return EncargosInput;
        }
        #endregion

        /// <summary>
        /// Parses a provider amount in pt-BR form, where the comma is the decimal separator. Only a
        /// decimal point is allowed: "1234,56" gives 1234.56, while "1.234,56" or "1234.56" throw,
        /// because the period is the pt-BR group separator and thousands separators are not
        /// permitted. Signs and surrounding spaces are not accepted either. A null string throws
        /// ArgumentNullException.
        /// </summary>
        public decimal _FormatarValorDecimal(string valorDecimalEmString)
        {
            decimal valorDecimal = default;
            try
            {
                valorDecimal = decimal.Parse(valorDecimalEmString, NumberStyles.AllowDecimalPoint,
                                                         new CultureInfo("pt-BR"));

                valorDecimal = decimal.Parse(valorDecimalEmString, NumberStyles.AllowDecimalPoint,
                                                         new CultureInfo("pt-BR"));
            }
            catch (Exception)
            {
                throw;
            }

            return valorDecimal;

        }

        /// <summary>
        /// Calls the PlugBoleto boletos query with the IdIntegracao and deserializes the JSON
        /// reply. Credentials are sent per emitter in two headers. A non-success HTTP status throws
        /// with the status, reason, URL and body, which ends up as an ERRO entry on the control
        /// row.
        /// </summary>
        public async Task<BoletoLiquidadoCompletoInput> _ObterBoletoLiquidadoCompletoTecnoSpeedAsync(string idintegracao,
                                                                                                     AcompanhamentoBoleto acompanhamentoBoleto,
                                                                                                     EnterpriseDBContext dbContext)
        {
            string url = $"https://plugboleto.com.br/api/v1/boletos?idintegracao={idintegracao}";
            Dictionary<string, string> headers = new Dictionary<string, string>
                                                 {
                                                     {
                                                         "cnpj-cedente",
                                                         Regex.Replace(_ObterCnpjTecnoSpeed((acompanhamentoBoleto.ContaReceber.EmitenteOid, dbContext)),
                                                                       "[^a-zA-Z0-9]+",
                                                                       "",
                                                                       RegexOptions.Compiled)
                                                     },
                                                     {
                                                         "token-cedente",
                                                         _ObterTokenTecnoSpeed((acompanhamentoBoleto.ContaReceber.EmitenteOid, dbContext))
                                                     }
                                                 };

            using (var httpClient = new HttpClient())
            {
                // A User-Agent carrying the application version is added before the credential
                // headers. A new HttpClient is created and disposed for each call.
                httpClient.DefaultRequestHeaders.UserAgent.ParseAdd($"ApiEnterpriseGalraRo/{ObterVersao.@_()}");

                foreach (var header in headers)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                var response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var jsonContent = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BoletoLiquidadoCompletoInput>(jsonContent);
                }
                throw new Exception(
                        $"Erro ao obter boleto liquidado completo da TecnoSpeed. Status Code: {response.StatusCode} | Mensagem: {response.ReasonPhrase} | URL: {url} | Conteúdo: {await response.Content.ReadAsStringAsync()}");
            }
        }

        /// <summary>
        /// Marks the slip settled after a successful write-off. Setting LIQUIDADO_INTEGRACAO is
        /// what the guard at the start of Executar checks, so later webhooks for the same slip
        /// return success without another write-off. The control row is found by the IdIntegracao
        /// in the provider's data, not the webhook's, and the method creates or updates it and then
        /// appends a history row.
        /// </summary>
        public ResultadoOperacao<bool> _FinalizarRegistroLiquidacaoBoleto(BoletoLiquidadoCompletoInput input, int oidAcompanhamentoBoleto, EnterpriseDBContext dbContext)
        {
            var dataAtual = new ObterDataHoraBD().Executar(dbContext);

            var controleLiquidacaoBoletoTecnoSpeed =
                dbContext.ControlesLiquidacoesBoletosTecnoSpeed
                         .SingleOrDefault(x => x.IdIntegracao == input.Dados[0].IdIntegracao);

            if (controleLiquidacaoBoletoTecnoSpeed == null)
            {
                // A new row stores the provider data as JSON, plus the payer name, bank code and
                // face value taken from the first data entry.
                controleLiquidacaoBoletoTecnoSpeed = new ControleLiquidacaoBoletoTecnoSpeed()
                {
                    IdIntegracao = input.Dados[0].IdIntegracao,
                    Data = dataAtual,
                    OidAcompanhamentoBoleto = oidAcompanhamentoBoleto,
                    Status = StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString(),
                    DataStatus = dataAtual,
                    JSON = JsonConvert.SerializeObject(input),
                    Cliente = input.Dados[0].SacadoNome,
                    CodigoBanco = input.Dados[0].CedenteCodigoBanco,
                    ValorBoleto = _FormatarValorDecimal(input.Dados[0].TituloValor),
                    Observacao = string.Empty
                };

                dbContext.Add(controleLiquidacaoBoletoTecnoSpeed);
                dbContext.SaveChanges();
            }
            else
            {
                // An existing row gets the tracking link, status, payer name and face value
                // refreshed, and its observation cleared. Its stored JSON and bank code are left
                // as they were.
                controleLiquidacaoBoletoTecnoSpeed.OidAcompanhamentoBoleto = oidAcompanhamentoBoleto;
                controleLiquidacaoBoletoTecnoSpeed.Status = StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString();
                controleLiquidacaoBoletoTecnoSpeed.DataStatus = dataAtual;
                controleLiquidacaoBoletoTecnoSpeed.Cliente = input.Dados[0].SacadoNome;
                controleLiquidacaoBoletoTecnoSpeed.ValorBoleto = _FormatarValorDecimal(input.Dados[0].TituloValor);
                controleLiquidacaoBoletoTecnoSpeed.Observacao = string.Empty;

                dbContext.Update(controleLiquidacaoBoletoTecnoSpeed);
            }

            // The history row has no observation, unlike the failure paths, which record the
            // message.
            var controleLiquidacaoBoletoTecnoSpeedHistorico = new ControleLiquidacaoBoletoTecnoSpeedHistorico()
            {
                IdControleLiquidacaoBoletoTecnoSpeed = controleLiquidacaoBoletoTecnoSpeed.Id,
                Status = StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString(),
                DataStatus = dataAtual
            };

            dbContext.Add(controleLiquidacaoBoletoTecnoSpeedHistorico);
            // This single SaveChanges persists both the control row update and the new history
            // row.
            dbContext.SaveChanges();

            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Status = StatusOperacao.SUCESSO
            };
        }

        #endregion

    }
}
