/*
 * Changes one product's prices, markup, profit margin, maximum discount and commission within one
 * sales area, inside a database transaction. Executar opens the transaction and runs the
 * validation pipeline. Only when every rule passes does _ContinuarAposValidacao update the
 * product-area link record, stamp the database time on both the link and the product, save, reload
 * the link and write an operation log. Any exception rolls back and becomes an error result.
 * Product, sales-area and link lookups are wrapped with MemoizeOneArgument, so validation and the
 * update step call the same lookup functions with the same tuple keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.AreasDeVendas.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.AreasDeVendas
{
    using Produto = Enterprise.Models.Produto;
    public class AlterarProdutoAreaDeVendas
    {


        /// <summary>
        /// Finds the product by Codigo. The key is the whole tuple, context included.
        /// SingleOrDefault yields null when no product matches and throws if more than one does.
        /// </summary>
        private Func<(string, EnterpriseDBContext), Produto> _ObterProduto =
            new MemoizeOneArgument<(string, EnterpriseDBContext), Produto>(input => 
              input.Item2.Produtos.Where(i => i.Codigo == input.Item1).SingleOrDefault()
            ).Memoize();


        private Func<(int, EnterpriseDBContext), Enterprise.Models.AreaDeVendas> _ObterAreaDeVendas =
            new MemoizeOneArgument<(int, EnterpriseDBContext), Enterprise.Models.AreaDeVendas>(input =>{
              // Same SingleOrDefault rule, keyed by the sales-area identifier. The result,
              // possibly null, is passed to the context's DisposeEntity before it is returned.
              var areaDeVenda = input.Item2.AreasDeVendas.Where(x => x.IndetificadorAreaDeVendas == input.Item1).SingleOrDefault();

              input.Item2.DisposeEntity(areaDeVenda);
              
              return areaDeVenda;
            }
            ).Memoize();

        /// <summary>
        /// Matches the link row on both product code and sales-area id, so a product registered in
        /// several areas still resolves to a single row.
        /// </summary>
        private Func<(string,int, EnterpriseDBContext), RelacionaAreaDeVendasProduto> _ObterAreaDeVendasEspecificaProduto =
          new MemoizeOneArgument<(string,int, EnterpriseDBContext), RelacionaAreaDeVendasProduto>(input => 
          {
            var areaDeVendas = input.Item3.RelacionaAreasDeVendasProdutos.Where(x => x.CodigoProduto == input.Item1).Where(x => x.OidAreaDeVenda == input.Item2).SingleOrDefault();

            return areaDeVendas;
          }).Memoize();


        /// <summary>
        /// Returns true only when the product has a non-blank Unidade2. The precoVenda2 argument is
        /// not read. The product lookup result is dereferenced directly, so the product must exist.
        /// </summary>
        public bool _ChecarPrecoDeVendaUnidade2(string codigoProduto, decimal? precoVenda2, EnterpriseDBContext dbContext){
            //Verificando no Produto se a 2º unidade está cadastrada.
            //Não pode ser informado preço de venda na 2º unidade para produto que não tem 2º unidade cadastrada.
            string Unidade2 = _ObterProduto((codigoProduto, dbContext)).Unidade2;

            if(string.IsNullOrWhiteSpace(Unidade2)){
                return false;
            } else
            {
                return true;
            }
        }


        /// <summary>
        /// markup = margin / (100 - margin) * 100, so margin 20 gives 20 / 80 * 100 = 25.
        /// Validation caps margin at 99.999, which keeps the denominator above zero.
        /// </summary>
        public decimal? _CalcularMarkup(decimal? margemDeLucro,int numeroCasasDecimais)
        {
            if (margemDeLucro == null) return null;
            return decimal.Round(margemDeLucro.Value / (100 - margemDeLucro.Value) * 100, numeroCasasDecimais);
        }
        

        /// <summary>
        /// Inverse of _CalcularMarkup: margin = markup / (100 + markup) * 100. Markup 25 gives 20,
        /// and markup 30 gives 23.0769..., rounded to 23.077 with three decimals. decimal.Round
        /// uses banker's rounding at midpoints.
        /// </summary>
        public decimal? _CalcularMargemDeLucro(decimal? markup,int numeroCasasDecimais)
        {
            if (markup == null) return null;
            return decimal.Round(markup.Value / (100 + (markup.Value)) * 100, numeroCasasDecimais);
        }

        /// <summary>
        /// Used only when both values are present. It accepts the pair when one of them is zero and
        /// the other is non-negative: margin 20 with markup 0 passes, margin 0 with markup 25
        /// passes, margin 20 with markup 25 fails. A null margin falls to default and fails.
        /// </summary>
        public bool _ValidarPreenchimentoMarkupMargemDeLucro(decimal? markup, decimal? margemDeLucro) {
            switch(margemDeLucro){
                // Margin 0 with markup 0 is taken here, before the 0m case.
                case >= 0 when markup == 0:
                    return true;
                case 0m:
                    return markup >= 0;
                default:
                    return false;
            }
        }

        public RelacionaAreasDeVendasProdutosOutput _ConverterEmAreasDeVendasProdutoOutput(RelacionaAreaDeVendasProduto relacionaAreaDeVendasProduto,EnterpriseDBContext dbContext){

            // The sales area supplies only Descricao for NomeAreaDeVendas, so it must exist for
            // this mapping to succeed.
            Enterprise.Models.AreaDeVendas areaDeVendas = _ObterAreaDeVendas((relacionaAreaDeVendasProduto.OidAreaDeVenda, dbContext));

            return new RelacionaAreasDeVendasProdutosOutput{
                Id = relacionaAreaDeVendasProduto.Id,
                OidAreaDeVenda = relacionaAreaDeVendasProduto.OidAreaDeVenda,
                NomeAreaDeVendas = areaDeVendas.Descricao,
                ClasseDoProduto = relacionaAreaDeVendasProduto.ClasseDoProduto,
                OidFornecedor = relacionaAreaDeVendasProduto.OidFornecedor,
                CodigoInterno = relacionaAreaDeVendasProduto.CodigoInterno,
                CodigoProduto = relacionaAreaDeVendasProduto.CodigoProduto,
                Descricao = relacionaAreaDeVendasProduto.Descricao,
                PrecoVenda1 = relacionaAreaDeVendasProduto.PrecoVenda1,
                PrecoVenda2 = relacionaAreaDeVendasProduto.PrecoVenda2,
                Markup = relacionaAreaDeVendasProduto.Markup,
                MargemDeLucro = relacionaAreaDeVendasProduto.MargemDeLucro,
                PercentualDescontoMaximo = relacionaAreaDeVendasProduto.PercentualDescontoMaximo,
                PercentualComissaoDeVenda = relacionaAreaDeVendasProduto.PercentualComissaoDeVenda,
                DataUtimoReajuste = relacionaAreaDeVendasProduto.DataUtimoReajuste,
                Status = relacionaAreaDeVendasProduto.Status,
                Unidade1 = relacionaAreaDeVendasProduto.Unidade1,
                Unidade2 = relacionaAreaDeVendasProduto.Unidade2
            };
        }


        /// <summary>
        /// Returns a result object instead of throwing. Validation failures and exceptions are both
        /// reported through Status and Erro.
        /// </summary>
        public ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput> Executar(DadosAlterarProdutoAreaDeVendasInput dados, int oidAreaVendas, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext,ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<DadosAlterarProdutoAreaDeVendasInput> resultadoValidacao = this._ExecutarValidacoes(dados, oidAreaVendas, codigoProduto, oidUsuario, dbContext);

                // A failed validation becomes error E000A, with the pipeline's message substituted
                // into the %mensagem placeholder.
                var resultadoOperacao = resultadoValidacao.DadosValidos ? _ContinuarAposValidacao(dados, oidAreaVendas, codigoProduto, oidUsuario, dbContext,transactionContext) : new ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput>
                {
                    Resultado = default(RelacionaAreasDeVendasProdutosOutput),
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };

                // Commit runs on both branches, including after a failed validation or a
                // non-success log status. Only an exception reaches Rollback.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception excecao)
            {
                transactionContext.Rollback();
                // Rollback must run before the exception is converted, so that neither SaveChanges
                // call from the update step stays applied.
                return ObterResultadoOperacaoParaExcecao<RelacionaAreasDeVendasProdutosOutput>.Obter(excecao);
            }
        }

        public ResultadoValidacao<DadosAlterarProdutoAreaDeVendasInput> _ExecutarValidacoes(DadosAlterarProdutoAreaDeVendasInput dados, int oidAreaVendas, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // Rules are listed in order. The non-null check on dados comes before every rule that
            // reads its fields. Lifted comparisons on a null nullable decimal yield false, so the
            // explicit "== null" alternatives are what let absent optional values pass. Ranges:
            // markup 0 to 999.999, margin 0 to 99.999, discount 0 to 999.99, commission 0 to
            // 99.99.
            return new PipelineValidacoes<DadosAlterarProdutoAreaDeVendasInput>(dados)
                .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(_ => oidAreaVendas > 0, _ => "Identificador Área De Vendas Inválido.")
                .Adicionar(_ => dados != null, _ => "Contrato de dados não foi respeitado. Preencha todos os campos obrigatórios e respeitando os seus respectivos tipos.")
                .Adicionar(_ => dados.PrecoDeVendaUnidade1 >= 0, _ => "Preco De Venda Unidade 1 deve ser informado e ser maior ou igual a zero.")
                .Adicionar(_ => dados.PrecoDeVendaUnidade2 == null || dados.PrecoDeVendaUnidade2 >= 0, _ => "Preco De Venda Unidade 2 quando informado informado deve ser maior ou igual a zero.")
                .Adicionar(_ => _ObterAreaDeVendas((oidAreaVendas, dbContext)) != null, _ => $"Área de vendas [{oidAreaVendas}] não cadastrada.")
                .Adicionar(_ => _ObterProduto((codigoProduto, dbContext)) != null, _ => $"Produto [{codigoProduto}] não cadastrado.")
                .Adicionar(_ => _ObterAreaDeVendasEspecificaProduto((codigoProduto, oidAreaVendas, dbContext)) != null, _ => $"Área de venda [{oidAreaVendas}] não cadastrada para este produto [{codigoProduto}].")
                .Adicionar(_ => { return dados.Markup!=null && dados.MargemDeLucro!=null ? _ValidarPreenchimentoMarkupMargemDeLucro(dados.Markup, dados.MargemDeLucro) : true; }, _ => "Não pode ser informado margem de lucro e Markup. Deve ser informado apenas um deles.")
                .Adicionar(_ => dados.Markup >= 0 && dados.Markup <= 999.999m ||  dados.Markup == null, _ => "Markup deve ser informado com valor >=0 e <= 999,999.")
                .Adicionar(_ => dados.MargemDeLucro >= 0 && dados.MargemDeLucro <= 99.999m ||  dados.MargemDeLucro == null, _ => "Margem De Lucro deve ser informado com valor >=0 e <= 99,999.")
                .Adicionar(_ => dados.PercentualDescontoMaximo >= 0 && dados.PercentualDescontoMaximo <= 999.99m || dados.PercentualDescontoMaximo == null, _ => "Percentual de Desconto Maximo deve ser informado com valor >=0 e <= 999,99.")
                .Adicionar(_ => dados.PercentualComissao >= 0 && dados.PercentualComissao <= 99.99m || dados.PercentualComissao == null, _ => "Percentual de Comissao deve ser informado com valor >=0 e <= 99,99.")
                .Adicionar(_ => !dados.PrecoDeVendaUnidade2.HasValue || this._ChecarPrecoDeVendaUnidade2(codigoProduto, dados.PrecoDeVendaUnidade2, dbContext), _ => "Não pode ser informado preço de venda na 2º unidade para produto que não tem 2º unidade cadastrada.")
                .Executar();
        }


        public ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput> _ContinuarAposValidacao(DadosAlterarProdutoAreaDeVendasInput dados, int oidAreaVendas, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext,ITransactionContext transactionContext)
        {

            // A single database timestamp is reused for both the link and the product, so their
            // last-adjustment dates match.
            DateTime dataAtualDoBD = new ObterDataHoraBD().Executar(dbContext);


            // operacao dos dados
            Produto produto = _ObterProduto((codigoProduto, dbContext));

            // Validation already required this link row to exist. The fields below are written
            // onto that same object before Update.
            RelacionaAreaDeVendasProduto relacionaAreaDeVendasProduto = _ObterAreaDeVendasEspecificaProduto((codigoProduto, oidAreaVendas, dbContext));

            int numeroCasasDecimais = 3; //utilizado para arredondamento do campo Markup e Margem De Lucro
            // Assigns the same id that was used to find the row.
            relacionaAreaDeVendasProduto.OidAreaDeVenda = oidAreaVendas;
            relacionaAreaDeVendasProduto.PrecoVenda1 = dados.PrecoDeVendaUnidade1;
            relacionaAreaDeVendasProduto.PrecoVenda2 = dados.PrecoDeVendaUnidade2;

            // When neither markup nor margin is sent, the stored values are left unchanged.
            if(dados.MargemDeLucro!=null || dados.Markup!=null){
              // A non-zero margin is kept as sent. Otherwise the margin is derived from the
              // markup: margin 0 with markup 25 stores margin 20.000. The next line does the same
              // the other way round: margin 20 with no markup stores markup 25.000.
              relacionaAreaDeVendasProduto.MargemDeLucro = dados.MargemDeLucro!=null && dados.MargemDeLucro!=0 ? dados.MargemDeLucro : _CalcularMargemDeLucro(dados.Markup,numeroCasasDecimais);
              relacionaAreaDeVendasProduto.Markup = dados.Markup!=null && dados.Markup!=0 ? dados.Markup : _CalcularMarkup(dados.MargemDeLucro,numeroCasasDecimais);
            }

            // Discount and commission are overwritten every time, so a null in the input clears
            // the stored value.
            relacionaAreaDeVendasProduto.PercentualDescontoMaximo = dados.PercentualDescontoMaximo;
            relacionaAreaDeVendasProduto.PercentualComissaoDeVenda = dados.PercentualComissao;

            relacionaAreaDeVendasProduto.DataUtimoReajuste = dataAtualDoBD;

            dbContext.Update<RelacionaAreaDeVendasProduto>(relacionaAreaDeVendasProduto);

            // Saving here persists the link before the product is touched. Both saves fall inside
            // the transaction opened by Executar.
            dbContext.SaveChanges();

            // The product's own last-adjustment date is moved to the same timestamp as the link.
            produto.DataUtimoReajuste = dataAtualDoBD;

            dbContext.Update<Produto>(produto);

            dbContext.SaveChanges();

            //Obtendo o Registro Persistido
            RelacionaAreaDeVendasProduto areaDeVendaProdutoPersistida = dbContext.RelacionaAreasDeVendasProdutos.Where(x => x.CodigoProduto == codigoProduto).Where(x => x.OidAreaDeVenda == oidAreaVendas).SingleOrDefault();
    
            //Gravação do Log
            ResultadoOperacao<bool> resultadoGravacaoLog = new GravarLogOperacao().Executar(_GerarDadosLog(dados, oidAreaVendas, codigoProduto, oidUsuario), dbContext,transactionContext);

            // The mapped record is returned only when the log reports success. The log's Status
            // and Erro become the result of the whole operation.
            return new ResultadoOperacao<RelacionaAreasDeVendasProdutosOutput>
            {
              Resultado= resultadoGravacaoLog.Status == StatusOperacao.SUCESSO? _ConverterEmAreasDeVendasProdutoOutput(areaDeVendaProdutoPersistida, dbContext) : null,
              Erro=resultadoGravacaoLog.Erro,
              Status= resultadoGravacaoLog.Status,
            };
        }


        /// <summary>
        /// Builds an update-type log entry that names the product code and sales area in Historico.
        /// Filial is left empty.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(DadosAlterarProdutoAreaDeVendasInput dados, int oidAreaVendas, string codigoProduto, int oidUsuario)
        {
            return new GravarLogOperacaoInput
            {
                Tipo = Operacao.ATUALIZACAO,
                Historico = $"Alteração - Produto [{codigoProduto}] AreaVenda [{oidAreaVendas}]",
                Filial = string.Empty,
                Opcao = "Cadastrar produto por área de vendas",
                Arquivo = "AreaPreCad",
                UsuarioOid = oidUsuario
            };
        }

    }
}
