/*
 * Updates one product's entry in an offer. Executar opens a transaction on the given context and
 * runs every check in _ExecutarValidacoes against the input and the current database rows. Only
 * when those checks pass does it call _ContinuarAposValidacoes to write the new price, quantity
 * and discount values. While it works, the write step holds a ChavesUnicas row named ##OFERTA##
 * plus the offer id, and validation rejects the request when that row already exists. After
 * saving, the changed fields are found by reflection against a no-tracking snapshot and written
 * through GravarLogOperacao, and the log's status decides whether Executar commits or rolls back.
 */
#nullable enable
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Oferta;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.Application.ContextoOferta.Inputs;

namespace Enterprise.UseCases.Oferta
{    
    /// <summary>
    /// Its only fields are the lookup delegates built through MemoizeOneArgument, created once per
    /// instance, so any caching they do lasts as long as the instance; the context and transaction
    /// are passed into each Executar call instead.
    /// </summary>
    public class AtualizarProdutoOferta
    {    
        /// <summary>
        /// Returns an ERRO result with code E000A when validation fails, the write step's result
        /// otherwise, or a result built from the exception when anything throws; the transaction is
        /// begun and ended here on each of these paths.
        /// </summary>
        public ResultadoOperacao<AtualizarProdutoOfertaOutput> Executar(AtualizarProdutoOfertaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The five-minute command timeout is set before any query, so the validation
                // queries and the save below all run under it.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                // Begun before validation, so the reads in _ExecutarValidacoes and the writes in
                // _ContinuarAposValidacoes share one transaction on dbContext.
                transactionContext.BeginTransaction(dbContext);

                // Lookups inside the validation step can throw instead of returning a result, for
                // example when a product or branch is missing; that lands in the catch below.
                var validacoesRetorno = _ExecutarValidacoes(input, dbContext);

                ResultadoOperacao<AtualizarProdutoOfertaOutput> retorno;
                
                // DadosValidos is the pipeline's verdict; when any rule fails, the whole write
                // step is skipped, including taking the offer's ChavesUnicas row.
                if(validacoesRetorno.DadosValidos)
                {
                    retorno = _ContinuarAposValidacoes(input, dbContext, transactionContext);
                }
                else
                {
                    retorno = new ResultadoOperacao<AtualizarProdutoOfertaOutput>();
                    retorno.Resultado = null;
                    retorno.Status = StatusOperacao.ERRO;
                    // The pipeline's failure message is put into the E000A template through the
                    // %mensagem placeholder, so the caller sees which rule failed.
                    retorno.Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{ {"%mensagem", validacoesRetorno.Mensagem} } ) };
                }

