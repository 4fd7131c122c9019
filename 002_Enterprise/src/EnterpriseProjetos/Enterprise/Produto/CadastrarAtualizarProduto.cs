/*
 * Validates a product create-or-update request and then hands it to persistence, all inside one
 * transaction. Executar opens the transaction and runs _ExecutarValidacoes, or returns a fixed
 * invalid-input result when there is no body. It then calls _ContinuarAposValidacoes or builds an
 * E000A error carrying the validation text, commits, and returns; an exception rolls back instead.
 * An empty product code selects inclusion and a non-empty one selects update through
 * _ObterTipoOpercao, and most rules branch on that choice. The private _Validar* helpers mostly
 * look a value up through the context and return true when it exists. The _PossuiMovimentacao*
 * helpers report whether stock documents already use a unit.
 */
using System.Data;
using System;
using System.Linq;
using System.Collections.Generic;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.Produto {
    public partial class CadastrarAtualizarProduto {
        /// <summary>
        /// Returns a success result built by _ContinuarAposValidacoes, an E000A error whose message
        /// embeds the validation text, or the exception mapping from the catch block. The dbContext
        /// and transactionContext come from the caller; this method only drives Begin, Commit and
        /// Rollback on them.
        /// </summary>
        public ResultadoOperacao<CadastrarAtualizarProdutoOutput>
            Executar(string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

            try {
                // A null code becomes empty so that _ObterTipoOpercao and the string comparisons
                // in the queries receive a string. Null and empty therefore both select inclusion,
                // and any non-empty code selects update.
                codigoProduto = codigoProduto ?? string.Empty;

                // The transaction opens before validation, so the lookups, the exclusivity check
                // and the later inserts or updates all run inside it; the method then ends in
                // either Commit or Rollback.
                transactionContext.BeginTransaction(dbContext);

                // Almost every rule dereferences dados, so a missing body short-circuits to the
                // fixed invalid-input result instead of running the pipeline.
                var validacoes =
                    dados != null ?
                    _ExecutarValidacoes(codigoProduto, oidUsuario, dados, dbContext) :
                    new DadosInvalidosValidacao<CadastrarAtualizarProdutoInput>().ObterResutadoInvalidoInputDados();

                // Only a valid result reaches persistence. Otherwise the result has Resultado
                // null, status ERRO and code E000A, and its text comes from ObterMensagemErro with
                // the pipeline's Mensagem substituted for the %mensagem key.
                var resultado =
                    validacoes.DadosValidos ?
                    _ContinuarAposValidacoes(codigoProduto, oidUsuario, dados, dbContext, transactionContext) :
                    new ResultadoOperacao<CadastrarAtualizarProdutoOutput>() {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                                { "%mensagem", validacoes.Mensagem }
                            })
                        }
                    };

                // Commit runs for both the success and the validation-failure result, so a
                // rejected request still ends its transaction with a commit rather than a
                // rollback.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception e) {
                // Any exception undoes the transaction's work before the error is mapped. This
                // includes a parameter lookup that returns ERRO and code generation that reaches
                // its limit.
                transactionContext.Rollback();

                // The exception is converted into a ResultadoOperacao by the shared helper instead
                // of propagating to the caller.
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<CadastrarAtualizarProdutoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Builds the full rule set for one request and returns the pipeline's verdict. Local
        /// helpers are defined first so that several rules can share one load of the stored product
        /// and one computation of the tint flags. The rules are then registered in a single chain
        /// and evaluated by the final Executar call, whose DadosValidos and Mensagem drive the
        /// caller.
        /// </summary>
        public ResultadoValidacao<CadastrarAtualizarProdutoInput>
           _ExecutarValidacoes(string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            // Loads the stored product row by code, without its complement, and passes it through
            // DisposeEntity before returning it. The rules read only Unidade1 to Unidade3 and the
            // two conversion factors from it, and they call it only on the update path, where
            // codigoProduto is non-empty. _ObterProduto is the loader used where the complement is
            // needed.
            Func<string, Models.Produto> ObterProdutoBanco = new MemoizeOneArgument<string, Models.Produto>(codigoProduto => {

                // SingleOrDefault yields null when no product has the code and throws if several
                // rows share it.
                var produto = dbContext.Produtos.SingleOrDefault(x => x.Codigo == codigoProduto);
                dbContext.DisposeEntity(produto);

                return produto;
            }).Memoize();

            // Null is replaced by 7 before the comparison, so the flag is true only for a supplied
            // value above 7: null gives false, 7 gives false, 8 gives true. Every tint rule
            // guarded by this flag is skipped when it is false.
            Func<bool> TintometricoInformado =
                new MemoizeNoArguments<bool>(() => dados.OidSistemaTintometrico.GetValueOrDefault(7) > 7).Memoize();

            // Feeds only the update-side duplicate-combination rule. On inclusion it is false,
            // leaving duplicates to _ValidarSistemaTintometricoExistenteIncluir. On update it
            // turns true as soon as any one of the five tint fields carries a value, even when
            // OidSistemaTintometrico itself is absent.
            Func<bool> AtualizacaoTintometrico = new MemoizeNoArguments<bool>(() => {

                // Todos os dados de tintometria são anuláveis no banco. Se o produto está sendo atualizado e os campos tintometricos são nulos então
                // podemos considerar que o usuário não quer informar os dados tintometricos. Se um deles estiver preenchido então
                // a validação incidirá considerando todos dados informados.
                if (_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO) {

                    // Each test uses the same emptiness notion as elsewhere: oid not above 7, type
                    // blank, and each code null or not positive. Example: a request that sends
                    // only CodigoEmbalagemTintometrico = 3 fails this condition, so the lambda
                    // returns true.
                    if (
                        !(dados.OidSistemaTintometrico.GetValueOrDefault(7) > 7)
                        &&
                        string.IsNullOrWhiteSpace(dados.TipoComponenteTintometrico)
                        &&
                        dados.CodigoComponenteTintometrico.GetValueOrDefault() <= 0
                        &&
                        dados.CodigoEmbalagemTintometrico.GetValueOrDefault() <= 0
                        &&
                        dados.CodigoColecaoTintometrico.GetValueOrDefault() <= 0
                    ) {
                        // All five tint fields empty on update means nothing tint-related is being
                        // sent, so the duplicate check is skipped.
                        return false;
                    }

                    return true;
                }

                return false;

            }).Memoize();

            // True only on update when a factor is supplied and differs from the stored one.
            // Example: stored 12, request 12 gives false; request 10 gives true; no factor in the
            // request gives false. It decides whether _ValidarAlteracaoFatorConversao runs at all.
            Func<bool> FatorConversaoAlterado = new MemoizeNoArguments<bool>(() => {

                if (_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO) {

                    if (dados.FatorConversao.HasValue) {

                        // Compared with the row from ObterProdutoBanco using decimal equality,
                        // which ignores trailing zeros, so 12.00 equals 12.
                        return dados.FatorConversao.Value != ObterProdutoBanco.Invoke(codigoProduto).FatorConversao;
                    }
                }

                return false;
            }).Memoize();

            // Same test for FatorConversao3 against the stored FatorConversao3; it gates the
            // Unidade3 movement check.
            Func<bool> FatorConversao3Alterado = new MemoizeNoArguments<bool>(() => {

                if (_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO) {

                    if (dados.FatorConversao3.HasValue) {

                        return dados.FatorConversao3.Value != ObterProdutoBanco.Invoke(codigoProduto).FatorConversao3;
                    }
                }

                return false;
            }).Memoize();

            // Each Adicionar pairs a predicate with a message. A predicate yields true when its
            // rule does not apply, so true means pass. Required fields come in pairs: inclusion
            // rejects null or empty, while update rejects only a supplied value that trims to
            // empty, since null keeps the stored value (ClasseProduto null passes, "  " fails).
            // Oid and amount pairs use > 7 or > 0 the same way. Plain interpolated messages are
            // built now from the current input; lambda messages are built later, when the pipeline
            // asks for them.
            return new PipelineValidacoes<CadastrarAtualizarProdutoInput>(dados)
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO ? new Utils.ControleDeExclusividadeProduto().VerificarControleExclusividade(codigoProduto, dbContext) : true, 
                	a => $"Produto [{codigoProduto}] está em uso.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : !dados.DataCadastro.HasValue, 
                	"Não é permitido alterar a data do cadastro.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.ClasseProduto) : true, 
                	"Classe do Produto é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.ClasseProduto?.Trim() != string.Empty, 
                	"Classe do Produto é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO ? true : dados.OidFornecedor.GetValueOrDefault() > 7, 
                	"Oid do Fornecedor é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || !dados.OidFornecedor.HasValue ? true : dados.OidFornecedor.GetValueOrDefault() > 7, 
                	"Oid do Fornecedor é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.DescricaoCurta) : true, 
                	"Descrição Curta é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.DescricaoCurta?.Trim() != string.Empty, 
                	"Descrição Curta é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.DescricaoLonga) : true, 
                	"Descrição Longa é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.DescricaoLonga?.Trim() != string.Empty, 
                	"Descrição Longa é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.CodigoProdutoNoFabricante) : true, 
                	"Código do Produto no Fabricante é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.CodigoProdutoNoFabricante?.Trim() != string.Empty, 
                	"Código do Produto no Fabricante é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.Modelo) : true, 
                	"Modelo é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.Modelo?.Trim() != string.Empty, 
                	"Modelo é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.Unidade1) : true, 
                	"Unidade1 é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.Unidade1?.Trim() != string.Empty, 
                	"Unidade1 é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.CodigoMensagem) : true, 
                	"Código da Mensagem é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.CodigoMensagem?.Trim() != string.Empty, 
                	"Código da Mensagem é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.CodigoClassificacaoFiscal) : true, 
                	"Código da Classificação Fiscal é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.CodigoClassificacaoFiscal?.Trim() != string.Empty, 
                	"Código da Classificação Fiscal é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.Origem) : true, 
                	"Origem é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.Origem?.Trim() != string.Empty, 
                	"Origem é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.CodigoComprador) : true, 
                	"Código Comprador é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.CodigoComprador?.Trim() != string.Empty, 
                	"Código Comprador é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? !string.IsNullOrEmpty(dados.TipoEntrega) : true, 
                	"Tipo de Entrega é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ? true : dados?.TipoEntrega?.Trim() != string.Empty, 
                	"Tipo de Entrega é obrigatória.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO ? true : dados.OidDisponibilidade.GetValueOrDefault() > 7, 
                	"Oid Disponibilidade é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || !dados.OidDisponibilidade.HasValue ? true : dados.OidDisponibilidade.GetValueOrDefault() > 7, 
                	"Oid Disponibilidade é obrigatório.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO ? true : dados.PrecoVenda.GetValueOrDefault() > 0, 
                	"Preço de Venda deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || !dados.PrecoVenda.HasValue ? true : dados.PrecoVenda.GetValueOrDefault() > 0, 
                	"Preço de Venda deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO ? true : dados.PesoUnitario.GetValueOrDefault() > 0, 
                	"Peso Unitário deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || !dados.PesoUnitario.HasValue ? true : dados.PesoUnitario.GetValueOrDefault() > 0, 
                	"Peso Unitário deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO ? true : dados.PesoBruto.GetValueOrDefault() > 0, 
                	"Peso Bruto deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || !dados.PesoBruto.HasValue ? true : dados.PesoBruto.GetValueOrDefault() > 0, 
                	"Peso Bruto deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO ? true : dados.TipoEtiqueta.GetValueOrDefault() > 0, 
                	"Tipo de Etiqueta deve ser maior que 0.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || !dados.TipoEtiqueta.HasValue ? true : dados.TipoEtiqueta.GetValueOrDefault() > 0, 
                	"Tipo de Etiqueta deve ser maior que 0.")
                .Adicionar(
                	a => dados.MargemLucro.GetValueOrDefault() > 0 ? dados.MargemLucro.GetValueOrDefault() <= 99.999m : true, 
                	"Margem de Lucro deve ser menor que 99.999.")
                .Adicionar(
                	a => dados.AliquotaPis.GetValueOrDefault() > 0 ? dados.AliquotaPis.GetValueOrDefault() <= 999.99m : true,
                	"Aliquota do PIS deve ser menor que 999.99.")
                .Adicionar(
                	a => dados.AliquotaCofins.GetValueOrDefault() > 0 ? dados.AliquotaCofins.GetValueOrDefault() <= 999.99m : true, 
                	"Aliquota do COFINS deve ser menor que 999.99.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO && !string.IsNullOrEmpty(dados.UnidadePreferencialCompra) ? 
                        (
                            dados.UnidadePreferencialCompra == dados.Unidade1 ||
                            dados.UnidadePreferencialCompra == dados.Unidade2 ||
                            dados.UnidadePreferencialCompra == dados.Unidade3
                        )
                        :
                        true,
                	a => $"A Unidade Preferêncial de Compra ({ dados.UnidadePreferencialCompra }) deve ser igual a Unidade1 ou Unidade2 ou Unidade3.")
                .Adicionar(
                	a => _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO || (string.IsNullOrEmpty(dados.UnidadePreferencialCompra)) ? 
                        true : _ValidarUnidadePreferencialAtualizacaoProduto(codigoProduto, dados, dbContext),
                	"A Unidade Preferêncial de Compra deve ser igual a Unidade1 ou Unidade2 ou Unidade3.")
                .Adicionar(
                	a => ((string.IsNullOrEmpty(dados.Unidade2)) ? true : dados.FatorConversao.GetValueOrDefault() > 0),
                	"Fator de Conversão deve ser maior que 0 quando a Unidade2 é informada.")
                .Adicionar(
                	a => ((string.IsNullOrEmpty(dados.Unidade3)) ? true : dados.FatorConversao3.GetValueOrDefault() > 0),
                	"Fator de Conversão3 deve ser maior que 0 quando a Unidade3 é informada.")
                .Adicionar(
                    a => _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? true : (_ObterProduto.Invoke((codigoProduto, dbContext)) != null),
                    $"Produto [{codigoProduto}] não existe."
                )
                .Adicionar(
                    a => ((dados.OidFornecedor.GetValueOrDefault() <= 7) ? true : _ValidarFornecedor((int)dados.OidFornecedor, dbContext)),
                    $"Fornecedor [{dados.OidFornecedor}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.CodigoMensagem)) ? true : _ValidarCodigoMensagem(dados.CodigoMensagem, dbContext)),
                    $"Código da Mensagem [{dados.CodigoMensagem}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.CodigoClassificacaoFiscal)) ? true : (_ObterClassificacaoFiscal((dados.CodigoClassificacaoFiscal, dbContext)) != null)),
                    $"Código da Classificação Fiscal [{dados.CodigoClassificacaoFiscal}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Origem)) ? true : _ValidarCodigoOrigemProduto(dados.Origem, dbContext)),
                    $"Origem [{dados.Origem}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.CodigoCEST)) ? true : _ValidarCodigoCEST(dados.CodigoCEST, dbContext)),
                    $"Código CEST [{dados.CodigoCEST}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.CodigoComprador)) ? true : _ValidarCodigoComprador(dados.CodigoComprador, dbContext)),
                    $"Código do Comprador [{dados.CodigoComprador}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.CodigoFilialRetiradaPreferencial)) ? true : (_ObterFilial((dados.CodigoFilialRetiradaPreferencial, dbContext)) != null)),
                    $"Código Filial Retirada Preferência [{dados.CodigoFilialRetiradaPreferencial}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.CodigoFilialRetiraDefault)) ? true : (_ObterFilial((dados.CodigoFilialRetiraDefault, dbContext)) != null)),
                    $"Código Filial Retirada Default [{dados.CodigoFilialRetiraDefault}] não encontrado."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.TipoEntrega)) ? true : _ValidarTipoEntrega(dados.TipoEntrega)),
                    "O Tipo de Entrega deve possuir um ou mais valores desta lista: CA, EL, EO, FL, FO (caixa, expedição local, expedição outro local, futura local, futura outro local respectivamente), separados por vírgula."
                )
                .Adicionar(
                    a => ((!dados.DigitarQuantidadeItensNoCaixa.HasValue) ? true : (_ValidarDigitarQuantidadeItensNoCaixa((int)dados.DigitarQuantidadeItensNoCaixa))),
                    "Valor do campo 'DigitarQuantidadeItensNoCaixa' inválido. Valores aceitos (0, 1 ou 2)."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Status)) ? true : _ValidarStatus(dados.Status, dbContext)),
                    $"Status [{dados.Status}] Inválido."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Status2)) ? true : _ValidarStatus(dados.Status2, dbContext)),
                    $"Status2 [{dados.Status2}] Inválido."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Status3)) ? true : _ValidarStatus(dados.Status3, dbContext)),
                    $"Status3 [{dados.Status3}] Inválido."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Status4)) ? true : _ValidarStatus(dados.Status4, dbContext)),
                    $"Status4 [{dados.Status4}] Inválido."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Status5)) ? true : _ValidarStatus(dados.Status5, dbContext)),
                    $"Status5 [{dados.Status5}] Inválido."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.ClasseProduto)) ? true : _ValidarClasseProduto(dados.ClasseProduto, dbContext)),
                    $"Classe do Produto [{dados.ClasseProduto}] Inválida."
                )
                .Adicionar(
                    a =>
                    ((_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO) &&
                      (_ValidarObrigatoriedadeReferencia(oidUsuario, dbContext))) ? !string.IsNullOrWhiteSpace(dados.Referencia) : true,
                    $"O campo 'Referência' é obrigatório."
                )
                .Adicionar(
                    a =>
                    ((_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO) &&
                      (dados.Referencia != null) && (_ValidarObrigatoriedadeReferencia(oidUsuario, dbContext))) ? (dados.Referencia.Trim() != string.Empty) : true,
                    $"O campo 'Referência' é obrigatório."
                )
                .Adicionar(
                    a => ((String.IsNullOrWhiteSpace(dados.Referencia)) ? true : _ValidarReferenciaValida(codigoProduto, dados, dbContext)),
                    $"Referência [{dados.Referencia}] já existe para outro produto."
                )
                .Adicionar(
                    a => ((!dados.OidDisponibilidade.HasValue) ? true : _ValidarOidDisponibilidade((int)dados.OidDisponibilidade, dbContext)),
                    $"Oid Disponibilidade [{dados.OidDisponibilidade}] Inválido."
                )
                .Adicionar(
                    a =>
                    (
                        (
                            (_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO) &&
                            (dados.OidDisponibilidade.HasValue) &&
                            ((int)dados.OidDisponibilidade == Enterprise.Oids.Oid.Categoria.NAO_DISPONIVEL_PARA_VENDA)
                        )
                        == false
                    ) ? true : _ValidarOidDisponibilidadeNaoDisponivelParaVendaPermitido(codigoProduto, oidUsuario, dados, dbContext),
                    "É obrigatório informar o OidDisponibilidade para inclusão do produto."
                )
                .Adicionar(
                    a => ((_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.INCLUSAO) ? true : dados.BloqueiaCadastroECommerce != null),
                    "Bloqueia Cadastro Ecommerce é obrigatório para inclusão de produtos."
                )
                .Adicionar(
                    a => ((!string.IsNullOrEmpty(dados.Unidade1)) ? _ValidarUnidade(dados.Unidade1, dbContext) : true),
                    $"Unidade1 [{dados.Unidade1}] não encontrada."
                )
                .Adicionar(
                    a => ((!string.IsNullOrEmpty(dados.Unidade2)) ? _ValidarUnidade(dados.Unidade2, dbContext) : true),
                    $"Unidade2 [{dados.Unidade2}] não encontrada."
                )
                .Adicionar(
                    a => ((!string.IsNullOrEmpty(dados.Unidade3)) ? _ValidarUnidade(dados.Unidade3, dbContext) : true),
                    $"Unidade3 [{dados.Unidade3}] não encontrada."
                )
                .Adicionar(
                    a => (_ValidarUnidadesIguais(dados.Unidade1, dados.Unidade2, dados.Unidade3)),
                    $"As unidades informadas devem ser diferentes."
                )
                .Adicionar(
                    a =>
                    ((_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO) || (string.IsNullOrEmpty(dados.Unidade1))) ?
                    true :
                    (
                        _ValidarAlteracaoUnidade(ObterProdutoBanco.Invoke(codigoProduto).Unidade1, dados.Unidade1, codigoProduto, dbContext)
                    ),
                    $"Unidade1 [{dados.Unidade1}] não pode ser alterada."
                )
                .Adicionar(
                    a =>
                    ((_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO) || (string.IsNullOrEmpty(dados.Unidade2))) ?
                    true :
                    (
                        _ValidarAlteracaoUnidade(ObterProdutoBanco.Invoke(codigoProduto).Unidade2, dados.Unidade2, codigoProduto, dbContext)
                    ),
                    $"Unidade2 [{dados.Unidade2}] não pode ser alterada."
                )
                .Adicionar(
                    a =>
                    ((_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO) || (string.IsNullOrEmpty(dados.Unidade3))) ?
                    true :
                    (
                        _ValidarAlteracaoUnidade(ObterProdutoBanco.Invoke(codigoProduto).Unidade3, dados.Unidade3, codigoProduto, dbContext)
                    ),
                    $"Unidade3 [{dados.Unidade3}] não pode ser alterada."
                )
                .Adicionar(
                    a => (string.IsNullOrEmpty(dados.Unidade2)) ?
                    (dados.FatorConversao.GetValueOrDefault() == 0m) : ((dados.FatorConversao.Value) > 0m),
                    "O FatorConversao deve ser maior que zero, se houver Unidade2 informada ou zero caso a a Unidade2 não seja informada."
                )
                .Adicionar(
                    a =>
                    (!FatorConversaoAlterado.Invoke()) ?
                    true :
                    (
                        _ValidarAlteracaoFatorConversao(ObterProdutoBanco.Invoke(codigoProduto).Unidade2, dados.Unidade2, codigoProduto, oidUsuario, dbContext)
                    ),
                    "Fator Conversão não pode ser alterado."
                )
                .Adicionar(
                    a => (string.IsNullOrEmpty(dados.Unidade3)) ?
                    (dados.FatorConversao3.GetValueOrDefault() == 0m) : ((dados.FatorConversao3.Value) > 0m),
                    "O FatorConversao3 deve ser maior que zero, se houver Unidade3 informada ou zero caso a a Unidade3 não seja informada."
                )
                .Adicionar(
                    a =>
                    (!FatorConversao3Alterado.Invoke()) ?
                    true :
                    (
                        _ValidarAlteracaoFatorConversao(ObterProdutoBanco.Invoke(codigoProduto).Unidade3, dados.Unidade3, codigoProduto, oidUsuario, dbContext)
                    ),
                    "Fator Conversão3 não pode ser alterado."
                )
                .Adicionar(
                    a =>
                    (
                      _ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO ||
                      (
                          (!TintometricoInformado.Invoke()) &&
                          (string.IsNullOrWhiteSpace(dados.TipoComponenteTintometrico)) &&
                          (dados.CodigoEmbalagemTintometrico.GetValueOrDefault() <= 0) &&
                          (dados.CodigoComponenteTintometrico.GetValueOrDefault() <= 0) &&
                          (dados.CodigoColecaoTintometrico.GetValueOrDefault() <= 0)
                      )
                    ) ? true :
                    (
                        _ValidarAlteracaoDadosTintometricos(codigoProduto, oidUsuario, dados, dbContext)
                    ),
                    "Não é permitido alteração nos dados tintométricos, pois o produto possui movimentação no sistema tintométrico E/OU o parâmentro 'Permite alterar o cadastro de produtos do sistema tintométrico?' não está ativo (S)."
                )
                .Adicionar(
                    a => TintometricoInformado.Invoke() ? _ValidarOidSistemaTintometricoExistente(dados.OidSistemaTintometrico, dbContext) : true,
                    $"Oid Sistema Tintométrico {dados.OidSistemaTintometrico} inválido."
                )
                .Adicionar(
                    a => TintometricoInformado.Invoke() ? _ValidarSeProdutoNaoControlaLote(codigoProduto, dbContext) : true,
                    $"Não é permitido informa o Oid do  Sistema Tintométrico pois o produto {codigoProduto} controla lote."
                )
                .Adicionar(
                    a => TintometricoInformado.Invoke() ? !string.IsNullOrWhiteSpace(dados.TipoComponenteTintometrico) : true,
                    $"É obrigatório informar o Tipo Componente Tintométrico ('B', 'P' ou 'C' => Base, Produto Final ou Corante respectivamente)."
                )
                .Adicionar(
                    a => TintometricoInformado.Invoke() ? _ValidarTipoComponenteTintometrico(dados.TipoComponenteTintometrico, dbContext) : true,
                    $"Tipo Componente Tintométrico ('{dados.TipoComponenteTintometrico}') inválido (Valroes válidos: 'B', 'P' ou 'C' => Base, Produto Final ou Corante respectivamente)."
                )
                .Adicionar(
                    a => !TintometricoInformado.Invoke() ? true : dados.CodigoComponenteTintometrico.GetValueOrDefault() > 0,
                    "Codigo Componente Tintométrico é obrigatório quando o OidSistemaTintometrico é informado."
                )
                .Adicionar(
                    a =>
                    ((!TintometricoInformado.Invoke()) && (_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO)) ||
                    (dados.CodigoComponenteTintometrico.GetValueOrDefault() <= 0)
                    ? true :
                    _ValidarCodigoComponenteTintometrico((int)dados.CodigoComponenteTintometrico, dbContext),
                    $"Codigo Componente Tintométrico ({dados.CodigoComponenteTintometrico}) inválido."
                )
                .Adicionar(
                    a =>
                    (!TintometricoInformado.Invoke()) ||
                    ((TintometricoInformado.Invoke()) &&
                      (!((dados.TipoComponenteTintometrico == "B") || (dados.TipoComponenteTintometrico == "P")))
                    ) ? true : dados.CodigoEmbalagemTintometrico.GetValueOrDefault() > 0,
                    "Código Embalagem Tintométrico é obrigatório para o TipoComponenteTintometrico Base (B) e Produto Final (P)."
                )
                .Adicionar(
                    a =>
                    !TintometricoInformado.Invoke() ||
                    ((TintometricoInformado.Invoke()) &&
                      (dados.TipoComponenteTintometrico != "C")
                    ) ? true : dados.CodigoEmbalagemTintometrico.GetValueOrDefault() == 0,
                    "Código Embalagem Tintométrico não pode ser informado para o TipoComponenteTintometrico Corante (C)."
                )
                .Adicionar(
                    a =>
                    ((!TintometricoInformado.Invoke()) && (_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO)) ||
                    (dados.CodigoEmbalagemTintometrico.GetValueOrDefault() <= 0)
                    ? true :
                    _ValidarCodigoEmbalagemTintometricoExistente((int)dados.CodigoEmbalagemTintometrico, dbContext),
                    $"Código Embalagem Tintométrico ({dados.CodigoEmbalagemTintometrico}) é inválido."
                )
                .Adicionar(
                    a =>
                    (!TintometricoInformado.Invoke()) ||
                    ((TintometricoInformado.Invoke()) &&
                      (!((dados.TipoComponenteTintometrico == "B") || (dados.TipoComponenteTintometrico == "C")))
                    ) ? true : dados.CodigoColecaoTintometrico.GetValueOrDefault() == 0,
                    "O Código Coleção Tintométrico não pode ser informado para o TipoComponenteTintometrico Base (B) e Corante (C)."
                )
                .Adicionar(
                    a =>
                    (!TintometricoInformado.Invoke()) ||
                    ((TintometricoInformado.Invoke()) &&
                      (dados.TipoComponenteTintometrico != "P")
                    ) ? true : dados.CodigoColecaoTintometrico.GetValueOrDefault() > 0,
                    "O Código Coleção Tintométrico é obrigatório para o TipoComponenteTintometrico Produto Final (P)."
                )
                .Adicionar(
                    a =>
                    (TintometricoInformado.Invoke() && dados.TipoComponenteTintometrico == "P")
                    ? _ValidarCodigoColecaoTintometricoExistente(dados.CodigoColecaoTintometrico, dbContext) : true,
                    $"Código Coleção Tintométrico ({dados.CodigoColecaoTintometrico}) é inválido."
                )
                .Adicionar(
                    a =>
                    ((!TintometricoInformado.Invoke()) && (_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO)) ||
                    (dados.CodigoColecaoTintometrico.GetValueOrDefault() <= 0)
                    ? true : _ValidarCodigoColecaoTintometricoExistente((int)dados.CodigoColecaoTintometrico, dbContext),
                    $"Código Coleção Tintométrico ({dados.CodigoColecaoTintometrico}) é inválido."
                )
                .Adicionar(
                    a =>
                    (_ObterTipoOpercao.Invoke(codigoProduto) == Operacao.ATUALIZACAO) && !string.IsNullOrWhiteSpace(dados.TipoComponenteTintometrico) ? _ValidarAtualizacaoTipoComponenteTintometrico(codigoProduto, dados, dbContext) : true,
                    $"1: {_ObterMensagemErroAtualizarComponenteTintometrico()}"
                )
                .Adicionar(
                    a =>
                    (_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO) || (dados.CodigoEmbalagemTintometrico.GetValueOrDefault() <= 0) ? true : _ValidarAtualizacaoCodigoEmbalagemTintometrico(codigoProduto, dados, dbContext),
                    $"2: {_ObterMensagemErroAtualizarComponenteTintometrico()}"
                )
                .Adicionar(
                    a =>
                    (_ObterTipoOpercao.Invoke(codigoProduto) != Operacao.ATUALIZACAO) || (dados.CodigoColecaoTintometrico.GetValueOrDefault() <= 0) ? true : _ValidarAtualizacaoCodigoColecaoTintometrico(codigoProduto, dados, dbContext),
                    $"3: {_ObterMensagemErroAtualizarComponenteTintometrico()}"
                )
                .Adicionar(
                	a => TintometricoInformado.Invoke() && _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ? _ValidarSistemaTintometricoExistenteIncluir(dados, dbContext) : true,
                	$"Já existe um produto cadastrado com os mesmos dados informados no sistema tintométrico.")
                .Adicionar(
                	a => AtualizacaoTintometrico.Invoke() ? _ValidarSistemaTintometricoExistenteAtualizar(dados, codigoProduto, dbContext) : true,
                		$"Não é possível atualizar sistema tintométrico. Já existe um produto cadastrado com os mesmos dados informados no sistema tintométrico.")
                .Adicionar(
                	a => 
                	_ValidarMetodoCalculoFrete(dados.MetodoCalculoFrete, oidUsuario, dbContext),
                		$"Valores do campo MetodoCalculoFrete inválidos.")
                .Executar();
        }

        // Validações

        private bool _ValidarSistemaTintometricoExistenteIncluir(CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            // Looks for a complement of any product that already has the same system oid,
            // component type and component code. A new product has no row of its own to exclude.
            var sql =
                dbContext.ProdutosComplemento
                .Select(c => c)
                .Where(c => c.OidSistemaTintometrico == dados.OidSistemaTintometrico)
                .Where(c => c.TipoComponenteTintometrico == dados.TipoComponenteTintometrico)
                .Where(c => c.CodigoComponenteTintometrico == dados.CodigoComponenteTintometrico);

            // Packaging joins the key only for types B and P, and collection (next line) only for
            // P. Example: a C component with code 15 clashes with any stored C/15 row whatever its
            // packaging.
            sql = (dados.TipoComponenteTintometrico == "B" || dados.TipoComponenteTintometrico == "P") ? sql.Where(c => c.CodigoEmbalagemTintometrico == dados.CodigoEmbalagemTintometrico) : sql;
            sql = (dados.TipoComponenteTintometrico == "P") ? sql.Where(c => c.CodigoColecaoTintometrico == dados.CodigoColecaoTintometrico) : sql;

            var registro = sql.FirstOrDefault();

            // No match means the combination is free, which is the passing value for the pipeline.
            return registro == null;
        }

        /// <summary>
        /// Update counterpart of the inclusion check: it compares the combination the product will
        /// have after the update against every other product's complement.
        /// </summary>
        private bool _ValidarSistemaTintometricoExistenteAtualizar(CadastrarAtualizarProdutoInput dados, string codigoProduto, DB.EnterpriseDBContext dbContext) {

            // The stored product and its complement supply whatever the request leaves out; this
            // rule runs only on updates, where the code is non-empty.
            var produto = _ObterProduto((codigoProduto, dbContext));

            var sql =
                dbContext.ProdutosComplemento
                .Select(c => c)
                .Where(x => x.CodigoProduto != codigoProduto);

            // Se os dados não foram informados pegar os dados armazenados no banco já que estamos em uma operação de alteração.

            int? oidTintometrico = dados.OidSistemaTintometrico.HasValue ? dados.OidSistemaTintometrico : produto.Complemento.OidSistemaTintometrico;
            // The type falls back to the stored value when blank or whitespace, while the numeric
            // fields fall back only when null, so a supplied 0 is searched as 0. Example: stored
            // system 9, type P, component 10, packaging 3, collection 4, and a request sending
            // only packaging 5, searches other products for 9/P/10/5/4.
            string tipoComponente = !string.IsNullOrWhiteSpace(dados.TipoComponenteTintometrico) ? dados.TipoComponenteTintometrico : produto.Complemento.TipoComponenteTintometrico;
            int? codigoComponente = dados.CodigoComponenteTintometrico.HasValue ? dados.CodigoComponenteTintometrico : produto.Complemento.CodigoComponenteTintometrico;
            int? codigoEmbalagem = dados.CodigoEmbalagemTintometrico.HasValue ? dados.CodigoEmbalagemTintometrico : produto.Complemento.CodigoEmbalagemTintometrico;
            int? codigoColecao = dados.CodigoColecaoTintometrico.HasValue ? dados.CodigoColecaoTintometrico : produto.Complemento.CodigoColecaoTintometrico;

            sql = sql.Where(c => c.OidSistemaTintometrico == oidTintometrico);
            sql = sql.Where(c => c.TipoComponenteTintometrico == tipoComponente);
            sql = sql.Where(c => c.CodigoComponenteTintometrico == codigoComponente);
            // Which codes enter the key depends on the resolved type, which may be the stored one
            // rather than the requested one.
            sql = (tipoComponente == "B" || tipoComponente == "P") ? sql.Where(c => c.CodigoEmbalagemTintometrico == codigoEmbalagem) : sql;
            sql = (tipoComponente == "P") ? sql.Where(c => c.CodigoColecaoTintometrico == codigoColecao) : sql;

            var registro = sql.FirstOrDefault();

            return registro == null;
        }

        /// <summary>
        /// Runs only on update with a collection code above zero. It passes when the product
        /// already is P or is being changed to P. Example: stored B with a request of type P and
        /// collection 4 passes; stored B with no type in the request fails.
        /// </summary>
        private bool _ValidarAtualizacaoCodigoColecaoTintometrico(string codigoProduto, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var produto = _ObterProduto((codigoProduto, dbContext));

            bool ValidarAtualizacaoCodigoColecaoTintometrico =
                produto.Complemento.TipoComponenteTintometrico == "P" || dados.TipoComponenteTintometrico == "P";

            return ValidarAtualizacaoCodigoColecaoTintometrico;
        }

        /// <summary>
        /// Same idea for packaging: it passes when the stored or requested type is B or P, so a
        /// product that is and stays C cannot receive a packaging code.
        /// </summary>
        private bool _ValidarAtualizacaoCodigoEmbalagemTintometrico(string codigoProduto, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var produto = _ObterProduto((codigoProduto, dbContext));

            bool ValidarAtualizacaoCodigoEmbalagemTintometrico =
                produto.Complemento.TipoComponenteTintometrico == "B" ||
                produto.Complemento.TipoComponenteTintometrico == "P" ||
                dados.TipoComponenteTintometrico == "B" ||
                dados.TipoComponenteTintometrico == "P";

            return ValidarAtualizacaoCodigoEmbalagemTintometrico;
        }

        /// <summary>
        /// Runs only when an update names a type. It checks that the requested type would have the
        /// codes it needs: a required code counts if either the request or the stored complement
        /// has it above zero, and a forbidden code passes if either side is zero or absent.
        /// Example: switching a stored P (10/3/4) to C with no codes sent passes, since absent
        /// request codes read as 0.
        /// </summary>
        private bool _ValidarAtualizacaoTipoComponenteTintometrico(string codigoProduto, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var produto = _ObterProduto((codigoProduto, dbContext));

            // For B, component and packaging must be present on one side, and collection must be
            // zero on at least one side.
            bool baseValida =
                (dados.TipoComponenteTintometrico == "B") ?
                (
                    (dados.CodigoComponenteTintometrico.GetValueOrDefault() > 0 || produto.Complemento.CodigoComponenteTintometrico.GetValueOrDefault() > 0) &&
                    (dados.CodigoEmbalagemTintometrico.GetValueOrDefault() > 0 || produto.Complemento.CodigoEmbalagemTintometrico.GetValueOrDefault() > 0) &&
                    (dados.CodigoColecaoTintometrico.GetValueOrDefault() == 0 || produto.Complemento.CodigoColecaoTintometrico.GetValueOrDefault() == 0)
                ) :
                true;

            // For P, all three codes must be present on at least one side.
            bool produtoFinalValido =
                (dados.TipoComponenteTintometrico == "P") ?
                (
                    (dados.CodigoComponenteTintometrico.GetValueOrDefault() > 0 || produto.Complemento.CodigoComponenteTintometrico.GetValueOrDefault() > 0) &&
                    (dados.CodigoEmbalagemTintometrico.GetValueOrDefault() > 0 || produto.Complemento.CodigoEmbalagemTintometrico.GetValueOrDefault() > 0) &&
                    (dados.CodigoColecaoTintometrico.GetValueOrDefault() > 0 || produto.Complemento.CodigoColecaoTintometrico.GetValueOrDefault() > 0)
                ) :
                true;

            // For C, only the component must be present; packaging and collection each need a zero
            // on at least one side.
            bool corranteValido =
                (dados.TipoComponenteTintometrico == "C") ?
                (
                    (dados.CodigoComponenteTintometrico.GetValueOrDefault() > 0 || produto.Complemento.CodigoComponenteTintometrico.GetValueOrDefault() > 0) &&
                    (dados.CodigoEmbalagemTintometrico.GetValueOrDefault() ==0 || produto.Complemento.CodigoEmbalagemTintometrico.GetValueOrDefault()==0) &&
                    (dados.CodigoColecaoTintometrico.GetValueOrDefault() == 0 || produto.Complemento.CodigoColecaoTintometrico.GetValueOrDefault() == 0)
                ) :
                true;

            // Only the flag for the requested type can be false; a type outside B, P and C leaves
            // all three flags true.
            return baseValida && produtoFinalValido && corranteValido;
        }

        /// <summary>
        /// Shared explanation used by the three update rules. Their prefixes 1:, 2: and 3: mark the
        /// type, packaging and collection rule respectively.
        /// </summary>
        private string _ObterMensagemErroAtualizarComponenteTintometrico() {

            return $@"Não foi possível atualizar informações do 'ComponenteTintometrico'. 
                    Verifique se os dados já registrados e/ou os informados estão de acordo com as regras a seguir:\n
                    Tipo componente: 'B(ase)': Obrigatório possuir: 'CodigoComponenteTintometrico' e 'CodigoEmbalagemTintometrico'. Não é permitido possuir: 'CodigoColecaoTintometrico'.\n\n
                    Tipo componente: 'P(roduto Final)': Obrigatório possuir: 'CodigoComponenteTintometrico', 'CodigoEmbalagemTintometrico' e 'CodigoColecaoTintometrico'.\n\n
                    Tipo componente: 'C(orante)': Obrigatório possuir: 'CodigoComponenteTintometrico'. Não é permitido possuir: 'CodigoEmbalagemTintometrico' e 'CodigoColecaoTintometrico'";
        }

        /// <summary>
        /// Runs only on update when a preferred unit is sent. Each unit comes from the request when
        /// non-blank and from the stored product otherwise, and every side is trimmed. Example:
        /// stored UN/CX/blank, request Unidade2 "PC" and preferred " CX " compares "CX" with UN, PC
        /// and blank, and fails.
        /// </summary>
        private bool _ValidarUnidadePreferencialAtualizacaoProduto(string codigoProduto, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var produto = _ObterProduto((codigoProduto, dbContext));

            string unidade1 =
                !string.IsNullOrWhiteSpace(dados.Unidade1) ? dados.Unidade1.Trim() : produto.Unidade1.Trim();

            string unidade2 =
                !string.IsNullOrWhiteSpace(dados.Unidade2) ? dados.Unidade2.Trim() : produto.Unidade2.Trim();

            string unidade3 =
                !string.IsNullOrWhiteSpace(dados.Unidade3) ? dados.Unidade3.Trim() : produto.Unidade3.Trim();

            return
                dados.UnidadePreferencialCompra.Trim() == unidade1 ||
                dados.UnidadePreferencialCompra.Trim() == unidade2 ||
                dados.UnidadePreferencialCompra.Trim() == unidade3;
        }

        /// <summary>
        /// True when a person with this oid exists and has at least one classification whose Oid is
        /// 7 or whose category is FORNECEDOR. Include/ThenInclude make the classifications and
        /// their category available to the query. Called only for oids above 7.
        /// </summary>
        private bool _ValidarFornecedor(int oidFornecedor,DB.EnterpriseDBContext dbContext) {

            var fornecedor =
                dbContext.Pessoas
                .Select(x => x)
                .Include(x => x.Classificacoes).ThenInclude(x => x.Categoria)
                .Where(x => x.Oid == oidFornecedor)
                .Where(x =>
                    x.Classificacoes != null &&
                    x.Classificacoes.Any(c =>
                        c.Oid == 7 ||
                        c.CategoriaOid == Oids.Oid.Classificacao.FORNECEDOR)) // Somente pessoas que possuem a classificação de categoria Fornecedor.
                .SingleOrDefault();

            // The entity goes through DisposeEntity before the null test; only its presence
            // matters to the result.
            dbContext.DisposeEntity(fornecedor);

            return fornecedor != null;
        }

        /// <summary>
        /// Splits on commas and requires every piece to equal one of the five codes exactly, case
        /// and spaces included. Examples: "CA,EL" passes; "CA, EL" fails on " EL"; "ca" fails.
        /// </summary>
        private bool _ValidarTipoEntrega(string tipoEntrega) {

            var tiposValidos = new List<string> { "CA", "EL", "EO", "FL", "FO" };

            // Split keeps empty pieces, so a trailing or doubled comma yields an empty entry that
            // fails the lookup, as in "CA,".
            string[] tipos = tipoEntrega.Split(",");

            var validacao =
                tipos
                .ToList()
                .Aggregate(true, (acc, cur) => {

                    // Once a piece fails, the accumulator stays false; later pieces are still
                    // visited but cannot restore it.
                    acc = acc && tiposValidos.Contains(cur);

                    return acc;
                });

            return validacao;
        }

        /// <summary>
        /// Exact match on CodigoMensagem; only non-blank codes reach this helper.
        /// </summary>
        private bool _ValidarCodigoMensagem(string codigoMensagem, DB.EnterpriseDBContext dbContext) {

            var mensagem =
                dbContext.Mensagens
                .Where(x => x.CodigoMensagem == codigoMensagem)
                .SingleOrDefault();

            return mensagem != null;
        }


        /// <summary>
        /// The UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ parameter picks the source of valid
        /// origins. Any value other than "S", null included, limits Origem to the six fixed
        /// letters; "S" checks the OrigensProdutos table instead.
        /// </summary>
        private bool _ValidarCodigoOrigemProduto(string codigoOrigem, DB.EnterpriseDBContext dbContext)
        {
            var origensAceitas = new List<string>{"G", "H", "I", "L", "M", "N"};

            // Read with the GERAL category oid as the item. _IncluirProduto and _AtualizarProduto
            // read the same parameter to decide whether Origem is stored on the complement.
            string? usaOrigensNovas = _ObterValorParametro((Parametros.NucleoComercial.Geral.UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ, Oids.Oid.Categoria.GERAL, dbContext));
            if (usaOrigensNovas != "S")
            {
                // Fixed-list path: "G" passes, while "A" or a lowercase "g" fails.
                var origem =
                origensAceitas
                .Where(x => x == codigoOrigem)
                .SingleOrDefault();

                return origem != null;
            }
            else{
                var origem =
                dbContext.OrigensProdutos
                .Where(x => x.CodigoOrigem == codigoOrigem)
                .SingleOrDefault();

                return origem != null;
            }

            
        }

        /// <summary>
        /// Exact match against CodigosCEST; only non-blank codes reach this helper.
        /// </summary>
        private bool _ValidarCodigoCEST(string codigoCEST, DB.EnterpriseDBContext dbContext)
        {
            var CEST =
                dbContext.CodigosCEST
                .Where(x => x.Codigo == codigoCEST)
                .SingleOrDefault();

            return CEST != null;
        }

        /// <summary>
        /// Exact match against Compradores by Codigo.
        /// </summary>
        private bool _ValidarCodigoComprador(string codigoComprador, DB.EnterpriseDBContext dbContext) {

            var comprador =
                dbContext.Compradores
                .Where(x => x.Codigo == codigoComprador)
                .SingleOrDefault();

            return comprador != null;
        }

        /// <summary>
        /// Shared by Status through Status5; all five are checked against the same StatusProdutos
        /// table.
        /// </summary>
        private bool _ValidarStatus(string codigoStatus, DB.EnterpriseDBContext dbContext) {

            var status =
                dbContext.StatusProdutos
                .Where(x => x.CodigoStatus == codigoStatus)
                .SingleOrDefault();

            return status != null;
        }

        /// <summary>
        /// Only analytic classifications qualify; a null Analitico counts as false, so a class with
        /// the flag unset is rejected.
        /// </summary>
        private bool _ValidarClasseProduto(string classe, DB.EnterpriseDBContext dbContext) {

            var classeProduto =
                dbContext.ClassificacoesProdutos
                .Where(x => x.Classificacao == classe && (x.Analitico ?? false))
                .SingleOrDefault();

            return classeProduto != null;
        }

        /// <summary>
        /// Accepts exactly 0, 1 and 2; both persistence paths later cast the value to
        /// DigitacaoQuantidadeItensCaixa.
        /// </summary>
        private bool _ValidarDigitarQuantidadeItensNoCaixa(int valor) {

            return
                valor == 0 ||
                valor == 1 ||
                valor == 2;
        }

        /// <summary>
        /// Referencia becomes mandatory when any of four movement-key parameters equals "R" after
        /// trimming. Three are read at the user's company and one at the user's branch. A null
        /// value compares unequal through ?., so it never makes the field mandatory.
        /// </summary>
        private bool _ValidarObrigatoriedadeReferencia(int oidUsuario, DB.EnterpriseDBContext dbContext) {

            var usuario = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado;

            string? chaveMovimEstoque =
                _ObterValorParametro((
                    Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                    usuario.OidEmpresa,
                    dbContext));

            string? chaveMovimFrenteLoja =
                _ObterValorParametro((
                    Parametros.SistemaVendas.Empresa.CHAVE_MOVIMENTACAO_FRENTE_LOJA,
                    usuario.OidEmpresa,
                    dbContext));

            string? chaveMovimOrcto =
                _ObterValorParametro((
                    Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ORCAMENTO,
                    usuario.OidEmpresa,
                    dbContext));

            // Unlike the other three, this key is named by a literal and scoped to OidFilial
            // instead of OidEmpresa.
            string? chaveMovimOficina =
                _ObterValorParametro((
                    "CHAVEMOVIMFL_FILIAL",
                    usuario.OidFilial,
                    dbContext));

            // The comparison is case-sensitive, so "r" does not make Referencia mandatory.
            return
                chaveMovimEstoque?.Trim() == "R" ||
                chaveMovimFrenteLoja?.Trim() == "R" ||
                chaveMovimOrcto?.Trim() == "R" ||
                chaveMovimOficina?.Trim() == "R";
        }

        /// <summary>
        /// Passes when no other product uses the same Referencia. The product's own code is
        /// excluded; on inclusion the code is empty, so every stored reference counts.
        /// </summary>
        private bool _ValidarReferenciaValida(string codigoProduto,CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var referencia =
                dbContext.ReferenciasDeProdutos
                .Where(x => x.Referencia == dados.Referencia && x.CodigoProduto != codigoProduto)
                .FirstOrDefault();

            return referencia == null;
        }

        /// <summary>
        /// Reached only on update when the request sets OidDisponibilidade to
        /// NAO_DISPONIVEL_PARA_VENDA. When the company parameter is "S", the product's quantities
        /// over all branch stock rows must sum to exactly zero. Example: rows 5 and -5 sum to 0 and
        /// pass, while a single row of 1 fails.
        /// </summary>
        private bool _ValidarOidDisponibilidadeNaoDisponivelParaVendaPermitido(string codigoProduto,int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var usuario = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado;

            string? parametroValidarQueEstoqueNaoEstaZerado =
                _ObterValorParametro((Parametros.NucleoComercial.Empresa.BLOQUEAR_NAO_DISPONIVEL_PARA_PRODUTOS_COM_SALDO,usuario.OidEmpresa, dbContext));

            // Rows of every branch for this product are loaded and summed in memory; an empty list
            // sums to 0.
            var itensEstoque =
                dbContext.ItensFiliaisEstoque
                .Where(x => x.CodigoProduto == codigoProduto)
                .ToList();

            decimal saldoEstoque = itensEstoque != null ? itensEstoque.Sum(x => x.Quantidade) : 0.00m;

            // Any value other than "S", null included, skips the stock check and allows the
            // change.
            if(parametroValidarQueEstoqueNaoEstaZerado == "S")
            {
                return saldoEstoque == 0.00m;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Valid only for categories whose parent is DISPONIBILIDADE_DE_COMPRA.
        /// </summary>
        private bool _ValidarOidDisponibilidade(int oidDisponibilidade, DB.EnterpriseDBContext dbContext) {

            var disponiilidade =
                dbContext.Categorias
                .Where(x => x.Oid == oidDisponibilidade && x.CategoriaPaiOid == Oids.Oid.Categoria.DISPONIBILIDADE_DE_COMPRA)
                .SingleOrDefault();

            return disponiilidade != null;
        }

        /// <summary>
        /// Exact match on the unit symbol as supplied, without trimming.
        /// </summary>
        private bool _ValidarUnidade(string unidade, DB.EnterpriseDBContext dbContext) {

            var undiade =
                dbContext.Unidades
                .Where(x => x.Simbolo == unidade)
                .SingleOrDefault();

            return undiade != null;
        }

        /// <summary>
        /// Each pair must differ unless one side is blank. Examples: "UN","UN","" fails; "UN","",""
        /// passes; all blank passes; "UN","un" passes because the comparison is case-sensitive.
        /// </summary>
        private bool _ValidarUnidadesIguais(string unidade1, string unidade2, string unidade3) {

            var valido =
                (unidade1 != unidade2 || string.IsNullOrWhiteSpace(unidade1) || string.IsNullOrWhiteSpace(unidade2)) &&
                (unidade1 != unidade3 || string.IsNullOrWhiteSpace(unidade1) || string.IsNullOrWhiteSpace(unidade3)) &&
                (unidade2 != unidade3 || string.IsNullOrWhiteSpace(unidade2) || string.IsNullOrWhiteSpace(unidade3));

            return valido;
        }

        /// <summary>
        /// Blocks a unit change when the stored unit already appears on a non-cancelled entry note,
        /// an exit note or a physical count of this product. Each helper answers false at once when
        /// the unit is unchanged, so resending the same unit always passes.
        /// </summary>
        private bool _ValidarAlteracaoUnidade(string unidadeOriginal, string unidadeAlterada, string codigoProduto, DB.EnterpriseDBContext dbContext) {

            return
                (_PossuiMovimentacaoEntrada(unidadeOriginal, unidadeAlterada, codigoProduto, dbContext) ||
                  _PossuiMovimentacaoSaida(unidadeOriginal, unidadeAlterada, codigoProduto, dbContext) ||
                  _PossuiMovimentacaoInventario(unidadeOriginal, unidadeAlterada, codigoProduto, dbContext)) ? false : true;
        }

        /// <summary>
        /// Factor changes are allowed outright when the company parameter is "S"; otherwise the
        /// same three movement checks apply to the stored and requested Unidade2 or Unidade3. If
        /// the request omits that unit, unidadeAlterada is null and the unchanged test fails.
        /// Movement under the stored unit then blocks the factor change on its own.
        /// </summary>
        private bool _ValidarAlteracaoFatorConversao(string unidadeOriginal, string unidadeAlterada, string codigoProduto, int oidUsuario, DB.EnterpriseDBContext dbContext) {

            var usuario = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado;

            string? permiteAlterarFatorConversaoComMovimentacao =
                _ObterValorParametro((Parametros.ControleDeEstoque.Empresa.PERMITE_ALTERAR_FACONV_PRODUTOS_MOVIMENTADOS, usuario.OidEmpresa, dbContext));

            // "S" short-circuits the conditional, so no movement query runs.
            return permiteAlterarFatorConversaoComMovimentacao == "S" ? true :
                (
                    !(_PossuiMovimentacaoEntrada(unidadeOriginal, unidadeAlterada, codigoProduto, dbContext) ||
                    _PossuiMovimentacaoSaida(unidadeOriginal, unidadeAlterada, codigoProduto, dbContext) ||
                    _PossuiMovimentacaoInventario(unidadeOriginal, unidadeAlterada, codigoProduto, dbContext))
                );
        }

        /// <summary>
        /// Exact match of the component code; called only with positive codes.
        /// </summary>
        private bool _ValidarCodigoComponenteTintometrico(int? CodigoComponenteTintometrico, DB.EnterpriseDBContext dbContext) {

            var codigoComponente =
                dbContext.ComponenteDasTintas
                .Where(x => x.CodigoComponente == CodigoComponenteTintometrico)
                .SingleOrDefault();

            return codigoComponente != null;
        }

        /// <summary>
        /// Passes when none of the product's branch stock rows has ControlaLote set; the pipeline
        /// requires this before accepting a tint system oid.
        /// </summary>
        private bool _ValidarSeProdutoNaoControlaLote(string codigoProduto, DB.EnterpriseDBContext dbContext) {

            var produto =
                dbContext.ItensFiliaisEstoque
                .Where(x => x.CodigoProduto == codigoProduto && x.ControlaLote == true)
                .FirstOrDefault();

            return produto == null;
        }

        /// <summary>
        /// Valid only for categories whose parent is SISTEMA_TINTOMETRICO; called only when the oid
        /// is above 7.
        /// </summary>
        private bool _ValidarOidSistemaTintometricoExistente(int? OidSistemaTintometrico, DB.EnterpriseDBContext dbContext) {

            var sistemaTintometrico =
                dbContext.Categorias
                .Where(x => x.Oid == OidSistemaTintometrico && x.CategoriaPaiOid == Oids.Oid.Categoria.SISTEMA_TINTOMETRICO)
                .SingleOrDefault();

            return sistemaTintometrico != null;
        }

        /// <summary>
        /// Case-sensitive, so "b" is rejected.
        /// </summary>
        private bool _ValidarTipoComponenteTintometrico(string tipoComponenteTintometrico, DB.EnterpriseDBContext dbContext) {

            return (tipoComponenteTintometrico == "B" || tipoComponenteTintometrico == "P" || tipoComponenteTintometrico == "C");
        }

        /// <summary>
        /// Exact match of the packaging code against EmbalagensTintas.
        /// </summary>
        private bool _ValidarCodigoEmbalagemTintometricoExistente(int? codigoEmbalagemTintometrico, DB.EnterpriseDBContext dbContext) {

            var codigoEmbalagem =
                dbContext.EmbalagensTintas
                .Where(x => x.CodigoEmbalagem == codigoEmbalagemTintometrico)
                .SingleOrDefault();

            return codigoEmbalagem != null;
        }

        /// <summary>
        /// Looks the code up in ComponenteDasTintas by CodigoComponente; reached both from the
        /// P-type rule and from the general collection rule.
        /// </summary>
        private bool _ValidarCodigoColecaoTintometricoExistente(int? codigoColecaoTintometrico, DB.EnterpriseDBContext dbContext) {

            var codigoColecao =
                dbContext.ComponenteDasTintas
                .Where(x => x.CodigoComponente == codigoColecaoTintometrico)
                .SingleOrDefault();

            return codigoColecao != null;
        }

        /// <summary>
        /// Runs for every request, inclusion or update. With the branch parameter
        /// TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM at "S", only methods 1 and 2 pass; with any other
        /// value, null included, only 0 passes. Example: parameter "S" with method 0 fails.
        /// </summary>
        private bool _ValidarMetodoCalculoFrete(int metodoCalculoFrete, int oidUsuario, DB.EnterpriseDBContext dbContext)
        {
            var metodosCalculoFreteValoresAceitos = new List<int> { 1, 2 };
            var metodosCalculoFreteAntigos = new List<int> { 0 };

            // The parameter is scoped to the user's branch oid, taken from _ObterDadosUsuario.
            var usaMetodosAntigosParametro = _ObterValorParametro(("TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM", _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.OidFilial, dbContext));

            if (usaMetodosAntigosParametro != "S")
            {
                return metodosCalculoFreteAntigos.Contains(metodoCalculoFrete);
            }
            else
            {
                return metodosCalculoFreteValoresAceitos.Contains(metodoCalculoFrete);
            }
        }

        // Utils

        public bool _PossuiMovimentacaoEntrada(string unidadeOriginal, string unidadeAlterada, string codigoProduto, DB.EnterpriseDBContext dbContext) {

            // Only the stored unit is trimmed. Stored "UN " against request "UN" counts as
            // unchanged and returns false without a query, but request " UN" against stored "UN"
            // does not.
            if (unidadeOriginal.Trim() == unidadeAlterada)
            {
                return false;
            }

            // Any entry-note item of this product in the stored unit whose note has no
            // cancellation date counts. Include makes the note available for that filter.
            return dbContext.ItensNotasFiscaisEntradas
                .Include(x => x.Nota)
                .Where(x => x.CodigoProduto == codigoProduto && x.Unidade == unidadeOriginal && x.Nota.DataCancelamento == null)
                .FirstOrDefault() != null;
        }

        /// <summary>
        /// Exit-note counterpart of the entry check, with the same unchanged shortcut and
        /// cancellation filter.
        /// </summary>
        public bool _PossuiMovimentacaoSaida(string unidadeOriginal, string unidadeAlterada, string codigoProduto, DB.EnterpriseDBContext dbContext) {

            if (unidadeOriginal.Trim() == unidadeAlterada)
            {
                return false;
            }

            return dbContext.ItensNotasFiscaisSaidas.
                Include(x => x.Nota)
                .Where(x => x.CodigoProduto == codigoProduto && x.Unidade == unidadeOriginal && x.Nota.DataCancelamento == null)
                .FirstOrDefault() != null;
        }

        /// <summary>
        /// Physical counts have no cancellation filter: any count of this product in the stored
        /// unit blocks the change.
        /// </summary>
        private bool _PossuiMovimentacaoInventario(string unidadeOriginal, string unidadeAlterada, string codigoProduto, DB.EnterpriseDBContext dbContext) {

            if (unidadeOriginal.Trim() == unidadeAlterada)
            {
                return false;
            }

            return dbContext.ContagensFisicas.
                Where(x => x.CodigoProduto == codigoProduto && x.Unidade == unidadeOriginal)
                .FirstOrDefault() != null;
        }

        /// <summary>
        /// A user-level parameter, read with oidUsuario as the item, allows tint changes freely
        /// when "S"; otherwise the rule passes only while the product has no tint movement. Reached
        /// only on updates that send some tint field.
        /// </summary>
        private bool _ValidarAlteracaoDadosTintometricos(string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            string? parametroPermitirAlterarCadastroProdutosTintometricos =
                _ObterValorParametro((Parametros.SistemaVendas.Usuario.PERMITE_ALTERAR_PRODUTOS_SISTEMA_TINTOMETRICO,oidUsuario, dbContext));

            // "S" returns before the order query runs.
            return
                parametroPermitirAlterarCadastroProdutosTintometricos == "S"
                ? true
                : (!_ProdutoPossuiMovimentacaoSistemaTintometrico(codigoProduto, dados, dbContext));
        }

        /// <summary>
        /// Tint movement means any order item that either is this product or names it as
        /// CodigoProdutoTinta, with IdTinta above zero in the item's complement.
        /// </summary>
        public bool _ProdutoPossuiMovimentacaoSistemaTintometrico(string codigoProduto, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            return
                dbContext.ItensPedidos
                .Include(x => x.Complemento)
                .Where(x =>
                    (x.CodigoProduto == codigoProduto || x.Complemento.CodigoProdutoTinta == codigoProduto) &&
                    x.Complemento.IdTinta > 0)
                .FirstOrDefault() != null;
        }
    }
}
