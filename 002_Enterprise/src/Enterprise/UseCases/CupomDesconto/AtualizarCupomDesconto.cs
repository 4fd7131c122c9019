/*
 * Updates an existing discount coupon from a partial input, where a null field means "keep the
 * stored value". Executar opens a transaction, runs _ExecutarValidacoes and, only when every check
 * passes, _SalvarNoBanco. That method overwrites the coupon fields, reconciles its branch (filial)
 * and product links by set difference, and writes an operation log. Coupon lookups and the
 * include/exclude lists come from delegate fields wrapped in MemoizeOneArgument. Validation and
 * saving call these with the same keys, so both phases work from one shared set of lookups for the
 * life of this instance. Any exception rolls the transaction back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.CupomDesconto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace Enterprise.UseCases.CupomDesconto
{
    /// <summary>
    /// Stateful only through its memoized delegate fields, so any cached lookups belong to one
    /// instance and its calls.
    /// </summary>
    public class AtualizarCupomDesconto
    {
        /// <summary>
        /// Entry point. Returns the saved coupon on success, or an error result with code E000A
        /// that carries the validation message. For example, an invalid TipoDesconto of 5 yields
        /// E000A with the tipo-desconto message.
        /// </summary>
        public ResultadoOperacao<Contratos.CupomDescontoOutput> Executar(
            int idCupom,
            CupomDescontoInput dados,
            int oidUsuario,
            EnterpriseDBContext dBContext,
            ITransactionContext transactionContext
        )
        {
            // Everything from BeginTransaction onward is inside the try, so any exception from
            // validation, saving or logging reaches the Rollback below.
            try
            {
                // A null input is treated as an empty one: every optional check then passes, and
                // the save only touches OidUsuario and AtualizadoEm.
                dados = dados ?? new CupomDescontoInput();

                //Inicia uma nova transação no banco de dados.
                transactionContext.BeginTransaction(dBContext);

                // Validation runs inside the open transaction, so its reads go through the same
                // context that the save will use.
                ResultadoValidacao<CupomDescontoInput> resultadoValidacao = _ExecutarValidacoes(idCupom, dados, dBContext);

                // No write happens on the failure branch; the ErroSistema wraps the pipeline's
                // message through ObterMensagemErro with the %mensagem placeholder.
                ResultadoOperacao<Contratos.CupomDescontoOutput> resultadoSalvarNoBanco = resultadoValidacao.DadosValidos
                    ? _SalvarNoBanco(idCupom, dados, oidUsuario, dBContext, transactionContext)
                    : new ResultadoOperacao<Contratos.CupomDescontoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem",  resultadoValidacao.Mensagem }
                            })
                        },
                    };

                //Confirma a transação no banco de dados.
                transactionContext.Commit();

                // Commit runs on both branches before returning, so a validation failure also ends
                // the transaction normally.
                return resultadoSalvarNoBanco;
            }
            catch (Exception error)
            {
                //Desfaz a transação no banco de dados.
                transactionContext.Rollback();

                // Whatever ObterResultadoOperacaoParaExcecao.Obter builds from the exception is
                // returned. The SingleOrDefault lookups in this class throw when more than one row
                // matches, which also lands here.
                return ObterResultadoOperacaoParaExcecao<Contratos.CupomDescontoOutput>.Obter(error);
            }
        }

        /// <summary>
        /// Builds the full list of checks and runs it once at the end. Conditions are passed as
        /// delegates, so most of them are evaluated inside pipeline.Executar, not when Adicionar is
        /// called. The include/exclude lists used by the loops below, however, are computed
        /// immediately while building.
        /// </summary>
        public ResultadoValidacao<CupomDescontoInput> _ExecutarValidacoes(int idCupom, CupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            // Loaded up front so the conflict checks can fall back to the stored dates,
            // ClienteMais, branches and products when the input omits them.
            Models.CupomDesconto cupomOriginal = _ObterCupom((idCupom, dbContext));

            // The lambdas ignore their x parameter and read the captured dados directly. The
            // cross-field checks fill a missing side with the stored value; for example, a stored
            // ValidadeInicial of day 5 and a new ValidadeFinal of day 3 fail the
            // final-versus-initial check.
            PipelineValidacoes<CupomDescontoInput> pipeline = new PipelineValidacoes<CupomDescontoInput>(dados)
                .Adicionar(
                    (x) => idCupom > 0,
                    (x) => $"O id do cupom deve ser maior que 0."
                )
                .Adicionar(
                    (x) => _ObterCupom((idCupom, dbContext)) != null,
                    (x) => $"Cupom não encontrado para o idCupom informado [{idCupom}]."
                )
                .Adicionar(
                    (x) => dados.Descricao != null ? !dados.Descricao.Trim().Equals(string.Empty) : true,
                    (x) => $"Campo 'Descricao' se informado deve ser diferente de vazio (\"\")."
                )
                .Adicionar(
                    (x) => !string.IsNullOrWhiteSpace(dados.Descricao) ? _ObterCupomPorDescricao((dados.Descricao, dbContext)) is null || _ObterCupomPorDescricao((dados.Descricao, dbContext)).Id == idCupom : true,
                    (x) => $"Já existe cupom cadastrado para a descrição informada [{dados.Descricao}]."
                )
                .Adicionar(
                    (x) => dados.TipoDesconto == null ? true : _ObterCupom((idCupom, dbContext)).Controles.Count == 0,
                    (x) => $"Não é permitido alterar o tipo do desconto pois o cupom possui orçamento/nota fiscal vinculado."
                )
                .Adicionar(
                    (x) => dados.TipoDesconto is not null ? dados.TipoDesconto > 0 && dados.TipoDesconto < 4 : true,
                    (x) => $"Tipo desconto deve ser 1, 2 ou 3. Onde 1 significa 'Percentual', 2 'Valor' e 3 'Frete grátis'."
                )
                .Adicionar(
                    (x) => dados.ValidadeInicial is not null ? dados.ValidadeInicial.Value >= DateTime.Today : true,
                    (x) => $"Campo 'ValidadeInicial' [{dados.ValidadeInicial.Value}] inválido."
                )
                .Adicionar(
                    (x) => dados.ValidadeFinal is not null ? dados.ValidadeFinal.Value >= DateTime.Today : true,
                    (x) => $"Campo 'ValidadeFinal' [{dados.ValidadeFinal.Value}] inválido."
                )
                .Adicionar(
                    (x) => dados.ValidadeFinal is null ? true : dados.ValidadeFinal.Value >= (dados.ValidadeInicial.HasValue ? dados.ValidadeInicial.Value : _ObterCupom((idCupom, dbContext)).ValidadeInicial),
                    (x) => $"Campo 'ValidadeFinal' [{dados.ValidadeFinal.Value}] deve ser maior ou igual a 'ValidadeInicial' [{dados.ValidadeInicial.Value}]."
                )
                .Adicionar(
                    (x) => dados.ValidadeInicial is null ? true : dados.ValidadeInicial.Value <= (dados.ValidadeFinal.HasValue ? dados.ValidadeFinal.Value : _ObterCupom((idCupom, dbContext)).ValidadeFinal),
                    (x) => $"Campo 'ValidadeFinal' [{dados.ValidadeFinal.Value}] deve ser maior ou igual a 'ValidadeInicial' [{dados.ValidadeInicial.Value}]."
                )
                .Adicionar(
                    (x) => dados.ClienteMais != null ? _ObterCupom((idCupom, dbContext)).Controles.Count == 0 : true,
                    (x) => $"Não é permitido alterar o valor de 'ClienteMais' pois o cupom possui orçamento/nota fiscal vinculado."
                )
                .Adicionar(
                    (x) => dados.ClienteMais != null ? dados.ClienteMais == "S" || dados.ClienteMais == "N" || dados.ClienteMais == "A" : true,
                    (x) => $"ClienteMais deve ser S, N ou A. Sendo S para 'Sim', N para 'Não' e A para 'Ambos'."
                )
                .Adicionar(
                    (x) => dados.ValorMinimoVenda is not null ? dados.ValorMinimoVenda >= decimal.Zero : true,
                    (x) => $"Campo 'ValorMinimoVenda' se informado, deve ser maior ou igual a 0."
                )
                .Adicionar(
                    (x) => dados.MaximoUtilizacao is not null ? dados.MaximoUtilizacao > 0 : true,
                    (x) => $"Campo 'MaximoUtilizacao' se informado, deve ser maior que 0."
                )
                .Adicionar(
                    (x) => dados.Filiais is not null ? dados.Filiais.Count > 0 : true,
                    (x) => $"É necessário informar pelo menos uma (1) filial aplicável ao cupom."
                )
                .Adicionar(
                    (x) => dados.TipoDesconto == null ? true : _ValidarTipoValorDesconto(
                        dados.ValorDesconto != null ? dados.ValorDesconto.Value : _ObterCupom((idCupom, dbContext)).ValorDesconto.GetValueOrDefault(),
                        dados.TipoDesconto.Value,
                        dados.ValorMinimoVenda != null ? dados.ValorMinimoVenda.Value : _ObterCupom((idCupom, dbContext)).ValorMinimoVenda.GetValueOrDefault()),
                    (x) => $"Campo 'ValorDesconto' deve ser 0 se o 'TipoDesconto' for Frete Gratis(3), para tipo Percentual (1), deve se maior que 0 e menor que 100 e para tipo Valor (2), deve se maior que 0 e menor que a venda mínima."
                )
                .Adicionar(
                    (x) => dados.ValorDesconto == null ? true : _ValidarTipoValorDesconto(
                        dados.ValorDesconto.Value,
                        dados.TipoDesconto != null ? dados.TipoDesconto.Value : _ObterCupom((idCupom, dbContext)).TipoDesconto,
                        dados.ValorMinimoVenda != null ? dados.ValorMinimoVenda.Value : _ObterCupom((idCupom, dbContext)).ValorMinimoVenda.GetValueOrDefault()),
                    (x) => $"Campo 'ValorDesconto' deve ser 0 se o 'TipoDesconto' for Frete Gratis(3), para tipo Percentual (1), deve se maior que 0 e menor que 100 e para tipo Valor (2), deve se maior que 0 e menor que a venda mínima."
                )
                .Adicionar(
                    (x) => dados.ValorMinimoVenda == null ? true : _ValidarTipoValorDesconto(
                        dados.ValorDesconto != null ? dados.ValorDesconto.Value : _ObterCupom((idCupom, dbContext)).ValorDesconto.GetValueOrDefault(),
                        dados.TipoDesconto != null ? dados.TipoDesconto.Value : _ObterCupom((idCupom, dbContext)).TipoDesconto,
                        dados.ValorMinimoVenda.Value),
                    (x) => $"Campo 'ValorDesconto' deve ser 0 se o 'TipoDesconto' for Frete Gratis(3), para tipo Percentual (1), deve se maior que 0 e menor que 100 e para tipo Valor (2), deve se maior que 0 e menor que a venda mínima."
                )
                .Adicionar(
                    (x) => dados.Produtos is not null ? dados.Produtos.Count > 0 : true,
                    (x) => $"É necessário informar pelo menos um (1) produto aplicável ao cupom."
                );

            // A date change can make this coupon overlap another one, so the conflict check runs
            // with the merged values: the new dates plus the stored ClienteMais, branches and
            // products wherever the input omits them.
            if (dados.ValidadeInicial.HasValue || dados.ValidadeFinal.HasValue)
            {
                // Evaluated by _ValidarProdutoNaoVinculadoCupom, which excludes this coupon's own
                // id from the search.
                pipeline.Adicionar(
                    (x) => _ValidarProdutoNaoVinculadoCupom(
                        idCupom,
                        dados.ValidadeInicial.HasValue ? dados.ValidadeInicial.Value : cupomOriginal.ValidadeInicial,
                        dados.ValidadeFinal.HasValue ? dados.ValidadeFinal.Value : cupomOriginal.ValidadeFinal,
                        dados.ClienteMais != null ? dados.ClienteMais : cupomOriginal.ClienteMais,
                        dados.Filiais ?? cupomOriginal.FilaisCupom.Select(f => f.CodigoFilial).ToList(),
                        dados.Produtos ?? cupomOriginal.ProdutosCupom.Select(p => p.CodigoProduto).ToList(),
                        dbContext
                    ),
                    (x) => $"# - Um dos produtos já foi cadastrado em outro Cupom de Desconto, para mesma validade, Cliente Mais e filial."
                );
            }

            // Only branches present in the input and absent from the stored coupon get checks.
            // With input ["01","02"] and stored ["02","03"], only "01" is checked here.
            _ObterFiliaisIncluir((dados, _ObterCupom((idCupom, dbContext))))?.ForEach(
                codigoFilial =>
                {
                    // The branch code must exist in Filiais. SingleOrDefault throws if the code
                    // matches more than one row.
                    pipeline.Adicionar(
                        (x) => dbContext.Filiais.Where(x => x.CodigoFilial == codigoFilial).SingleOrDefault() != null,
                        (x) => $"Filial não encontrada para o código [{codigoFilial}]."
                    );

                    // The arguments do not depend on codigoFilial, so every newly included branch
                    // adds the same conflict check, built from dados.Filiais and dados.Produtos as
                    // sent.
                    pipeline.Adicionar(
                        (x) => _ValidarProdutoNaoVinculadoCupom(
                            idCupom,
                            dados.ValidadeInicial.HasValue ? dados.ValidadeInicial.Value : cupomOriginal.ValidadeInicial,
                            dados.ValidadeFinal.HasValue ? dados.ValidadeFinal.Value : cupomOriginal.ValidadeFinal,
                            dados.ClienteMais != null ? dados.ClienteMais : cupomOriginal.ClienteMais,
                            dados.Filiais,
                            dados.Produtos,
                            dbContext
                        ),
                        (x) => $"## - Um dos produtos já foi cadastrado em outro Cupom de Desconto, para mesma validade, Cliente Mais e filial."
                    );
                }
            );

            // Branches that are stored but missing from the input are checked for use in sales;
            // with the example above, that is "03".
            _ObterFiliaisExcluir((dados, _ObterCupom((idCupom, dbContext))))?.ForEach(
                codigoFilial =>
                {
                    // Fails when any order or invoice control of this coupon belongs to that
                    // branch.
                    pipeline.Adicionar(
                        (x) => _ValidarExclusaoFilial(codigoFilial, idCupom, dbContext),
                        (x) => $"Não é possível excluir filial [{codigoFilial}] pois a mesma está vinculada a uma venda."
                    );
                });

            // Products removed from the coupon must not appear in its linked orders or invoices.
            _ObterProdutosExcluir((dados, _ObterCupom((idCupom, dbContext))))?.ForEach(
                codigoProduto =>
                {
                    pipeline.Adicionar(
                        (x) => _ValidarExclusaoProduto(codigoProduto, idCupom, dbContext),
                        (x) => $"Não é possível excluir produto [{codigoProduto}] pois o mesmo está vinculado a uma venda."
                    );
                });

            // Products that are new to the coupon must exist and must not conflict with another
            // coupon's validity, ClienteMais and branches.
            _ObterProdutosIncluir((dados, _ObterCupom((idCupom, dbContext))))?.ForEach(
                codigoProduto =>
                {
                    // The product code must exist in Produtos. SingleOrDefault throws if the code
                    // matches more than one row.
                    pipeline.Adicionar(
                        (x) => dbContext.Produtos.Where(x => x.Codigo == codigoProduto).SingleOrDefault() != null,
                        (x) => $"Produto não encontrado para o código [{codigoProduto}]."
                    );

                    // As with branches, every newly included product repeats one conflict check;
                    // only the message names codigoProduto.
                    pipeline.Adicionar(
                        (x) => _ValidarProdutoNaoVinculadoCupom(
                            idCupom,
                            dados.ValidadeInicial.HasValue ? dados.ValidadeInicial.Value : cupomOriginal.ValidadeInicial,
                            dados.ValidadeFinal.HasValue ? dados.ValidadeFinal.Value : cupomOriginal.ValidadeFinal,
                            dados.ClienteMais != null ? dados.ClienteMais : cupomOriginal.ClienteMais,
                            dados.Filiais,
                            dados.Produtos,
                            dbContext
                            ),
                        (x) => $"O produto [{codigoProduto}] já foi cadastrado em outro Cupom de Desconto, para mesma validade, Cliente Mais e filial."
                    );
                });

            // The outcome depends on PipelineValidacoes. Executar only reads DadosValidos and
            // Mensagem from it.
            return pipeline.Executar();
        }

        /// <summary>
        /// Returns true when codigoFilial is free to remove, meaning no order or invoice control of
        /// this coupon uses that branch.
        /// </summary>
        private bool _ValidarExclusaoFilial(string codigoFilial, int idCupom, EnterpriseDBContext dbContext)
        {
            // Both lists come from memoized lookups keyed by (idCupom, context), so repeated calls
            // for several branches share one result per key.
            List<CupomDescontoControle> contolesPedidos = _ObterControlesPedidosCupom((idCupom, dbContext));
            List<CupomDescontoControle> controlesNotas = _ObterControlesNotasCupom((idCupom, dbContext));

            // Collects the branch of each order that used the coupon; the NumeroPedido filter
            // drops the internal -1 markers.
            List<string> filiaisPedido = contolesPedidos
                            .Where(x => x.NumeroPedido > 0) // Valida somente pedidos cadastrados, tipo "-1" é utilizado em rotinas internas do programa para saber se o valor do cupom saldo do pedido já foi reduzido.
                            .ToList()
                            .Select(x => x.Pedido.Filial)
                            .ToList();

            // Invoices carry their branch in CodigoFilial; -1 markers are dropped in the same way
            // as for orders.
            List<string> filiaisNotas = controlesNotas
                            .Where(x => x.NumeroOrdem > 0) // Valida somente notas cadastradas, tipo "-1" é utilizado em rotinas internas do programa para saber se o valor do cupom saldo da nota já foi reduzido.
                            .Select(x => x.NotaFiscalSaida.CodigoFilial)
                            .ToList();

            // Fails if the branch appears on either side, orders or invoices.
            return !filiaisPedido.Contains(codigoFilial) && !filiaisNotas.Contains(codigoFilial);
        }

        /// <summary>
        /// Returns true when codigoProduto does not appear among the item codes gathered from the
        /// coupon's order and invoice controls.
        /// </summary>
        private bool _ValidarExclusaoProduto(string codigoProduto, int idCupom, EnterpriseDBContext dbContext)
        {
            List<CupomDescontoControle> controlesPedidos = _ObterControlesPedidosCupom((idCupom, dbContext));
            List<CupomDescontoControle> controlesNotas = _ObterControlesNotasCupom((idCupom, dbContext));

            // Takes the item list of the first qualifying order control. With no such control, the
            // result becomes an empty list.
            List<string> produtosPedido = controlesPedidos
                            .Where(x => x.NumeroPedido > 0) // Valida somente pedidos cadastrados, tipo "-1" é utilizado em rotinas internas do programa para saber se o valor do cupom saldo do pedido já foi reduzido.
                            .Select(x => x.Pedido.ItensPedido)
                            .FirstOrDefault()?
                            .Select(y => y.CodigoProduto)
                            .ToList() ?? new List<string>();

            // The invoice side works the same way, using ItensNota of the first qualifying invoice
            // control.
            List<string> produtosNota = controlesNotas
                            .Where(x => x.NumeroOrdem > 0) // Valida somente notas cadastradas, tipo "-1" é utilizado em rotinas internas do programa para saber se o valor do cupom saldo da nota já foi reduzido.
                            .Select(x => x.NotaFiscalSaida.ItensNota)
                            .FirstOrDefault()?
                            .Select(y => y.CodigoProduto)
                            .ToList() ?? new List<string>();

            // Fails if the product appears on either side.
            return !produtosPedido.Contains(codigoProduto) && !produtosNota.Contains(codigoProduto);
        }

        private bool _ValidarValorETipoDesconto(decimal valorDesconto, int idCupom, int? tipoDesconto, EnterpriseDBContext dbContext)
           => (valorDesconto == decimal.Zero && tipoDesconto == null && _ObterCupom((idCupom, dbContext)).TipoDesconto == (int)Models.TipoDescontoCupom.FreteGratis) ||
            (tipoDesconto != null && tipoDesconto == (int)Models.TipoDescontoCupom.FreteGratis && valorDesconto == decimal.Zero) ||
            (valorDesconto > decimal.Zero &&
            ((_ObterCupom((idCupom, dbContext)).TipoDesconto != (int)Models.TipoDescontoCupom.FreteGratis && tipoDesconto == null) ||
            (tipoDesconto != null && tipoDesconto != (int)Models.TipoDescontoCupom.FreteGratis)));

        /// <summary>
        /// Type 3 (free shipping) needs a discount of exactly 0, and type 1 (percentage) needs a
        /// discount between 0 and 100, exclusive. Any other type needs a positive discount below
        /// the minimum sale, unless that minimum is 0. For example, with type 2 and a minimum of
        /// 100, a discount of 30 passes, 150 fails, and with a minimum of 0 any positive discount
        /// passes.
        /// </summary>
        private bool _ValidarTipoValorDesconto(decimal valorDesconto, int tipoDesconto, decimal valorMinimoVenda)
            => tipoDesconto == (int)Models.TipoDescontoCupom.FreteGratis ? valorDesconto == decimal.Zero :
            tipoDesconto == (int)Models.TipoDescontoCupom.Percentual ? valorDesconto > decimal.Zero && valorDesconto < 100 :
            (valorDesconto > decimal.Zero && (valorMinimoVenda == decimal.Zero || valorDesconto < valorMinimoVenda));

        /// <summary>
        /// Returns true when no other coupon matches all four conditions. Its validity range must
        /// overlap, its ClienteMais must match or be "A", and it must share at least one branch and
        /// at least one product. The ranges for days 10–20 and 15–30 overlap, because 15 ≤ 20 and
        /// 30 ≥ 10.
        /// </summary>
        public bool _ValidarProdutoNaoVinculadoCupom(int idCupom, DateTime validadeInicial, DateTime validadeFinal, string clienteMais, List<string> filiais, List<string> produtos, EnterpriseDBContext dbContext)
        {
            // A stored "A" matches any requested clienteMais, while a requested "A" only matches
            // rows whose trimmed value is "A". The Includes load the link collections that the
            // filters read.
            return dbContext.CuponsDesconto
                .Include(x => x.FilaisCupom)
                .Include(x => x.ProdutosCupom)
                .Where(x => x.Id != idCupom)
                .Where(x => x.ValidadeInicial <= validadeFinal
                    && x.ValidadeFinal >= validadeInicial
                    && (x.ClienteMais.Trim() == clienteMais || x.ClienteMais.Trim() == "A")
                    && x.FilaisCupom.Where(f1 => filiais.Any(f2 => f1.CodigoFilial == f2)).FirstOrDefault() != null
                    && x.ProdutosCupom.Where(p1 => produtos.Any(p2 => p1.CodigoProduto == p2)).FirstOrDefault() != null)
                .FirstOrDefault() == null;
        }

        /// <summary>
        /// Syncs the branch link rows with dados.Filiais. A null or empty list yields null from
        /// both helpers, so the links stay unchanged.
        /// </summary>
        public void AlterarFiliais(CupomDescontoInput dados, Enterprise.Models.CupomDesconto cupom, EnterpriseDBContext dbContext)
        {
            // Removals are staged first, each one looked up by coupon id and branch code.
            _ObterFiliaisExcluir((dados, cupom))?.ForEach(
                codigoFilial =>
                {
                    // SingleOrDefault throws when more than one link row matches; inside Executar,
                    // that rolls the whole update back.
                    dbContext.Remove(
                       dbContext.FiliaisCuponsDesconto
                       .Where(x => x.IdCupomDesconto == cupom.Id && x.CodigoFilial == codigoFilial)
                       .SingleOrDefault()
                    );
                }
            );

            // New link rows only need the coupon id and branch code.
            _ObterFiliaisIncluir((dados, cupom))?.ForEach(
                codigoFilial =>
                {
                    CupomDescontoFilial filial = new CupomDescontoFilial();
                    filial.IdCupomDesconto = cupom.Id;
                    filial.CodigoFilial = codigoFilial;

                    dbContext.Add(filial);
                }
            );

            // One SaveChanges writes removals and additions together, inside the transaction
            // opened by Executar.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Same reconciliation as AlterarFiliais, applied to ProdutosCuponsDesconto using the
        /// product lists.
        /// </summary>
        public void AlterarProdutos(CupomDescontoInput dados, Enterprise.Models.CupomDesconto cupom, EnterpriseDBContext dbContext)
        {
            _ObterProdutosExcluir((dados, cupom))?.ForEach(
                codigoProduto =>
                {
                    dbContext.Remove(
                       dbContext.ProdutosCuponsDesconto
                       .Where(x => x.IdCupomDesconto == cupom.Id && x.CodigoProduto == codigoProduto)
                       .SingleOrDefault()
                    );
                }
            );

            _ObterProdutosIncluir((dados, cupom))?.ForEach(
                codigoProduto =>
                {
                    CupomDescontoProduto produto = new CupomDescontoProduto();
                    produto.IdCupomDesconto = cupom.Id;
                    produto.CodigoProduto = codigoProduto;

                    dbContext.Add(produto);
                }
            );

            // As with branches, nothing is written when dados.Produtos is null or empty.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Applies an already validated input. It expects the coupon to exist, because cupom is
        /// dereferenced without a null check, and it relies on Executar for the transaction.
        /// </summary>
        public ResultadoOperacao<Contratos.CupomDescontoOutput> _SalvarNoBanco(int idCupom, CupomDescontoInput dados, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The update timestamp comes from ObterDataHoraBD through this context, not from the
            // local clock.
            DateTime dataAtual = new ObterDataHoraBD().Executar(dbContext);

            // Same memoized key as validation, so this is the coupon instance that the checks and
            // list helpers used.
            Models.CupomDesconto cupom = _ObterCupom((idCupom, dbContext));

            // The history is built before the fields are overwritten, so it can still print the
            // old values.
            string historico = $"Alteração Cupom de Desconto - Código: [{idCupom}]";

            // Only three fields reach the history. For example, changing only the minimum sale
            // from 100 to 150 on coupon 7 yields "Alteração Cupom de Desconto - Código: [7], Val
            // min venda alt. de [100] para [150]".
            historico = dados.ValorMinimoVenda != null ? historico + $", Val min venda alt. de [{cupom.ValorMinimoVenda}] para [{dados.ValorMinimoVenda.Value}]" : historico;
            historico = dados.MaximoUtilizacao != null ? historico + $", Nº max de utiliz por CPF/CNPJ alt. de [{cupom.MaximoUtilizacao}] para [{dados.MaximoUtilizacao.Value}]" : historico;
            historico = dados.ValorDesconto != null ? historico + $", Valor do desconto alterado de [{cupom.ValorDesconto}] para [{dados.ValorDesconto.Value}]" : historico;

            // Each field keeps its stored value when the input is null. A non-null value, even one
            // that validation merely allowed, replaces it.
            cupom.Descricao = dados.Descricao != null ? dados.Descricao : cupom.Descricao;
            cupom.TipoDesconto = dados.TipoDesconto != null ? dados.TipoDesconto.Value : cupom.TipoDesconto;
            cupom.ValidadeInicial = dados.ValidadeInicial.HasValue ? dados.ValidadeInicial.Value : cupom.ValidadeInicial;
            cupom.ValidadeFinal = dados.ValidadeFinal.HasValue ? dados.ValidadeFinal.Value : cupom.ValidadeFinal;
            cupom.MaximoUtilizacao = dados.MaximoUtilizacao != null ? dados.MaximoUtilizacao.Value : cupom.MaximoUtilizacao;
            cupom.ValorMinimoVenda = dados.ValorMinimoVenda != null ? dados.ValorMinimoVenda.Value : cupom.ValorMinimoVenda;
            cupom.ClienteMais = dados.ClienteMais != null ? dados.ClienteMais : cupom.ClienteMais;
            // ValorDesconto is assigned as a nullable value, without .Value, unlike the fields
            // above.
            cupom.ValorDesconto = dados.ValorDesconto != null ? dados.ValorDesconto : cupom.ValorDesconto;
            cupom.Acumulativo = dados.Acumulativo != null ? dados.Acumulativo.Value : cupom.Acumulativo;
            cupom.Inativo = dados.Inativo != null ? dados.Inativo.Value : cupom.Inativo;
            cupom.AplicavelSobreProdutoEmOferta = dados.AplicavelSobreProdutoEmOferta != null ? dados.AplicavelSobreProdutoEmOferta.Value : cupom.AplicavelSobreProdutoEmOferta;
            // The user and timestamp are overwritten on every call, even when no other field
            // changed.
            cupom.OidUsuario = oidUsuario;
            cupom.AtualizadoEm = dataAtual;

            // The coupon row is saved before the link tables, which then use the same cupom.Id.
            dbContext.Update(cupom);
            dbContext.SaveChanges();

            // These run against the stored link collections loaded with the coupon, matching the
            // lists used during validation.
            AlterarFiliais(dados, cupom, dbContext);
            AlterarProdutos(dados, cupom, dbContext);

            // The log is written through the same context and transaction, so its outcome decides
            // the returned status.
            ResultadoOperacao<bool> resultadoLogOperacao = new GravarLogOperacao().Executar(
                _GerarDadosLog(cupom, oidUsuario, historico),
                dbContext,
                transactionContext
            );

            // On a log failure, Resultado is null and the log's Status and Erro are passed
            // through; on success, the updated entity is returned.
            return new ResultadoOperacao<Contratos.CupomDescontoOutput>()
            {
                Resultado = resultadoLogOperacao.Status == StatusOperacao.SUCESSO ? new Contratos.CupomDescontoOutput()
                {
                    Cupom = cupom
                } : null,
                Status = resultadoLogOperacao.Status,
                Erro = resultadoLogOperacao.Erro,
            };
        }

        /// <summary>
        /// Loads the coupon with its branches, products and controls, or null when the id is
        /// unknown. The key tuple includes the context instance.
        /// </summary>
        private Func<(int, EnterpriseDBContext), Models.CupomDesconto> _ObterCupom = new MemoizeOneArgument<(int, EnterpriseDBContext), Models.CupomDesconto>((input)
            => input.Item2.CuponsDesconto
                .Include(x => x.FilaisCupom)
                .Include(x => x.ProdutosCupom)
                .Include(x => x.Controles)
                .Where(x => x.Id == input.Item1)
                .SingleOrDefault())
            .Memoize();

        /// <summary>
        /// Looks a coupon up by trimmed stored description against the raw input text. It throws if
        /// several coupons share that description.
        /// </summary>
        private Func<(string, EnterpriseDBContext), Models.CupomDesconto> _ObterCupomPorDescricao = new MemoizeOneArgument<(string, EnterpriseDBContext), Models.CupomDesconto>((input) =>
            {
                Models.CupomDesconto cupom = input.Item2.CuponsDesconto
                    .Where(x => x.Descricao.Trim() == input.Item1)
                    .SingleOrDefault();
                // DisposeEntity is called on the result, which is null when no description
                // matches.
                input.Item2.DisposeEntity(cupom);
                return cupom;
            })
            .Memoize();

        /// <summary>
        /// Order controls of the coupon with their orders and order items, keeping only rows whose
        /// Pedido is not null.
        /// </summary>
        private Func<(int, EnterpriseDBContext), List<CupomDescontoControle>> _ObterControlesPedidosCupom = new MemoizeOneArgument<(int, EnterpriseDBContext), List<CupomDescontoControle>>((input)
             => input.Item2.ControlesCuponsDesconto
                .Include(x => x.Pedido)
                .ThenInclude(x => x.ItensPedido)
                .Where(x => x.IdCupomDesconto == input.Item1 && x.Pedido != null)
                .ToList())
             .Memoize();

        /// <summary>
        /// Invoice controls of the coupon with their invoices and invoice items, keeping only rows
        /// whose NotaFiscalSaida is not null.
        /// </summary>
        private Func<(int, EnterpriseDBContext), List<CupomDescontoControle>> _ObterControlesNotasCupom = new MemoizeOneArgument<(int, EnterpriseDBContext), List<CupomDescontoControle>>((input)
            => input.Item2.ControlesCuponsDesconto
               .Include(x => x.NotaFiscalSaida)
               .ThenInclude(x => x.ItensNota)
               .Where(x => x.IdCupomDesconto == input.Item1 && x.NotaFiscalSaida != null)
               .ToList())
            .Memoize();

        /// <summary>
        /// Input branches minus stored branches. Except also drops duplicates, so ["01","01"]
        /// against an empty store gives ["01"]. A null or empty input gives null.
        /// </summary>
        private Func<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>> _ObterFiliaisIncluir = new MemoizeOneArgument<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>>((input)
            => input.Item1.Filiais is null || input.Item1.Filiais.Count <= 0 ? null
                : input.Item1.Filiais.Except(input.Item2.FilaisCupom.Select(x => x.CodigoFilial).ToList()).ToList()
        ).Memoize();

        /// <summary>
        /// Stored branches minus input branches, and null when the input list is null or empty, so
        /// sending no list never deletes links.
        /// </summary>
        private Func<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>> _ObterFiliaisExcluir = new MemoizeOneArgument<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>>((input)
            => input.Item1.Filiais is null || input.Item1.Filiais.Count <= 0 ? null
                : input.Item2.FilaisCupom.Select(x => x.CodigoFilial).ToList().Except(input.Item1.Filiais).ToList()
        ).Memoize();

        /// <summary>
        /// Input products minus stored products, with the same null-or-empty rule.
        /// </summary>
        private Func<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>> _ObterProdutosIncluir = new MemoizeOneArgument<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>>((input)
            => input.Item1.Produtos is null || input.Item1.Produtos.Count <= 0 ? null
                : input.Item1.Produtos.Except(input.Item2.ProdutosCupom.Select(x => x.CodigoProduto).ToList()).ToList()
        ).Memoize();

        /// <summary>
        /// Stored products minus input products; these are the link rows AlterarProdutos deletes.
        /// </summary>
        private Func<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>> _ObterProdutosExcluir = new MemoizeOneArgument<(CupomDescontoInput, Enterprise.Models.CupomDesconto), List<string>>((input)
            => input.Item1.Produtos is null || input.Item1.Produtos.Count <= 0 ? null
                : input.Item2.ProdutosCupom.Select(x => x.CodigoProduto).ToList().Except(input.Item1.Produtos).ToList()
        ).Memoize();

        /// <summary>
        /// Builds the ATUALIZACAO log entry from the accumulated history and the acting user; the
        /// coupon itself is not copied into it.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(Models.CupomDesconto cupom, int oidUsuario, string historico)
          => new GravarLogOperacaoInput()
          {
              Tipo = Operacao.ATUALIZACAO,
              Historico = historico,
              Filial = string.Empty,
              Opcao = "Central de Cadastros - Cupom de desconto",
              Arquivo = "Cupom Desc.",
              UsuarioOid = oidUsuario,
          };
    }
}
