/*
 * Registers a discount coupon. Executar opens a transaction on the given context and runs
 * _ExecutarValidacoes over the input. Only when every rule passes does it call _SalvarNoBanco,
 * which inserts the coupon, then its filial rows, then its produto rows, and then an operation log
 * entry. A validation failure comes back as an E000A error that carries the pipeline's message.
 * Any exception rolls the transaction back and is turned into a result by
 * ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.CupomDesconto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CupomDesconto
{
    public class CadastrarCupomDesconto
    {
        /// <summary>
        /// On invalid input the result has Status ERRO and Resultado null; otherwise the status,
        /// error and result all follow the log write inside _SalvarNoBanco.
        /// </summary>
        public ResultadoOperacao<Contratos.CupomDescontoOutput> Executar(CupomDescontoInput dados, int oidUsuario,
            EnterpriseDBContext dBContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null input is replaced by an empty one, so the required-field rules report
                // what is missing instead of the rules reading fields of a null object.
                dados = dados ?? new CupomDescontoInput();

                // The transaction starts before validation, so the uniqueness and overlap queries
                // and the later inserts all run inside the same transaction.
                transactionContext.BeginTransaction(dBContext);

                var validacao = _ExecutarValidacoes(dados, dBContext);
                var retorno = validacao.DadosValidos ? _SalvarNoBanco(dados, oidUsuario, dBContext, transactionContext) :
                    new ResultadoOperacao<Contratos.CupomDescontoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", validacao.Mensagem },
                            })
                        }
                    };

                // Commit runs on both paths; on the validation-failure path nothing was added to
                // the context.
                transactionContext.Commit();

                return retorno;
            }
            catch (Exception e)
            {
                // Exceptions from validation, saving or logging all land here; the rollback
                // discards the coupon, filial and produto rows already written by the earlier
                // SaveChanges calls.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<Contratos.CupomDescontoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Returns the pipeline's result, whose DadosValidos and Mensagem drive the branch in
        /// Executar; the rules that read ValidadeInicial!.Value, ValidadeFinal!.Value and
        /// ValorDesconto are registered after the rules that require those fields to be present.
        /// </summary>
        public ResultadoValidacao<CupomDescontoInput> _ExecutarValidacoes(CupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            // Discount rules by TipoDesconto: Percentual (1) needs ValorDesconto strictly between
            // 0 and 100, so 100 is rejected. Valor (2) is checked only when ValorMinimoVenda > 0,
            // and then ValorDesconto must be above 0 and below it: a minimum of 50 rejects 60 and
            // accepts 49.99, while a minimum of 0 skips the rule. Frete grátis (3) does not
            // require ValorDesconto. The duplicate-description rule compares each stored
            // description, trimmed, with the input as given.
            var pipeline = new PipelineValidacoes<CupomDescontoInput>(dados)
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Descricao), "Campo 'Descricao' é obrigatório.")
                .Adicionar(_ => dbContext.CuponsDesconto.Where(x => x.Descricao.Trim() == dados.Descricao).SingleOrDefault() == null,
                    _ => $"Já existe cupom cadastrado para a descrição informada [{dados.Descricao}].")
                .Adicionar(_ => dados.TipoDesconto.HasValue, "Campo 'TipoDesconto' é obrigatório.")
                .Adicionar(_ => dados.TipoDesconto > 0 && dados.TipoDesconto < 4, "Tipo desconto deve ser 1, 2 ou 3. Onde 1 significa 'Percentual', 2 'Valor' e 3 'Frete grátis'.")
                .Adicionar(_ => dados.ValidadeInicial.HasValue, "Campo 'ValidadeInicial' é obrigatório.")
                .Adicionar(_ => dados.ValidadeInicial!.Value >= DateTime.Today, _ => $"Campo 'ValidadeInicial' [{dados.ValidadeInicial!.Value}] inválido.")
                .Adicionar(_ => dados.ValidadeFinal.HasValue, "Campo 'ValidadeFinal' é obrigatório.")
                .Adicionar(_ => dados.ValidadeFinal!.Value >= DateTime.Today, _ => $"Campo 'ValidadeFinal' [{dados.ValidadeFinal!.Value}] inválido.")
                .Adicionar(_ => dados.ValidadeFinal!.Value >= dados.ValidadeInicial!.Value,
                    _ => $"Campo 'ValidadeFinal' [{dados.ValidadeFinal!.Value}] deve ser maior ou igual a 'ValidadeInicial' [{dados.ValidadeInicial!.Value}].")
                .Adicionar(_ => (dados.TipoDesconto ?? 0) == 3 ? true : dados.ValorDesconto.HasValue, "Campo 'ValorDesconto' é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.ClienteMais), "Campo 'ClienteMais' é obrigatório.")
                .Adicionar(_ => dados.ClienteMais == "S" || dados.ClienteMais == "N" || dados.ClienteMais == "A", "ClienteMais deve ser S, N ou A. Sendo S para 'Sim', N para 'Não' e A para 'Ambos'.")
                .Adicionar(_ => dados.ValorMinimoVenda.HasValue && dados.ValorMinimoVenda! >= 0, "Campo 'ValorMinimoVenda' é obrigatório (maior ou igual a 0).")
                .Adicionar(_ => (dados.TipoDesconto ?? 0) != 1 || (dados.ValorDesconto! is not null &&
                    dados.ValorDesconto! > 0 && dados.ValorDesconto! < 100), "Campo 'ValorDesconto' para descontos do tipo Percentual (1), deve se maior que 0 e menor que 100.")
                .Adicionar(_ => (dados.TipoDesconto ?? 0) != 2 || !(dados.ValorMinimoVenda > 0) ||
                                                           (dados.ValorDesconto is not null &&
                                                            dados.ValorDesconto! > 0 &&
                                                            dados.ValorDesconto! < dados.ValorMinimoVenda!), _ => $"Campo 'ValorDesconto' para descontos do tipo Valor (2), deve se maior que 0 e menor que a venda mínima [{dados.ValorMinimoVenda}].")
                .Adicionar(_ => dados.MaximoUtilizacao.HasValue && dados.MaximoUtilizacao > 0, "Campo 'MaximoUtilizacao' é obrigatório (maior que 0).")
                .Adicionar(_ => dados.Filiais?.Count > 0, "É necessário informar pelo menos uma (1) filial aplicável ao cupom.")
                .Adicionar(_ => dados.Produtos?.Count > 0, "É necessário informar pelo menos um (1) produto aplicável ao cupom.");

            // After the fixed rules, one existence rule is appended per informed filial code, and
            // each rule runs its own query.
            dados.Filiais?.ForEach(codigoFilial =>
            {
                pipeline
                    .Adicionar(_ => dbContext.Filiais.Where(x => x.CodigoFilial == codigoFilial).SingleOrDefault() != null,
                        _ => $"Filial não encontrada para o código [{codigoFilial}].");
            });

            // Each product code gets two rules: the product must exist, and it must not already
            // belong to a conflicting coupon as defined by _ValidarProdutoNaoVinculadoCupom.
            dados.Produtos?.ForEach(codigoProduto =>
            {
                pipeline
                    .Adicionar(_ => dbContext.Produtos.Where(x => x.Codigo == codigoProduto).SingleOrDefault() != null,
                        _ => $"Produto não encontrado para o código [{codigoProduto}].")
                    .Adicionar(_ => _ValidarProdutoNaoVinculadoCupom(codigoProduto, dados, dbContext),
                        _ => $"O produto [{codigoProduto}] já foi cadastrado em outro Cupom de Desconto, para mesma validade, Cliente Mais e filial.");
            });

            return pipeline.Executar();
        }

        /// <summary>
        /// Returns true when no stored coupon conflicts with the new one for this product. A
        /// conflict needs all four conditions at once. First, the validity intervals overlap,
        /// meaning stored start &lt;= new end and stored end &gt;= new start; for example, days
        /// 1–10 and 10–20 overlap on day 10. Second, the stored ClienteMais, trimmed, equals the
        /// new value or is "A". Third, the two coupons share at least one filial. Fourth, the
        /// product appears in the stored coupon's product list.
        /// </summary>
        public bool _ValidarProdutoNaoVinculadoCupom(string codigoProduto, CupomDescontoInput dados,
            EnterpriseDBContext dbContext)
        {
            var cupomProduto = dbContext.CuponsDesconto
                .Include(x => x.FilaisCupom)
                .Include(x => x.ProdutosCupom)
                .Where(x => x.ValidadeInicial <= dados.ValidadeFinal!.Value &&
                            x.ValidadeFinal >= dados.ValidadeInicial!.Value &&
                            (x.ClienteMais.Trim() == dados.ClienteMais || x.ClienteMais.Trim() == "A") &&
                            x.FilaisCupom.Where(f1 => dados.Filiais.Any(f2 => f1.CodigoFilial == f2)).FirstOrDefault() != null &&
                            x.ProdutosCupom.Where(p1 => p1.CodigoProduto == codigoProduto).FirstOrDefault() != null
                )
                .FirstOrDefault();

            return cupomProduto == null;
        }

        /// <summary>
        /// Adds one CupomDescontoFilial row per code, linked by cupomId, and writes them all with a
        /// single SaveChanges; the coupon must already be saved so that cupomId is its stored key.
        /// </summary>
        public void SalvarFiliais(int cupomId, List<string> filiais, EnterpriseDBContext dbContext)
        {
            filiais.ForEach(codigoFilial =>
            {
                var filial = new CupomDescontoFilial()
                {
                    IdCupomDesconto = cupomId,
                    CodigoFilial = codigoFilial
                };

                dbContext.Add(filial);
            });

            dbContext.SaveChanges();
        }

        /// <summary>
        /// Follows the same pattern as SalvarFiliais: one CupomDescontoProduto row per code, linked
        /// by cupomId, all written by one SaveChanges.
        /// </summary>
        public void SalvarProdutos(int cupomId, List<string> produtos, EnterpriseDBContext dbContext)
        {
            produtos.ForEach(codigoProduto =>
            {
                var produto = new CupomDescontoProduto()
                {
                    IdCupomDesconto = cupomId,
                    CodigoProduto = codigoProduto
                };

                dbContext.Add(produto);
            });

            dbContext.SaveChanges();
        }

        public ResultadoOperacao<Contratos.CupomDescontoOutput> _SalvarNoBanco(CupomDescontoInput dados, int oidUsuario,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // AtualizadoEm takes its timestamp from the database through ObterDataHoraBD rather
            // than from the local clock.
            var dhAtual = new ObterDataHoraBD().Executar(dbContext);

            // The ! and .Value reads rely on validation having required these fields.
            // ValorDesconto falls back to 0 for Frete grátis, where it is optional, and the three
            // flags default to false when omitted.
            var cupom = new Models.CupomDesconto()
            {
                Descricao = dados.Descricao,
                TipoDesconto = dados.TipoDesconto!.Value,
                ValidadeInicial = dados.ValidadeInicial!.Value,
                ValidadeFinal = dados.ValidadeFinal!.Value,
                MaximoUtilizacao = dados.MaximoUtilizacao!.Value,
                ValorMinimoVenda = dados.ValorMinimoVenda ?? 0m,
                ClienteMais = dados.ClienteMais!,
                ValorDesconto = dados.ValorDesconto ?? 0m,
                Acumulativo = dados.Acumulativo ?? false,
                Inativo = dados.Inativo ?? false,
                AplicavelSobreProdutoEmOferta = dados.AplicavelSobreProdutoEmOferta ?? false,
                OidUsuario = oidUsuario,
                AtualizadoEm = dhAtual
            };

            dbContext.Add(cupom);
            // Saving the coupon here, before the child rows, gives cupom.Id the value that
            // SalvarFiliais and SalvarProdutos use to link their rows.
            dbContext.SaveChanges();

            SalvarFiliais(cupom.Id, dados.Filiais!, dbContext);
            SalvarProdutos(cupom.Id, dados.Produtos!, dbContext);

            // The log write receives the same context and transaction context as the inserts.
            var resultadoLog = new GravarLogOperacao()
                .Executar(_GerarDadosLog(cupom, oidUsuario), dbContext, transactionContext);

            // Status and Erro are copied from the log result; Resultado carries the saved coupon
            // only when logging succeeded.
            return new ResultadoOperacao<Contratos.CupomDescontoOutput>()
            {
                Resultado = resultadoLog.Status != StatusOperacao.SUCESSO ? null :
                    new Contratos.CupomDescontoOutput() { Cupom = cupom },
                Erro = resultadoLog.Erro,
                Status = resultadoLog.Status
            };
        }

        /// <summary>
        /// Builds the log record for the insert; it embeds cupom.Id, so it is built only after the
        /// coupon has been saved.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(Models.CupomDesconto cupom, int oidUsuario)
        {
            return new GravarLogOperacaoInput()
            {
                Tipo = Operacao.INCLUSAO,
                Historico = $"Inclusão Cupom de Desconto - Código: [{cupom.Id}]",
                Filial = string.Empty,
                Opcao = "Central de Cadastros - Cupom de desconto",
                Arquivo = "Cupom Desc.",
                UsuarioOid = oidUsuario
            };
        }
    }
}
