/*
 * Converts an existing single-SKU e-commerce product into one marked as having variations, inside
 * one transaction opened by Executar. Executar runs _ExecutarValidacoes and, only when they pass,
 * _ContinuarAposValidacoes. That method calls _ConverterEmVariacao to update the product, delete
 * its former SKU, clear Ideris warehouse stock where applicable and reload the product with its
 * related data. Three Func fields, shared by the validations and the conversion, look up the
 * platform, the product and the platform's origin oid from a (value, context) tuple. The
 * transaction is committed after both success and validation failure, and is rolled back only when
 * an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class ConverterEmProdutoECommerceComVariacao
    {
        /// <summary>
        /// Validation failures do not throw; they become an ERRO result with code E000A, whose text
        /// is built by putting the validation message into the %mensagem placeholder. Any exception
        /// from the validations, the updates or the reload is caught, the transaction is rolled
        /// back, and the exception is turned into a result instead of propagating.
        /// </summary>
        public ResultadoOperacao<ConverterEmProdutoECommerceComVariacaoOutput> Executar(int idProdutoECommerce, ConverterEmProdutoECommerceComVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(idProdutoECommerce, dados, dbContext);

                var resultadoOperacao = resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(idProdutoECommerce, dados, dbContext, transactionContext)
                    : new ResultadoOperacao<ConverterEmProdutoECommerceComVariacaoOutput>()
                        { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } }) } };

                // Commit also runs on the validation-failure branch, where only reads have
                // happened.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<ConverterEmProdutoECommerceComVariacaoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// The checks are chained so that each existence test for the platform, the product and the
        /// SKU comes before the checks that read properties of the same lookup. The platform checks
        /// compare the origin oid from _ObterOrigemPlataforma, not the raw OidPlataforma, against
        /// the Tray constants.
        /// </summary>
        public ResultadoValidacao<ConverterEmProdutoECommerceComVariacaoInput> _ExecutarValidacoes(int idProdutoECommerce, ConverterEmProdutoECommerceComVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            // A variation characteristic is required when the origin is TrayCorp or TrayVarejo.
            // For other origins it is optional, but when given (a value above zero) it must match
            // a CaracteristicaECommerce with that id and a PlataformaECommerceOid equal to
            // OidPlataforma. The product must not already have variations, and its SKU must exist
            // and have ProdutoSemVariacao set.
            return new PipelineValidacoes<ConverterEmProdutoECommerceComVariacaoInput>(dados)
                .Adicionar(_ => dados.OidPlataforma > 7,
                    _ => "É obrigatório informar o OidPlataforma na inclusão da variação.", null)
                .Adicionar(_ => _ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) != Oid.PlataformaECommerce.TRAY_VAREJO,
                    _ => $"Esse recurso não está implementado para a plataforma TrayVarejo, Oid ({Oid.PlataformaECommerce.TRAY_VAREJO}).", null)
                .Adicionar(_ => _ObterPlataformaECommerce((dados.OidPlataforma, dbContext)) != null,
                    $"Plataforma ECommerce não encontrada para o OidPlataforma ({dados.OidPlataforma}) informado.", null)
                .Adicionar(_ => !_ObterPlataformaECommerce((dados.OidPlataforma, dbContext)).Desativado.Value,
                    $"A Plataforma ECommerce de Oid ({dados.OidPlataforma}) está desativada.", null)
                .Adicionar(_ => _ObterPlataformaECommerce((dados.OidPlataforma, dbContext)).IntegraProdutos.Value,
                    $"A Plataforma ECommerce de Oid ({dados.OidPlataforma}) não integra produtos.", null)
                .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)) != null,
                    _ => $"ProdutoECommerce de ID ({idProdutoECommerce}) não encontrado.", null)
                .Adicionar(_ => !_ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).PossuiVariacao,
                    _ => $"ProdutoECommerce de ID ({idProdutoECommerce}) já possui variação.", null)
                .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).SkuProdutoECommerce != null,
                    _ => $"ProdutoECommerce de ID ({idProdutoECommerce}) não possui registro de SkuProdutoECommerce.", null)
                .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).SkuProdutoECommerce.ProdutoSemVariacao,
                    _ => $"O SkuProdutoECommerce de ID ({_ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).SkuProdutoECommerce.Id}) do ProdutoECommerce de ID ({idProdutoECommerce}) já está marcado como sendo uma VARIAÇÃO.", null)
                .Adicionar(_ => _ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) != Oid.PlataformaECommerce.TRAY_CORP && _ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) != Oid.PlataformaECommerce.TRAY_VAREJO
                           || dados.IdCaracteristicaVariacao1.GetValueOrDefault() > 0,
                    _ => "É obrigatório informar 'IdCaracteristicaVariacao1' para a plataforma 39215 - TrayCorp.", null)
                .Adicionar(_ => dados.IdCaracteristicaVariacao1.GetValueOrDefault() <= 0
                           || dbContext.CaracteristicasECommerce.Where(x => x.Id == dados.IdCaracteristicaVariacao1.Value && x.PlataformaECommerceOid == dados.OidPlataforma).SingleOrDefault() != null,
                    _ => $"Caractertistica ECommerce não encontrada para o 'IdCaracteristicaVariacao1' ({dados.IdCaracteristicaVariacao1}).", null)
                .Executar();
        }

        /// <summary>
        /// The SKUs are queried after _ConverterEmVariacao has deleted the former SKU, so the
        /// output lists only the rows still linked to the product by ProdutoECommerceId.
        /// </summary>
        public ResultadoOperacao<ConverterEmProdutoECommerceComVariacaoOutput> _ContinuarAposValidacoes(int idProdutoECommerce, ConverterEmProdutoECommerceComVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var produtoECommerce = _ConverterEmVariacao(idProdutoECommerce, dados, dbContext);

            var skusProdutosECommerce = dbContext.SkusProdutosECommerce.Where(x => x.ProdutoECommerceId == produtoECommerce.Id).ToList();

            return new ResultadoOperacao<ConverterEmProdutoECommerceComVariacaoOutput>() { Resultado = new ConverterEmProdutoECommerceComVariacaoOutput() { ProdutoECommerce = new ConversorProdutoECommerceOutput().Converter(produtoECommerce, skusProdutosECommerce) }, Erro = null, Status = StatusOperacao.SUCESSO };
        }

        private Models.ProdutoECommerce _ConverterEmVariacao(int idProdutoECommerce, ConverterEmProdutoECommerceComVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            // Database time, not local machine time, stamps DataAtualizacaoCadastro.
            var dataAtual = new ObterDataHoraBD().Executar(dbContext);

            var produtoECommerce = _ObterProdutoECommercePorId((idProdutoECommerce, dbContext));

            // The old SKU id is captured here because the product's reference to it is reset to 0
            // below, and the id is needed afterwards to find the row to delete.
            var skuProdutoECommerceIdAntigo = produtoECommerce.SkuProdutoECommerceId;

            produtoECommerce.PossuiVariacao = true;
            // For a TrayCorp origin the product's Referencia and Codigo are cleared to an empty
            // string and 0; other origins keep their values.
            produtoECommerce.Referencia = _ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) == Oid.PlataformaECommerce.TRAY_CORP ? string.Empty : produtoECommerce.Referencia;
            produtoECommerce.Codigo = _ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) == Oid.PlataformaECommerce.TRAY_CORP ? 0 : produtoECommerce.Codigo;
            produtoECommerce.IdCaracteristicaVariacaoUm = dados.IdCaracteristicaVariacao1.GetValueOrDefault();
            // The product is saved pointing at SKU id 0 before the old SKU is removed, so it no
            // longer refers to the row being deleted.
            produtoECommerce.SkuProdutoECommerceId = 0;
            produtoECommerce.DataAtualizacaoCadastro = dataAtual;
            dbContext.Update(produtoECommerce);
            dbContext.SaveChanges();

            var skuProdutoECommerce = dbContext.SkusProdutosECommerce.Where(x => x.Id == skuProdutoECommerceIdAntigo).SingleOrDefault();
            // The old SKU's CodigoProduto is read before removal because the Ideris stock cleanup
            // matches on it.
            var codigoProdutoAntigo = skuProdutoECommerce.CodigoProduto;
            dbContext.Remove(skuProdutoECommerce);
            dbContext.SaveChanges();

            if (_ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) == Oid.PlataformaECommerce.IDERIS)
            {
                _RemoverEstoqueArmazemECommerceProdutoIderis(idProdutoECommerce, codigoProdutoAntigo, dados.OidPlataforma, dbContext);
            }

            // The product is reloaded with its navigation properties for the output converter.
            // CaracteristicaVariacaoUm is included only when IdCaracteristicaVariacao1 is above
            // zero; a value of 0 or null skips that Include.
            IQueryable<Models.ProdutoECommerce> consulta = dbContext.ProdutosECommerce.Select(x => x);

            consulta = dados.IdCaracteristicaVariacao1.GetValueOrDefault() <= 0
                ? consulta
                : consulta.Include(x => x.CaracteristicaVariacaoUm);

            consulta = consulta
                .Include(x => x.MarcaECommerce)
                .Include(x => x.SkuProdutoECommerce)
                .Include(x => x.CategoriasProdutoECommerce)
                    .ThenInclude(x => x.CategoriaECommerce)
                .Include(x => x.SubCategoriaECommerce)
                .Include(x => x.DepartamentoECommerce)
                .Include(x => x.PlataformaECommerce);

            return consulta
                .Where(x => x.Id == idProdutoECommerce)
                .SingleOrDefault();
        }

        /// <summary>
        /// Deletes every stock row whose CodigoProduto equals the former SKU's product code,
        /// limited to warehouses of the same platform oid, and then saves.
        /// </summary>
        private void _RemoverEstoqueArmazemECommerceProdutoIderis(int idProdutoECommerce, string codigoProduto, int oidPlataforma, EnterpriseDBContext dbContext)
        {
            var estoquesArmazemEcommerce = dbContext.EstoquesArmazensECommerce.Include(x => x.ArmazemECommerce).Where(x => x.CodigoProduto == codigoProduto && x.ArmazemECommerce.OidPlataforma == oidPlataforma).ToList();
            estoquesArmazemEcommerce?.ForEach(x => dbContext.Remove(x));
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Looks up a platform by Oid in the given context and returns null when no row matches.
        /// </summary>
        private Func<(int, EnterpriseDBContext), PlataformaECommerce> _ObterPlataformaECommerce = new MemoizeOneArgument<(int, EnterpriseDBContext), PlataformaECommerce>(input => input.Item2.PlataformasECommerce.Where(x => x.Oid == input.Item1).SingleOrDefault()).Memoize();

        /// <summary>
        /// Looks up a product by Id with its SKU and platform loaded, so the validations can read
        /// SkuProdutoECommerce without another query.
        /// </summary>
        private Func<(int, EnterpriseDBContext), Models.ProdutoECommerce> _ObterProdutoECommercePorId = new MemoizeOneArgument<(int, EnterpriseDBContext), Models.ProdutoECommerce>(input => input.Item2.ProdutosECommerce
            .Include(x => x.SkuProdutoECommerce)
            .Include(x => x.PlataformaECommerce)
            .Where(x => x.Id == input.Item1)
            .SingleOrDefault()).Memoize();

        /// <summary>
        /// Maps a platform oid to its origin. An oid above 100000 is looked up and replaced by that
        /// row's CategoriaPaiOid, while smaller oids, or large ones with no row, are returned
        /// unchanged. For example, 50 yields 50, and 200000 yields that platform's CategoriaPaiOid
        /// if a row exists, otherwise 200000.
        /// </summary>
        private Func<(int, EnterpriseDBContext), int> _ObterOrigemPlataforma = new MemoizeOneArgument<(int, EnterpriseDBContext), int>(input =>
        {
            var oidCategoriaPai = input.Item1 > 100000 ? input.Item2.PlataformasECommerce.Where(x => x.Oid == input.Item1).SingleOrDefault() : null;

            if (oidCategoriaPai != null)
                return oidCategoriaPai.CategoriaPaiOid;

            return input.Item1;
        }).Memoize();
    }
}