                // Only StatusOperacao.ERRO rolls back; any other status, such as the one returned
                // by the log write, commits.
                if (retorno.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();

                return retorno;
            }
            catch (Exception aex)
            {
                // The transaction is rolled back before the exception is turned into the returned
                // result.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<AtualizarProdutoOfertaOutput>.Obter(aex);
            }
        }

        /// <summary>
        /// Loads every value the rules need first, then runs them through PipelineValidacoes in
        /// declaration order; the returned object carries DadosValidos and the message used for
        /// E000A. The rules for the regular offer (PrecoOferta, PercentualDesconto,
        /// QuantidadeOfertada) mirror those for the wholesale offer (PrecoAtacado,
        /// PercentualDescontoAtacado, QuantidadeAtacado).
        /// </summary>
        public ResultadoValidacao<AtualizarProdutoOfertaInput> _ExecutarValidacoes(AtualizarProdutoOfertaInput input, EnterpriseDBContext dbContext)
        {
            // Applies when the offer has a PromocoesCliente row whose promotion has
            // PermitidoEcommerce == 1. The distinct discount percentages already on its products,
            // joined with the input percentage, must hold exactly one value. With stored {10},
            // input 10 gives {10} and passes, input 15 gives {10, 15} and fails, and no input
            // gives {10} and passes. Stored {10, 20} fails whatever is sent. Without such a client
            // row the rule passes.
            var _validaProdutosOfertaClienteAssociadoEcommercePercentualIgual = (AtualizarProdutoOfertaInput filtros) => {
                var promocaoCliente = dbContext.PromocoesCliente.FirstOrDefault(pc => pc.Promocao.PermitidoEcommerce == 1 && pc.Promocao.Oid == filtros.OidOferta);

                // Distinct runs in memory after ToList; null here, not an empty list, is what
                // marks the no-client case for the check below.
                var listaPercentual = promocaoCliente != null ? dbContext.ProdutosPromocao.Where(pp => pp.OidPromocao == promocaoCliente.OidPromocao).Select(x => x.PercentualDesconto).ToList().Distinct() : null;                

                var percentuaisPermitidos = filtros.PercentualDesconto is null ? new List<decimal> { } : new List<decimal> { filtros.PercentualDesconto.Value };                

                // An empty stored list with no input percentage gives a union of zero values,
                // which also fails the Count() != 1 test.
                if(listaPercentual != null && listaPercentual.Union(percentuaisPermitidos).Distinct().Count() != 1)
                {                    
                    return false;
                }

                return true;
            };

            // Read for the user's branch; it is true only when the parameter's trimmed text is
            // exactly S, and it decides whether any of the three wholesale fields may be sent.
            var parametroOfertaValorDiferenciadoAtivado = _ObterParametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado((input.OidFilialUsuario, dbContext));

            var promocao = _ObterOferta((input.OidOferta, dbContext));

            // Called with the user's branch id; the pipeline rejects the whole request when this
            // parameter's trimmed Valor is S.
            var parametroListaOfertaPorAreaDeVendas = _ObterParametroListaOfertaPorAreaDeVendas((input.OidFilialUsuario, dbContext));

            // This is the same ##OFERTA## plus offer id key that _ContinuarAposValidacoes creates
            // and removes, so an existing row means another update of this offer is in progress.
            var existeChaveUnica = dbContext.ChavesUnicas.Any(x => x.Descricao == "##OFERTA##" + input.OidOferta);

            // Sold plus reserved quantity, each null counted as 0; the new QuantidadeOfertada may
            // not go below it, so 12 sold and 3 reserved give a minimum of 15. No matching row
            // gives 0, while two matching rows make SingleOrDefault throw, which Executar turns
            // into a rolled-back error result.
            var quantidadeValidaProduto = dbContext.ProdutosPromocao.Where(pp => pp.OidPromocao == input.OidOferta && pp.CodigoExterno1 == input.CodigoProduto)
                .Select(i => (i.QuantidadeVendida ?? 0) + (i.QuantidadeReservada ?? 0)).SingleOrDefault();

            var produtoCadastro = dbContext.Produtos.Where(p => p.Codigo == input.CodigoProduto).FirstOrDefault();

            // Uses SingleOrDefault, so a product listed twice in the same offer throws instead of
            // one being picked; null here fails the product-in-offer rule.
            var produtoPromocao = dbContext.ProdutosPromocao.Where(x => x.OidPromocao == input.OidOferta)
                .SingleOrDefault(p => p.OidPromocao == input.OidOferta
                                && p.CodigoExterno1 == input.CodigoProduto);

            // Classifies the product's stored offer. It is both kinds when all four stored values
            // are positive; otherwise it is regular-only when QuantidadeAtacado is 0 and
            // wholesale-only when it is positive. For example, QuantidadeAtacado 10, PrecoAtacado
            // 5, QuantidadeOfertada 0 and Preco 3 is wholesale-only, because QuantidadeOfertada is
            // not positive. The deactivation rules use these flags to require that a request keeps
            // a positive value for the existing kind or adds the other kind.
            var ofertaComumEAtacado = produtoPromocao != null 
                                        && produtoPromocao.QuantidadeAtacado > 0
                                        && produtoPromocao.PrecoAtacado > 0
                                        && produtoPromocao.QuantidadeOfertada > 0
                                        && produtoPromocao.Preco > 0;

            var ofertaComum = produtoPromocao != null 
                                && !ofertaComumEAtacado
                                && produtoPromocao.QuantidadeAtacado == 0;

            var ofertaAtacado = produtoPromocao != null
                                && !ofertaComumEAtacado
                                && produtoPromocao.QuantidadeAtacado > 0;
            
            // This is 0 when the product is missing or its PrecoVenda is null; the wholesale
            // percentage derivation and the rule that blocks it on a zero sale price both read
            // this value.
            var precoVendaProduto = produtoCadastro?.PrecoVenda ?? 0;

            // Input PrecoAtacado, else the stored one, else 0; the pipeline rejects a derivation
            // request when this is not positive.
            var precoAtacadoEfetivo = _ObterPrecoAtacadoEfetivo(input, produtoPromocao);
            // True only for a request that sends PercentualDescontoAtacado = 0 with a positive
            // effective QuantidadeAtacado and a PrecoAtacado that is absent or nonzero; the write
            // step then stores a percentage computed from the prices instead of 0.
            var derivarPercentualDescontoAtacado = _DeveDerivarPercentualDescontoAtacado(input, produtoPromocao);
            // Null unless derivation applies and both prices are positive; otherwise it is the
            // percentage the pipeline checks against the range 0 to under 100, which fails when
            // the wholesale price exceeds the sale price.
            var percentualDescontoAtacadoDerivado = _ObterPercentualDescontoAtacadoDerivado(input, produtoPromocao, precoVendaProduto);

            // Each rule pairs a predicate with its rejection message; a few pass the message as a
            // lambda, so the Venda Mínima shown is computed when the message is built. The
            // multiple-of rules apply only when the code is present, the quantity is positive and
            // the minimum is positive: with a minimum of 6, 12 passes and 10 fails. Each such rule
            // calls _ObterVendaMinima up to three times, querying ItensAutorizados each time.
            // Range and decimal-place checks accept null, since null leaves the stored value
            // untouched.
            return new PipelineValidacoes<AtualizarProdutoOfertaInput>
            (input)
            .Adicionar(a => promocao != null, $"Oferta não cadastrada.")
            .Adicionar(a => parametroListaOfertaPorAreaDeVendas.Resultado?.Valor?.Trim() != "S", $"O parâmetro [Utiliza lista de oferta por área de vendas] está ligado na filial {input.OidFilialUsuario}. Operação não permitida.")
            .Adicionar(a => input.CodigoProduto != null, $"Obrigatório informar Código Produto.")
            .Adicionar(a => produtoCadastro != null, $"Produto [{input.CodigoProduto}] não cadastrado.")
            .Adicionar(a => produtoPromocao != null, $"Produto [{input.CodigoProduto}] não cadastrado na oferta.")
            .Adicionar(a => { if(input.PercentualDesconto is null) {return true; } else { return new ObterNumeroCasasDecimais()._(input.PercentualDesconto.Value) <= 2; }}, $"Percentual Desconto deve ter no máximo 2 casas decimais.")
            .Adicionar(a => input.QuantidadeOfertada == null || input.QuantidadeOfertada >= 0, $"QuantidadeOfertada não pode ser negativo.")
            .Adicionar(a => { if(input.QuantidadeOfertada is null) {return true; } else { return new ObterNumeroCasasDecimais()._(input.QuantidadeOfertada.Value) <= 3; }}, $"QuantidadeOfertada deve ter no máximo 3 casas decimais.")
            .Adicionar(a => input.PrecoOferta == null  || input.PrecoOferta >= 0, $"PrecoOferta não pode ser negativo.")
            .Adicionar(a => { if(input.PrecoOferta is null) {return true; } else { return new ObterNumeroCasasDecimais()._(input.PrecoOferta.Value) <= 2; }}, $"PrecoOferta deve ter no máximo 2 casas decimais.")
            .Adicionar(a => { if(input.PercentualDesconto is null) {return true; } else { return input.PercentualDesconto.Value > 0 && input.PercentualDesconto.Value < 100; }}, $"Produto [{input.CodigoProduto}]: PercentualDesconto deve ser um valor MAIOR que 0 e MENOR que 100. " +
            "Caso deseje desativar a oferta para o produto, deve-se informar QuantidadeOfertada = 0 e PrecoOferta = 0.")
            .Adicionar(a => input.QuantidadeOfertada == null || (input.QuantidadeOfertada >= 0 && input.QuantidadeOfertada >= quantidadeValidaProduto), $"QuantidadeOfertada do produto [{input.CodigoProduto}] inválida. Valor deve ser maior ou igual a [{quantidadeValidaProduto}].")
            .Adicionar(a => !(!string.IsNullOrWhiteSpace(input.CodigoProduto) && input.QuantidadeOfertada > 0 && _ObterVendaMinima(input.OidOferta, input.CodigoProduto, dbContext) > 0)
                            || input.QuantidadeOfertada % _ObterVendaMinima(input.OidOferta, input.CodigoProduto, dbContext) == 0, a => $"Produto [{input.CodigoProduto}]: Valor de QuantidadeOfertada deve ser multiplo da Venda Mínima [{_ObterVendaMinima(input.OidOferta, input.CodigoProduto, dbContext)}].")
            .Adicionar(a => input.PrecoOferta == null || input.PercentualDesconto == null, $"Quando PrecoOferta é informado, o PercentualDesconto não pode ser informado e vice-versa.")
            .Adicionar(a => (input.QuantidadeOfertada == null || input.QuantidadeOfertada <= 0)
                            || ((input.PrecoOferta > 0 && (input.PercentualDesconto == null || input.PercentualDesconto == 0))
                                || (input.PrecoOferta == null || input.PrecoOferta == 0) && input.PercentualDesconto > 0
                                || produtoPromocao.QuantidadeOfertada > 0), $"Produto [{input.CodigoProduto}]: Quando valor de QuantidadeOfertada for maior que 0, o campo PrecoOferta OU PercentualDesconto deve ser > 0 OU a promoção do produto já deveria ter uma QuantidadeOfertada > 0.")
            .Adicionar(a => (input.PrecoOferta == null || input.PrecoOferta <= 0) 
                            || (input.PercentualDesconto == null
                                && (produtoPromocao.QuantidadeOfertada > 0 || input.QuantidadeOfertada > 0)), $"Produto [{input.CodigoProduto}]: Quando valor de PrecoOferta for maior que 0, a QuantidadeOfertada deve ser maior que 0 OU a promoção do produto já deveria ter uma QuantidadeOfertada > 0.")
            .Adicionar(a => (input.PercentualDesconto == null || input.PercentualDesconto <= 0)
                            || (input.PrecoOferta == null
                                && (produtoPromocao.QuantidadeOfertada > 0 || input.QuantidadeOfertada > 0)), $"Produto [{input.CodigoProduto}]: Quando valor de PercentualDesconto for maior que 0, a QuantidadeOfertada deve ser maior que 0 OU a promoção do produto já deveria ter uma QuantidadeOfertada > 0.")
            .Adicionar(a => _validaProdutosOfertaClienteAssociadoEcommercePercentualIgual(input), $"Não é permitido produtos com percentual de desconto diferente para ofertas que possuem cliente associado e definida para envio para ecommerce.")
            .Adicionar(a => !existeChaveUnica, $"Oferta em uso por outro usuário.")            
            .Adicionar(a => ((input.QuantidadeAtacado is null && input.PrecoAtacado is null && input.PercentualDescontoAtacado is null) || parametroOfertaValorDiferenciadoAtivado), $"Produto [{input.CodigoProduto}]: " + 
                $"Não pode ser informado valor no campo QuantidadeAtacado, PrecoAtacado ou PercentualDescontoAtacado quando o parâmetro [Oferta – Tratar valor diferenciado pela Quantidade vendida (Atacado)?] está com o valor <> 'S'.")
            .Adicionar(a => input.QuantidadeAtacado == null || input.QuantidadeAtacado >= 0, $"Produto [{input.CodigoProduto}]: QuantidadeAtacado não pode ser um valor negativo.")
            .Adicionar(a => input.PrecoAtacado == null || input.PrecoAtacado >= 0, $"Produto [{input.CodigoProduto}]: PrecoAtacado não pode ser um valor negativo.")
            .Adicionar(a => { int porcento = 100; return ((input.PercentualDescontoAtacado != null)? (input.PercentualDescontoAtacado >= 0 && input.PercentualDescontoAtacado < porcento) : true); }, $"Produto [{input.CodigoProduto}]: PercentualDescontoAtacado deve ser um valor MAIOR ou IGUAL a 0 e MENOR que 100. " +
            "Caso deseje desativar a oferta de atacado para o produto, deve-se informar QuantidadeAtacado = 0 e PrecoAtacado = 0.")
            .Adicionar(a => ((input.QuantidadeAtacado != null && input.QuantidadeAtacado != 0)? Utils.ValidadorDecimais._(input.QuantidadeAtacado.Value, 3) : true),$"Produto [{input.CodigoProduto}]: QuantidadeAtacado não pode ter um valor com mais de 3 casas decimais.")
            .Adicionar(a => ((input.PrecoAtacado != null && input.PrecoAtacado != 0)? Utils.ValidadorDecimais._(input.PrecoAtacado.Value, 2) : true), $"Produto [{input.CodigoProduto}]: PrecoAtacado não pode ter um valor com mais de 2 casas decimais.")
            .Adicionar(a => { if(input.PercentualDescontoAtacado != null) { if(input.PercentualDescontoAtacado != null ) { return Utils.ValidadorDecimais._((decimal)input.PercentualDescontoAtacado, 2); } return false; } return true; }, $"Produto [{input.CodigoProduto}]: PercentualDescontoAtacado não pode ter um valor com mais de 2 casas decimais.")
            
            .Adicionar(a => {return (!derivarPercentualDescontoAtacado) || (precoVendaProduto > 0) ;}, $"Produto [{input.CodigoProduto}]: Não é possível calcular o PercentualDescontoAtacado a partir do PrecoAtacado " +
            $"porque o Preço de Venda do produto é 0. Caso deseje desativar a oferta de atacado para o produto, deve-se informar QuantidadeAtacado = 0 e PrecoAtacado = 0.")

            // Impossibilita se passar 0 no PercentualDescontoAtacado ao invés de passar o PrecoAtacado diretamente
            .Adicionar(a => { return (!derivarPercentualDescontoAtacado) || (precoAtacadoEfetivo > 0); }, $"Produto [{input.CodigoProduto}]: Quando PercentualDescontoAtacado é informado com valor 0, o PrecoAtacado " +
            $"(informado no json ou já cadastrado na oferta) deve ser maior que 0 para permitir o cálculo do percentual. Caso deseje desativar a oferta de atacado para o produto, deve-se informar QuantidadeAtacado = 0 e PrecoAtacado = 0.")

            .Adicionar(a => { return (percentualDescontoAtacadoDerivado == null) || ((percentualDescontoAtacadoDerivado.Value) >= 0 && (percentualDescontoAtacadoDerivado.Value) < 100); }, $"Produto [{input.CodigoProduto}]: O cálculo do PercentualDescontoAtacado com base no valor do PrecoAtacado teve um resultado fora do intervalo >= 0 e < 100.")

            .Adicionar(a => !(!string.IsNullOrWhiteSpace(input.CodigoProduto) && input.QuantidadeAtacado > 0 && _ObterVendaMinima(input.OidOferta, input.CodigoProduto, dbContext) > 0)
                            || input.QuantidadeAtacado % _ObterVendaMinima(input.OidOferta, input.CodigoProduto, dbContext) == 0, a => $"Produto [{input.CodigoProduto}]: Valor de QuantidadeAtacado deve ser multiplo da Venda Mínima [{_ObterVendaMinima(input.OidOferta, input.CodigoProduto, dbContext)}].")
            .Adicionar(a => (input.QuantidadeAtacado == null || input.QuantidadeAtacado <= 0)
                            || ((input.PrecoAtacado > 0 && (input.PercentualDescontoAtacado == null || input.PercentualDescontoAtacado == 0))
                                || (input.PrecoAtacado == null || input.PrecoAtacado == 0) && input.PercentualDescontoAtacado > 0
                                || produtoPromocao.QuantidadeAtacado > 0), $"Produto [{input.CodigoProduto}]: Quando valor de QuantidadeAtacado for maior que 0, o campo PrecoAtacado OU PercentualDescontoAtacado deve ser > 0 OU a promoção do produto já deveria ter uma QuantidadeAtacado > 0.")
            .Adicionar(a => input.PrecoAtacado == null || !(input.PercentualDescontoAtacado > 0), $"Quando PrecoAtacado é informado, o PercentualDescontoAtacado não pode ser informado e vice-versa.")
            .Adicionar(a => (input.PrecoAtacado == null || input.PrecoAtacado <= 0) 
                            || ((input.PercentualDescontoAtacado ?? 0) == 0
                                && (produtoPromocao.QuantidadeAtacado > 0 || input.QuantidadeAtacado > 0)), $"Produto [{input.CodigoProduto}]: Quando valor de PrecoAtacado for maior que 0, a QuantidadeAtacado deve ser maior que 0 OU a promoção do produto já deveria ter uma QuantidadeAtacado > 0.")
            .Adicionar(a => (input.PercentualDescontoAtacado == null || input.PercentualDescontoAtacado <= 0) 
                            || (input.PrecoAtacado == null
                                && (produtoPromocao.QuantidadeAtacado > 0 || input.QuantidadeAtacado > 0)), $"Produto [{input.CodigoProduto}]: Quando valor de PercentualDescontoAtacado for maior que 0, a QuantidadeAtacado deve ser maior que 0 OU a promoção do produto já deveria ter uma QuantidadeAtacado > 0.")
            
            .Adicionar(a => (!ofertaComumEAtacado && !ofertaAtacado) || input.QuantidadeAtacado != 0 || input.PrecoAtacado == 0, 
            $"Produto [{input.CodigoProduto}]: Para desativar uma oferta para o atacado deve-se informar os campos PrecoAtacado = 0 e QuantidadeAtacado = 0.")
            .Adicionar(a => (!ofertaComumEAtacado && !ofertaAtacado) || input.PrecoAtacado != 0 || input.QuantidadeAtacado == 0,
            $"Produto [{input.CodigoProduto}]: Para desativar uma oferta para o atacado deve-se informar os campos PrecoAtacado = 0 e QuantidadeAtacado = 0.")
            .Adicionar(a => !ofertaComum || !(input.QuantidadeAtacado == null || input.QuantidadeAtacado == 0) || (input.QuantidadeOfertada > 0 || input.PrecoOferta > 0 || input.PercentualDesconto > 0),
            $"O produto [" + input.CodigoProduto + "]: possui apenas oferta comum, por esse motivo os campos PrecoOferta/PercentualDesconto " +
            $" e/ou QuantidadeOferta não podem ser zerados ou deve-se informar valores para PrecoAtacado/PercentualDescontoAtacado > 0 E QuantidadeAtacado > 0 " +
            $"(verificar se parâmetro [Oferta – Tratar valor diferenciado pela Quantidade vendida (Atacado)?] está ativado). Caso contrário, você deverá excluir o produto da oferta.")
            .Adicionar(a => (ofertaComum || ofertaComumEAtacado) || !(input.QuantidadeOfertada == null || input.QuantidadeOfertada == 0) || (input.QuantidadeAtacado > 0 || input.PrecoAtacado > 0 || input.PercentualDescontoAtacado > 0),
            $"O produto [" + input.CodigoProduto + "]: possui apenas oferta atacado, por esse motivo os campos PrecoAtacado/PercentualDescontoAtacado" +
            $" e/ou QuantidadeAtacado não podem ser zerados ou deve-se informar valores para PrecoOferta/PercentualDesconto > 0 E QuantidadeOferta > 0. Caso contrário, você deverá excluir o produto da oferta.")
            .Adicionar(a => !ofertaComumEAtacado || input.QuantidadeOfertada != 0 || (input.PrecoOferta == 0 && input.QuantidadeAtacado != 0),
            $"O produto [" + input.CodigoProduto + "]: possui oferta comum e atacado, por esse motivo os campos QuantidadeOfertada E QuantidadeAtacado não podem ser zerados. Você deve excluir o produto da oferta.")
            .Adicionar(a => !ofertaComumEAtacado || input.QuantidadeAtacado != 0 || (input.PrecoAtacado == 0 && input.QuantidadeOfertada != 0),
            $"O produto [" + input.CodigoProduto + "]: possui oferta comum e atacado, por esse motivo os campos QuantidadeOfertada E QuantidadeAtacado não podem ser zerados. Você deve excluir o produto da oferta.")
            .Adicionar(a => ((input.QuantidadeAtacado != null && input.QuantidadeAtacado != 0) || (input.QuantidadeOfertada > 0 || input.PrecoOferta > 0 || produtoPromocao.QuantidadeOfertada > 0 || (produtoPromocao.Preco > 0))),
            $"Produto [" + input.CodigoProduto + "]: Não é possível informar QuantidadeAtacado 0 ou nula, pois o cadastro do produto na oferta não possui QuantidadeOfertada e/ou PrecoOferta cadastrados (ambos 0).")
            .Adicionar(a => ((input.QuantidadeOfertada != null && input.QuantidadeOfertada != 0) || (input.QuantidadeAtacado > 0 || input.PrecoOferta > 0 || produtoPromocao.QuantidadeAtacado > 0 || (produtoPromocao.Preco > 0))),
            $"Produto [" + input.CodigoProduto + "]: Não é possível informar QuantidadeOfertada 0 ou nula, pois o cadastro do produto na oferta não possui QuantidadeAtacado e/ou PrecoOferta cadastrados (ambos 0).")
            .Adicionar(a => ((input.PrecoOferta != null && input.PrecoOferta != 0) || (input.QuantidadeOfertada > 0 || input.QuantidadeAtacado > 0 || produtoPromocao.QuantidadeOfertada > 0 || (produtoPromocao.QuantidadeAtacado > 0))),
            $"Produto [" + input.CodigoProduto + "]: Não é possível informar PrecoOferta 0 ou nula, pois o cadastro do produto na oferta não possui QuantidadeOfertada e/ou QuantidadeAtacado cadastrados (ambos 0).")
            .Executar();
        }

        /// <summary>
        /// Input null with 15 stored gives 15; input 0 gives 0 even when 15 is stored, because only
        /// null falls through.
        /// </summary>
        private decimal _ObterPrecoAtacadoEfetivo(AtualizarProdutoOfertaInput input, ProdutoPromocao? produtoPromocao)
        {
            return input.PrecoAtacado ?? produtoPromocao?.PrecoAtacado ?? 0;
        }

        /// <summary>
        /// Uses the input QuantidadeAtacado when sent, else the stored one. With
        /// PercentualDescontoAtacado 0, no QuantidadeAtacado sent, stored QuantidadeAtacado 10 and
        /// no PrecoAtacado sent, the result is true; sending PrecoAtacado 0 makes it false. It is
        /// called once during validation on the stored row and again after the write step
        /// overwrites QuantidadeAtacado, and both calls see the same effective quantity.
        /// </summary>
        private bool _DeveDerivarPercentualDescontoAtacado(AtualizarProdutoOfertaInput input, ProdutoPromocao? produtoPromocao)
        {
            var quantidadeAtacadoEfetiva = input.QuantidadeAtacado ?? produtoPromocao?.QuantidadeAtacado ?? 0;

            return input.PercentualDescontoAtacado.HasValue &&
                input.PercentualDescontoAtacado.Value == 0 &&
                quantidadeAtacadoEfetiva > 0 &&
                (!input.PrecoAtacado.HasValue ||
                input.PrecoAtacado != 0);
        }

        /// <summary>
        /// Gives the percentage off the sale price: a sale price of 20 and an effective wholesale
        /// price of 15 give (20 - 15) / 20 * 100 = 25. A wholesale price of 25 gives -25, which the
        /// pipeline range rule rejects. Returns null when derivation does not apply or either price
        /// is not positive; the write step would then store 0 through GetValueOrDefault.
        /// </summary>
        private decimal? _ObterPercentualDescontoAtacadoDerivado(AtualizarProdutoOfertaInput input, ProdutoPromocao? produtoPromocao, decimal precoVendaProduto)
        {
            if (!_DeveDerivarPercentualDescontoAtacado(input, produtoPromocao))
            {
                return null;
            }

            var precoAtacadoEfetivo = _ObterPrecoAtacadoEfetivo(input, produtoPromocao);

            if (precoVendaProduto <= 0 || precoAtacadoEfetivo <= 0)
            {
                return null;
            }

            return ((precoVendaProduto - precoAtacadoEfetivo) / precoVendaProduto) * 100;
        }
        
        /// <summary>
        /// Reads OFERTA_VALOR_DIFERENCIADO_QUANTIDADE_VENDIDA_ATACADO for the given id. A null
        /// result, null text or any text other than S after trimming gives false, and the
        /// comparison is case-sensitive, so s gives false.
        /// </summary>
        private Func<(int oidFilial, EnterpriseDBContext dbContext), bool> _ObterParametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado = new MemoizeOneArgument<(int oidItem, EnterpriseDBContext dbContext), bool>((input) => 
        {
            var parametroListaOfertaPorAreaDeVendasInput = new ObterParametroInput(){NomeInterno = "OFERTA_VALOR_DIFERENCIADO_QUANTIDADE_VENDIDA_ATACADO", OidItem = input.oidItem};
            
            var parametroListaOfertaPorAreaDeVendas = new ObterParametros().Executar(parametroListaOfertaPorAreaDeVendasInput, input.dbContext, true);
            
            string? valorParametro = parametroListaOfertaPorAreaDeVendas?.Resultado?.ValorTexto?.Trim();
            
            bool ativada = valorParametro == "S";
            
            return ativada;
        }).Memoize();

        /// <summary>
        /// Loads the product with Complemento and throws when the code matches nothing, which sends
        /// validation into Executar's rollback. A VendaMinima that is null, zero or negative comes
        /// back as 0, which the pipeline treats as no minimum.
        /// </summary>
        private Func<(string codigoProduto, EnterpriseDBContext dbContext), decimal> _ObterVendaMinimaProduto = new MemoizeOneArgument<(string codigoProduto, EnterpriseDBContext dbContext), decimal>((input) => 
        {
            var produto = input.dbContext.Produtos
                .Include(x => x.Complemento)
                .Where(x => x.Codigo == input.codigoProduto)
                    .SingleOrDefault() ?? throw new Exception($"Produto {input.codigoProduto} não encontrado.");
            input.dbContext.DisposeEntity(produto);
            return produto.Complemento.VendaMinima is not null && produto.Complemento.VendaMinima > decimal.Zero ? produto.Complemento.VendaMinima.Value : decimal.Zero;
        }).Memoize();

        /// <summary>
        /// Prefers the branch stock row's VendaMinima, then the product Complemento's, then 0,
        /// taking each only when it is positive: a stock value of 0 with a product value of 6 gives
        /// 6. Throws when no stock row links this product and branch code, and SingleOrDefault also
        /// throws when more than one does.
        /// </summary>
        private Func<(string codigoProduto, string codigoFilial, EnterpriseDBContext dbContext), decimal> _ObterVendaMinimaProdutoPorFilial = new MemoizeOneArgument<(string codigoProduto, string codigoFilial, EnterpriseDBContext dbContext), decimal>((input) => 
        {
            var itemFilialEstoque = input.dbContext.ItensFiliaisEstoque
                .Include(x => x.Produto)
                    .ThenInclude(x => x.Complemento)
                .Include(x => x.Filial)
                .Where(x => x.Produto.Codigo == input.codigoProduto && x.Filial.CodigoFilial == input.codigoFilial)
                    .SingleOrDefault() ?? throw new Exception($"ItemFilialEstoque do Produto {input.codigoProduto} não encontrado para filial {input.codigoFilial}");
            input.dbContext.DisposeEntity(itemFilialEstoque);
            return itemFilialEstoque.VendaMinima is not null && itemFilialEstoque.VendaMinima > 0 ? itemFilialEstoque.VendaMinima.Value : (itemFilialEstoque.Produto.Complemento.VendaMinima is not null && itemFilialEstoque.Produto.Complemento.VendaMinima > 0 ? itemFilialEstoque.Produto.Complemento.VendaMinima.Value : decimal.Zero);
        }).Memoize();

        /// <summary>
        /// Uses the branch-level minimum only when the offer has exactly one ItensAutorizados row,
        /// taking that row's OidPessoa as the branch id; zero or several rows fall back to the
        /// product-level minimum. The ItensAutorizados query itself is not inside a memoized
        /// delegate, so it runs on every call.
        /// </summary>
        private decimal _ObterVendaMinima(int oidOferta, string codigoProduto, EnterpriseDBContext dbContext)
        {
            var itensAutorizados = dbContext.ItensAutorizados
                .Where(x => x.OidItem == oidOferta)
                    .ToList();
            
            var itemAutorizado = itensAutorizados.Count == 1 ? itensAutorizados[0] : null;

            if(itemAutorizado is not null)
            {
                var codigoFilial = _ObterCodigoFilial((itemAutorizado.OidPessoa, dbContext));

                return _ObterVendaMinimaProdutoPorFilial((codigoProduto, codigoFilial, dbContext));
            }

            return _ObterVendaMinimaProduto((codigoProduto, dbContext));
        }
        
        /// <summary>
        /// Null when no Promocoes row has this id, which fails the first pipeline rule; the write
        /// step reads the offer again through Find instead of using this value.
        /// </summary>
        private Func<(int oidOferta, EnterpriseDBContext dbContext), Promocao> _ObterOferta = new MemoizeOneArgument<(int oidOferta, EnterpriseDBContext dbContext), Promocao>((input) => 
        {
            return input.dbContext.Promocoes
                .Where(x => x.Oid == input.oidOferta)
                .SingleOrDefault();
        }).Memoize();

        /// <summary>
        /// Throws when the branch row is missing or its CodigoFilial is null, so a bad OidPessoa on
        /// the authorized item surfaces as an exception instead of a validation message.
        /// </summary>
        private Func<(int oidFilial, EnterpriseDBContext dbContext), string> _ObterCodigoFilial = new MemoizeOneArgument<(int oidFilial, EnterpriseDBContext dbContext), string>((input) => 
        {
            var codigoFilial = input.dbContext.Filiais.Where(x => x.Oid == input.oidFilial).SingleOrDefault()?.CodigoFilial;
            
            if (codigoFilial == null)
            {
                throw new Exception($"Filial {input.oidFilial} não encontrada.");
            }

            return codigoFilial;
        }).Memoize();

        /// <summary>
        /// Returns the whole ResultadoOperacao for LISTA_OFERTA_POR_AREA_DE_VENDAS instead of a
        /// bool; the pipeline reads Resultado.Valor through null-conditionals, so a null Resultado
        /// passes that rule.
        /// </summary>
        private Func<(int oidOferta, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametroListaOfertaPorAreaDeVendas = new MemoizeOneArgument<(int oidOferta, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>((input) => 
        {
            var parametroListaOfertaPorAreaDeVendasInput = new ObterParametroInput(){NomeInterno = "LISTA_OFERTA_POR_AREA_DE_VENDAS", OidItem = input.oidOferta};
            
            return new ObterParametros().Executar(parametroListaOfertaPorAreaDeVendasInput, input.dbContext, true);
        }).Memoize();

        /// <summary>
        /// Walks every public property of ProdutoPromocao by reflection and keeps the name, old
        /// value and new value of each one that differs. Dates are compared as dd/MM/yyyy text, so
        /// a change in time of day alone is not recorded. Decimals are compared as text rounded to
        /// five places, so 1.000001 and 1.000002 both read 1.00000 and count as equal. A null on
        /// one side compares as null against the other side's text and is recorded.
        /// </summary>
        private Dictionary<string, Tuple<object, object>> ObterAlteracoes(ProdutoPromocao antes, ProdutoPromocao depois)
        {
            var alteracoes = new Dictionary<string, Tuple<object, object>>();

            foreach (var propriedade in typeof(ProdutoPromocao).GetProperties())
            {
                var valorAntes = propriedade.GetValue(antes);
                var valorDepois = propriedade.GetValue(depois);

                if(valorAntes is DateTime || valorDepois is DateTime)
                {
                    valorAntes = (valorAntes as DateTime?)?.ToString("dd/MM/yyyy");
                    valorDepois = (valorDepois as DateTime?)?.ToString("dd/MM/yyyy");
                }

                if (valorAntes is decimal || valorDepois is decimal)
                {
                    valorAntes = (valorAntes as Decimal?)?.ToString("0.00000");
                    valorDepois = (valorDepois as Decimal?)?.ToString("0.00000");
                }
                
                // Verifica se os valores são diferentes, tratando nulos adequadamente
                if (!Equals(valorAntes, valorDepois))
                {
                    // Keyed by property name; the tuple holds the normalised old and new values.
                    alteracoes[propriedade.Name] = new Tuple<object, object>(valorAntes, valorDepois);
                }
            }

            return alteracoes;
        }
        
        /// <summary>
        /// Takes the offer's ChavesUnicas key, applies the input to the tracked ProdutosPromocao
        /// row and saves it. It then compares the row with a snapshot taken before the changes and
        /// writes that comparison through GravarLogOperacao. The returned status and error are
        /// those of the log write, and the finally block removes the key on both success and
        /// exception.
        /// </summary>
        public ResultadoOperacao<AtualizarProdutoOfertaOutput> _ContinuarAposValidacoes(AtualizarProdutoOfertaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext) 
        {
            // An int; it is promoted to decimal in the price formulas below, so 100 - 25 and the
            // division by 100 are done in decimal.
            var cemPorCento = 100; // 100 (percentual)

            var chaveUnicaBusca = dbContext.ChavesUnicas
                .SingleOrDefault(i => i.Descricao == $"##OFERTA##{input.OidOferta}");
            
            try
            {
                // Inserts the ##OFERTA## plus offer id key, with a callback that returns the
                // current value unchanged whatever the attempt count. It sits inside the try, so
                // the finally below removes the key even when a later step throws.
                new GerarChaveUnica().Executar(input.OidOferta, 
                    "##OFERTA##", dbContext, 
                    (valorAtual, numeroTentativas) => valorAtual);

                // Find can return the entity this context already tracks without a new query; the
                // offer's name, dates and times go into the log header.
                var promocao = dbContext.Promocoes.Find(input.OidOferta);

                // Being AsNoTracking and read from the database, this copy is untouched by the
                // assignments below, which lets ObterAlteracoes see the old values; it has to be
                // read before SaveChanges.
                var produtoPromocaoAntes = dbContext.ProdutosPromocao.AsNoTracking()
                    .SingleOrDefault(p => p.OidPromocao == input.OidOferta && p.CodigoExterno1 == input.CodigoProduto);

                /////////////////// PROMOCAO PRODUTO
                var produtoPromocao = dbContext.ProdutosPromocao.SingleOrDefault(p => p.OidPromocao == input.OidOferta && p.CodigoExterno1 == input.CodigoProduto);
                // This product's PrecoVenda is the base for every conversion below between
                // percentage and price.
                var produtoCadastro = dbContext.Produtos.SingleOrDefault(p => p.Codigo == input.CodigoProduto);
                
                // A sent PrecoOferta wins; otherwise a sent PercentualDesconto is turned into a
                // price, so a sale price of 20 with 25 percent gives 20 * (100 - 25) / 100 = 15.
                // With neither sent, the stored Preco is kept.
                produtoPromocao.Preco = input.PrecoOferta ?? (input.PercentualDesconto is decimal _percentual ?
                    (produtoCadastro.PrecoVenda * ((cemPorCento - _percentual) / cemPorCento)) :
                    (input.PrecoOferta ?? produtoPromocao.Preco));
                
                // Replaced only when QuantidadeOfertada is sent; 0 counts as a sent value and is
                // written.
                produtoPromocao.QuantidadeOfertada = input.QuantidadeOfertada is decimal _quantidade ? input.QuantidadeOfertada : produtoPromocao.QuantidadeOfertada;

                produtoPromocao.PermiteDesconto = ((input.PermiteDesconto != null && input.PermiteDesconto.HasValue) ? input.PermiteDesconto.Value : produtoPromocao.PermiteDesconto);
                
                // Mirrors Preco: a sent percentage is stored as is. A sent PrecoOferta becomes
                // (PrecoVenda - PrecoOferta) / PrecoVenda * 100 when both are positive, so 15
                // against 20 gives 25, and 0 otherwise, which is how PrecoOferta 0 clears the
                // percentage. With neither sent the stored value stays, and a null result becomes
                // 0.
                produtoPromocao.PercentualDesconto = ((input.PercentualDesconto ?? (input.PrecoOferta is decimal _preco ?
                    (_preco > 0 && produtoCadastro.PrecoVenda > 0 ? ((produtoCadastro.PrecoVenda - input.PrecoOferta) / produtoCadastro.PrecoVenda) * 100 : 0) :
                    produtoPromocao.PercentualDesconto)) ?? 0);
                
                // Assigned before the derivation calls, so they read the quantity this request
                // leaves on the row.
                produtoPromocao.QuantidadeAtacado = input.QuantidadeAtacado ?? produtoPromocao.QuantidadeAtacado;

                // PrecoAtacado on the row is still the stored one here, so when no PrecoAtacado is
                // sent the derived percentage comes from the stored wholesale price.
                var deveDerivarPercentualDescontoAtacado = _DeveDerivarPercentualDescontoAtacado(input, produtoPromocao);
                var percentualDescontoAtacadoDerivado = _ObterPercentualDescontoAtacadoDerivado(input, produtoPromocao, produtoCadastro.PrecoVenda);

                // A sent PrecoAtacado wins, including 0; otherwise a positive
                // PercentualDescontoAtacado becomes a price, so a sale price of 20 with 10 percent
                // gives 18. A percentage of 0, as used for derivation, leaves the stored price in
                // place.
                produtoPromocao.PrecoAtacado = input.PrecoAtacado ?? ((input.PercentualDescontoAtacado ?? 0) is decimal _percentualAtacado && _percentualAtacado > 0 ?
                    (produtoCadastro.PrecoVenda * ((cemPorCento - _percentualAtacado) / cemPorCento)) :
                    (input.PrecoAtacado ?? produtoPromocao.PrecoAtacado));

                // When a percentage is sent, the derived value replaces it in the derivation case
                // (sent 0, stored price 15, sale price 20 gives 25); otherwise the sent value is
                // stored. With only PrecoAtacado sent, the percentage uses the same
                // price-to-percentage formula as the regular offer, giving 0 when either price is
                // not positive. With neither sent, the stored value stays.
                produtoPromocao.PercDescAtacado = input.PercentualDescontoAtacado.HasValue ?
                    (deveDerivarPercentualDescontoAtacado ? percentualDescontoAtacadoDerivado.GetValueOrDefault() : input.PercentualDescontoAtacado.Value) :
                    (input.PrecoAtacado is decimal _p ?
                    (input.PrecoAtacado.Value > 0 && produtoCadastro.PrecoVenda > 0 ? ((produtoCadastro.PrecoVenda - input.PrecoAtacado.Value) / produtoCadastro.PrecoVenda) * 100 : 0) :
                    produtoPromocao.PercDescAtacado);

                // The row is already tracked, so Update marks all its properties modified;
                // SaveChanges writes it inside the transaction opened in Executar, which still
                // decides whether to commit or roll back.
                dbContext.Update(produtoPromocao);

                dbContext.SaveChanges();

                // Compares the pre-change snapshot with the saved row; an empty dictionary still
                // leads to one log entry with empty change text.
                var alteracoes = ObterAlteracoes(produtoPromocaoAntes, produtoPromocao);

                var alteracoesString = string.Empty;

                // Each entry becomes Name: old para new followed by a comma and a space, so the
                // text ends with a trailing separator.
                foreach (var alteracao in alteracoes)
                {
                    var propriedade = alteracao.Key;
                    var valorAntes = alteracao.Value.Item1;
                    var valorDepois = alteracao.Value.Item2;

                    if(valorAntes is DateTime || valorDepois is DateTime)
                    {
                        valorAntes = (valorAntes as DateTime?)?.ToString("dd/MM/yyyy");
                        valorDepois = (valorDepois as DateTime?)?.ToString("dd/MM/yyyy");
                    }

                    if(valorAntes is decimal || valorDepois is decimal)
                    {
                        valorAntes = (valorAntes as Decimal?)?.ToString("0.00000");
                        valorDepois = (valorDepois as Decimal?)?.ToString("0.00000");
                    }

                    alteracoesString += $"{propriedade}: {valorAntes} para {valorDepois}, ";
                }

                // The offer name is cut to its first 100 characters for the log header.
                var promocaoNome = promocao.Nome.Length > 100 ? promocao.Nome.Substring(0,100) : promocao.Nome;


                // After the log writes below, this holds only the result of the last one.
                var retorno = new ResultadoOperacao<bool>();

                // Change text longer than 254 characters is written as consecutive pieces of up to
                // 254 characters, each as its own log entry with the same header; 600 characters
                // become pieces of 254, 254 and 92. A piece boundary can fall inside one
                // property's entry.
                if (alteracoesString?.Length > 254)
                {
                    var partes = new List<string>();
                    for (int i = 0; i < alteracoesString.Length; i += 254)
                    {
                        var tamanhoAtual = Math.Min(254, alteracoesString.Length - i);
                        partes.Add(alteracoesString.Substring(i, tamanhoAtual));
                    }

                    foreach (var parte in partes)
                    {
                        // The Opcao text separates its path segments with U+200B zero-width
                        // spaces; Filial is the user's branch code, or null when that branch is
                        // not found.
                        retorno = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                        {
                            Tipo = Operacao.ATUALIZACAO,
                            Historico = $"Alteração [{promocaoNome}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{ObterVersao._()}",
                            HistoricoAlteracao = parte ?? "",
                            Filial = dbContext.Filiais.Find(input.OidFilialUsuario)?.CodigoFilial,
                            UsuarioOid = input.OidUsuario,
                            Opcao=$"API Enterprise - PATCH \u200B/api\u200B/ofertas\u200B/{input.OidOferta}\u200B/produtos\u200B/{input.CodigoProduto}",
                            Arquivo="PROMOCAO",
                            CodigoProduto=input.CodigoProduto
                        }, dbContext, transactionContext);
                    }
                }
                else
                {
                    // Writes the same entry as the split branch, carrying the whole change text,
                    // or empty text when nothing changed.
                    retorno = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                    {
                        Tipo = Operacao.ATUALIZACAO,
                        Historico = $"Alteração [{promocaoNome}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{ObterVersao._()}",
                        HistoricoAlteracao = alteracoesString ?? "",
                        Filial = dbContext.Filiais.Find(input.OidFilialUsuario)?.CodigoFilial,
                        UsuarioOid = input.OidUsuario,
                        Opcao=$"API Enterprise - PATCH \u200B/api\u200B/ofertas\u200B/{input.OidOferta}\u200B/produtos\u200B/{input.CodigoProduto}",
                        Arquivo="PROMOCAO",
                        CodigoProduto=input.CodigoProduto
                    }, dbContext, transactionContext);
                }

                // Status and Erro come from the log write, and the updated offer and row are
                // returned only when that write reports SUCESSO; Executar rolls back on ERRO.
                var result = new ResultadoOperacao<AtualizarProdutoOfertaOutput>();

                result.Resultado = retorno.Status != StatusOperacao.SUCESSO ? null : new AtualizarProdutoOfertaOutput{
                    Promocao = promocao,
                    ProdutosPromocao = produtoPromocao,                    
                };

                result.Erro = retorno.Erro;

                result.Status = retorno.Status;

                return result;
            }
            catch (System.Exception)
            {
                // Rethrown unchanged, so Executar can roll back and build the error result; the
                // finally block runs first.
                throw;
            }
            finally
            {
                // The key is removed through a second context from ObterNovo(false) rather than
                // through dbContext, whose transaction is still open here and is committed or
                // rolled back later in Executar.
                using (EnterpriseDBContext contextLiberaChave = dbContext.ObterNovo(false))
                {
                    // Re-reads the key in the new context, because the earlier lookup result
                    // belongs to dbContext; nothing is removed when the row is already gone.
                    chaveUnicaBusca = (from i in contextLiberaChave.ChavesUnicas
                        where (i.Descricao == $"##OFERTA##{input.OidOferta}")
                        select i).SingleOrDefault();
                        
                    if(chaveUnicaBusca != null)
                    {
                        contextLiberaChave.Remove(chaveUnicaBusca);
                        contextLiberaChave.SaveChanges();
                    }
                }
            }
        }
    }
}
