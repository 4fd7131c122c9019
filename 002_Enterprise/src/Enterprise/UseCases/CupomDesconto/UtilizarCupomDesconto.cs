/*
 * Records one use of a discount coupon for an e-commerce order, after checking the request against
 * the customer, the coupon and earlier uses. Executar opens a transaction and runs the rule chain
 * in _ExecutarValidacoes. On success, _ContinuarAposValidacoes inserts a CupomDescontoControle row
 * and returns its Id. On a failed rule, it returns an E000A error. The customer, coupon and
 * person-type lookups are fields wrapped in MemoizeOneArgument, called with the same key tuple by
 * many rules and by the insert step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Oids;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CupomDesconto
{
    using CupomDesconto = Enterprise.Models.CupomDesconto;
    using Pessoa = Enterprise.Models.Pessoa;

    /// <summary>
    /// Responsável pela utilização de cupom de processo online.
    /// </summary>
    public class UtilizarCupomDesconto
    {
        /// <summary>
        /// Returns a ResultadoOperacao in every path; exceptions are turned into a result rather
        /// than thrown to the caller.
        /// </summary>
        public ResultadoOperacao<UtilizarCupomDescontoOutput> Executar(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null input becomes an empty input, so the required-field rules report what is
                // missing instead of the code failing on a null reference.
                dados ??= new UtilizarCupomDescontoInput();
                // The transaction starts before validation, so the reads that check limits and
                // duplicates and the later insert run inside the same transaction.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<UtilizarCupomDescontoInput> resultadoValidacao = _ExecutarValidacoes(dados, dbContext);
                // Validation failures are wrapped as error E000A with the pipeline message
                // substituted for the %mensagem placeholder; no row is written in that branch.
                ResultadoOperacao<UtilizarCupomDescontoOutput> resultadoOperacao = resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacoes(dados, dbContext)
                    : new ResultadoOperacao<UtilizarCupomDescontoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                        }
                    };
                // The commit also runs when validation failed, and then it only closes a
                // transaction that wrote nothing.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by a rule, undoes the transaction before
                // ObterResultadoOperacaoParaExcecao builds the error result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<UtilizarCupomDescontoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Builds the ordered rule chain: required fields first, then CPF/CNPJ length and check
        /// digits, then database rules about the customer, coupon, usage limit, products, branch,
        /// minimum sale and an already-linked order number.
        /// </summary>
        public ResultadoValidacao<UtilizarCupomDescontoInput> _ExecutarValidacoes(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            // The customer rule passes only when exactly one person matches; zero and several
            // matches each get their own message. In the minimum-sale rule, a null or non-positive
            // ValorMinimoVenda always passes; with a minimum of 100.00, a TotalMercadorias of
            // 80.00 fails and 100.00 passes. The last rule trims the stored NumeroPedidoECommerce
            // but compares the input as given.
            return new PipelineValidacoes<UtilizarCupomDescontoInput>(dados)
                .Adicionar(
                    (_) => !(String.IsNullOrWhiteSpace(dados.CpfCnpj)),
                    (_) => "É obrigatório informar o CPF/CNPJ."
                )
                .Adicionar(
                    (_) => dados.IdCupomDesconto > 0,
                    (_) => "É obrigatório informar o IdCupomDesconto."
                )
                .Adicionar(
                    (_) => ((dados.ReferenciasProdutos != null) && (dados.ReferenciasProdutos.Count > 0)),
                    (_) => "É obrigatório pelo menos uma (1) referência de produto."
                )
                .Adicionar(
                    (_) => !(String.IsNullOrWhiteSpace(dados.CodigoFilialVenda)),
                    (_) => "É obrigatório informar o CodigoFilialVenda."
                )
                .Adicionar(
                    (_) => dados.TotalMercadorias > 0,
                    (_) => "É obrigatório informar o TotalMercadorias."
                )
                .Adicionar(
                    (_) => dados.ValorTotalDesconto > 0,
                    (_) => "É obrigatório informar o ValorTotalDesconto."
                )
                .Adicionar(
                    (_) => !(String.IsNullOrWhiteSpace(dados.NumeroPedidoEcommerce)),
                    (_) => "É obrigatório informar o NumeroPedidoEcommerce."
                )
                .Adicionar(
                    (_) => _ObterTipoPessoa(dados.CpfCnpj) != TipoPessoa.INDETERMINADO,
                    (_) => $"CPF/CNPJ [{dados.CpfCnpj}] inválido (número de caracteres inconsistente)."
                )
                .Adicionar(
                    (_) => _ObterTipoPessoa(dados.CpfCnpj) != TipoPessoa.JURIDICA || Validadores.ValidarCnpj(dados.CpfCnpj),
                    (_) => $"CNPJ [{dados.CpfCnpj}] inválido."
                )
                .Adicionar(
                    (_) => _ObterTipoPessoa(dados.CpfCnpj) != TipoPessoa.FISICA || Validadores.ValidarCpf(dados.CpfCnpj),
                    (_) => $"CPF [{dados.CpfCnpj}] inválido."
                )
                .Adicionar(
                    (_) => (_ObterCliente((FormatarCpfCnpj(dados.CpfCnpj), dbContext))?.Count == 1),
                    (_) => ((_ObterCliente((FormatarCpfCnpj(dados.CpfCnpj), dbContext))?.Count == 0)
                        ? $"Cliente não encontrado para o CPF/CNPJ [{dados.CpfCnpj}] informado."
                        : (_ObterCliente((FormatarCpfCnpj(dados.CpfCnpj), dbContext))?.Count > 1)
                                ? $"Foi encontrado mais de um cliente para o [{dados.CpfCnpj}] informado. Verifique o cadastro antes de prosseguir."
                                : "Erro ao validar CPF/CNPJ do cliente"
                    )
                )
                .Adicionar(
                    (_) => _ObterCupom((dados.IdCupomDesconto, dbContext)) != null,
                    (_) => $"Cupom não encontrado para o IdCupomDesconto [{dados.IdCupomDesconto}] informado."
                )
                .Adicionar(
                    (_) => _ValidarValidadeCupom(cupomDesconto: _ObterCupom((dados.IdCupomDesconto, dbContext))),
                    (_) => $"O cupom de IdCupomDesconto [{dados.IdCupomDesconto}] não está ativo."
                )
                .Adicionar(
                    (_) => _ValidarClienteMais(dados: dados, dbContext: dbContext),
                    (_) => $"O cupom não é valido para o tipo de 'Cliente Mais' do CpfCnpj informado."
                )
                .Adicionar(
                    (_) => _ValidarMaximoUtilizacaoCupom(dados: dados, dbContext: dbContext),
                    (_) => $"O cupom já atingiu o limite máximo de utilizações."
                )
                .Adicionar(
                    (_) => _ValidarProdutosCupom(dados: dados, dbContext: dbContext),
                    (_) => $"Nenhum produto(s) informado(s) na lista de ReferenciasProdutos está vinculado ao cupom."
                )
                .Adicionar(
                    (_) => _ValidarFilialCupom(dados: dados, dbContext: dbContext),
                    (_) => $"O CodigoFilialVenda informado [{dados.CodigoFilialVenda}] não está vinculado ao cupom."
                )
                .Adicionar(
                    (_) =>
                    (
                        ((_ObterCupom((dados.IdCupomDesconto, dbContext)).ValorMinimoVenda ?? 0.00m) <= 0.00m)
                        ||
                        ((_ObterCupom((dados.IdCupomDesconto, dbContext)).ValorMinimoVenda ?? 0.00m) > 0.00m
                            && dados.TotalMercadorias >= (_ObterCupom((dados.IdCupomDesconto, dbContext)).ValorMinimoVenda ?? 0.00m))
                    ),
                    (_) => $"O TotalMercadorias deve ser maior que ou igual à venda mínima do cupom."
                )
                .Adicionar(
                    (_) => dbContext.ControlesCuponsDesconto.Where(x => x.NumeroPedidoECommerce.Trim() == dados.NumeroPedidoEcommerce).FirstOrDefault() is null,
                    (_) => $"Já existe cupom vinculado ao NumeroPedidoEcommerce [{dados.NumeroPedidoEcommerce}] informado."
                ).Executar();
        }

        /// <summary>
        /// True when at least one of the coupon's FilaisCupom has exactly the CodigoFilialVenda
        /// sent in the request.
        /// </summary>
        private bool _ValidarFilialCupom(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            return _ObterCupom((dados.IdCupomDesconto, dbContext)).FilaisCupom.Where(x => x.CodigoFilial == dados.CodigoFilialVenda).FirstOrDefault() is not null;
        }

        /// <summary>
        /// True when any product linked to the coupon has a trimmed Referencia that appears in
        /// ReferenciasProdutos; one match is enough.
        /// </summary>
        private bool _ValidarProdutosCupom(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            return _ObterCupom((dados.IdCupomDesconto, dbContext)).ProdutosCupom.Where(x => dados.ReferenciasProdutos.Contains(x.Produto.Referencia.Trim())).FirstOrDefault() is not null;
        }

        /// <summary>
        /// Counts this customer's current uses of the coupon from two sources and requires the
        /// total to stay below MaximoUtilizacao.
        /// </summary>
        private bool _ValidarMaximoUtilizacaoCupom(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            int oidCliente = _ObterCliente((FormatarCpfCnpj(dados.CpfCnpj), dbContext)).First().Oid;
            CupomDesconto cupom = _ObterCupom((dados.IdCupomDesconto, dbContext));
            // First source: controls with an e-commerce number and NumeroPedido 0 whose Pedido
            // exists. It leaves out orders whose SituacaoVenda is "3" and orders with any item
            // whose SituacaoFaturamento equals 2.
            List<CupomDescontoControle> controlesCupom = dbContext
                .ControlesCuponsDesconto
                .Include(x => x.Pedido)
                .ThenInclude(x => x.ItensPedido)
                .Where(x => x.IdCupomDesconto == cupom.Id
                    && x.OidCliente == oidCliente
                    && !(String.IsNullOrWhiteSpace(x.NumeroPedidoECommerce))
                    && x.NumeroPedido == 0
                    && (x.Pedido != null
                        && x.Pedido.SituacaoVenda.Trim() != "3"
                        && x.Pedido.ItensPedido.Where(i => i.SituacaoFaturamento.Equals(2)).ToList().Count == 0)
                ).ToList();
            // Second source: controls linked to an outgoing invoice that has Atualizado set and no
            // DataCancelamento.
            List<CupomDescontoControle> controlesNotaFiscalSaida = dbContext
                .ControlesCuponsDesconto.Include(x => x.NotaFiscalSaida)
                .Where(x => x.IdCupomDesconto == cupom.Id && x.OidCliente == oidCliente && (x.NotaFiscalSaida != null && x.NotaFiscalSaida.Atualizado == true && x.NotaFiscalSaida.DataCancelamento == null)).ToList();
            // Strict comparison: with MaximoUtilizacao 3, one pending order and one invoice give 3
            // > 2, so the use is allowed; a third existing use gives 3 > 3, so it is refused.
            return cupom.MaximoUtilizacao > (controlesCupom.Count + controlesNotaFiscalSaida.Count);
        }

        private bool _ValidarValidadeCupom(CupomDesconto cupomDesconto)
        {
            // Both bounds are inclusive and compared to DateTime.Today, so a coupon is usable on
            // its first and last validity days.
            return cupomDesconto.Inativo == false
                && cupomDesconto.ValidadeInicial <= DateTime.Today
                && cupomDesconto.ValidadeFinal >= DateTime.Today;
        }

        /// <summary>
        /// A coupon whose ClienteMais is "A" accepts any customer. Otherwise the trimmed value must
        /// equal the customer's Cliente Mais value, which is "N" when the customer has none.
        /// </summary>
        private bool _ValidarClienteMais(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            int oidCliente = _ObterCliente((FormatarCpfCnpj(dados.CpfCnpj), dbContext)).First().Oid;
            string dadoAdicionalClienteMais = _ObterDadosClienteMais(oidCliente, dbContext);
            CupomDesconto cupomDesconto = _ObterCupom((dados.IdCupomDesconto, dbContext));
            return cupomDesconto.ClienteMais.Trim() == "A" || cupomDesconto.ClienteMais.Trim() == dadoAdicionalClienteMais.Trim();
        }

        private string FormatarCpfCnpj(string cpfCnpj)
        {
            // Strips dots, dashes and slashes before deciding the person type from the bare
            // digits.
            string cpfCnpj_ = cpfCnpj.Replace(".", "").Replace("-", "").Replace("/", "");
            // Anything not typed as FISICA, including INDETERMINADO, is formatted as a CNPJ. The
            // result is compared with the trimmed Identificador, so it must match the stored
            // formatted form.
            return  (_ObterTipoPessoa(cpfCnpj_) != TipoPessoa.FISICA)
                ? (new FormatarCpfCnpj()).FormatarCNPJ(cpfCnpj_)
                : (new FormatarCpfCnpj()).FormatarCPF(cpfCnpj_);
        }

        public string _ObterDadosClienteMais(int oidCliente, EnterpriseDBContext dbContext)
        {
            // Takes the first Aditivo of the CLIENTE_MAIS category for this customer, leaving out
            // the record whose Oid is 7.
            Aditivo aditivoClienteMais = dbContext.Aditivos.Include(x => x.DadoAdicional)
                .Where(x => x.Oid != 7 && x.DadoAdicional.CategoriaOid == Oid.DadoAdicional.CLIENTE_MAIS && x.ItemOid == oidCliente)
                .FirstOrDefault();
            // Defaults to "N" when the customer has no such record.
            return (aditivoClienteMais is null) ? "N" : aditivoClienteMais.ValorTexto.Trim();
        }

        public ResultadoOperacao<UtilizarCupomDescontoOutput> _ContinuarAposValidacoes(UtilizarCupomDescontoInput dados, EnterpriseDBContext dbContext)
        {
            // The new control starts with NumeroPedido and NumeroOrdem at 0 and stores the
            // request's discount and order number. AtualizadoEm comes from ObterDataHoraBD rather
            // than the local clock. This is the shape the first query in
            // _ValidarMaximoUtilizacaoCupom counts once a Pedido is linked.
            CupomDescontoControle cupomDescontoControle = new CupomDescontoControle()
            {
                IdCupomDesconto = dados.IdCupomDesconto,
                OidCliente = _ObterCliente((FormatarCpfCnpj(dados.CpfCnpj), dbContext)).First().Oid,
                NumeroPedido = 0,
                NumeroPedidoECommerce = dados.NumeroPedidoEcommerce,
                NumeroOrdem = 0,
                ValorDesconto = dados.ValorTotalDesconto,
                AtualizadoEm = new ObterDataHoraBD().Executar(dbContext)
            };
            dbContext.Add(cupomDescontoControle);
            // Id is read only after SaveChanges, so a key assigned by the database is available
            // for the output.
            dbContext.SaveChanges();
            return new ResultadoOperacao<UtilizarCupomDescontoOutput>()
            {
                Resultado = new UtilizarCupomDescontoOutput()
                {
                    IdCupomDescontoControle = cupomDescontoControle.Id
                },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        /// <summary>
        /// Looks up people by trimmed Identificador equal to the formatted CPF/CNPJ. It returns the
        /// whole list so callers can tell no match from duplicates.
        /// </summary>
        private Func<(string cpfCnpj, EnterpriseDBContext dbContext), List<Pessoa>> _ObterCliente = new MemoizeOneArgument<(string cpfCnpj, EnterpriseDBContext dbContext), List<Pessoa>>(input =>
        {
            List<Pessoa> pessoas = input.dbContext.Pessoas.Where(x => x.Identificador.Trim() == input.cpfCnpj).ToList();
            pessoas?.ForEach((cliente) =>
            {
                // Each loaded Pessoa is passed to DisposeEntity before the list is returned.
                input.dbContext.DisposeEntity(cliente);
            });
            return pessoas;
        }).Memoize();

        private Func<(int idCupomDesconto, EnterpriseDBContext dbContext), CupomDesconto> _ObterCupom = new MemoizeOneArgument<(int idCupomDesconto, EnterpriseDBContext dbContext), CupomDesconto>(input =>
        {
            // Loads the coupon with its branches, products (with each Produto) and controls in one
            // query, which the branch, product and limit rules read. SingleOrDefault returns null
            // when no coupon has the Id and throws if more than one does.
            return input.dbContext.CuponsDesconto
                .Include(x => x.FilaisCupom)
                .Include(x => x.ProdutosCupom)
                .ThenInclude(x => x.Produto)
                .Include(x => x.Controles)
                .Where(x => x.Id == input.idCupomDesconto).SingleOrDefault();
        }).Memoize();

        /// <summary>
        /// Person type is derived from the CPF/CNPJ string by ValidarTipoPessoa. The length rule
        /// and FormatarCpfCnpj both depend on it.
        /// </summary>
        private Func<string, TipoPessoa> _ObterTipoPessoa = new MemoizeOneArgument<string, TipoPessoa>(cpfCnpj => new ValidarTipoPessoa().ObterTipoPessoa(cpfCnpj)).Memoize();

    }
}
