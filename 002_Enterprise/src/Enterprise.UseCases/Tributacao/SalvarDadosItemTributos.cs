/*
 * Saves the IBS/CBS tax fields of one item of a fiscal note, inserting a row or updating the one
 * keyed by order number and item counter. Executar opens a transaction on the context and runs a
 * chain of validation rules, one of which queries the note header table chosen by TipoNota. Only
 * when the rules pass does it merge the input into the stored entity and save it. Null input
 * fields keep the value already stored, so callers can send partial updates. A SqlException during
 * the save becomes an error result; any other exception rolls the transaction back and is turned
 * into an error result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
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
    /// <summary>
    /// Holds no instance state; everything a call needs comes in through its input and the database
    /// context passed to Executar.
    /// </summary>
    public class SalvarDadosItemTributos : ISalvarDadosItemTributos
    {
        /// <summary>
        /// Função que verifica se exstem uma nota com o numOrd enviado.
        /// </summary>
        private static readonly Func<int, TipoNota, EnterpriseDBContext, bool> VerificarNumOrdExiste
            = (numOrd, tipoNota, dbContext) =>
                ExecutarSQL.ObterColuna<int>(
                    "NUMORD",
                    tipoNota == TipoNota.SAIDA ? "NFSAIDACAD" : "NFENTRACAD",
                    "NUMORD", numOrd, dbContext) == numOrd;

        public SalvarDadosItemTributos()
        {
        }

        /// <summary>
        /// Always returns a ResultadoOperacao rather than rethrowing: SUCESSO with the saved
        /// fields, or ERRO with an ErroSistema, because every exception inside the try ends in the
        /// catch.
        /// </summary>
        public ResultadoOperacao<SalvarDadosItemTributosOutput> Executar(
            SalvarDadosItemTributosInput input,
            EnterpriseDBContext dbContext)
        {
            try
            {
                // The rules below then see default values instead of dereferencing null;
                // NumeroDeOrdem 0, for example, fails the > 0 rule.
                if (input == null)
                {
                    input = new SalvarDadosItemTributosInput();
                }

                // The transaction starts before validation because the rule chain itself reads the
                // database through this context, and the save later runs inside the same
                // transaction.
                dbContext.BeginTransaction();

                // DadosValidos decides between saving and the CODIGO_PARAMETRO_INCONSISTENTE error
                // built below. That error's text is the pipeline's Mensagem placed into the
                // %mensagem slot of the message template.
                var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);

                var resultado = resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext)
                    : new ResultadoOperacao<SalvarDadosItemTributosOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = Erros.CodigosErros.CODIGO_PARAMETRO_INCONSISTENTE,
                            Mensagem = new Erros.ObterMensagemErro().Executar(
                                Erros.CodigosErros.CODIGO_PARAMETRO_INCONSISTENTE,
                                new Dictionary<string, string>
                                {
                                    { "%mensagem", resultadoValidacoes.Mensagem }
                                })
                        }
                    };

                // Commit is reached on both branches, including a validation failure and a
                // SqlException already turned into a result inside _ContinuarAposValidacoes; only
                // an escaping exception leads to Rollback.
                dbContext.Commit();

                return resultado;
            }
            catch (Exception e)
            {
                // Rollback runs before the error result is built, so nothing written during this
                // call is kept when an exception escapes validation or the save.
                dbContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<SalvarDadosItemTributosOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Builds the rule chain for the item input, each rule a predicate paired with the message
        /// for its failure, and returns the pipeline's verdict. Nullable numeric fields pass when
        /// null, so only supplied values are range-checked. For example, AliquotaCBS null or 0.9
        /// passes, while -0.1 fails.
        /// </summary>
        private static ResultadoValidacao<SalvarDadosItemTributosInput> _ExecutarValidacoes(
            SalvarDadosItemTributosInput input,
            EnterpriseDBContext dbContext)
        {
            // TipoNota must be both valid and defined according to EnumsNET, so an integer cast
            // outside the enum fails. CstIBSCBS and ClassificacaoTributariaIbsCbs must be null or
            // above zero. ContadorItem, the amounts and the percentages only need to be at least
            // zero, with no upper bound, so a percentage of 250 passes.
            var pipeline = new PipelineValidacoes<SalvarDadosItemTributosInput>(input)
                .Adicionar(r => r != null,
                    "Input é null")
                .Adicionar(r => r.TipoNota.IsValid() && r.TipoNota.IsDefined(),
                    "Tipo da Nota não foi definido (Saída/Entrada)")
                .Adicionar(r => r.NumeroDeOrdem > 0,
                    "Informe o Número de Ordem (NumOrd)")
                .Adicionar(r => VerificarNumOrdExiste(r.NumeroDeOrdem, r.TipoNota, dbContext),
                    "Número de Ordem não foi encontrado")
                .Adicionar(r => r.ContadorItem >= 0,
                    "O contador do item é inválido")
                .Adicionar(r => r.CstIBSCBS is null or > 0,
                    "O CST IBS/CBS é inválido")
                .Adicionar(r => r.ClassificacaoTributariaIbsCbs is null or > 0,
                    "A Classificação Tributária IBS/CBS é inválida")
                .Adicionar(r => r.TipoAliquotaIBS is null or "R" or "P",
                    "O Tipo da Alíquota IBS é inválido")
                .Adicionar(r => r.AliquotaIBSEstado is null or >= 0,
                    "A Alíquota IBS Estado é inválida")
                .Adicionar(r => r.AliquotaIBSMunicipio is null or >= 0,
                    "A Alíquota IBS Município é inválida")
                .Adicionar(r => r.AliquotaIBSCalcularTotalComponenteDFe is null or >= 0,
                    "A Alíquota IBS que ira calcular o Total Componente DFe é inválida")
                .Adicionar(r => r.PercentualDeDiferimentoIBSEstadual is null or >= 0,
                    "O Percentual de Diferimento IBS Estadual é inválido")
                .Adicionar(r => r.PercentualDeDiferimentoIBSMunicipal is null or >= 0,
                    "O Percentual de Diferimento IBS Municipal é inválido")
                .Adicionar(r => r.ValorDoIBSEstado is null or >= 0,
                    "O Valor do IBS Estado é inválido")
                .Adicionar(r => r.ValorDoIBSMunicipio is null or >= 0,
                    "O Valor do IBS Município é inválido")
                .Adicionar(r => r.ValorPropDoICMSSTItem is null or >= 0,
                    "O Valor Prop. do ICMS-ST do Item é inválido")
                .Adicionar(r => r.ValorDoImpostoSeletivo is null or >= 0,
                    "O Valor do Imposto Seletivo é inválido")
                .Adicionar(r => r.AliquotaIBS is null or >= 0,
                    "A Alíquota IBS é inválida")
                .Adicionar(r => r.PercentualDeDiferimentoIBS is null or >= 0,
                    "O Percentual de Diferimento IBS é inválido")
                .Adicionar(r => r.ValorDoIbs is null or >= 0,
                    "O Valor do IBS é inválido")
                .Adicionar(r => r.ValorIBSDevolvido is null or >= 0,
                    "O Valor do IBS Devolvido é inválido")
                .Adicionar(r => r.TipoAliquotaCBS is null or "R" or "P",
                    "O Tipo da Alíquota CBS é inválido")
                .Adicionar(r => r.AliquotaCBS is null or >= 0,
                    "A Alíquota CBS é inválida")
                .Adicionar(r => r.ValorDaCBS is null or >= 0,
                    "O Valor da CBS é inválido")
                .Adicionar(r => r.PercentualDeDiferimentoCBS is null or >= 0,
                    "O Percentual de Diferimento CBS é inválido")
                .Adicionar(r => r.ValorDoCbs is null or >= 0,
                    "O Valor do CBS é inválido")
                .Adicionar(r => r.ValorCBSDevolvido is null or >= 0,
                    "O Valor do CBS Devolvido é inválido")
                .Adicionar(r => r.ValorBaseCalculoIbsCbs is null or >= 0,
                    "O Valor de Base Cálculo IBS/CBS é inválido")
                .Adicionar(r => r.ValorTotalDoItem is null or >= 0,
                    "O Valor Total do Item é inválido")
                .Adicionar(r => r.CodigoMunicipioEstado >= 0,
                    "Informe o Código do Município Estado")
                .Adicionar(r => r.CodigoMunicipioMunicipio >= 0,
                    "Informe o Código do Município Município");

            // TipoAliquotaIBS and TipoAliquotaCBS accept only null, "R" or "P", compared
            // case-sensitively, so "r" fails. The municipality codes are plain ints and pass at 0.
            return pipeline.Executar();
        }

        /// <summary>
        /// Merges the validated input into the item row keyed by the pair (NumeroDeOrdem,
        /// ContadorItem) and saves it, returning the stored values. TipoNota plays no part in this
        /// key.
        /// </summary>
        private static ResultadoOperacao<SalvarDadosItemTributosOutput> _ContinuarAposValidacoes(
            SalvarDadosItemTributosInput input,
            EnterpriseDBContext dbContext)
        {
            var dbSet = dbContext.Set<DadosItemTributos>();

            // When no row matches the pair, a fresh entity is created; when several match, only
            // the first is changed.
            var dadosItemTributos = dbSet.FirstOrDefault(x => x.NumeroDeOrdem == input.NumeroDeOrdem
                                                              && x.ContadorItem == input.ContadorItem)
                                    ?? new DadosItemTributos();

            // The key fields are written unconditionally, so a new entity carries them, while an
            // existing row gets back the same values.
            dadosItemTributos.NumeroDeOrdem = input.NumeroDeOrdem;
            dadosItemTributos.ContadorItem = input.ContadorItem;

            // Each nullable field follows input ?? stored: a supplied value replaces the stored
            // one, and null keeps it. For example, stored 7 with input null stays 7, and input 9
            // becomes 9. No field can be cleared back to null this way, and on a new entity
            // unsupplied fields keep the entity's defaults.
            dadosItemTributos.CstIBSCBS = input.CstIBSCBS ?? dadosItemTributos.CstIBSCBS;
            dadosItemTributos.ClassificacaoTributariaIbsCbs = input.ClassificacaoTributariaIbsCbs
                                                              ?? dadosItemTributos.ClassificacaoTributariaIbsCbs;
            dadosItemTributos.TipoAliquotaIBS = input.TipoAliquotaIBS ?? dadosItemTributos.TipoAliquotaIBS;
            dadosItemTributos.AliquotaIBSEstado = input.AliquotaIBSEstado ?? dadosItemTributos.AliquotaIBSEstado;
            dadosItemTributos.AliquotaIBSMunicipio = input.AliquotaIBSMunicipio
                                                     ?? dadosItemTributos.AliquotaIBSMunicipio;
            dadosItemTributos.AliquotaIBSCalcularTotalComponenteDFe =
                input.AliquotaIBSCalcularTotalComponenteDFe
                ?? dadosItemTributos.AliquotaIBSCalcularTotalComponenteDFe;
            dadosItemTributos.PercentualDeDiferimentoIBSEstadual = input.PercentualDeDiferimentoIBSEstadual
                                                                   ?? dadosItemTributos
                                                                       .PercentualDeDiferimentoIBSEstadual;
            dadosItemTributos.PercentualDeDiferimentoIBSMunicipal = input.PercentualDeDiferimentoIBSMunicipal
                                                                    ?? dadosItemTributos
                                                                        .PercentualDeDiferimentoIBSMunicipal;
            dadosItemTributos.ValorDoIBSEstado = input.ValorDoIBSEstado ?? dadosItemTributos.ValorDoIBSEstado;
            dadosItemTributos.ValorDoIBSMunicipio = input.ValorDoIBSMunicipio ?? dadosItemTributos.ValorDoIBSMunicipio;
            dadosItemTributos.ValorPropDoICMSSTItem = input.ValorPropDoICMSSTItem
                                                      ?? dadosItemTributos.ValorPropDoICMSSTItem;
            dadosItemTributos.ValorDoImpostoSeletivo = input.ValorDoImpostoSeletivo
                                                       ?? dadosItemTributos.ValorDoImpostoSeletivo;
            dadosItemTributos.AliquotaIBS = input.AliquotaIBS ?? dadosItemTributos.AliquotaIBS;
            dadosItemTributos.PercentualDeDiferimentoIBS = input.PercentualDeDiferimentoIBS
                                                           ?? dadosItemTributos.PercentualDeDiferimentoIBS;
            dadosItemTributos.ValorDoIbs = input.ValorDoIbs ?? dadosItemTributos.ValorDoIbs;
            dadosItemTributos.ValorIBSDevolvido = input.ValorIBSDevolvido ?? dadosItemTributos.ValorIBSDevolvido;
            dadosItemTributos.TipoAliquotaCBS = input.TipoAliquotaCBS ?? dadosItemTributos.TipoAliquotaCBS;
            dadosItemTributos.AliquotaCBS = input.AliquotaCBS ?? dadosItemTributos.AliquotaCBS;
            dadosItemTributos.ValorDaCBS = input.ValorDaCBS ?? dadosItemTributos.ValorDaCBS;
            dadosItemTributos.PercentualDeDiferimentoCBS = input.PercentualDeDiferimentoCBS
                                                           ?? dadosItemTributos.PercentualDeDiferimentoCBS;
            // The input property ValorDoCbs maps onto the entity property ValorDoCBS.
            dadosItemTributos.ValorDoCBS = input.ValorDoCbs ?? dadosItemTributos.ValorDoCBS;
            dadosItemTributos.ValorCBSDevolvido = input.ValorCBSDevolvido ?? dadosItemTributos.ValorCBSDevolvido;
            dadosItemTributos.ValorBaseCalculoIbsCbs = input.ValorBaseCalculoIbsCbs
                                                       ?? dadosItemTributos.ValorBaseCalculoIbsCbs;
            dadosItemTributos.ValorTotalDoItem = input.ValorTotalDoItem ?? dadosItemTributos.ValorTotalDoItem;
            // The municipality codes are not nullable, so they are always overwritten; an input
            // left at 0 replaces any stored code with 0.
            dadosItemTributos.CodigoMunicipioEstado = input.CodigoMunicipioEstado;
            dadosItemTributos.CodigoMunicipioMunicipio = input.CodigoMunicipioMunicipio;

            // Inserir dpds OU Atualizar
            try
            {
                // The output is built from the entity this call returns rather than from the local
                // variable, so whatever the save sets, Id included, reaches the caller.
                var dadosItemTributosSalvo = dbContext.SaveEntityByUpdateOrInsert(dadosItemTributos);
                // The stored IBS amount goes to the output's own ValorIBS property; the inherited
                // ValorDoIbs is not assigned here and stays null.
                return new ResultadoOperacao<SalvarDadosItemTributosOutput>
                {
                    Resultado = new SalvarDadosItemTributosOutput
                    {
                        Id = dadosItemTributosSalvo.Id,
                        NumeroDeOrdem = dadosItemTributosSalvo.NumeroDeOrdem,
                        ContadorItem = dadosItemTributosSalvo.ContadorItem,
                        CstIBSCBS = dadosItemTributosSalvo.CstIBSCBS,
                        ClassificacaoTributariaIbsCbs = dadosItemTributosSalvo.ClassificacaoTributariaIbsCbs,
                        TipoAliquotaIBS = dadosItemTributosSalvo.TipoAliquotaIBS,
                        AliquotaIBSEstado = dadosItemTributosSalvo.AliquotaIBSEstado,
                        AliquotaIBSMunicipio = dadosItemTributosSalvo.AliquotaIBSMunicipio,
                        AliquotaIBSCalcularTotalComponenteDFe =
                            dadosItemTributosSalvo.AliquotaIBSCalcularTotalComponenteDFe,
                        PercentualDeDiferimentoIBSEstadual = dadosItemTributosSalvo.PercentualDeDiferimentoIBSEstadual,
                        PercentualDeDiferimentoIBSMunicipal =
                            dadosItemTributosSalvo.PercentualDeDiferimentoIBSMunicipal,
                        ValorDoIBSEstado = dadosItemTributosSalvo.ValorDoIBSEstado,
                        ValorDoIBSMunicipio = dadosItemTributosSalvo.ValorDoIBSMunicipio,
                        ValorPropDoICMSSTItem = dadosItemTributosSalvo.ValorPropDoICMSSTItem,
                        ValorDoImpostoSeletivo = dadosItemTributosSalvo.ValorDoImpostoSeletivo,
                        AliquotaIBS = dadosItemTributosSalvo.AliquotaIBS,
                        PercentualDeDiferimentoIBS = dadosItemTributosSalvo.PercentualDeDiferimentoIBS,
                        ValorIBS = dadosItemTributosSalvo.ValorDoIbs,
                        ValorIBSDevolvido = dadosItemTributosSalvo.ValorIBSDevolvido,
                        TipoAliquotaCBS = dadosItemTributosSalvo.TipoAliquotaCBS,
                        AliquotaCBS = dadosItemTributosSalvo.AliquotaCBS,
                        ValorDaCBS = dadosItemTributosSalvo.ValorDaCBS,
                        PercentualDeDiferimentoCBS = dadosItemTributosSalvo.PercentualDeDiferimentoCBS,
                        ValorDoCbs = dadosItemTributosSalvo.ValorDoCBS,
                        ValorCBSDevolvido = dadosItemTributosSalvo.ValorCBSDevolvido,
                        ValorBaseCalculoIbsCbs = dadosItemTributosSalvo.ValorBaseCalculoIbsCbs,
                        ValorTotalDoItem = dadosItemTributosSalvo.ValorTotalDoItem,
                        CodigoMunicipioEstado = dadosItemTributosSalvo.CodigoMunicipioEstado,
                        CodigoMunicipioMunicipio = dadosItemTributosSalvo.CodigoMunicipioMunicipio
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch (SqlException e)
            {
                // A SqlException is returned as a CODIGO_ERRO_SQL result instead of propagating,
                // so Executar commits rather than rolls back in this case. Other exception types
                // still escape to Executar's catch.
                return new ResultadoOperacao<SalvarDadosItemTributosOutput>
                {
                    Resultado = null,
                    Erro = new ErroSistema
                    {
                        CodigoErro = Erros.CodigosErros.CODIGO_ERRO_SQL,
                        Mensagem = new Erros.ObterMensagemErro().Executar(
                            Erros.CodigosErros.CODIGO_ERRO_SQL,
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
