/*
 * Saves the tax data of one note item and can also move the note's tax totals by how much the
 * item's amounts changed. Executar opens a transaction on the given context and runs
 * _ExecutarValidacoes. Only when the data is valid does it call _ContinuarAposValidacoes, which
 * loads or creates the item row, merges the input over the stored values, recomputes ValorIBS,
 * adjusts the totals if asked, and writes. The static delegate fields are the database lookups the
 * validation rules call; each picks the SAIDA or the entry tables from TipoNota. Every outcome
 * comes back as a ResultadoOperacao whose Status is SUCESSO or ERRO.
 */
using GalraRo.Core;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using EnumsNET;

using System;
using System.Collections.Generic;
using System.Linq;



namespace Enterprise.UseCases.Tributacao
{   
    /// <summary>
    /// Inserire ou atualizar os dados de tributos de um item.
    /// </summary>
    public class SalvarDadosItemTributos
    {
        #region MÉTODO PRINCIPAL

        /// <summary>
        /// Returns one of three results: an ERRO result with code E000A carrying the validation
        /// message when a rule fails, the saved values when the save succeeds, or the result that
        /// ObterResultadoOperacaoParaExcecao builds when something throws.
        /// </summary>
        public ResultadoOperacao<SalvarDadosItemTributosOutput> Executar(
            SalvarDadosItemTributosInput input,
            EnterpriseDBContext dbContext,   
            ITransactionContext transactionContext
        )
        {   
            // The whole flow sits in one try, so an exception thrown by a validation lookup, the
            // merge or the save all lead to the same rollback below.
            try 
            {
                // A null input is replaced by a fresh one, so the validation rules decide the
                // outcome instead of a NullReferenceException in the lambdas.
                input = input ?? new SalvarDadosItemTributosInput();
                // The transaction starts before validation, so the existence lookups and the later
                // writes run on the same dbContext inside one transaction.
                transactionContext.BeginTransaction(dbContext);
                // Validation must finish before any entity is loaded or changed;
                // _ContinuarAposValidacoes assumes every rule held, for example that the order
                // number exists and percentages are within 0..100.
                ResultadoValidacao<SalvarDadosItemTributosInput> validacaoValores = 
                    _ExecutarValidacoes(input, dbContext);
                
                // When validation fails, no entity is touched, and the pipeline's message fills
                // the %mensagem placeholder of error E000A.
                ResultadoOperacao<SalvarDadosItemTributosOutput> resultadoOperacao = 
                    validacaoValores.DadosValidos
                        ? _ContinuarAposValidacoes(input, dbContext, transactionContext)
                        : new ResultadoOperacao<SalvarDadosItemTributosOutput>() { 
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro =  new ErroSistema() { 
                                CodigoErro = "E000A", 
                                Mensagem = new Erros.ObterMensagemErro().Executar( "E000A",  
                                    new Dictionary<string,string>() {
                                        { "%mensagem", validacaoValores.Mensagem}
                                    })
                            }
                        };
                
                // Commit runs on both branches. That includes the validation-failure result and
                // the SqlException result returned by _ContinuarAposValidacoes, since neither of
                // them throws.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch(Exception ex)
            {
                // Only exceptions that escape reach this point, for example the
                // InvalidOperationException that SingleOrDefault throws when two rows match. The
                // transaction is rolled back so none of the changes persist.
                transactionContext.Rollback();
                // The exception becomes an ordinary result, so callers of Executar never see it
                // thrown.
                return ObterResultadoOperacaoParaExcecao<SalvarDadosItemTributosOutput>.Obter(ex);
            }
        }

        #endregion

        #region MÉTODOS DE VALIDAÇÃO

        /// <summary>
        /// Each rule pairs a predicate that must hold with the message reported when it does not.
        /// The database rules query through dbContext, so they see the transaction begun in
        /// Executar. NumeroItem 0 is accepted only when the note has no rows in its item table; a
        /// positive NumeroItem must match an existing item, and a negative one fails. Example: for
        /// NumOrd 15 with items "00001" and "00002", NumeroItem 0 fails with "Informe o Número do
        /// Item", 2 passes, and 3 fails as not found.
        /// </summary>
        public ResultadoValidacao<SalvarDadosItemTributosInput> _ExecutarValidacoes(
            SalvarDadosItemTributosInput input,
            EnterpriseDBContext dbContext
        )
        {
            // Every tax field is optional, and a null value passes its rule. A non-null percentage
            // or rate (Percentual*, Aliquota*) must lie within 0..100 inclusive, so 100 passes and
            // 100.01 fails. A non-null amount (Valor*, Quantidade*) must be zero or more. CST and
            // classification codes are looked up only when not blank, so an empty or whitespace
            // string passes and is later written as is. The referenced DFe key must be 44
            // characters long after trimming. A 44-character key with spaces around it passes, yet
            // the untrimmed text is what gets stored.
            return new PipelineValidacoes<SalvarDadosItemTributosInput>(input)
                .Adicionar(r => r != null, "Input é null", null)
                .Adicionar(r => r.TipoNota.IsValid() && r.TipoNota.IsDefined(),
                    "Tipo da Nota não foi definido (Saída/Entrada)", null)
                    
                .Adicionar(r => r.NumeroDeOrdem > 0,
                    "Informe o Número de Ordem (NumOrd)", null)
                .Adicionar(r => r.NumeroItem >= 0,
                    "Número do Item inválido", null)
                
                .Adicionar(r => _VerificarNumOrdExiste(r.NumeroDeOrdem, r.TipoNota, dbContext),
                    "Número de Ordem não foi encontrado", null)
                .Adicionar(r => r.NumeroItem != 0 || !_VerificarNotaTemItem(r.NumeroDeOrdem, r.NumeroItem, r.TipoNota, dbContext),
                    "Informe o Número do Item", null)
                .Adicionar(r => r.NumeroItem > 0 ? _VerificarItemNotaExiste(r.NumeroDeOrdem, r.NumeroItem, r.TipoNota, dbContext) : true,
                    "Número de Item não foi encontrado na nota fiscal informada", null)
                
                .Adicionar(r => string.IsNullOrWhiteSpace(r.CSTImpostoSeletivo) ||
                    _VerificarCSTExiste(r.CSTImpostoSeletivo, dbContext),
                    "CSTImpostoSeletivo é inválido", null)
                .Adicionar(r => string.IsNullOrWhiteSpace(r.CodigoClassificacaoTributariaImpostoSeletivo) ||
                    _VerificarClassificacaoTributariaExiste(r.CodigoClassificacaoTributariaImpostoSeletivo, dbContext),
                    "CodigoClassificacaoTributariaImpostoSeletivo é inválido", null)
                .Adicionar(r => r.ValorBaseCalculoImpostoSeletivo == null || r.ValorBaseCalculoImpostoSeletivo >= decimal.Zero,
                    "ValorBaseCalculoImpostoSeletivo é inválido", null)
                .Adicionar(r => r.PercentualImpostoSeletivo == null || (r.PercentualImpostoSeletivo >= decimal.Zero && 
                    r.PercentualImpostoSeletivo <= 100),
                    "PercentualImpostoSeletivo é inválido", null)
                .Adicionar(r => r.ValorImpostoSeletivo == null || r.ValorImpostoSeletivo >= decimal.Zero,
                    "ValorImpostoSeletivo é inválido", null)
                
                .Adicionar(r => string.IsNullOrWhiteSpace(r.CSTCBSIBS) ||
                    _VerificarCSTExiste(r.CSTCBSIBS, dbContext),
                    "CSTCBSIBS é inválido", null)
                .Adicionar(r => string.IsNullOrWhiteSpace(r.CodigoClassificacaoTributariaCBSIBS) ||
                    _VerificarClassificacaoTributariaExiste(r.CodigoClassificacaoTributariaCBSIBS, dbContext),
                    "CodigoClassificacaoTributariaCBSIBS é inválida", null)
                
                .Adicionar(r => r.ValorBaseCalculoCBSIBS == null || r.ValorBaseCalculoCBSIBS >= decimal.Zero,
                    "ValorBaseCalculoCBSIBS é inválido", null)
                .Adicionar(r => r.PercentualIBSEstado == null || (r.PercentualIBSEstado >= decimal.Zero && 
                    r.PercentualIBSEstado <= 100),
                    "PercentualIBSEstado é inválido", null)
                .Adicionar(r => r.PercentualDiferimentoEstado == null || (r.PercentualDiferimentoEstado >= decimal.Zero && 
                    r.PercentualDiferimentoEstado <= 100),
                    "PercentualDiferimentoEstado é inválido", null)
                .Adicionar(r => r.ValorDiferimentoEstado == null || r.ValorDiferimentoEstado >= decimal.Zero,
                    "ValorDiferimentoEstado é inválido", null)
                .Adicionar(r => r.PercentualReducaoAliquotaEstado == null || (r.PercentualReducaoAliquotaEstado >= decimal.Zero && 
                    r.PercentualReducaoAliquotaEstado <= 100),
                    "PercentualReducaoAliquotaEstado é inválido", null)
                .Adicionar(r => r.AliquotaEfetivaEstado == null || (r.AliquotaEfetivaEstado >= decimal.Zero && 
                    r.AliquotaEfetivaEstado <= 100),
                    "AliquotaEfetivaEstado é inválida", null)
                .Adicionar(r => r.ValorIBSEstado == null || r.ValorIBSEstado >= decimal.Zero,
                    "ValorIBSEstado é inválido", null)
                .Adicionar(r => r.PercentualIBSMunicipio == null || (r.PercentualIBSMunicipio >= decimal.Zero && 
                    r.PercentualIBSMunicipio <= 100),
                    "PercentualIBSMunicipio é inválido", null)
                .Adicionar(r => r.PercentualDiferimentoMunicipio == null || (r.PercentualDiferimentoMunicipio >= decimal.Zero && 
                    r.PercentualDiferimentoMunicipio <= 100),
                    "PercentualDiferimentoMunicipio é inválido", null)
                .Adicionar(r => r.ValorDiferimentoMunicipio == null || r.ValorDiferimentoMunicipio >= decimal.Zero,
                    "ValorDiferimentoMunicipio é inválido", null)
                .Adicionar(r => r.PercentualReducaoAliquotaMunicipio == null || (r.PercentualReducaoAliquotaMunicipio >= decimal.Zero && 
                    r.PercentualReducaoAliquotaMunicipio <= 100),
                    "PercentualReducaoAliquotaMunicipio é inválido", null)
                .Adicionar(r => r.AliquotaEfetivaMunicipio == null || (r.AliquotaEfetivaMunicipio >= decimal.Zero && 
                    r.AliquotaEfetivaMunicipio <= 100),
                    "AliquotaEfetivaMunicipio é inválido", null)
                .Adicionar(r => r.ValorIBSMunicipio == null || r.ValorIBSMunicipio >= decimal.Zero,
                    "ValorIBSMunicipio é inválido", null)
                .Adicionar(r => r.PercentualCBS == null || (r.PercentualCBS >= decimal.Zero && 
                    r.PercentualCBS <= 100),
                    "PercentualCBS é inválido", null)
                .Adicionar(r => r.PercentualDiferimentoCBS == null || (r.PercentualDiferimentoCBS >= decimal.Zero && 
                    r.PercentualDiferimentoCBS <= 100),
                    "PercentualDiferimentoCBS é inválido", null)
                .Adicionar(r => r.ValorDiferimentoCBS == null || r.ValorDiferimentoCBS >= decimal.Zero,
                    "ValorDiferimentoCBS é inválido", null)
                .Adicionar(r => r.PercentualReducaoAliquotaCBS == null || (r.PercentualReducaoAliquotaCBS >= decimal.Zero && 
                    r.PercentualReducaoAliquotaCBS <= 100),
                    "PercentualReducaoAliquotaCBS é inválido", null)
                .Adicionar(r => r.AliquotaEfetivaCBS == null || (r.AliquotaEfetivaCBS >= decimal.Zero && 
                    r.AliquotaEfetivaCBS <= 100),
                    "AliquotaEfetivaCBS é inválido", null)
                .Adicionar(r => r.ValorCBS == null || r.ValorCBS >= decimal.Zero,
                    "ValorCBS é inválido", null)
                
                .Adicionar(r => string.IsNullOrWhiteSpace(r.CSTRegular) ||
                    _VerificarCSTExiste(r.CSTRegular, dbContext),
                    "CSTRegular é inválido", null)
                .Adicionar(r => string.IsNullOrWhiteSpace(r.CodigoClassificacaoTributariaRegular) ||
                    _VerificarClassificacaoTributariaExiste(r.CodigoClassificacaoTributariaRegular, dbContext),
                    "CodigoClassificacaoTributariaRegular é inválido", null)
                .Adicionar(r => r.AliquotaEfetivaRegularIBSEstado == null || (r.AliquotaEfetivaRegularIBSEstado >= decimal.Zero && 
                    r.AliquotaEfetivaRegularIBSEstado <= 100),
                    "AliquotaEfetivaRegularIBSEstado é inválido", null)
                .Adicionar(r => r.ValorTributoRegularIBSEstado == null || r.ValorTributoRegularIBSEstado >= decimal.Zero,
                    "ValorTributoRegularIBSEstado é inválido", null)
                .Adicionar(r => r.AliquotaEfetivaRegularIBSMunicipio == null || (r.AliquotaEfetivaRegularIBSMunicipio >= decimal.Zero && 
                    r.AliquotaEfetivaRegularIBSMunicipio <= 100),
                    "AliquotaEfetivaRegularIBSMunicipio é inválida", null)
                .Adicionar(r => r.ValorTributoRegularIBSMunicipio == null || r.ValorTributoRegularIBSMunicipio >= decimal.Zero,
                    "ValorTributoRegularIBSMunicipio é inválido", null)
                .Adicionar(r => r.AliquotaEfetivaRegularCBS == null || (r.AliquotaEfetivaRegularCBS >= decimal.Zero && 
                    r.AliquotaEfetivaRegularCBS <= 100),
                    "AliquotaEfetivaRegularCBS é inválida", null)
                .Adicionar(r => r.ValorTributoRegularCBS == null || r.ValorTributoRegularCBS >= decimal.Zero,
                    "ValorTributoRegularCBS é inválido", null)
                .Adicionar(r => r.QuantidadeTributadaMonofasica == null || r.QuantidadeTributadaMonofasica >= decimal.Zero,
                    "QuantidadeTributadaMonofasica é inválido", null)
                .Adicionar(r => r.AliquotaAdRemIBS == null || (r.AliquotaAdRemIBS >= decimal.Zero && 
                    r.AliquotaAdRemIBS <= 100),
                    "AliquotaAdRemIBS é inválido", null)
                .Adicionar(r => r.AliquotaAdRemCBS == null || (r.AliquotaAdRemCBS >= decimal.Zero && 
                    r.AliquotaAdRemCBS <= 100),
                    "AliquotaAdRemCBS é inválido", null)
                .Adicionar(r => r.ValorIBSMonofasico == null || r.ValorIBSMonofasico >= decimal.Zero,
                    "ValorIBSMonofasico é inválido", null)
                .Adicionar(r => r.ValorCBSMonofasico == null || r.ValorCBSMonofasico >= decimal.Zero,
                    "ValorCBSMonofasico é inválido", null)
                .Adicionar(r => r.PercentualDiferimentoIBSMonofasico == null || (r.PercentualDiferimentoIBSMonofasico >= decimal.Zero && 
                    r.PercentualDiferimentoIBSMonofasico <= 100),
                    "PercentualDiferimentoIBSMonofasico é inválido", null)
                .Adicionar(r => r.ValorIBSMonofasicoDiferido == null || r.ValorIBSMonofasicoDiferido >= decimal.Zero,
                    "ValorIBSMonofasicoDiferido é inválido", null)
                .Adicionar(r => r.PercentualDiferimentoCBSMonofasico == null || (r.PercentualDiferimentoCBSMonofasico >= decimal.Zero && 
                    r.PercentualDiferimentoCBSMonofasico <= 100),
                    "PercentualDiferimentoCBSMonofasico é inválido", null)
                .Adicionar(r => r.ValorCBSMonofasicoDiferido == null || r.ValorCBSMonofasicoDiferido >= decimal.Zero,
                    "ValorCBSMonofasicoDiferido é inválido", null)
                .Adicionar(r => r.ValorTotalIBSMonofasicoItem == null || r.ValorTotalIBSMonofasicoItem >= decimal.Zero,
                    "ValorTotalIBSMonofasicoItem é inválido", null)
                .Adicionar(r => r.ValorTotalCBSMonofasicoItem == null || r.ValorTotalCBSMonofasicoItem >= decimal.Zero,
                    "ValorTotalCBSMonofasicoItem é inválido", null)
                .Adicionar(r => r.ValorItem == null || r.ValorItem >= decimal.Zero,
                    "ValorItem é inválido", null)
                
                .Adicionar(r => string.IsNullOrWhiteSpace(r.ChaveAcessoDFeReferenciado) ||
                    r.ChaveAcessoDFeReferenciado.Trim().Length == 44,
                    "ChaveAcessoDFeReferenciado é inválida", null)
                .Adicionar(r => r.NumeroItemReferenciado == null || r.NumeroItemReferenciado >= 0,
                    "NumeroItemReferenciado é inválido", null)
                
                .Executar();
        }

        #region *** FUNÇÕES validação (memoize) ***

        /// <summary>
        /// Checks the note header: NFSAIDACAD for SAIDA, NFENTRACAD for any other TipoNota.
        /// ExecutarSQL.ObterColuna is asked for column NUMORD of that table with key column NUMORD
        /// and value numOrd. The check passes only when the returned value equals numOrd.
        /// </summary>
        static Func<int, TipoNota, EnterpriseDBContext, bool> _VerificarNumOrdExiste = 
            (numOrd, tipoNota, dbContext) =>
                ExecutarSQL.ObterColuna<int>( "NUMORD", 
                    tipoNota == TipoNota.SAIDA ? "NFSAIDACAD" : "NFENTRACAD", "NUMORD", 
                        numOrd, dbContext) == numOrd;
        
        /// <summary>
        /// Loads every ITEM value of the note and compares each with the item number left-padded to
        /// five digits. So 7 matches "00007" but not "7" or "007".
        /// </summary>
        static Func<int, int, TipoNota, EnterpriseDBContext, bool> _VerificarItemNotaExiste = 
            (numOrd, numItem, tipoNota, dbContext) =>
        {
            // The item list comes from the same SAIDA/entry table choice as _VerificarNotaTemItem,
            // so both rules judge the same rows.
            List<string> itensNota = _ObterItensNota(numOrd, tipoNota, dbContext);
            // SingleOrDefault throws when two entries match. That exception leaves the pipeline
            // and ends in Executar's rollback instead of a validation message.
            return itensNota.Where(x => x == numItem.ToString().PadLeft(5, '0')).SingleOrDefault() != null;
        };

        /// <summary>
        /// Reads the ITEM column from ITNFSAICAD for SAIDA or ITNFENTCAD otherwise, with NUMORD as
        /// the key column and numOrd as its value.
        /// </summary>
        static Func<int, TipoNota, EnterpriseDBContext, List<string>> _ObterItensNota = 
            (numOrd, tipoNota, dbContext) =>
                ExecutarSQL.ObterColunaList<string>( "ITEM", 
                    tipoNota == TipoNota.SAIDA ? "ITNFSAICAD" : "ITNFENTCAD",
                        "NUMORD", numOrd, dbContext);

        /// <summary>
        /// Tells whether the note has any item row at all. It backs the rule that allows NumeroItem
        /// 0 only for notes without items.
        /// </summary>
        static Func<int, int, TipoNota, EnterpriseDBContext, bool> _VerificarNotaTemItem = 
            (numOrd, numItem, tipoNota, dbContext) =>
        {    
            // The order number goes in as the SQL parameter @NUMORD rather than being spliced into
            // the text.
            List<ParametroSQL> parametros = new List<ParametroSQL>() {
                new ParametroSQL() { Nome = "@NUMORD", Valor = numOrd }
            };

            // The table name is interpolated, but it can only be one of two fixed literals chosen
            // by TipoNota.
            return ExecutarSQL.VerificarExisteRegistro(
                $"SELECT 1 FROM {(tipoNota == TipoNota.SAIDA ? "ITNFSAICAD" : "ITNFENTCAD")} WHERE NUMORD = @NUMORD", 
                    dbContext, parametros);
        };

        /// <summary>
        /// Accepts a CST when the lookup in CBSIBS_CST returns the same string. C# string == is
        /// ordinal and case-sensitive, so "01" and " 01" differ. The three CST fields share this
        /// check.
        /// </summary>
        static Func<string, EnterpriseDBContext, bool> _VerificarCSTExiste = 
            (cst, dbContext) => ExecutarSQL.ObterColuna<string>("CST", "CBSIBS_CST", 
                "CST", cst, dbContext) == cst;

        /// <summary>
        /// Follows the same pattern for classification codes in column cCLASSTRIB of
        /// CBSIBS_CLASSTRIB, shared by the three classification fields.
        /// </summary>
        static Func<string, EnterpriseDBContext, bool> _VerificarClassificacaoTributariaExiste = 
            (classTrib, dbContext) => ExecutarSQL.ObterColuna<string>("cCLASSTRIB", 
                "CBSIBS_CLASSTRIB", "cCLASSTRIB", classTrib, dbContext) == classTrib;

        #endregion

        #endregion

        #region MÉTODO CASO VALIDAÇÕES OK

        /// <summary>
        /// Runs only after every rule passed, inside the transaction Executar opened. It merges
        /// into the row keyed by NumeroDeOrdem and NumeroItem and optionally moves the note totals
        /// by the item's change. It then saves and maps the saved row to the output. A SqlException
        /// during the save becomes an ERRO result here; any other exception propagates to Executar.
        /// </summary>
        private ResultadoOperacao<SalvarDadosItemTributosOutput> _ContinuarAposValidacoes(
            SalvarDadosItemTributosInput input,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext
        )
        {   
            // The lookup matches on NumeroDeOrdem and NumeroItem. If more than one row matches,
            // SingleOrDefault throws, and Executar rolls back.
            DadosItemTributos row = dbContext.DadosItensTributos.Where(
                x => (x.NumeroDeOrdem == input.NumeroDeOrdem 
                    && x.NumeroItem == input.NumeroItem)
                ).SingleOrDefault();

            if( row == null ) {
                // A new row carries only the two keys. Its Id is not above zero, which later sends
                // it through Add instead of Update.
                row = new DadosItemTributos() {
                    NumeroDeOrdem = input.NumeroDeOrdem,
                    NumeroItem = input.NumeroItem
                };
            }

            #region Variáveis para controle de troca de valores dos totais

            // valores_antes is what the total adjustments subtract as the item's previous amounts,
            // so it must be taken before the merge below changes row. When totals are not being
            // updated, it stays null and the totals code never reads it.
            DadosItemTributos? valores_antes = input.AtualizarTotaisNotaTributos
                    ? row.ClonePublic<DadosItemTributos>()
                    : (DadosItemTributos?) null;

            // The note record and its existence flag are filled only in the totals branch. The
            // flag decides whether that record is updated or added.
            DadosNotaTributos? dadosNotaTributos = null;
            bool dadosNotaTributosJaExiste = false;

            #endregion

            /* INÍCIO das colunas */

            #region Primeiro a correção de valores para adequar a coluna ValorIBS

            if( valores_antes != null
                && valores_antes.ValorIBS == null
                && (valores_antes.ValorIBSEstado != null
                        || valores_antes.ValorIBSMunicipio != null) ) 
            {                
                // When the stored row has no ValorIBS but does have a state or municipal amount,
                // the previous ValorIBS is taken as their sum so TotalIBS subtracts the right
                // amount. Example: stored Estado 10, Municipio 5 and ValorIBS null give a previous
                // value of 15. A new Estado of 12 gives 17, so TotalIBS rises by 2 instead of 17.
                valores_antes.ValorIBS = 
                    (valores_antes.ValorIBSEstado ?? 0)
                    + (valores_antes.ValorIBSMunicipio ?? 0);
            }

            #endregion

            // Each column follows input ?? stored ?? default. A null input field keeps the stored
            // value, and a column still null becomes "" or 0. Example: PercentualCBS null in the
            // input with 12.5 stored keeps 12.5, and with nothing stored it becomes 0. A non-null
            // empty string in the input does overwrite the stored value, since ?? only tests for
            // null.
            row.CSTImpostoSeletivo = input.CSTImpostoSeletivo ?? row.CSTImpostoSeletivo ?? "";
            row.CodigoClassificacaoTributariaImpostoSeletivo = input.CodigoClassificacaoTributariaImpostoSeletivo ?? row.CodigoClassificacaoTributariaImpostoSeletivo ?? "";
            row.ValorBaseCalculoImpostoSeletivo = input.ValorBaseCalculoImpostoSeletivo ?? row.ValorBaseCalculoImpostoSeletivo ?? 0;
            row.PercentualImpostoSeletivo = input.PercentualImpostoSeletivo ?? row.PercentualImpostoSeletivo ?? 0;
            row.ValorImpostoSeletivo = input.ValorImpostoSeletivo ?? row.ValorImpostoSeletivo ?? 0;
            
            row.CSTCBSIBS = input.CSTCBSIBS ?? row.CSTCBSIBS ?? "";
            row.CodigoClassificacaoTributariaCBSIBS = input.CodigoClassificacaoTributariaCBSIBS ?? row.CodigoClassificacaoTributariaCBSIBS ?? "";
            row.ValorBaseCalculoCBSIBS = input.ValorBaseCalculoCBSIBS ?? row.ValorBaseCalculoCBSIBS ?? 0;
            
            row.PercentualIBSEstado = input.PercentualIBSEstado ?? row.PercentualIBSEstado ?? 0;
            row.PercentualDiferimentoEstado = input.PercentualDiferimentoEstado ?? row.PercentualDiferimentoEstado ?? 0;
            row.ValorDiferimentoEstado = input.ValorDiferimentoEstado ?? row.ValorDiferimentoEstado ?? 0;
            row.PercentualReducaoAliquotaEstado = input.PercentualReducaoAliquotaEstado ?? row.PercentualReducaoAliquotaEstado ?? 0;
            row.AliquotaEfetivaEstado = input.AliquotaEfetivaEstado ?? row.AliquotaEfetivaEstado ?? 0;
            // After this merge, ValorIBSEstado and ValorIBSMunicipio can no longer be null, which
            // the ValorIBS sum further down relies on.
            row.ValorIBSEstado = input.ValorIBSEstado ?? row.ValorIBSEstado ?? 0;
            
            row.PercentualIBSMunicipio = input.PercentualIBSMunicipio ?? row.PercentualIBSMunicipio ?? 0;
            row.PercentualDiferimentoMunicipio = input.PercentualDiferimentoMunicipio ?? row.PercentualDiferimentoMunicipio ?? 0;
            row.ValorDiferimentoMunicipio = input.ValorDiferimentoMunicipio ?? row.ValorDiferimentoMunicipio ?? 0;            
            row.PercentualReducaoAliquotaMunicipio = input.PercentualReducaoAliquotaMunicipio ?? row.PercentualReducaoAliquotaMunicipio ?? 0;
            row.AliquotaEfetivaMunicipio = input.AliquotaEfetivaMunicipio ?? row.AliquotaEfetivaMunicipio ?? 0;
            row.ValorIBSMunicipio = input.ValorIBSMunicipio ?? row.ValorIBSMunicipio ?? 0;
            
            row.PercentualCBS = input.PercentualCBS ?? row.PercentualCBS ?? 0;
            row.PercentualDiferimentoCBS = input.PercentualDiferimentoCBS ?? row.PercentualDiferimentoCBS ?? 0;
            row.ValorDiferimentoCBS = input.ValorDiferimentoCBS ?? row.ValorDiferimentoCBS ?? 0;
            row.PercentualReducaoAliquotaCBS = input.PercentualReducaoAliquotaCBS ?? row.PercentualReducaoAliquotaCBS ?? 0;
            row.AliquotaEfetivaCBS = input.AliquotaEfetivaCBS ?? row.AliquotaEfetivaCBS ?? 0;
            row.ValorCBS = input.ValorCBS ?? row.ValorCBS ?? 0;

            row.CSTRegular = input.CSTRegular ?? row.CSTRegular ?? "";
            row.CodigoClassificacaoTributariaRegular = input.CodigoClassificacaoTributariaRegular ?? row.CodigoClassificacaoTributariaRegular ?? "";
            
            // The regular-taxation rates and amounts merge in the same way and are not part of any
            // note total below.
            row.AliquotaEfetivaRegularIBSEstado = input.AliquotaEfetivaRegularIBSEstado ?? row.AliquotaEfetivaRegularIBSEstado ?? 0;
            row.ValorTributoRegularIBSEstado = input.ValorTributoRegularIBSEstado ?? row.ValorTributoRegularIBSEstado ?? 0;
            
            row.AliquotaEfetivaRegularIBSMunicipio = input.AliquotaEfetivaRegularIBSMunicipio ?? row.AliquotaEfetivaRegularIBSMunicipio ?? 0;
            row.ValorTributoRegularIBSMunicipio = input.ValorTributoRegularIBSMunicipio ?? row.ValorTributoRegularIBSMunicipio ?? 0;
            
            row.AliquotaEfetivaRegularCBS = input.AliquotaEfetivaRegularCBS ?? row.AliquotaEfetivaRegularCBS ?? 0;
            row.ValorTributoRegularCBS = input.ValorTributoRegularCBS ?? row.ValorTributoRegularCBS ?? 0;
            
            // The monophasic fields follow the same merge; only ValorIBSMonofasico and
            // ValorCBSMonofasico feed note totals later.
            row.QuantidadeTributadaMonofasica = input.QuantidadeTributadaMonofasica ?? row.QuantidadeTributadaMonofasica ?? 0;
            
            row.AliquotaAdRemIBS = input.AliquotaAdRemIBS ?? row.AliquotaAdRemIBS ?? 0;
            row.AliquotaAdRemCBS = input.AliquotaAdRemCBS ?? row.AliquotaAdRemCBS ?? 0;
            row.ValorIBSMonofasico = input.ValorIBSMonofasico ?? row.ValorIBSMonofasico ?? 0;
            row.ValorCBSMonofasico = input.ValorCBSMonofasico ?? row.ValorCBSMonofasico ?? 0;
            
            row.PercentualDiferimentoIBSMonofasico = input.PercentualDiferimentoIBSMonofasico ?? row.PercentualDiferimentoIBSMonofasico ?? 0;
            row.ValorIBSMonofasicoDiferido = input.ValorIBSMonofasicoDiferido ?? row.ValorIBSMonofasicoDiferido ?? 0;
            row.PercentualDiferimentoCBSMonofasico = input.PercentualDiferimentoCBSMonofasico ?? row.PercentualDiferimentoCBSMonofasico ?? 0;
            row.ValorCBSMonofasicoDiferido = input.ValorCBSMonofasicoDiferido ?? row.ValorCBSMonofasicoDiferido ?? 0;
            
            row.ValorTotalIBSMonofasicoItem = input.ValorTotalIBSMonofasicoItem ?? row.ValorTotalIBSMonofasicoItem ?? 0;
            row.ValorTotalCBSMonofasicoItem = input.ValorTotalCBSMonofasicoItem ?? row.ValorTotalCBSMonofasicoItem ?? 0;
            row.ValorItem = input.ValorItem ?? row.ValorItem ?? 0;
            // The input field ChaveAcessoDFeReferenciado is stored in column
            // ChaveAcessoNFeReferenciado, and the output maps it back under the DFe name.
            row.ChaveAcessoNFeReferenciado = input.ChaveAcessoDFeReferenciado ?? row.ChaveAcessoNFeReferenciado ?? "";
            row.NumeroItemReferenciado = input.NumeroItemReferenciado ?? row.NumeroItemReferenciado ?? 0;

            // ValorIBS is always recomputed as the state amount plus the municipal amount, so no
            // input field sets it directly. For example, 12 + 5 gives 17.
            row.ValorIBS = row.ValorIBSEstado + row.ValorIBSMunicipio;

            // Each note total moves by the item's new amount minus its previous amount, with nulls
            // counted as 0. Example: TotalCBS 100, previous ValorCBS 20 and new ValorCBS 25 give
            // 105. Saving the same values twice leaves the totals unchanged, because the second
            // difference is zero.
            if( input.AtualizarTotaisNotaTributos )
            {
                // The note record is keyed by NumeroDeOrdem alone, and SingleOrDefault throws when
                // two records match.
                dadosNotaTributos = dbContext.DadosNotasTributos.Where(x => x.NumeroDeOrdem == input.NumeroDeOrdem).SingleOrDefault();
                dadosNotaTributosJaExiste = dadosNotaTributos != null;
                if( dadosNotaTributos == null ){
                    // A note without a totals record gets a new one, and any total it lacks is
                    // read as 0 below.
                    dadosNotaTributos = new DadosNotaTributos() {
                        NumeroDeOrdem = input.NumeroDeOrdem,
                    };
                }

                dadosNotaTributos.TotalCBS = (dadosNotaTributos.TotalCBS ?? 0)
                    + (row.ValorCBS ?? 0)
                    - (valores_antes.ValorCBS ?? 0);

                dadosNotaTributos.TotalIBSEstado = (dadosNotaTributos.TotalIBSEstado ?? 0)
                    + (row.ValorIBSEstado ?? 0)
                    - (valores_antes.ValorIBSEstado ?? 0);

                dadosNotaTributos.TotalIBSMunicipio = (dadosNotaTributos.TotalIBSMunicipio ?? 0)
                    + (row.ValorIBSMunicipio ?? 0)
                    - (valores_antes.ValorIBSMunicipio ?? 0);

                // TotalIBS pairs the recomputed row.ValorIBS with the previous ValorIBS, which may
                // have been derived from the state and municipal amounts above.
                dadosNotaTributos.TotalIBS = (dadosNotaTributos.TotalIBS ?? 0)
                    + (row.ValorIBS ?? 0)
                    - (valores_antes.ValorIBS ?? 0);

                dadosNotaTributos.TotalDiferimentoCBS = (dadosNotaTributos.TotalDiferimentoCBS ?? 0)
                    + (row.ValorDiferimentoCBS ?? 0)
                    - (valores_antes.ValorDiferimentoCBS ?? 0);

                dadosNotaTributos.TotalDiferimentoEstado = (dadosNotaTributos.TotalDiferimentoEstado ?? 0)
                    + (row.ValorDiferimentoEstado ?? 0)
                    - (valores_antes.ValorDiferimentoEstado ?? 0);

                dadosNotaTributos.TotalDiferimentoMunicipio = (dadosNotaTributos.TotalDiferimentoMunicipio ?? 0)
                    + (row.ValorDiferimentoMunicipio ?? 0)
                    - (valores_antes.ValorDiferimentoMunicipio ?? 0);

                dadosNotaTributos.TotalImpostoSeletivo = (dadosNotaTributos.TotalImpostoSeletivo ?? 0)
                    + (row.ValorImpostoSeletivo ?? 0)
                    - (valores_antes.ValorImpostoSeletivo ?? 0);

                dadosNotaTributos.TotalCBSMonofasica = (dadosNotaTributos.TotalCBSMonofasica ?? 0)
                    + (row.ValorCBSMonofasico ?? 0)
                    - (valores_antes.ValorCBSMonofasico ?? 0);

                dadosNotaTributos.TotalIBSMonofasico = (dadosNotaTributos.TotalIBSMonofasico ?? 0)
                    + (row.ValorIBSMonofasico ?? 0)
                    - (valores_antes.ValorIBSMonofasico ?? 0);

                // The note's base total is driven by the item's ValorBaseCalculoCBSIBS, and
                // TotalNotaFiscal is driven by ValorItem just below.
                dadosNotaTributos.TotalBaseCalculoIBSCBS = (dadosNotaTributos.TotalBaseCalculoIBSCBS ?? 0)
                    + (row.ValorBaseCalculoCBSIBS ?? 0)
                    - (valores_antes.ValorBaseCalculoCBSIBS ?? 0);

                dadosNotaTributos.TotalNotaFiscal = (dadosNotaTributos.TotalNotaFiscal ?? 0)
                    + (row.ValorItem ?? 0)
                    - (valores_antes.ValorItem ?? 0);
            }

            try
            {
                // With totals, the row and the note record are both attached first and then
                // written by one SaveChanges, so the two changes are saved in the same call.
                // Without totals, SaveEntityByUpdateOrInsert writes the row alone, and no note
                // record is touched.
                if( input.AtualizarTotaisNotaTributos == true )
                {
                    // An Id above zero marks a row loaded from the database; a new row goes
                    // through Add.
                    if (row.Id > 0) {
                        dbContext.Update(row);
                    } else {
                        dbContext.Add(row);
                    }
    
                    if( dadosNotaTributosJaExiste ) {
                        dbContext.Update(dadosNotaTributos);
                    } else {
                        dbContext.Add(dadosNotaTributos);
                    }
                    dbContext.SaveChanges();
                } else {
                    dbContext.SaveEntityByUpdateOrInsert(row);
                }    

                // The output is read from the row after saving. It therefore shows the merged
                // values, including those kept from the stored row and not only those sent, plus
                // the Id as it stands after the save.
                return new ResultadoOperacao<SalvarDadosItemTributosOutput>() {
                    Resultado = new SalvarDadosItemTributosOutput() {
                        Id = row.Id,
                        NumeroDeOrdem = row.NumeroDeOrdem,
                        NumeroItem = row.NumeroItem,
                        CSTImpostoSeletivo = row.CSTImpostoSeletivo,
                        CodigoClassificacaoTributariaImpostoSeletivo = row.CodigoClassificacaoTributariaImpostoSeletivo,
                        ValorBaseCalculoImpostoSeletivo = row.ValorBaseCalculoImpostoSeletivo,
                        PercentualImpostoSeletivo = row.PercentualImpostoSeletivo,
                        ValorImpostoSeletivo = row.ValorImpostoSeletivo,
                        CSTCBSIBS = row.CSTCBSIBS,
                        CodigoClassificacaoTributariaCBSIBS = row.CodigoClassificacaoTributariaCBSIBS,
                        ValorBaseCalculoCBSIBS = row.ValorBaseCalculoCBSIBS,
                        PercentualIBSEstado = row.PercentualIBSEstado,
                        PercentualDiferimentoEstado = row.PercentualDiferimentoEstado,
                        ValorDiferimentoEstado = row.ValorDiferimentoEstado,
                        PercentualReducaoAliquotaEstado = row.PercentualReducaoAliquotaEstado,
                        AliquotaEfetivaEstado = row.AliquotaEfetivaEstado,
                        ValorIBSEstado = row.ValorIBSEstado,
                        PercentualIBSMunicipio = row.PercentualIBSMunicipio,
                        PercentualDiferimentoMunicipio = row.PercentualDiferimentoMunicipio,
                        ValorDiferimentoMunicipio = row.ValorDiferimentoMunicipio,
                        PercentualReducaoAliquotaMunicipio = row.PercentualReducaoAliquotaMunicipio,
                        AliquotaEfetivaMunicipio = row.AliquotaEfetivaMunicipio,
                        ValorIBSMunicipio = row.ValorIBSMunicipio,
                        PercentualCBS = row.PercentualCBS,
                        PercentualDiferimentoCBS = row.PercentualDiferimentoCBS,
                        ValorDiferimentoCBS = row.ValorDiferimentoCBS,
                        PercentualReducaoAliquotaCBS = row.PercentualReducaoAliquotaCBS,
                        AliquotaEfetivaCBS = row.AliquotaEfetivaCBS,
                        ValorCBS = row.ValorCBS,
                        CSTRegular = row.CSTRegular,
                        CodigoClassificacaoTributariaRegular = row.CodigoClassificacaoTributariaRegular,
                        AliquotaEfetivaRegularIBSEstado = row.AliquotaEfetivaRegularIBSEstado,
                        ValorTributoRegularIBSEstado = row.ValorTributoRegularIBSEstado,
                        AliquotaEfetivaRegularIBSMunicipio = row.AliquotaEfetivaRegularIBSMunicipio,
                        ValorTributoRegularIBSMunicipio = row.ValorTributoRegularIBSMunicipio,
                        AliquotaEfetivaRegularCBS = row.AliquotaEfetivaRegularCBS,
                        ValorTributoRegularCBS = row.ValorTributoRegularCBS,
                        QuantidadeTributadaMonofasica = row.QuantidadeTributadaMonofasica,
                        AliquotaAdRemIBS = row.AliquotaAdRemIBS,
                        AliquotaAdRemCBS = row.AliquotaAdRemCBS,
                        ValorIBSMonofasico = row.ValorIBSMonofasico,
                        ValorCBSMonofasico = row.ValorCBSMonofasico,
                        PercentualDiferimentoIBSMonofasico = row.PercentualDiferimentoIBSMonofasico,
                        ValorIBSMonofasicoDiferido = row.ValorIBSMonofasicoDiferido,
                        PercentualDiferimentoCBSMonofasico = row.PercentualDiferimentoCBSMonofasico,
                        ValorCBSMonofasicoDiferido = row.ValorCBSMonofasicoDiferido,
                        ValorTotalIBSMonofasicoItem = row.ValorTotalIBSMonofasicoItem,
                        ValorTotalCBSMonofasicoItem = row.ValorTotalCBSMonofasicoItem,
                        ValorItem = row.ValorItem,
                        ChaveAcessoDFeReferenciado = row.ChaveAcessoNFeReferenciado,
                        NumeroItemReferenciado = row.NumeroItemReferenciado,
                        ValorIBS = row.ValorIBS
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch(Microsoft.Data.SqlClient.SqlException ex)
            {
                // A SqlException from saving is returned as ERRO E000A with the database message
                // instead of propagating. Executar therefore reaches Commit on this path, not
                // Rollback.
                return new ResultadoOperacao<SalvarDadosItemTributosOutput>() {
                    Resultado = null,
                    Erro = new ErroSistema() { 
                        CodigoErro = "E000A", 
                        Mensagem = new Erros.ObterMensagemErro().Executar( "E000A", 
                            new Dictionary<string,string>() {
                                { "Erro salvando registro %mensagem", ex.Message }
                            })
                    },
                    Status = StatusOperacao.ERRO
                };   
            }
        }
    
        #endregion
    }
}
