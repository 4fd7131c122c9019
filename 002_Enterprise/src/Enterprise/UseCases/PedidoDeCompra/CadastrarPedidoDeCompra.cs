/*
 * Registers a purchase order inside one transaction. Executar opens the transaction and runs the
 * validation pipeline built by _ExecutarValidacoes. Only when the data passes does
 * _ContinuarAposValidacoes write the order header, its items with price compositions, the
 * quantities on order in stock, the payment installments, the cash-flow forecasts and a history
 * row. Item costs come from the injected ICalcularCustos: once per item and, when there is
 * freight, again after the freight is spread over the items by their share of the total. Lookups
 * for branch, supplier, price search and search types are delegate fields whose argument includes
 * the context, and the default currency is kept per context instance in a static
 * ConditionalWeakTable. Any exception on the way rolls the transaction back and becomes an error
 * result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Newtonsoft.Json;
using Enterprise.Oids;
using Enterprise.UseCases;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.UseCases.PedidoDeCompra.Conversores;
using Enterprise.UseCases.SrvCusto;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Enterprise.UseCases.PedidoDeCompra
{
    using Endereco = Enterprise.Models.Endereco;
    using Filial = Enterprise.Models.Filial;
    using HistoricoPedidoCompra = Enterprise.Models.HistoricoPedidoCompra;
    using Pessoa = Enterprise.Models.Pessoa;
    /// <summary>
    /// Classe de aplicação para cadastrar um pedido de compra,
    /// contêm todo o processo de validação e implementação do DB
    /// </summary>
    public class CadastrarPedidoDeCompra : ICadastrarPedidoDeCompra
    {
        /// <summary>
        /// Método responsável por executar o caso de uso CadastrarPedidoDeCompra
        /// </summary>
        /// <param name="dados">PedidoDeCompraInput</param>
        /// <param name="dbContext">DBContext</param>
        /// <param name="transactionContext">TransactionContext</param>
        /// <param name="calcularCustos">CalcularCustos</param>
        public ResultadoOperacao<CadastrarPedidoDeCompraOutput> Executar(PedidoDeCompraInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext,
            ICalcularCustos calcularCustos)
        {
            // The whole input is serialized to JSON and logged before anything else, so the
            // request is on record even when validation or persistence fails later.
            var log = new Log(nameof(CadastrarPedidoDeCompra), new string[] { nameof(Executar) });

            log.Info("Iniciando gravação pedido de compras. Dados de entrada:");
            log.Info(JsonConvert.SerializeObject(dados) ?? "");

            try
            {
                // The five-minute command timeout applies to every later command on this context,
                // including the many per-item queries, inserts and raw SQL updates below.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                // Validation and writes both use this context, so the transaction is begun before
                // validation. Commit in the try block or Rollback in the catch block ends it.
                transactionContext.BeginTransaction(dbContext);

                // A failed validation does not throw. It becomes error E000A, and its message
                // template gets the validation text in place of the %mensagem key.
                var resultadoValidacao = _ExecutarValidacoes(dados, dbContext);
                var resultado = resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacoes(dados, dbContext, transactionContext, calcularCustos)
                    : new ResultadoOperacao<CadastrarPedidoDeCompraOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };

                // Commit runs for both branches of the ternary, so a rejected order also ends with
                // a commit. Only an exception reaches the rollback.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged before the rollback is attempted, so the
                // cause is recorded even if the rollback itself throws.
                log.Error("Erro ao gravar pedido de compra: " + ex.Message + " | StackTrace: " + ex.StackTrace);
                log.Info("Rollback transaction");
                transactionContext.Rollback();

                // Exceptions do not propagate; ObterResultadoOperacaoParaExcecao turns them into
                // the operation result. This includes the exception raised when the cost service
                // reports ERRO.
                return ObterResultadoOperacaoParaExcecao<CadastrarPedidoDeCompraOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Builds one pipeline of predicate and message pairs for the header, every item and the
        /// database references, then runs it with Executar. Size rules: CodigoFilial exactly 2
        /// characters, CodigoComprador up to 2, TPO up to 30, Observacao up to 300 (null counts as
        /// empty), item code up to 5, and unit up to 3 after Trim. Oid fields must be greater than
        /// 7. Dates must lie strictly between DateTime.MinValue and DateTime.MaxValue. The default
        /// currency must exist, and the freight search type must exist whenever ValorFrete is not
        /// zero.
        /// </summary>
        public ResultadoValidacao<PedidoDeCompraInput> _ExecutarValidacoes(PedidoDeCompraInput dados, EnterpriseDBContext dbContext)
        {
            // The pipeline is created over dados, and the rules read dados and the context through
            // closures rather than through the lambda argument.
            var pipelineValidacoes = new PipelineValidacoes<PedidoDeCompraInput>(dados)
                .Adicionar(a => dados != null,
                    "É necessário informar todos os dados obrigatórios para gravação do pedido de compras.")
                .Adicionar(a => _ObterMoedaPadrao(dbContext) != null, "Não foi encontrada a moeda padrão (Moeda1) configurada.")
                //Campos obrigatórios
                .Adicionar(a => !string.IsNullOrWhiteSpace(dados.CodigoFilial), "Campo 'CodigoFilial' é obrigatório.")
                .Adicionar(a => dados.CodigoFilial.Length == 2, "Campo 'CodigoFilial' deve ter 2 caracteres.")
                .Adicionar(a => !string.IsNullOrWhiteSpace(dados.CodigoComprador), "Campo 'CodigoComprador' é obrigatório.")
                .Adicionar(a => dados.CodigoComprador.Length <= 2, "Campo 'CodigoComprador' deve ter até 2 caracteres.")
                .Adicionar(a => dados.OidFornecedor > 7, "Campo 'OidFornecedor' com valor maior que 7 é obrigatório.")
                .Adicionar(a => !string.IsNullOrWhiteSpace(dados.TPO), "Campo 'Tpo' é obrigatório.")
                .Adicionar(a => dados.TPO.Length <= 30, "Campo 'Tpo' deve ter até 30 caracteres.")
                .Adicionar(a => dados.OidCondicaoPagamento > 7, "Campo 'OidCondicaoPagamento' com valor maior que 7 é obrigatório.")
                .Adicionar(a => dados.DataPedido > DateTime.MinValue, "Campo 'DataPedido' com valor maior que a data mínima é obrigatório.")
                .Adicionar(a => dados.DataPrevisaoFaturamento > DateTime.MinValue, "Campo 'DataPrevisaoFaturamento' com valor maior que a data mínima é obrigatório.")
                .Adicionar(a => dados.DataPrevisaoEntrega > DateTime.MinValue, "Campo 'DataPrevisaoEntrega' com valor maior que a data mínima é obrigatório.")
                //Data 
                .Adicionar(a => dados.DataPedido < DateTime.MaxValue, "Campo 'DataPedido' data inválida.")
                .Adicionar(a => dados.DataPrevisaoFaturamento < DateTime.MaxValue, "Campo 'DataPrevisaoFaturamento' data inválida.")
                .Adicionar(a => dados.DataPrevisaoEntrega < DateTime.MaxValue, "Campo 'DataPrevisaoEntrega' data inválida.")
                //Observação
                .Adicionar(a => (dados.Observacao ?? string.Empty).Length <= 300, "Campo 'Observacao' deve ter no máximo 300 caracteres.")
                //Itens e Frete
                .Adicionar(a => dados.Itens != null && dados.Itens.Count > 0, "É obrigatório informar o(s) item(s) do pedido.")
                .Adicionar(a => dados.ValorFrete == decimal.Zero || _ObterTipoPesquisaFrete(dbContext) != null,
                    $"Tipo Pesquisa da categoria 'FRETE' [Oid: {Oid.Categoria.TipoPesquisa.Sinal.FRETE} " +
                    $"com tipo (RTIPO): {Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_NOTA}] não cadastrado.")
                .Adicionar(a => _ValidarPedidoNaoPossuiItensRepetidos(dados.Itens.ToList()), "O pedido de compra não pode ter produtos repetidos.");

            // Item rules are appended as one block per item. Their messages use the overload that
            // takes a message factory and name the position that IndexOf returns for the item.
            dados?.Itens?.ForEach(x =>
            {
                var posicaoItem = dados.Itens.IndexOf(x);
                pipelineValidacoes
                .Adicionar(_ => !string.IsNullOrWhiteSpace(x.CodigoProduto), _ => $"Campo 'CodigoProduto' do item na posição [{posicaoItem}] é obrigatório.")
                .Adicionar(_ => x.CodigoProduto.Length <= 5, _ => $"Campo 'CodigoProduto' do item na posição [{posicaoItem}] deve ter até 5 caracteres.")
                .Adicionar(_ => x.Quantidade > decimal.Zero, _ => $"Campo 'Quantidade' do item na posição [{posicaoItem}] deve ser maior que 0.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(x.Unidade), _ => $"Campo 'Unidade' do item na posição [{posicaoItem}] é obrigatório.")
                .Adicionar(_ => x.Unidade.Trim().Length <= 3, _ => $"Campo 'Unidade' do item na posição [{posicaoItem}] deve ter até 3 caracteres.")
                .Adicionar(_ => dbContext.Unidades.AsNoTracking().Where(u => u.Simbolo == x.Unidade).FirstOrDefault() != null,
                    _ => $"Unidade [{x.Unidade}] do item na posição [{posicaoItem}] não encontrada.")
                .Adicionar(_ => x.PrecoUnitario > decimal.Zero, _ => $"Campo 'PrecoUnitario' do item na posição [{posicaoItem}] deve ser maior que 0.")
                .Adicionar(_ => x.AliquotaIPI == decimal.Zero || dbContext.TiposPesquisa.AsNoTracking().Where(t => t.Oid == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI).SingleOrDefault() != null,
                    $"Tipo Pesquisa da categoria 'FRETE' [Oid: {Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI}] não cadastrado.")
                .Adicionar(_ => x.ValorDescontoUnitario < x.PrecoUnitario, _ => $"O valor do 'ValorDescontoUnitario' deve ser menor que o valor do 'PrecoUnitario' para o item na posição [{posicaoItem}].");

                // This product query runs while the pipeline is being built, not inside a rule.
                // Only rows with Bloqueado false match, and SingleOrDefault expects at most one
                // product per code.
                var produto = dbContext.Produtos.AsNoTracking().Where(p => p.Codigo == x.CodigoProduto && p.Bloqueado == false).SingleOrDefault();
                // The item passes only if its unit equals one of the product's Unidade1, Unidade2
                // or Unidade3, with both sides trimmed. For example, ' CX' matches a product whose
                // Unidade2 is 'CX '.
                pipelineValidacoes.
                Adicionar(_ => produto != null, _ => $"Produto na posição [{posicaoItem}] de código [{x.CodigoProduto}] não encontrado ou este se encontra bloqueado.")
                .Adicionar(_ => produto.Unidade1.Trim().Equals(x.Unidade.Trim()) || produto.Unidade2.Trim().Equals(x.Unidade.Trim()) || produto.Unidade3.Trim().Equals(x.Unidade.Trim()),
                    _ => $"O produto código [{x.CodigoProduto}] na posição[{posicaoItem}] não possui a unidade informada [{x.Unidade.Trim()}].");

                posicaoItem++;
            });

            // The header rules that need the database come last: branch with a commercial address
            // holding a state abbreviation, buyer by code, supplier with classification Oid 7 or
            // FORNECEDOR category, supplier commercial address, payment condition, TPO starting
            // with '1' or '7' and accepting entries, and supply-branch rules. A supply branch is
            // allowed only when the cross-docking parameter of the order branch is 'S', and it
            // must then pass _ValidarFilialAbastecimento. Executar returns the combined result.
            return pipelineValidacoes
                .Adicionar(a => _ObterEnderecoComercialComSiglaUfPreenchidaDaFilial((_BuscarFilalPorCodigo((dados.CodigoFilial, dbContext)), dbContext)) != null,
                    _ => "Filial de código [" + dados.CodigoFilial + "] não encontrada ou não possui endereço comercial com UF preenchida.")
                .Adicionar(a => dbContext.Compradores.AsNoTracking().Where(x => x.Codigo == dados.CodigoComprador).SingleOrDefault() != null,
                    _ => "Comprador não encontrado para o código comprador [" + dados.CodigoComprador + "].")
                .Adicionar(a => dbContext.Pessoas.AsNoTracking().Where(p => p.Oid == dados.OidFornecedor)
                    .Where(x => x.Classificacoes != null && x.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oid.Classificacao.FORNECEDOR)).Any(),
                    $"Fornecedor de Oid [{dados.OidFornecedor}] não encontrado.")
                .Adicionar(a => _BuscarFornecedorComEnderecoComercialComUfPreenchida((dados.OidFornecedor, dbContext)) != null,
                    _ => "Fornecedor " + dbContext.Pessoas.AsNoTracking().Where(p => p.Oid == dados.OidFornecedor).Select(p => p.Nome).First() + " não possui endereço comercial com UF preenchida.")
                .Adicionar(a => _ValidarCondicaoPagamento(dados.OidCondicaoPagamento, dbContext),
                    _ => $"Condição de Pagamento de oid [{dados.OidCondicaoPagamento}] não encontrada ou não está marcada para ser utilizada na compra.")
                .Adicionar(a => dados.TPO.Trim().Substring(0, 1) == "1" || dados.TPO.Trim().Substring(0, 1) == "7", _ => "TPO  [" + dados.TPO.Trim() + "] não pertence ao grupo 1 (compras) ou 7 (outras entradas).")
                .Adicionar(a => dbContext.TPOs.AsNoTracking().Where(x => x.HierarquiaNumero == dados.TPO && x.AceitaLancamento).SingleOrDefault() != null,
                    _ => "TPO [" + dados.TPO + "] não encontrado.")
                .Adicionar(a => string.IsNullOrWhiteSpace(dados.FilialAbastecimento) || _ParametroTrabalhaCrossDockingAtivado(_BuscarFilalPorCodigo((dados.CodigoFilial, dbContext)).Oid, dbContext),
                    _ => "Não é permitido informar filial de abastecimento quando o parâmetro Trabalha com Cross Docking automático na entrada de compras? " +
                    "estiver com o valor DIFERENTE de S.")
                .Adicionar(a => string.IsNullOrWhiteSpace(dados.FilialAbastecimento) || _ValidarFilialAbastecimento(dados.FilialAbastecimento, dbContext),
                    _ => "FilialAbastecimento [" + dados.FilialAbastecimento + "] informada inválida.").Executar();    
        }

        /// <summary>
        /// A supply-branch code is valid when a Filiais row has that exact code. Otherwise it is
        /// accepted only if an Aditivos row with DadoAdicionalOid 9054 holds the same text.
        /// </summary>
        public bool _ValidarFilialAbastecimento(string filialAbastecimento, EnterpriseDBContext dbContext)
        {
            var filialAbastecimentoEncontrada = dbContext.Filiais
                .Where(x => x.CodigoFilial == filialAbastecimento)
                .AsNoTracking()
                .SingleOrDefault();

            if (filialAbastecimentoEncontrada is null)
                //Verifica nas lojas
                return dbContext.Aditivos.AsNoTracking()
                    .Where(x => x.DadoAdicionalOid == 9054 && x.ValorTexto == filialAbastecimento)
                    .FirstOrDefault() != null;

            return true;
        }

        /// <summary>
        /// The starting candidate is the largest NumeroPedido in PedidosFornecedores plus 1, or 1
        /// when the table is empty. GerarChaveUnica receives that start, the "##PF##" text and a
        /// callback that produces further candidates.
        /// </summary>
        private int _GerarNumeroPedidoDeFornecedor(EnterpriseDBContext dbContext)
        {
            var ultimoNumeroPedidoFornecedor = dbContext.PedidosFornecedores.Any() ?
                dbContext.PedidosFornecedores.Max(x => x.NumeroPedido) : 0;

            return new Enterprise.DB.Utils.GerarChaveUnica().Executar<int>(
                    ultimoNumeroPedidoFornecedor + 1,
                    "##PF##",
                    dbContext,
                    (valorAtual, numeroTentativas) =>
                    {
                        // Each retry moves further from the starting maximum. With a maximum of
                        // 120 and numeroTentativas 2, the candidate is 123; valorAtual is not
                        // used.
                        return ultimoNumeroPedidoFornecedor + 1 + numeroTentativas;
                    });
        }

        /// <summary>
        /// Returns false when any non-blank CodigoProduto appears more than once. Codes are
        /// compared as exact strings, so 'A1' and 'a1' count as different. Blank codes are ignored
        /// here and left to the item rules.
        /// </summary>
        private bool _ValidarPedidoNaoPossuiItensRepetidos(List<ItensPedidoDeCompraInput> itensPedido)
        {
            return !itensPedido
                .Where(x => !String.IsNullOrWhiteSpace(x.CodigoProduto))
                .GroupBy(x => x.CodigoProduto)
                .Select(x => x.Count() > 1)
                .Any(x => x);
        }

        /// <summary>
        /// The payment condition must exist and not be marked Excluido. Its UTILIZADO_NA_COMPRA
        /// additive then decides: a missing, empty or 'S' value allows use in purchases, and any
        /// other text, such as 'N', rejects it.
        /// </summary>
        private bool _ValidarCondicaoPagamento(int oidCondicaoPagamento, EnterpriseDBContext dbContext)
        {
            var formaDePagamento = dbContext.FormasDePagar.Select(x => x).Include(x => x.Aditivos)
                .AsNoTracking().Where(x => x.Oid == oidCondicaoPagamento && !x.Excluido)
                .SingleOrDefault();

            // The null-conditional operators give null when the condition or its Aditivos
            // collection is missing, which the check below treats like an absent additive.
            var aditivoUtilizadoNaCompra = formaDePagamento?.Aditivos?.Where(y => y.DadoAdicionalOid == Oid.DadoAdicional.FormaDePagar.UTILIZADO_NA_COMPRA).FirstOrDefault();

            return formaDePagamento != null && (aditivoUtilizadoNaCompra == null || string.IsNullOrEmpty(aditivoUtilizadoNaCompra.ValorTexto) ||
                   aditivoUtilizadoNaCompra.ValorTexto == "S");
        }

        /// <summary>
        /// Writes the validated order in a fixed sequence. The header is inserted first, so its
        /// number exists before items, compositions and installments refer to it. Costs must be
        /// computed before ValorPedido, and installments are split from ValorPedido, so
        /// _AtualizarValorPedido must run before _GerarParcelasPedidoFornecedor. The reservation
        /// row for the order number is removed last.
        /// </summary>
        public ResultadoOperacao<CadastrarPedidoDeCompraOutput> _ContinuarAposValidacoes(PedidoDeCompraInput dados,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext, ICalcularCustos calcularCustos)
        {
            //Gerar numero do Pedido Fornecedor
            var pedidoFornecedor = _GerarPedidoFornecedor(dados, dbContext);

            //Gravar registro de PedidoFornecedor
            _GravarPedidoDeCompra(pedidoFornecedor, dbContext);

            //Gerar numero do Item Pedido Fornecedor ItemPedFo
            var itensPedidoFornecedor = _GerarItensPedidoFornecedor(pedidoFornecedor.NumeroPedido, dados, dbContext);

            //Gerar Composicao de Preco
            var itensComComposicoes = _GerarComposicoesDePreco(itensPedidoFornecedor, dados, dbContext);

            // Both cost branches change the item and composition objects in place, then return new
            // tuples built over those same objects.
            List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensComComposicoesAtualizados;

            // A null ValorFrete is not greater than 0 and takes the no-freight path. With freight,
            // two passes are needed because each item's share depends on every item's total
            // including IPI.
            if (pedidoFornecedor.ValorFrete > 0)
            {
                itensComComposicoesAtualizados = _AtualizarValoresDeCustoItensEComposicoesComFrete(pedidoFornecedor, itensComComposicoes, dbContext, calcularCustos);
            }
            else
            {
                itensComComposicoesAtualizados = _AtualizarValoresDeCustoItensEComposicoesSemFrete(pedidoFornecedor, itensComComposicoes, dbContext, calcularCustos);
            }

            // The original tuples are passed here. Their items are the same objects the cost
            // update just changed, so PrecoUnitarioFinal is already filled.
            var pedidoFornecedorAtualizado = _AtualizarValorPedido(pedidoFornecedor, itensComComposicoes, dbContext);

            // The header was already inserted. Update marks the new ValorPedido, and the
            // SaveChanges inside _GravarItensComComposicoes writes it.
            dbContext.Update(pedidoFornecedorAtualizado);

            // Items and compositions are inserted only now, after their cost fields are final.
            _GravarItensComComposicoes(itensComComposicoesAtualizados, dbContext);

            //Gerar vinculo dos itens ao itemfilialest
            _GerarOuAtulizarRegistrosItemFilialEstoque(itensPedidoFornecedor, dbContext);

            //Gerar Parcelas do Pedido
            var parcelasPedido = _GerarParcelasPedidoFornecedor(pedidoFornecedorAtualizado, dados.UsuarioOid, dbContext);

            //Gravar histórico da criação do pedido
            _GravarHistoricoPedidoDeCompra(pedidoFornecedorAtualizado, dados.UsuarioOid, dbContext);

            //Remove o número da chave única usado na geração do pedido
            _RemoverRegistroChaveUnica(pedidoFornecedor.NumeroPedido, dbContext);

            // The output is built from the updated header, the updated item tuples and the pairs
            // of supplier forecast and cash-flow forecast.
            var pedidoCompras = new ConversorPedidoDeComprasOutput()
                .ConverterPedidoDeCompraEmPedidoDeComprasOutput(pedidoFornecedorAtualizado, itensComComposicoesAtualizados, parcelasPedido);

            return new ResultadoOperacao<CadastrarPedidoDeCompraOutput>()
            {
                Resultado = new CadastrarPedidoDeCompraOutput()
                {
                    PedidoDeCompra = pedidoCompras
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Deletes the reservation row whose Descricao is PREFIXO_CHAVE_PEDIDO_COMPRA followed by
        /// the order number, such as the prefix plus 121. It works through a second context from
        /// ObterNovo, which saves on its own and is disposed by the using block. Nothing happens
        /// when no row matches.
        /// </summary>
        private void _RemoverRegistroChaveUnica(int numeroPedido, EnterpriseDBContext dbContext)
        {
            using (var dbContextLocal = dbContext.ObterNovo())
            {
                var chaveUnica = dbContextLocal.ChavesUnicas.Where(c => c.Descricao == $"{Enterprise.DB.Utils.GerarChaveUnica.PREFIXO_CHAVE_PEDIDO_COMPRA}{numeroPedido}").SingleOrDefault();

                if (chaveUnica != null)
                {
                    dbContextLocal.Remove(chaveUnica);
                    dbContextLocal.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Adds each item and then its compositions, and saves them all with one SaveChanges. That
        /// call also writes anything else pending on the context, such as the header Update.
        /// </summary>
        private void _GravarItensComComposicoes(List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensComComposicoes, EnterpriseDBContext dbContext)
        {
            itensComComposicoes.ForEach(item =>
            {
                dbContext.Add(item.Item1);


                item.Item2.ForEach(composicao =>
                {
                    dbContext.Add(composicao);
                });
            });

            dbContext.SaveChanges();
        }

        private void _GravarPedidoDeCompra(PedidoFornecedor pedidoFornecedor, EnterpriseDBContext dbContext)
        {
            // DefinirDadosPadraoParaGravar fills default values on the entity before Add. The
            // SaveChanges right after inserts the header immediately, ahead of its items.
            pedidoFornecedor.DefinirDadosPadraoParaGravar(null, dbContext: dbContext);

            dbContext.Add(pedidoFornecedor);
            dbContext.SaveChanges();
        }

        //Moeda padrão encontrada pelo parâmetro Moeda1 do dado adicional.
        private static readonly ConditionalWeakTable<EnterpriseDBContext, Moeda> _MoedaPadraoPorContexto = new ConditionalWeakTable<EnterpriseDBContext, Moeda>();

        /// <summary>
        /// The default currency comes from the Aditivos row whose DadoAdicional category is MOEDA_1
        /// and whose ItemOid is 1. Its ValorTexto is converted with Convert.ToInt32 and looked up
        /// in Moedas. ConditionalWeakTable.GetValue runs this factory once per context instance and
        /// keeps the result only while that context is alive, so a new context does a fresh lookup.
        /// The result is null when no currency has that Oid, which the validation rule checks.
        /// </summary>
        private static Func<EnterpriseDBContext, Moeda> _ObterMoedaPadrao = contexto => _MoedaPadraoPorContexto.GetValue(contexto, (dbContext) =>
        {
            var aditivoMoeda1 = dbContext.Aditivos.Select(x => x).Include(x => x.DadoAdicional)
                .Where(x => x.DadoAdicional.CategoriaOid == Oid.Categoria.Parametro.MOEDA_1 && x.ItemOid == 1)
                .SingleOrDefault();
            dbContext.DisposeEntity(aditivoMoeda1);

            var moedaPadrao = dbContext.Moedas.Where(x => x.Oid == Convert.ToInt32(aditivoMoeda1.ValorTexto)).SingleOrDefault();
            dbContext.DisposeEntity(moedaPadrao);

            return moedaPadrao;
        });

        /// <summary>
        /// Método que retorna o valor do pedido com a seguinte fórmula: Σ (PrecoUnitarioFinal * Quantidade) de todos os itens
        /// </summary>
        private Models.PedidoFornecedor _AtualizarValorPedido(PedidoFornecedor pedidoFornecedor, List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensComComposicoes, EnterpriseDBContext dbContext)
        {
            var moedaPadrao = _ObterMoedaPadrao(dbContext);

            // Each item's PrecoUnitarioFinal × Quantidade is rounded to the currency's decimal
            // places before it is added, and the sum is rounded again. With 2 places, 10.333 × 3 =
            // 30.999 becomes 31.00 and 5.125 × 2 = 10.25 stays, for a total of 41.25.
            pedidoFornecedor.ValorPedido = _FormatarCasasDecimais(
                itensComComposicoes.Aggregate(decimal.Zero, (soma, item) =>
                {
                    return soma + _FormatarCasasDecimais(item.Item1.PrecoUnitarioFinal * item.Item1.Quantidade.Value, dbContext);
                })
            , dbContext);

            return pedidoFornecedor;
        }

        /// <summary>
        /// decimal.Round uses its default midpoint rule, which rounds half to even. With 2 places,
        /// 2.345 becomes 2.34 and 2.355 becomes 2.36.
        /// </summary>
        private Func<decimal, EnterpriseDBContext, decimal> _FormatarCasasDecimais = (valor, dbContext) =>
            decimal.Round(valor, _ObterMoedaPadrao(dbContext).CasasDecimais);

        /// <summary>
        /// Single pass for orders without freight. Each item is costed once, the percentage
        /// compositions chosen by _AlterarTipoCalculo are replaced by their absolute values from
        /// the cost result, and the cost figures are written onto the item.
        /// </summary>
        private List<Tuple<ItemPedidoFornecedor, List<Composicao>>> _AtualizarValoresDeCustoItensEComposicoesSemFrete(PedidoFornecedor pedidoFornecedor,
            List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensComComposicoes, EnterpriseDBContext dbContext, ICalcularCustos calcularCustos)
        {
            var itensComComposicoesAtualizados = new List<Tuple<ItemPedidoFornecedor, List<Composicao>>>();

            itensComComposicoes.ForEach(item =>
            {
                var custosCalculados = _CalcularCustosItemPedido(pedidoFornecedor, dbContext, item, calcularCustos);

                //Atualizo as composições com os valores absolutos
                var composicoesItem = new List<Composicao>();

                item.Item2.ForEach(composicao =>
                {
                    composicoesItem.Add(_AlterarTipoCalculo(composicao) ? _AlterarComposicaoPercentualParaValor(custosCalculados, composicao) : composicao);
                });

                // item.Item2 holds the same composition objects just converted in place, so the
                // sum of non-included expenses sees their new VALOR type.
                var itemAtualizado = _AtualizarValoresItemPedido(item.Item1, custosCalculados, item.Item2, dbContext);

                itensComComposicoesAtualizados.Add(new Tuple<ItemPedidoFornecedor, List<Composicao>>(itemAtualizado, composicoesItem));
            });

            return itensComComposicoesAtualizados;
        }

        /// <summary>
        /// Two passes. The first costs each item without its freight share, so ValorIPI is known.
        /// The second spreads ValorFrete over the items in proportion to price × quantity + IPI,
        /// writes each share per unit into the freight composition, and costs the item again. When
        /// the per-unit shares × quantities do not add up to ValorFrete, the difference is moved to
        /// the last item.
        /// </summary>
        private List<Tuple<ItemPedidoFornecedor, List<Composicao>>> _AtualizarValoresDeCustoItensEComposicoesComFrete(PedidoFornecedor pedidoFornecedor,
            List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensComComposicoes, EnterpriseDBContext dbContext, ICalcularCustos calcularCustos)
        {
            var itensComComposicoesAtualizadosParcial = new List<Tuple<ItemPedidoFornecedor, List<Composicao>>>();
            var itensComComposicoesAtualizados = new List<Tuple<ItemPedidoFornecedor, List<Composicao>>>();

            itensComComposicoes.ForEach(item =>
            {
                var composicoes = new List<Composicao>();

                // In this first cost run, the freight composition still has Valor 0, as
                // _GerarComposicaoFrete created it.
                var custosCalculados = _CalcularCustosItemPedido(pedidoFornecedor, dbContext, item, calcularCustos);

                //Atualizo o item do pedido
                var itemAtualizadoTemporario = _AtualizarValoresItemPedido(item.Item1, custosCalculados, item.Item2, dbContext);

                //Atualizo as composicoes
                item.Item2.ForEach(composicao =>
                {
                    //Atualizo as composições com os valores absolutos
                    composicoes.Add(_AlterarTipoCalculo(composicao) ? _AlterarComposicaoPercentualParaValor(custosCalculados, composicao) : composicao);
                });

                // The item stored here already carries the first-pass ValorIPI, which the second
                // pass reads through _CalcularTotalItens.
                itensComComposicoesAtualizadosParcial.Add(new Tuple<ItemPedidoFornecedor, List<Composicao>>(itemAtualizadoTemporario, composicoes));
            });

            //2 segundo passo: atualizar valor composição frete e recalcular custos
            itensComComposicoesAtualizadosParcial.ForEach(item =>
            {
                //Atualizo as composicoes
                var composicoesItem = new List<Composicao>();

                // Freight compositions are found by matching OidTipoPesquisa to the freight search
                // type. _AtualizarValorComposicaoFrete changes the composition object itself, and
                // item.Item2 holds those same objects, so the cost run below sees the new freight
                // value.
                item.Item2.ForEach(composicao =>
                {
                    composicoesItem.Add(composicao.OidTipoPesquisa == _ObterTipoPesquisaFrete(dbContext).Oid ?
                        _AtualizarValorComposicaoFrete(composicao, item.Item1, pedidoFornecedor,
                            _CalcularTotalItens(itensComComposicoesAtualizadosParcial.Select(x => x.Item1).ToList())) :
                        composicao);
                });

                // This second cost run includes the freight share, and its figures overwrite the
                // first-pass values on the same item object.
                var custosCalculados = _CalcularCustosItemPedido(pedidoFornecedor, dbContext, item, calcularCustos);

                //Atualizo o item do pedido
                var itemAtualizado = _AtualizarValoresItemPedido(item.Item1, custosCalculados, item.Item2, dbContext);

                itensComComposicoesAtualizados.Add(new Tuple<ItemPedidoFornecedor, List<Composicao>>(itemAtualizado, composicoesItem));
            });


            // The freight composition values × quantities are compared with the order's
            // ValorFrete, and only a mismatch triggers the equalization.
            if (pedidoFornecedor.ValorFrete != _CalcularSomatorioValorComposicoesFrete(itensComComposicoesAtualizados))
                return _EqualizarDiferencaCentavosComposicoesDeFrete(itensComComposicoesAtualizados, pedidoFornecedor.ValorFrete.Value);

            return itensComComposicoesAtualizados;

        }

        /// <summary>
        /// Método que lança a diferença de centavos do frete na composição de frete do último item, para que o somatório feche com o valor do frete
        /// </summary>
        private List<Tuple<ItemPedidoFornecedor, List<Composicao>>> _EqualizarDiferencaCentavosComposicoesDeFrete(List<Tuple<ItemPedidoFornecedor, List<Composicao>>> itensComComposicoes,
                                                                                                            decimal valorFrete)
        {
            // The difference is added to the Valor of the one composition with the FRETE sign in
            // the last item's list. The sum on the right is taken before the addition. For
            // example, with ValorFrete 10.00 and a sum of 9.99, 0.01 is added.
            itensComComposicoes.Select(x => x.Item2).LastOrDefault().Where(y => y.TipoPesquisa.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE).SingleOrDefault().Valor +=
                valorFrete - _CalcularSomatorioValorComposicoesFrete(itensComComposicoes);

            return itensComComposicoes;
        }

        /// <summary>
        /// The freight base is Σ (Preco × Quantidade + ValorIPI) over the items. For example, an
        /// item at 10 × 5 with IPI 5 gives 55, and with a second item of 45 the base is 100.
        /// </summary>
        private Func<List<ItemPedidoFornecedor>, decimal> _CalcularTotalItens = new MemoizeOneArgument<List<ItemPedidoFornecedor>, decimal>(listaItens =>
            listaItens.Aggregate(decimal.Zero, (soma, item) => { return soma + (item.Preco * item.Quantidade.Value + item.ValorIPI); })).Memoize();

        /// <summary>
        /// Computes the share from Preco × Quantidade only, without IPI, and returns it per unit.
        /// With Preco 10, Quantidade 5, a total of 200 and freight 40, the share is 50/200 = 0.25,
        /// which is 10 of freight or 2 per unit.
        /// </summary>
        private decimal _CalcularValorFreteProporcionalItem(ItemPedidoFornecedor itemPedido, decimal valorTotalItens, decimal valorFrete)
        {
            var participacaoNoFrete = itemPedido.Preco * itemPedido.Quantidade.Value / valorTotalItens;

            return valorFrete * participacaoNoFrete / itemPedido.Quantidade.Value;
        }

        /// <summary>
        /// The freight search type is the first TiposPesquisa row whose SinalOid or Oid equals the
        /// FRETE sign and whose TipoOid is PRECO_NOTA. It is null when none exists, which
        /// validation allows only when ValorFrete is zero.
        /// </summary>
        private Func<EnterpriseDBContext, TipoPesquisa> _ObterTipoPesquisaFrete = new MemoizeOneArgument<EnterpriseDBContext, TipoPesquisa>(dbContext =>
            dbContext.TiposPesquisa.Where(x => (x.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE || x.Oid == Oid.Categoria.TipoPesquisa.Sinal.FRETE)
                && x.TipoOid == Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_NOTA).FirstOrDefault()).Memoize();

        /// <summary>
        /// Selects the compositions to convert from percentage to absolute value: those whose type
        /// Oid is PRECO_NOTA or PRECO_LISTA and whose calculation type is PERCENTUAL.
        /// </summary>
        private Func<Composicao, bool> _AlterarTipoCalculo = composicao =>
        {
            return (composicao.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_NOTA ||
                    composicao.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_LISTA) &&
                    composicao.OidTipoCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL;
        };

        /// <summary>
        /// Switches the composition in place to calculation type VALOR and copies the absolute
        /// value that the cost service returned for the same OidTipoPesquisa. It returns the same
        /// object it was given.
        /// </summary>
        private Composicao _AlterarComposicaoPercentualParaValor(CalcularCustosOutput custos, Composicao composicao)
        {
            composicao.OidTipoCalculo = Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR;
            composicao.Valor = custos.ComposicoesComValorAbsoluto.Where(c => c.OidTipoPesquisa == composicao.OidTipoPesquisa).SingleOrDefault().ValorAbsoluto;
            return composicao;
        }

        /// <summary>
        /// Sums each item's freight composition Valor × Quantidade. For example, 2.2 per unit on 5
        /// units plus 4.5 on 10 units gives 11 + 45 = 56. SingleOrDefault throws if an item has
        /// more than one composition with the FRETE sign.
        /// </summary>
        private Func<List<Tuple<ItemPedidoFornecedor, List<Composicao>>>, decimal> _CalcularSomatorioValorComposicoesFrete =
            new MemoizeOneArgument<List<Tuple<ItemPedidoFornecedor, List<Composicao>>>, decimal>(itens =>
            itens.Aggregate(decimal.Zero, (acc, cur) =>
                acc + (cur.Item2.Where(x => x.TipoPesquisa.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE).SingleOrDefault().Valor * cur.Item1.Quantidade.Value))).Memoize();

        /// <summary>
        /// Builds the cost input from the item's price, quantity and product, the order's TPO and
        /// branch, and the state abbreviations of the supplier's and branch's commercial addresses.
        /// It also passes the Simples Nacional flags of the latest price search, which are false
        /// when there is no search, and one ComposicaoInput per composition. A result with status
        /// ERRO becomes an exception carrying the product code, which Executar catches before
        /// rolling back.
        /// </summary>
        private CalcularCustosOutput _CalcularCustosItemPedido(PedidoFornecedor pedidoFornecedor, EnterpriseDBContext dbContext,
            Tuple<ItemPedidoFornecedor, List<Composicao>> itemComComposicoes, ICalcularCustos calcularCustos)
        {
            // The supplier state further down comes from the first commercial address with city
            // and province Oids above 7 and a non-empty abbreviation. This is the same filter the
            // supplier lookup requires.
            var ultimaPesquisaItem = _BuscarUltimaPesquisaPrecoProduto((pedidoFornecedor.OidFornecedor.Value, itemComComposicoes.Item1.CodigoProduto, itemComComposicoes.Item1.Unidade, pedidoFornecedor.CodigoFilial, dbContext));

            var input = new CalcularCustosInput()
            {
                PrecoUnitario = itemComComposicoes.Item1.Preco,
                CodigoProduto = itemComComposicoes.Item1.CodigoProduto,
                EstadoFornecedor = _BuscarFornecedorComEnderecoComercialComUfPreenchida((pedidoFornecedor.OidFornecedor.Value, dbContext)).Enderecos
                    .Where(x => x.Classificacoes.Any(ce => ce.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL) && x.CidadeOid > 7
                    && x.Cidade.ProvinciaOid > 7 && x.Cidade.Provincia.Sigla != string.Empty).FirstOrDefault().Cidade.Provincia.Sigla,
                EstadoFilial = _ObterEnderecoComercialComSiglaUfPreenchidaDaFilial((_BuscarFilalPorCodigo((pedidoFornecedor.CodigoFilial, dbContext)), dbContext)).Cidade.Provincia.Sigla,
                Tpo = pedidoFornecedor.TPO,
                CodigoFilial = pedidoFornecedor.CodigoFilial,
                FornecedorSimplesNacional = ultimaPesquisaItem?.FornecedorSimplesNacional ?? false,
                TransportadorSimplesNacional = ultimaPesquisaItem?.TransportadorSimplesNacional ?? false,
                Quantidade = itemComComposicoes.Item1.Quantidade.Value,
                Composicoes = new List<ComposicaoInput>()
            };

            itemComComposicoes.Item2.ForEach(c =>
            {
                input.Composicoes.Add(new ComposicaoInput()
                {
                    OidTipoPesquisa = c.OidTipoPesquisa,
                    OidSinal = c.TipoPesquisa.SinalOid,
                    Valor = c.Valor,
                    TipoCalculo = c.OidTipoCalculo,
                });
            });

            ResultadoOperacao<CalcularCustosOutput> resultadoCalculoCustos = calcularCustos.Executar(input, dbContext);

            if (resultadoCalculoCustos.Status == StatusOperacao.ERRO)
            {
                throw new Exception("Erro ao calcular custos do item do pedido [Código Produto: " + itemComComposicoes.Item1.CodigoProduto + "]: " +
                    resultadoCalculoCustos.Erro?.Mensagem);
            }

            return resultadoCalculoCustos.Resultado;
        }

        /// <summary>
        /// Computes the freight share from the item total including IPI and stores it per unit.
        /// Preco 10, Quantidade 5 and ValorIPI 5 give 55; with a base of 100 and ValorFrete 20, the
        /// item gets 11, so Valor becomes 2.2. The composition is changed in place and returned.
        /// </summary>
        private Composicao _AtualizarValorComposicaoFrete(Composicao composicao, ItemPedidoFornecedor item, PedidoFornecedor pedidoFornecedor, decimal valorTotalItens)
        {
            var totalItem = item.Preco * item.Quantidade.Value + item.ValorIPI;

            var participacaoNoFrete = totalItem / valorTotalItens;
            var valorFreteParaOItem = pedidoFornecedor.ValorFrete.Value * participacaoNoFrete;

            composicao.Valor = valorFreteParaOItem / item.Quantidade.Value;

            return composicao;
        }

        /// <summary>
        /// Copies the cost result onto the item in place. PrecoLista comes from the
        /// purchase-invoice price, ValorIPI is the unit IPI × Quantidade, and AliquotaIPI comes
        /// from the IPI composition when one exists. PrecoUnitarioFinal is PrecoCusto minus the
        /// anticipated ST and minus the non-included expenses; for example, 120 − 5 − 3 = 112.
        /// </summary>
        private ItemPedidoFornecedor _AtualizarValoresItemPedido(ItemPedidoFornecedor itemPedido, CalcularCustosOutput custos, List<Composicao> composicoesItem, EnterpriseDBContext dbContext)
        {
            itemPedido.PrecoLista = custos.PrecoNFCompra;

            itemPedido.ValorIPI = custos.ValorIPI * itemPedido.Quantidade.Value;
            itemPedido.AliquotaIPI = composicoesItem.Where(x => x.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI)?.FirstOrDefault()?.Valor
                ?? itemPedido.AliquotaIPI;

            itemPedido.PrecoCusto = custos.PrecoCusto;
            itemPedido.ValorSubstituicaoTributaria = custos.ValorST;
            itemPedido.ValorTributacaoAntecipada = custos.ValorSTAntecipada;
            itemPedido.PercentualSubstituicaoTributaria = custos.PercentualSubstituicao;

            itemPedido.PrecoUnitarioFinal = custos.PrecoCusto - custos.ValorSTAntecipada - _ObterSomatorioComposicoesDespesasasNaoInclusas(custos, composicoesItem);

            return itemPedido;
        }

        /// <summary>
        /// Soma de todas as composições que são do tipo 'DESPESA NÃO INCLUSA'
        /// </summary>
        private decimal _ObterSomatorioComposicoesDespesasasNaoInclusas(CalcularCustosOutput custos, List<Composicao> composicoesItem)
        {
            // Adds the non-included expense compositions that are not the IPI rate and whose
            // search type is not based on IPI. VALOR compositions count their own Valor; others
            // count the absolute value from the cost result. For example, a VALOR composition of 2
            // plus a percentage one worth 1 gives 3.
            var soma = decimal.Zero;
            var composicoes = composicoesItem
                .Where(c => c.OidTipoPesquisa != Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI && c.TipoPesquisa.BaseComIPI == false
                    && c.TipoPesquisa.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_NAO_INCLUSA).ToList();

            composicoes?.ForEach(composicao =>
            {
                soma += composicao.OidTipoCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR ? composicao.Valor :
                    custos.ComposicoesComValorAbsoluto.Where(c => c.OidTipoPesquisa == composicao.OidTipoPesquisa).SingleOrDefault().ValorAbsoluto;
            });

            return soma;
        }

        /// <summary>
        /// Inserts and saves one history row that names the API version and is stamped with the
        /// database date and time. A null user becomes Oid 7.
        /// </summary>
        private void _GravarHistoricoPedidoDeCompra(PedidoFornecedor pedidoFornecedor, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            var historicoPedidoCompra = new HistoricoPedidoCompra()
            {
                OidUsuario = oidUsuario ?? 7,
                Historico = "Pedido criado via API Enterprise - Versão " + Utils.ObterVersao._(),
                NumeroPedido = pedidoFornecedor.NumeroPedido,
                Data = new ObterDataHoraBD().Executar(dbContext),
                CodigoFilial = pedidoFornecedor.CodigoFilial,
                CodigoSenhaLiberacao = string.Empty
            };

            dbContext.Add(historicoPedidoCompra);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Installments follow the payment condition's Parcelas, ordered by Ordem. With none, the
        /// order gets zero installments, no first payment date and an empty list. Otherwise one
        /// supplier forecast is saved per installment and their count goes into
        /// QuantidadeParcelasGeradas. DataPrimeiroPagamento is set only when the first forecast has
        /// the A_VISTA type.
        /// </summary>
        private List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>> _GerarParcelasPedidoFornecedor(PedidoFornecedor pedidoFornecedor, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            var parcelas = dbContext.Parcelas.Where(x => x.FormaDePagarOid == pedidoFornecedor.OidCondicaoPagamento)
                .OrderBy(x => x.Ordem).ToList();

            if (!parcelas.Any())
            {
                pedidoFornecedor.QuantidadeParcelasGeradas = 0;
                pedidoFornecedor.DataPrimeiroPagamento = null;

                dbContext.Update(pedidoFornecedor);

                return new List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>>();
            }

            var previsoesFornecedor = _GerarPrevisoesFornecedor(pedidoFornecedor, dbContext, parcelas,
                totalParcelas: parcelas.Count, parcelaAtual: 1, previsoesFornecedor: new List<PrevisaoFornecedor>());

            pedidoFornecedor.QuantidadeParcelasGeradas = Convert.ToInt16(previsoesFornecedor.Count);
            pedidoFornecedor.DataPrimeiroPagamento = previsoesFornecedor[0].TipoParcela == Utils.Constantes.TipoParcelaPrevisaoFornecedor.A_VISTA ?
                previsoesFornecedor[0].DataPrevisao : (DateTime?)null;

            dbContext.Update(pedidoFornecedor);

            // These pairs of forecasts are also returned in the operation output.
            return _GerarPrevisoesFluxoParaParcelas(previsoesFornecedor, pedidoFornecedor, oidUsuario, dbContext);
        }

        /// <summary>
        /// Reads the TPO's three integration values for the forecast titles. A missing result, or
        /// text that is not an integer, becomes 0. Cash-flow forecasts are created for the
        /// installments only when at least one title Oid is above 7; otherwise every pair carries
        /// null.
        /// </summary>
        private List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>> _GerarPrevisoesFluxoParaParcelas(List<PrevisaoFornecedor> previsoesFornecedor, PedidoFornecedor pedidoFornecedor,
            int? oidUsuario, EnterpriseDBContext dbContext)
        {
            var parcelasPedidoFornecedor = new List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>>();

            Func<int, int> _ObterTpoIntegracao = (int oidTpoIntegracao) =>
            {
                var tpoIntegracao = new Enterprise.UseCases.TPO.ObterValorIntegracaoTpO();
                var input = new ObterValorIntegracaoTpOInput
                {
                    TPO = pedidoFornecedor.TPO,
                    OidTpoIntegracao = oidTpoIntegracao
                };
                var result = tpoIntegracao.Executar(input, dbContext, true);
                var value = result.Resultado?.Valor ?? 0.ToString();

                bool ConverterParaInt(string v) => int.TryParse(v, out _);

                return ConverterParaInt(value) ? Convert.ToInt32(value) : 0;
            };

            var oidTituloPrevisto1 = _ObterTpoIntegracao(Oid.TpoIntegracao.TITULO_PREVISTO_1);
            var oidTituloPrevisto2 = _ObterTpoIntegracao(Oid.TpoIntegracao.TITULO_PREVISTO_2);
            var oidTituloPrevisto3 = _ObterTpoIntegracao(Oid.TpoIntegracao.TITULO_PREVISTO_3);

            bool gerarPrevisaoFluxo = oidTituloPrevisto1 > 7 || oidTituloPrevisto2 > 7 || oidTituloPrevisto3 > 7;

            var totalPrevisoes = previsoesFornecedor.Count;

            previsoesFornecedor.ForEach(previsao =>
            {
                // parcelaAtual is the zero-based index from IndexOf and is used only in the
                // forecast name.
                var parcelaAtual = previsoesFornecedor.IndexOf(previsao);
                PrevisaoFluxo previsaoFluxo = gerarPrevisaoFluxo ? _GerarPrevisaoFluxo(previsao, pedidoFornecedor.OidFornecedor.Value,
                    parcelaAtual, totalPrevisoes, oidTituloPrevisto1, oidTituloPrevisto2, oidTituloPrevisto3, oidUsuario, dbContext) : null;

                parcelasPedidoFornecedor.Add(new Tuple<PrevisaoFornecedor, PrevisaoFluxo>(previsao, previsaoFluxo));
            });

            return parcelasPedidoFornecedor;
        }


        /// <summary>
        /// Creates one cash-flow forecast with a new Oid, the installment's date and value, the
        /// branch Oid and the three titles. Its name reads like 'Pedido: 121 0/3 - &lt;date&gt; -
        /// &lt;supplier name&gt;'. The forecast is saved first, then the supplier forecast is
        /// linked to it through OidPrevisaoFluxo and saved again.
        /// </summary>
        private PrevisaoFluxo _GerarPrevisaoFluxo(PrevisaoFornecedor previsao, int oidFornecedor, int parcelaAtual, int totalParcelas,
            int oidTituloPrevisto1, int oidTituloPrevisto2, int oidTituloPrevisto3, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            // Database time, not local time, stamps the creation and audit fields and appears in
            // the name.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            var fornecedor = _BuscarFornecedorComEnderecoComercialComUfPreenchida((oidFornecedor, dbContext));

            var nomePrevisaoFluxo = $"Pedido: { previsao.NumeroPedido } { parcelaAtual }/{ totalParcelas } - { dataHoraBD.Date} - { fornecedor.Nome}";

            var previsaoFluxo = new PrevisaoFluxo()
            {
                Oid = new GerarOid().Executar<PrevisaoFluxo>(dbContext),
                EscopoOid = 7,
                CriadoPorOid = oidUsuario,
                AtualizadoPorOid = oidUsuario,
                Codigo = string.Empty,
                CriadoEm = dataHoraBD,
                AtualizadoEm = dataHoraBD,
                Nome = nomePrevisaoFluxo,
                Excluido = false,
                Data = previsao.DataPrevisao,
                Valor = previsao.ValorPrevisao,
                OidFilial = _BuscarFilalPorCodigo((previsao.CodigoFilial, dbContext)).Oid,
                OidTitulo1 = oidTituloPrevisto1,
                OidTitulo2 = oidTituloPrevisto2,
                OidTitulo3 = oidTituloPrevisto3
            };

            previsaoFluxo.PreservarCamposDeAuditoriaPreenchidos();

            dbContext.SaveOrUpdateEntity(previsaoFluxo);

            //Apontar 
            previsao.OidPrevisaoFluxo = previsaoFluxo.Oid;
            dbContext.SaveOrUpdateEntity(previsao);

            return previsaoFluxo;
        }

        /// <summary>
        /// Recursive. Each call builds installment parcelaAtual (1-based), saves it, and then
        /// either recurses with parcelaAtual + 1 or, on the last installment, returns every
        /// forecast stored for the order number. Non-last installments are ValorPedido × Percentual
        /// / 100, rounded to 2 places; the last one takes what remains so the total matches. For
        /// example, 100 split at 33.33% three times gives 33.33, 33.33 and 33.34.
        /// </summary>
        private List<Models.PrevisaoFornecedor> _GerarPrevisoesFornecedor(PedidoFornecedor pedidoFornecedor, EnterpriseDBContext dbContext,
            List<Models.Parcela> parcelas, int totalParcelas, int parcelaAtual, List<PrevisaoFornecedor> previsoesFornecedor)
        {
            Func<decimal, decimal> ArrendondarComDuasCasas = valor => decimal.Round(valor, 2);
            Func<bool> ehUltimaParcela = () => totalParcelas == parcelaAtual;
            Func<decimal> ValorParaPagarRestante = () => ArrendondarComDuasCasas(((decimal)pedidoFornecedor.ValorPedido) - previsoesFornecedor.Sum(x => x.ValorPrevisao));
            Func<decimal> ValorParcelaAtual = () => ArrendondarComDuasCasas((pedidoFornecedor.ValorPedido.Value * (parcelas[parcelaAtual - 1].Percentual.Value) / new decimal(100.0)));
            // The TipoParcela code is 0 for A_VISTA, 1 for ENTRADA and 2 for any other installment
            // type.
            Func<int> _ObterTipoParcela = () => parcelas[parcelaAtual - 1].TipoOid == Oid.Categoria.TipoParcela.A_VISTA ? 0 :
                parcelas[parcelaAtual - 1].TipoOid == Oid.Categoria.TipoParcela.ENTRADA ? 1 : 2;

            // The due date is now plus NumeroDeDias. A Saturday moves 2 days and a Sunday 1 day,
            // so both land on the following Monday. The time of day is kept from DateTime.Now.
            Func<DateTime> _DataPrevisaoComBaseNaParcelaAtual = () =>
            {
                var dataPrevisao = DateTime.Now.AddDays(Convert.ToDouble(parcelas[parcelaAtual - 1].NumeroDeDias));

                if (dataPrevisao.DayOfWeek == DayOfWeek.Saturday)
                    return dataPrevisao.AddDays(2);
                else if (dataPrevisao.DayOfWeek == DayOfWeek.Sunday)
                    return dataPrevisao.AddDays(1);

                return dataPrevisao;
            };

            // Item is the largest Item in PrevisoesFornecedores plus 1. The SaveChanges right
            // after each insert lets the next installment see this one.
            var previsaoFornecedor = new PrevisaoFornecedor
            {
                TipoParcela = _ObterTipoParcela(),
                ValorPrevisao = ehUltimaParcela() ? ValorParaPagarRestante() : ValorParcelaAtual(),
                DataPrevisao = _DataPrevisaoComBaseNaParcelaAtual(),
                TPO = pedidoFornecedor.TPO,
                CodigoFilial = pedidoFornecedor.CodigoFilial,
                NumeroPedido = pedidoFornecedor.NumeroPedido,
                NumeroParcela = parcelaAtual,
                Item = dbContext.PrevisoesFornecedores.Select(x => x.Item).Max() + 1
            };

            dbContext.Add(previsaoFornecedor);
            dbContext.SaveChanges();
            previsoesFornecedor.Add(previsaoFornecedor);

            // The final list is read back from the database by NumeroPedido rather than taken from
            // the in-memory list.
            return ehUltimaParcela() ? dbContext.PrevisoesFornecedores.Where(x => x.NumeroPedido == pedidoFornecedor.NumeroPedido).ToList() :
                _GerarPrevisoesFornecedor(pedidoFornecedor, dbContext, parcelas, totalParcelas, parcelaAtual + 1, previsoesFornecedor);
        }

        /// <summary>
        /// For each item, makes sure an ItemFilEst row exists for the branch and product, then adds
        /// Quantidade × FatorConversao to its QtdePed. For example, 10 boxes with factor 12 add
        /// 120.
        /// </summary>
        private void _GerarOuAtulizarRegistrosItemFilialEstoque(List<ItemPedidoFornecedor> itensPedidoFornecedor, EnterpriseDBContext dbContext)
        {
            itensPedidoFornecedor.ForEach(x =>
            {
                //Atualiza os itens fil est
                //Quantidade do pedido * fatorC
                var qtdePedidoTotal = x.Quantidade.Value * x.FatorConversao;

                // Raw SQL with the nolock table hint. EF Core sends the branch and product as
                // parameters for the {0} and {1} placeholders.
                var itemFilEst = dbContext.ItensFiliaisEstoque
                    .FromSqlRaw("SELECT * FROM ItemFilEst (nolock) WHERE Filial = {0} AND CodPro = {1} ", x.CodigoFilial, x.CodigoProduto).SingleOrDefault();

                // A missing row is inserted with zero quantities. If that insert throws, the error
                // is logged and processing continues, so the UPDATE below still runs.
                if (itemFilEst == null)
                {
                    try
                    {
                        //insert
                        itemFilEst = new ItemFilialEstoque()
                        {
                            CodigoFilial = x.CodigoFilial,
                            CodigoProduto = x.CodigoProduto,
                            DigitoVerificador = x.DigitoVerificador,
                            QuantidadePedido = 0,
                            Quantidade = 0,
                            QuantidadeReservada = 0,
                            //todas as outras propriedades iniciam em 0 ou null
                        };
                        dbContext.SaveOrUpdateEntity(itemFilEst);
                    }
                    catch (System.Exception ex)
                    {
                        var log = new Log(nameof(CadastrarPedidoDeCompra), new string[] { MethodBase.GetCurrentMethod().Name });
                        log.Error($"erro ao inserir ItemFilEst Filial=[{itemFilEst.CodigoFilial}] - codpro = [{itemFilEst.CodigoProduto}]- será ignorado -- {ex.ToString()}");
                    }
                }
                // The doubled braces in the interpolated string leave literal {0}, {1} and {2}, so
                // ExecuteSqlRaw sends the quantity, branch and product as parameters rather than
                // as text.
                dbContext.Database.ExecuteSqlRaw($"UPDATE itemfilest SET QtdePed = QtdePed+{{0}} where filial = {{1}} and codpro = {{2}} ", qtdePedidoTotal, x.CodigoFilial, x.CodigoProduto);
            });
        }

        /// <summary>
        /// Pairs each item with its compositions, keeping the item order.
        /// </summary>
        private List<Tuple<ItemPedidoFornecedor, List<Composicao>>> _GerarComposicoesDePreco(List<ItemPedidoFornecedor> itensPedidoFornecedor, PedidoDeCompraInput dados, EnterpriseDBContext dbContext)
        {
            var itensComComposicoes = new List<Tuple<ItemPedidoFornecedor, List<Composicao>>>();

            itensPedidoFornecedor.ForEach(item =>
            {
                itensComComposicoes.Add(new Tuple<ItemPedidoFornecedor, List<Composicao>>(item, _GerarComposicoesItemPedido(item, dados, dbContext)));
            });

            return itensComComposicoes;
        }

        /// <summary>
        /// Compositions start from the latest price search for the same supplier, product, unit
        /// and, when so configured, branch. Each of its compositions with Valor above 0 is copied,
        /// except IPI when the item brings its own rate and freight when the order has freight.
        /// Those two are then added fresh: IPI from the item rate, and freight with Valor 0 to be
        /// filled later. Skipped entries are added as null and removed at the end.
        /// </summary>
        private List<Composicao> _GerarComposicoesItemPedido(ItemPedidoFornecedor itemPedido, PedidoDeCompraInput dados, EnterpriseDBContext dbContext)
        {
            var ultimaPesquisaItem = _BuscarUltimaPesquisaPrecoProduto((dados.OidFornecedor, itemPedido.CodigoProduto, itemPedido.Unidade, dados.CodigoFilial, dbContext));

            // 7 is used when no search exists, and the composition query runs only for Oids above
            // 7.
            var oidUltimaPesquisaItem = ultimaPesquisaItem?.Oid ?? 7;

            var composicoesDaUltimaPesquisa = oidUltimaPesquisaItem > 7
                ? dbContext.Composicoes.Select(x => x)
                    .Include(x => x.Pesquisa)
                    .Include(x => x.TipoPesquisa)
                    .Where(c => c.OidPesquisa == oidUltimaPesquisaItem && c.Valor > 0).ToList()
                : null;

            var novasComposicoes = new List<Composicao>();

            composicoesDaUltimaPesquisa?.ForEach(composicaoAnterior =>
            {
                novasComposicoes.Add(
                    (composicaoAnterior.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI && itemPedido.AliquotaIPI > decimal.Zero) ||
                    (composicaoAnterior.TipoPesquisa.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE && dados.ValorFrete > decimal.Zero)
                        ? null
                        : _GerarComposicaoBaseadaEmComposicaoPreExistente(itemPedido, dados, dbContext, composicaoAnterior));
            });

            novasComposicoes.Add(itemPedido.AliquotaIPI > decimal.Zero ? _GerarComposicaoAliquotaIPI(itemPedido, dbContext) : null);
            novasComposicoes.Add(dados.ValorFrete > decimal.Zero ? _GerarComposicaoFrete(itemPedido, dbContext) : null);

            return novasComposicoes.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Loads the person with classifications and addresses down to the province. It returns the
        /// person only if the Oid is above 7, a classification has Oid 7 or category FORNECEDOR,
        /// and a commercial address has city and province Oids above 7 and a non-empty
        /// abbreviation; otherwise it returns null.
        /// </summary>
        private Func<System.ValueTuple<int, EnterpriseDBContext>, Pessoa> _BuscarFornecedorComEnderecoComercialComUfPreenchida = new MemoizeOneArgument<System.ValueTuple<int, EnterpriseDBContext>, Pessoa>((input) =>
        {
            return input.Item2.Pessoas.Select(x => x).Include(x => x.Classificacoes).ThenInclude(x => x.Categoria).Include(x => x.Enderecos)
                .ThenInclude(x => x.Classificacoes).ThenInclude(x => x.Categoria).Include(x => x.Enderecos).ThenInclude(x => x.Cidade).ThenInclude(x => x.Provincia)
                .SingleOrDefault(x => x.Oid == input.Item1 && x.Oid > 7 && x.Classificacoes != null && x.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oid.Classificacao.FORNECEDOR) &&
                x.Enderecos != null && x.Enderecos.Any(e => e.Classificacoes != null && e.Classificacoes.Any(ce => ce.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL)
                && e.CidadeOid > 7 && e.Cidade.ProvinciaOid > 7 && e.Cidade.Provincia.Sigla != string.Empty));
        }).Memoize();

        /// <summary>
        /// Returns the first person with that Oid and a classification with Oid 7 or category
        /// FORNECEDOR, without loading related data.
        /// </summary>
        private Func<System.ValueTuple<int, EnterpriseDBContext>, Pessoa> _BuscarFornecedor = new MemoizeOneArgument<System.ValueTuple<int, EnterpriseDBContext>, Pessoa>((input) =>
        {
            return input.Item2.Pessoas.Where(p => p.Oid == input.Item1).Where(x => x.Classificacoes != null &&
                x.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oid.Classificacao.FORNECEDOR)).FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Finds the branch by CodigoFilial. SingleOrDefault gives null when none exists and throws
        /// when two rows share the code.
        /// </summary>
        private Func<System.ValueTuple<string, EnterpriseDBContext>, Filial> _BuscarFilalPorCodigo = new MemoizeOneArgument<System.ValueTuple<string, EnterpriseDBContext>, Filial>((input) =>
        {
            return input.Item2.Filiais.Where(x => x.CodigoFilial == input.Item1).SingleOrDefault();
        }).Memoize();

        /// <summary>
        /// Returns null for a null branch. Otherwise it returns the first address of the branch's
        /// person Oid that is classified COMERCIAL and whose province has an Oid above 7 and a
        /// non-empty abbreviation.
        /// </summary>
        private Func<System.ValueTuple<Filial, EnterpriseDBContext>, Endereco> _ObterEnderecoComercialComSiglaUfPreenchidaDaFilial = new MemoizeOneArgument<System.ValueTuple<Filial, EnterpriseDBContext>, Endereco>((input) =>
        {
            if (input.Item1 == null)
                return null;
            return input.Item2.Enderecos.Select(x => x).Include(x => x.Classificacoes).ThenInclude(x => x.Categoria).Include(x => x.Cidade).ThenInclude(x => x.Provincia)
                .Where(x => x.PessoaOid == input.Item1.Oid && x.Classificacoes != null && x.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL) &&
                x.Cidade.Provincia.Sigla != string.Empty && x.Cidade.Provincia.Oid > 7).FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Método que busca a última pesquisa de preço do produto do item.
        /// </summary>
        private readonly Func<System.ValueTuple<int, string, string, string, EnterpriseDBContext>, Pesquisa> _BuscarUltimaPesquisaPrecoProduto = new MemoizeOneArgument<System.ValueTuple<int, string, string, string, EnterpriseDBContext>, Pesquisa>((input) =>
        {
            var (fornecedorOid, CodigoProduto, Unidade, CodigoFilial, dbContext) = input;

            var pesquisaCompraPorFilial = _ObterValorParametroConsiderarFilialPesquisa(dbContext);

            // The unit symbol is turned into its Oid; an unknown symbol gives 0 from
            // FirstOrDefault.
            int unidadeProdutoOid = dbContext.Unidades.Where(p => p.Simbolo == Unidade).Select(p => p.Oid).FirstOrDefault();

            var pesquisa = dbContext.Pesquisas.AsNoTracking()
                .Where(p => p.CodigoExterno == CodigoProduto)
                .Where(p => p.UnidadeOid == unidadeProdutoOid)
                .Where(p => p.FornecedorOid == fornecedorOid);

            // The branch filter applies only when the PESQUISA_PRECO_POR_FILIAL parameter trims to
            // 'S'. An empty or absent parameter searches across all branches.
            if (pesquisaCompraPorFilial?.Trim() == "S")
            {
                pesquisa = pesquisa.Where(x => x.CodigoFilial == CodigoFilial);
            }

            // The search with the highest Oid is taken as the latest one; the result is null when
            // nothing matches.
            return pesquisa.OrderByDescending(x => x.Oid)
                .FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Finds a search type by Oid and returns null when it is absent.
        /// </summary>
        private Func<System.ValueTuple<int, EnterpriseDBContext>, TipoPesquisa> _ObterTipoPesquisa = new MemoizeOneArgument<System.ValueTuple<int, EnterpriseDBContext>, TipoPesquisa>((input) => input.Item2.TiposPesquisa.Where(x => x.Oid == input.Item1).SingleOrDefault()).Memoize();

        /// <summary>
        /// Copies a previous search composition into the new order. It keeps the type and Valor,
        /// forces PERCENTUAL for IPI and VALOR for types with the freight sign, and otherwise keeps
        /// the previous calculation type. The copy gets a new Oid plus the item's order number and
        /// product code.
        /// </summary>
        private Composicao _GerarComposicaoBaseadaEmComposicaoPreExistente(ItemPedidoFornecedor itemPedido, PedidoDeCompraInput dados, EnterpriseDBContext dbContext,
            Composicao composicaoPreExistente)
        {
            return new Composicao()
            {
                Oid = new GerarOid().Executar<Composicao>(dbContext),
                OidPesquisa = 7,
                OidTipoPesquisa = composicaoPreExistente.OidTipoPesquisa,
                TipoPesquisa = _ObterTipoPesquisa((composicaoPreExistente.OidTipoPesquisa, dbContext)),
                OidDetalheOrdem = 7,
                OidFornecedorColeta = 7,
                OidTipoCalculo = composicaoPreExistente.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI ?
                    Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL :
                    composicaoPreExistente.TipoPesquisa.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE ?
                        Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR : composicaoPreExistente.OidTipoCalculo,
                Valor = composicaoPreExistente.Valor,
                NumeroOrdem = 7,
                Item = 7.ToString(),
                NumeroPedido = itemPedido.NumeroPedido,
                CodigoProduto = itemPedido.CodigoProduto
            };
        }

        /// <summary>
        /// The freight composition is created with Valor 0 and type VALOR; the freight pass later
        /// sets its per-unit value.
        /// </summary>
        private Composicao _GerarComposicaoFrete(ItemPedidoFornecedor itemPedido, EnterpriseDBContext dbContext)
        {
            var despesaPorFrete = _ObterTipoPesquisaFrete(dbContext);
            return new Composicao()
            {
                Oid = new GerarOid().Executar<Composicao>(dbContext),
                OidPesquisa = 7,
                OidTipoPesquisa = despesaPorFrete.Oid,
                TipoPesquisa = despesaPorFrete,
                OidDetalheOrdem = 7,
                OidFornecedorColeta = 7,
                OidTipoCalculo = Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR,
                Valor = 0,
                NumeroOrdem = 7,
                Item = 7.ToString(),
                NumeroPedido = itemPedido.NumeroPedido,
                CodigoProduto = itemPedido.CodigoProduto
            };
        }

        /// <summary>
        /// The IPI composition is a percentage holding the item's AliquotaIPI.
        /// </summary>
        private Composicao _GerarComposicaoAliquotaIPI(ItemPedidoFornecedor itemPedido, EnterpriseDBContext dbContext)
        {
            return new Composicao()
            {
                Oid = new GerarOid().Executar<Composicao>(dbContext),
                OidPesquisa = 7,
                OidTipoPesquisa = Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI,
                TipoPesquisa = _ObterTipoPesquisa((Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI, dbContext)),
                OidDetalheOrdem = 7,
                OidFornecedorColeta = 7,
                OidTipoCalculo = Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL,
                Valor = itemPedido.AliquotaIPI,
                NumeroOrdem = 7,
                Item = 7.ToString(),
                NumeroPedido = itemPedido.NumeroPedido,
                CodigoProduto = itemPedido.CodigoProduto
            };
        }

        /// <summary>
        /// Reads the branch parameter for automatic cross docking on purchase entry through
        /// ObterParametros with usarCache set. A blank or missing value gives false, and only 'S'
        /// after Trim gives true.
        /// </summary>
        public bool _ParametroTrabalhaCrossDockingAtivado(int oidFilial, EnterpriseDBContext dbContext)
        {
            var obterParametroInput = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.CROSS_DOCKING_AUTOMATICO_COMPRA,
                OidItem = oidFilial,
            };

            var uc = new Enterprise.UseCases.Parametro.ObterParametros();
            var resultado = uc.Executar(obterParametroInput, dbContext, usarCache: true);

            var obterParametroOutput = resultado.RBang();

            if (string.IsNullOrWhiteSpace(obterParametroOutput?.Valor))
                return false;


            return (obterParametroOutput.Valor?.Trim() == "S");
        }

        /// <summary>
        /// Returns the text of the Aditivos row in category PESQUISA_PRECO_POR_FILIAL with ItemOid
        /// 1, or an empty string when there is none. SingleOrDefault throws when more than one row
        /// matches.
        /// </summary>
        private static string _ObterValorParametroConsiderarFilialPesquisa(EnterpriseDBContext dbContext)
        {
            var aditivo =
                dbContext.Aditivos.Select(x => x).Include(x => x.DadoAdicional)
                .Where(x => x.DadoAdicional.CategoriaOid == Oid.Categoria.Parametro.PESQUISA_PRECO_POR_FILIAL && x.ItemOid == 1)
                .SingleOrDefault();
            if (aditivo == null) return string.Empty;
            return aditivo.ValorTexto;
        }

        /// <summary>
        /// Builds unsaved items from the input. NumeroItem is the 1-based position padded to 5
        /// digits, so the third item is '00003'. Preco is PrecoUnitario minus
        /// ValorDescontoUnitario, and DescontoUnitario is the discount as a percentage: 100 with 15
        /// off gives Preco 85 and DescontoUnitario 15. FatorConversao is the product's
        /// FatorConversao for Unidade2, FatorConversao3 for Unidade3, and 1 otherwise.
        /// </summary>
        private List<ItemPedidoFornecedor> _GerarItensPedidoFornecedor(int numeroPedido, PedidoDeCompraInput dados, EnterpriseDBContext dbContext)
        {
            var itensPedidoFornecedor = new List<ItemPedidoFornecedor>();

            dados.Itens.ForEach(item =>
            {
                var posicaoNaLista = dados.Itens.IndexOf(item) + 1;

                var numeroDoItem = posicaoNaLista.ToString().PadLeft(5, '0');

                var produto = dbContext.Produtos.Where(x => x.Codigo == item.CodigoProduto).SingleOrDefault();

                var itemPedido = new ItemPedidoFornecedor()
                {
                    NumeroPedido = numeroPedido,
                    CodigoFilial = dados.CodigoFilial,
                    CodigoProduto = item.CodigoProduto,
                    DigitoVerificador = produto.DigitoVerificador != null ? produto.DigitoVerificador.ToString() : string.Empty,
                    Quantidade = item.Quantidade,
                    AliquotaIPI = item.AliquotaIPI > 0 ? item.AliquotaIPI : 0,
                    Unidade = item.Unidade,
                    FatorConversao = item.Unidade.Trim() == produto.Unidade2?.Trim() ? produto.FatorConversao :
                                     item.Unidade.Trim() == produto.Unidade3?.Trim() ? produto.FatorConversao3 : 1,
                    Preco = item.PrecoUnitario - item.ValorDescontoUnitario,
                    PrecoBase = item.PrecoUnitario,
                    DescontoUnitario = (item.ValorDescontoUnitario / item.PrecoUnitario) * 100,
                    NumeroItem = numeroDoItem,
                    DataPrevisaoRecebimento = dados.DataPrevisaoEntrega,
                    DataPedido = dados.DataPedido,
                };

                itensPedidoFornecedor.Add(itemPedido);
            });

            return itensPedidoFornecedor;
        }

        /// <summary>
        /// Fills the header from the input with a newly reserved number and the default currency
        /// Oid; ValorPedido is left for _AtualizarValorPedido. Observacao goes to
        /// ObterFracaoDeUmTexto with size 100 and parts 1, 2 and 3, which matches the 300-character
        /// validation limit.
        /// </summary>
        private PedidoFornecedor _GerarPedidoFornecedor(PedidoDeCompraInput dados, EnterpriseDBContext dbContext)
        {
            var numeroPedido = _GerarNumeroPedidoDeFornecedor(dbContext);

            var pedidoFornecedor = new PedidoFornecedor()
            {
                NumeroPedido = numeroPedido,
                CodigoFilial = dados.CodigoFilial,
                CodigoComprador = dados.CodigoComprador,
                OidFornecedor = dados.OidFornecedor,
                TPO = dados.TPO,
                DataPedido = dados.DataPedido,
                OidCondicaoPagamento = dados.OidCondicaoPagamento,
                DataPrevisaoFaturamento = dados.DataPrevisaoFaturamento,
                DataPrevisaoEntrega = dados.DataPrevisaoEntrega,
                ValorFrete = dados.ValorFrete,
                Observacao = new ObterFracaoDeUmTexto().Obter(dados.Observacao, 100, 1),
                Observacao2 = new ObterFracaoDeUmTexto().Obter(dados.Observacao, 100, 2),
                Observacao3 = new ObterFracaoDeUmTexto().Obter(dados.Observacao, 100, 3),
                Deposito = false,
                OidMoeda = _ObterMoedaPadrao(dbContext).Oid,
                TipoFreteCIF = false,
                FretePorPeso = dados.FretePorPeso.GetValueOrDefault(),
                Transportadora = dados.Transportadora ?? string.Empty,
                FilialAbastecimento = dados.FilialAbastecimento ?? string.Empty
            };

            return pedidoFornecedor;
        }
    }
}
