/*
 * Saves the note-level IBS/CBS totals and governmental data for one fiscal note, keyed only by its
 * order number. Executar begins a transaction through the supplied ITransactionContext and runs a
 * rule chain that includes a NUMORD lookup in the table chosen by TipoNota. On success it merges
 * the input into the stored row, checks that the governmental entity and operation types are set
 * together, and saves. Unsupplied totals fall back to 0 when neither the input nor the row has a
 * value. Failures come back as results with the code E000A.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using EnumsNET;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Tributacao
{
    public class SalvarDadosNotaTributos : ISalvarDadosNotaTributos
    {
        /// <summary>
        /// Função que verifica se exstem uma nota com o numOrd enviado.
        /// </summary>
        private static readonly Func<int, TipoNota, EnterpriseDBContext, bool> _VerificarNumOrdExiste
            = new Memoize<int, TipoNota, EnterpriseDBContext, bool>((numOrd, tipoNota, dbContext) =>
                ExecutarSQL.ObterColuna<int>(
                    "NUMORD",
                    tipoNota == TipoNota.SAIDA ? "NFSAIDACAD" : "NFENTRACAD",
                    "NUMORD", numOrd, dbContext) == numOrd).Memoize();

        public SalvarDadosNotaTributos()
        {
        }

        /// <summary>
        /// The transaction is driven by the ITransactionContext argument, which begins it on
        /// dbContext and commits it. A ResultadoOperacao comes back on every path.
        /// </summary>
        public ResultadoOperacao<SalvarDadosNotaTributosOutput> Executar(
            SalvarDadosNotaTributosInput input,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            try
            {
                // An empty input lets the rule chain see defaults such as NumeroDeOrdem 0, which
                // the > 0 rule rejects.
                if (input == null)
                {
                    input = new SalvarDadosNotaTributosInput();
                }

                // Begun before validation because the NUMORD rule reads the database through the
                // same context.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);

                // Validation failures use the literal E000A both as the code and as the message
                // key, with the pipeline's message filling %mensagem.
                var resultado = resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext)
                    : new ResultadoOperacao<SalvarDadosNotaTributosOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar(
                                "E000A",
                                new Dictionary<string, string>
                                {
                                    { "%mensagem", resultadoValidacoes.Mensagem }
                                })
                        }
                    };

                // Reached for validation failures and for error results returned by
                // _ContinuarAposValidacoes, as well as for a successful save.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception e)
            {
                // An exception from beginning the transaction, from validation, the merge or
                // commit becomes an error result instead of reaching the caller.
                return ObterResultadoOperacaoParaExcecao<SalvarDadosNotaTributosOutput>.Obter(e);
            }
        }

        /// <summary>
        /// CodigoMunicipioFatoGeradorIBS must be null or above zero. TipoEnteGovernamental must be
        /// null or at most 4, and TipoOperacaoGovernamental null or at most 1, so 5 and 2 fail.
        /// PercentualRedutor must be null or between 0 and 100 inclusive, because "and" binds
        /// tighter than "or" in the pattern; 100 passes and 100.01 fails. The totals must be null
        /// or at least 0, with no upper bound.
        /// </summary>
        private static ResultadoValidacao<SalvarDadosNotaTributosInput> _ExecutarValidacoes(
            SalvarDadosNotaTributosInput input,
            EnterpriseDBContext dbContext)
        {
            // TipoNotaFiscalCredito passes when it is null, empty or whitespace, or exactly "03",
            // "04" or "06"; "3" and " 03" fail.
            var pipeline = new PipelineValidacoes<SalvarDadosNotaTributosInput>(input)
                .Adicionar(r => r != null,
                    "Input é null")
                .Adicionar(r => r.TipoNota.IsValid() && r.TipoNota.IsDefined(),
                    "Tipo da Nota não foi definido (Saída/Entrada)")
                .Adicionar(r => r.NumeroDeOrdem > 0,
                    "Informe o Número de Ordem (NumOrd)")
                .Adicionar(r => _VerificarNumOrdExiste(r.NumeroDeOrdem, r.TipoNota, dbContext),
                    "Número de Ordem não foi encontrado")
                .Adicionar(r => r.CodigoMunicipioFatoGeradorIBS is null or > 0,
                    "CodigoMunicipioFatoGeradorIBS é inválido")
                .Adicionar(r => r.TipoEnteGovernamental is null or <= 4,
                    "TipoEnteGovernamental é inválido")
                .Adicionar(r => r.TipoOperacaoGovernamental is null or <= 1,
                    "TipoOperacaoGovernamental é inválido")
                .Adicionar(r => r.PercentualRedutor is null or >= 0 and <= 100,
                    "PercentualRedutor é inválido")
                .Adicionar(r => r.TotalImpostoSeletivo is null or >= 0,
                    "TotalImpostoSeletivo é inválido")
                .Adicionar(r => r.TotalBaseCalculoIBSCBS is null or >= 0,
                    "TotalBaseCalculoIBSCBS é inválido")
                .Adicionar(r => r.TotalDiferimentoEstado is null or >= 0,
                    "TotalDiferimentoEstado é inválido")
                .Adicionar(r => r.TotalIBSEstado is null or >= 0,
                    "TotalIBSEstado é inválido")
                .Adicionar(r => r.TotalDiferimentoMunicipio is null or >= 0,
                    "TotalDiferimentoMunicipio é inválido")
                .Adicionar(r => r.TotalIBSMunicipio is null or >= 0,
                    "TotalIBSMunicipio é inválido")
                .Adicionar(r => r.TotalIBS is null or >= 0,
                    "TotalIBS é inválido")
                .Adicionar(r => r.TotalDiferimentoCBS is null or >= 0,
                    "TotalDiferimentoCBS é inválido")
                .Adicionar(r => r.TotalCBS is null or >= 0,
                    "TotalCBS é inválido")
                .Adicionar(r => r.TotalIBSMonofasico is null or >= 0,
                    "TotalIBSMonofasico é inválido")
                .Adicionar(r => r.TotalCBSMonofasica is null or >= 0,
                    "TotalCBSMonofasica é inválido")
                .Adicionar(r => r.TotalNotaFiscal is null or >= 0,
                    "TotalNotaFiscal é inválido")
                .Adicionar(r => string.IsNullOrWhiteSpace(r.TipoNotaFiscalCredito)
                                || r.TipoNotaFiscalCredito is "03" or "04" or "06",
                    "TipoNotaFiscalCredito é inválido");

            return pipeline.Executar();
        }

        /// <summary>
        /// Merges the input into the single row for this NumeroDeOrdem, creating one with that
        /// number if none exists. It then checks the governmental pair and saves.
        /// </summary>
        private static ResultadoOperacao<SalvarDadosNotaTributosOutput> _ContinuarAposValidacoes(
            SalvarDadosNotaTributosInput input,
            EnterpriseDBContext dbContext)
        {
            var dbSet = dbContext.DadosNotasTributos;

            // The lookup ignores TipoNota, and only the first matching row is changed.
            var dadosNotaTributos =
                dbSet.FirstOrDefault(x => x.NumeroDeOrdem == input.NumeroDeOrdem) ??
                new DadosNotaTributos
                {
                    NumeroDeOrdem = input.NumeroDeOrdem
                };

            // Each field resolves as input, then stored value, then 0. A new row with TotalCBS
            // omitted gives null ?? null ?? 0 = 0, while an existing row with 12.50 keeps 12.50. A
            // supplied value, 0 included, always wins.
            dadosNotaTributos.CodigoMunicipioFatoGeradorIBS = input.CodigoMunicipioFatoGeradorIBS
                                                              ?? dadosNotaTributos.CodigoMunicipioFatoGeradorIBS ?? 0;
            dadosNotaTributos.TipoEnteGovernamental = input.TipoEnteGovernamental
                                                      ?? dadosNotaTributos.TipoEnteGovernamental ?? 0;
            dadosNotaTributos.TipoOperacaoGovernamental = input.TipoOperacaoGovernamental
                                                          ?? dadosNotaTributos.TipoOperacaoGovernamental ?? 0;
            dadosNotaTributos.PercentualRedutor = input.PercentualRedutor ?? dadosNotaTributos.PercentualRedutor ?? 0;
            dadosNotaTributos.TotalImpostoSeletivo = input.TotalImpostoSeletivo
                                                     ?? dadosNotaTributos.TotalImpostoSeletivo ?? 0;
            dadosNotaTributos.TotalBaseCalculoIBSCBS = input.TotalBaseCalculoIBSCBS
                                                       ?? dadosNotaTributos.TotalBaseCalculoIBSCBS ?? 0;
            dadosNotaTributos.TotalDiferimentoEstado = input.TotalDiferimentoEstado
                                                       ?? dadosNotaTributos.TotalDiferimentoEstado ?? 0;
            dadosNotaTributos.TotalIBSEstado = input.TotalIBSEstado ?? dadosNotaTributos.TotalIBSEstado ?? 0;
            dadosNotaTributos.TotalDiferimentoMunicipio = input.TotalDiferimentoMunicipio
                                                          ?? dadosNotaTributos.TotalDiferimentoMunicipio ?? 0;
            dadosNotaTributos.TotalIBSMunicipio = input.TotalIBSMunicipio ?? dadosNotaTributos.TotalIBSMunicipio ?? 0;
            dadosNotaTributos.TotalIBS = input.TotalIBS ?? dadosNotaTributos.TotalIBS ?? 0;
            dadosNotaTributos.TotalDiferimentoCBS = input.TotalDiferimentoCBS ?? dadosNotaTributos.TotalDiferimentoCBS ?? 0;
            dadosNotaTributos.TotalCBS = input.TotalCBS ?? dadosNotaTributos.TotalCBS ?? 0;
            dadosNotaTributos.TotalIBSMonofasico = input.TotalIBSMonofasico ?? dadosNotaTributos.TotalIBSMonofasico ?? 0;
            dadosNotaTributos.TotalCBSMonofasica = input.TotalCBSMonofasica ?? dadosNotaTributos.TotalCBSMonofasica ?? 0;
            dadosNotaTributos.TotalNotaFiscal = input.TotalNotaFiscal ?? dadosNotaTributos.TotalNotaFiscal ?? 0;
            // This field does not fall back to the stored value: a null, empty or whitespace input
            // clears it, so a caller must resend it to keep it.
            dadosNotaTributos.TipoNotaFiscalCredito = !string.IsNullOrWhiteSpace(input.TipoNotaFiscalCredito)
                ? input.TipoNotaFiscalCredito
                : null;

            // validar
            try
            {
                // The pair is read after the merge, so a partial update is checked against the
                // stored counterpart. With a stored row at 2 and 1, input
                // TipoOperacaoGovernamental 0 gives 2 and 0, which fails.
                var tipoEnteGovernamental = dadosNotaTributos.TipoEnteGovernamental;
                var tipoOperacaoGovernamental = dadosNotaTributos.TipoOperacaoGovernamental;

                // The two values must be both zero or both nonzero: 0/0 and 2/1 pass, while 3/0
                // and 0/1 fail.
                if (tipoEnteGovernamental > 0 && tipoOperacaoGovernamental == 0
                    || tipoEnteGovernamental == 0 && tipoOperacaoGovernamental > 0)
                {
                    // Caught just below and turned into an E000A result, so the row is not saved.
                    // The message always quotes the operation value, even when the entity value is
                    // the zero one.
                    throw new System.Exception(
                        $"TipoOperacaoGovernamental não pode ser " +
                        $"{dadosNotaTributos.TipoOperacaoGovernamental}.");
                }
            }
            catch (System.Exception e)
            {
                // The exception text fills the template entry, and the method returns before the
                // save block runs.
                return new ResultadoOperacao<SalvarDadosNotaTributosOutput>
                {
                    Resultado = null,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>
                            {
                                { "Erro validando registro: %mensagem", e.Message }
                            })
                    },
                    Status = StatusOperacao.ERRO
                };
            }

            // Inserir dpds OU Atualizar
            try
            {
                // The reply is built from the entity this call returns, not from the local one.
                var dadosNotaTributosSalvo = dbContext.SaveEntityByUpdateOrInsert(dadosNotaTributos);
                // The reply mirrors the stored fields and carries no row Id.
                return new ResultadoOperacao<SalvarDadosNotaTributosOutput>
                {
                    Resultado = new SalvarDadosNotaTributosOutput
                    {
                        NumeroDeOrdem = dadosNotaTributosSalvo.NumeroDeOrdem,
                        CodigoMunicipioFatoGeradorIBS = dadosNotaTributosSalvo.CodigoMunicipioFatoGeradorIBS,
                        TipoEnteGovernamental = dadosNotaTributosSalvo.TipoEnteGovernamental,
                        TipoOperacaoGovernamental = dadosNotaTributosSalvo.TipoOperacaoGovernamental,
                        PercentualRedutor = dadosNotaTributosSalvo.PercentualRedutor,
                        TotalImpostoSeletivo = dadosNotaTributosSalvo.TotalImpostoSeletivo,
                        TotalBaseCalculoIBSCBS = dadosNotaTributosSalvo.TotalBaseCalculoIBSCBS,
                        TotalDiferimentoEstado = dadosNotaTributosSalvo.TotalDiferimentoEstado,
                        TotalIBSEstado = dadosNotaTributosSalvo.TotalIBSEstado,
                        TotalDiferimentoMunicipio = dadosNotaTributosSalvo.TotalDiferimentoMunicipio,
                        TotalIBSMunicipio = dadosNotaTributosSalvo.TotalIBSMunicipio,
                        TotalIBS = dadosNotaTributosSalvo.TotalIBS,
                        TotalDiferimentoCBS = dadosNotaTributosSalvo.TotalDiferimentoCBS,
                        TotalCBS = dadosNotaTributosSalvo.TotalCBS,
                        TotalIBSMonofasico = dadosNotaTributosSalvo.TotalIBSMonofasico,
                        TotalCBSMonofasica = dadosNotaTributosSalvo.TotalCBSMonofasica,
                        TotalNotaFiscal = dadosNotaTributosSalvo.TotalNotaFiscal,
                        TipoNotaFiscalCredito = dadosNotaTributosSalvo.TipoNotaFiscalCredito
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch (SqlException e)
            {
                // Only a SqlException becomes an E000A result here; other exceptions from the save
                // reach Executar's catch.
                return new ResultadoOperacao<SalvarDadosNotaTributosOutput>
                {
                    Resultado = null,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>
                            {
                                { "Erro salvando registro %mensagem", e.Message }
                            })
                    },
                    Status = StatusOperacao.ERRO
                };
            }
        }
    }
}
