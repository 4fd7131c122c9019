/*
 * Decides whether a product's branch stock record may be deleted, given a product code and a
 * branch code. Executar first checks the input; if that fails it returns a failure with error code
 * E000A. Otherwise it runs an ordered chain of database checks and reports the first blocking
 * reason, or PermiteExclusao if none applies. The branch stock row is read through one memoized
 * function that the existence check and the quantity checks share, so the quantity checks depend
 * on the existence check having already ruled out a missing row. Any exception thrown along the
 * way becomes a failure result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto;

/// <inheritdoc cref="IValidarExclusaoFilialProduto"/>
public class ValidarExclusaoFilialProduto : IValidarExclusaoFilialProduto
{
    /// <inheritdoc cref="IValidarExclusaoFilialProduto.Executar"/>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        // Exceptions from validation or from any database query are caught below and converted by
        // ObterResultadoOperacaoParaExcecao, so callers get a failed result instead of an
        // exception.
        try
        {
            if (!_ExecutarValidacoes(input, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            // A business refusal, such as stock still on hand, is still a Sucesso; the reason
            // travels in Output.ResultadoValidacao rather than as an error.
            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <summary>
    /// Three rules are applied: the input must not be null, and both codes must be non-blank, so a
    /// code made only of spaces is rejected like an empty one.
    /// </summary>
    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        var dadosValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoProduto), p => "Campo \"CodigoProduto\" é obrigatório.")
            .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoFilial), p => "Campo \"CodigoFilial\" é obrigatório.")
            .Executar();
        
        if (!dadosValidacao.DadosValidos)
        {
            // The pipeline's message is put into the E000A template through the %mensagem
            // placeholder; Mensagem is read with a null-forgiving operator because the code
            // expects it to be set whenever the data is invalid.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    { "%mensagem", dadosValidacao.Mensagem! }
                })
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// The checks run in a fixed order and the first match decides the verdict. For example, a row
    /// with Quantidade 5 that also has order items yields ProdutoComMovimentacao, because the order
    /// check comes before the stock check. Checking existence first is what lets the later quantity
    /// checks dereference the looked-up row with the null-forgiving operator.
    /// </summary>
    private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        var retorno = new Output();

        if (!_VerificarRegistroExiste(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.RegistroInexistente;
        }
        else if (_ValidarMovimentacaoItensPedidos(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComMovimentacao;
        }
        else if (_ValidarMovimentacaoItensPedidoFornecedor(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComMovimentacao;
        }
        else if (_ValidarQuantidadeEmEstoque(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComQuantidadeEmEstoque;
        }
        else if (_ValidarQuantidadeEmPedido(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComQuantidadeEmPedido;
        }
        else if (_ValidarQuantidadeEmReserva(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComQuantidadeEmReserva;
        }
        else if (_ValidarMovimentacaoItensNotasFiscaisEntradas(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComMovimentacao;
        }
        else if (_ValidarMovimentacaoItensNotasFiscaisSaidas(input, dbContext))
        {
            retorno.ResultadoValidacao = ResultadoValidacao.ProdutoComMovimentacao;
        }
        else
        {
            // Reached only when the row exists and none of the seven blocking checks matched.
            retorno.ResultadoValidacao = ResultadoValidacao.PermiteExclusao;
        }

        return retorno;
    }

    /// <summary>
    /// Reads the first ItensFiliaisEstoque row for the product and branch pair, projecting only the
    /// four quantity columns, or returns null when there is none. The existence and quantity checks
    /// all pass the same tuple of codes and context to this one instance field. As a result,
    /// whatever MemoizeOneArgument keeps for that key is shared among them.
    /// </summary>
    private readonly Func<(string CodigoProduto, string CodigoFilial, EnterpriseDBContext DbContext), ItemFilialEstoque?> _ObterItemFilialEstoque = new MemoizeOneArgument<(string CodigoProduto, string CodigoFilial, EnterpriseDBContext DbContext), ItemFilialEstoque?>(
            input => input
                .DbContext
                .ItensFiliaisEstoque
                .Where(p => p.CodigoProduto == input.CodigoProduto)
                .Where(p => p.CodigoFilial == input.CodigoFilial)
                .Select(p => new ItemFilialEstoque
                {
                    Quantidade = p.Quantidade,
                    QuantidadeEstoqueAntigo = p.QuantidadeEstoqueAntigo,
                    QuantidadePedido = p.QuantidadePedido,
                    QuantidadeReservada = p.QuantidadeReservada
                })
                .FirstOrDefault())
        .Memoize();

    private bool _VerificarRegistroExiste(Input input, EnterpriseDBContext dbContext)
    {
        // A null result means no branch stock row exists for the pair, which leads to
        // RegistroInexistente.
        return _ObterItemFilialEstoque((input.CodigoProduto, input.CodigoFilial, dbContext)) != null;
    }

    /// <summary>
    /// Any() only asks whether at least one matching row exists, so a single order item for this
    /// product in this branch is enough to block deletion.
    /// </summary>
    private static bool _ValidarMovimentacaoItensPedidos(Input input, EnterpriseDBContext dbContext)
    {
        return dbContext
            .ItensPedidos
            .Where(p => p.CodigoProduto == input.CodigoProduto)
            .Where(p => p.CodigoFilial == input.CodigoFilial)
            .Any();
    }

    /// <summary>
    /// Same existence test as the order-item check, but against supplier order items; a match also
    /// reports ProdutoComMovimentacao.
    /// </summary>
    private static bool _ValidarMovimentacaoItensPedidoFornecedor(Input input, EnterpriseDBContext dbContext)
    {
        return dbContext
            .ItensPedidoFornecedor
            .Where(p => p.CodigoProduto == input.CodigoProduto)
            .Where(p => p.CodigoFilial == input.CodigoFilial)
            .Any();
    }

    private bool _ValidarQuantidadeEmEstoque(Input input, EnterpriseDBContext dbContext)
    {
        // Either the current quantity or the old stock quantity blocks deletion when it is
        // nonzero, and negative values count too. For example, Quantidade 0 and
        // QuantidadeEstoqueAntigo -2 returns true, giving ProdutoComQuantidadeEmEstoque.
        return _ObterItemFilialEstoque((input.CodigoProduto, input.CodigoFilial, dbContext))!.Quantidade != 0 ||
               _ObterItemFilialEstoque((input.CodigoProduto, input.CodigoFilial, dbContext))!.QuantidadeEstoqueAntigo != 0;
    }

    private bool _ValidarQuantidadeEmPedido(Input input, EnterpriseDBContext dbContext)
    {
        // Any nonzero quantity on order, positive or negative, blocks deletion.
        return _ObterItemFilialEstoque((input.CodigoProduto, input.CodigoFilial, dbContext))!.QuantidadePedido != 0;
    }

    private bool _ValidarQuantidadeEmReserva(Input input, EnterpriseDBContext dbContext)
    {
        // Any nonzero reserved quantity blocks deletion; this check runs only after the stock and
        // order quantities were both zero.
        return _ObterItemFilialEstoque((input.CodigoProduto, input.CodigoFilial, dbContext))!.QuantidadeReservada != 0;
    }

    /// <summary>
    /// Inbound invoice items are checked after all quantity checks, so a row with zero quantities
    /// but invoice history still reports ProdutoComMovimentacao.
    /// </summary>
    private static bool _ValidarMovimentacaoItensNotasFiscaisEntradas(Input input, EnterpriseDBContext dbContext)
    {
        return dbContext
            .ItensNotasFiscaisEntradas
            .Where(p => p.CodigoProduto == input.CodigoProduto)
            .Where(p => p.CodigoFilial == input.CodigoFilial)
            .Any();
    }

    /// <summary>
    /// Outbound invoice items are the last check; when none match, the chain falls through to
    /// PermiteExclusao.
    /// </summary>
    private static bool _ValidarMovimentacaoItensNotasFiscaisSaidas(Input input, EnterpriseDBContext dbContext)
    {
        return dbContext
            .ItensNotasFiscaisSaidas
            .Where(p => p.CodigoProduto == input.CodigoProduto)
            .Where(p => p.CodigoFilial == input.CodigoFilial)
            .Any();
    }

    /// <summary>
    /// Dados de entrada.
    /// </summary>
    public record Input
    {
        /// <summary>
        /// Código do produto.
        /// </summary>
        public string CodigoProduto { get; set; } = null!;
        
        /// <summary>
        /// Código da filial.
        /// </summary>
        public string CodigoFilial { get; set; } = null!;
    }
    
    /// <summary>
    /// Dados de saída.
    /// </summary>
    public record Output
    {
        /// <summary>
        /// Resultado da validação.
        /// </summary>
        public ResultadoValidacao ResultadoValidacao { get; set; }
    }
    
    /// <summary>
    /// Resultado da validação.
    /// </summary>
    public enum ResultadoValidacao
    {
        /// <summary>
        /// Indefinido.
        /// </summary>
        Indefinido,
        
        /// <summary>
        /// Registro inexistente.
        /// </summary>
        RegistroInexistente,
        
        /// <summary>
        /// Permite Exclusão.
        /// </summary>
        PermiteExclusao,
        
        /// <summary>
        /// Produto tem movimentação.
        /// </summary>
        ProdutoComMovimentacao,
        
        /// <summary>
        /// Produto tem quantidade em estoque.
        /// </summary>
        ProdutoComQuantidadeEmEstoque,
        
        /// <summary>
        /// Produto tem quantidade em pedido.
        /// </summary>
        ProdutoComQuantidadeEmPedido,
        
        /// <summary>
        /// Produto tem quantidade em reserva.
        /// </summary>
        ProdutoComQuantidadeEmReserva,

        /// <summary>
        /// Produto sem configuração (ItemFilEst) na filial (validação de lista).
        /// </summary>
        ProdutoSemConfiguracaoFilial,

        /// <summary>
        /// Produto relacionado a outra filial (validação de lista).
        /// </summary>
        ProdutoRelacionadoAOutraFilial
    } 

    /// <summary>
    /// Representa um item de filial estoque.
    /// </summary>
    private record ItemFilialEstoque
    {
        /// <summary>
        /// Quantidade em estoque.
        /// </summary>
        public decimal Quantidade { get; set; }
        /// <summary>
        /// Quantidade em estoque antigo.
        /// </summary>
        public decimal QuantidadeEstoqueAntigo { get; set; }
        /// <summary>
        /// Quantidade em pedido.
        /// </summary>
        public decimal QuantidadePedido { get; set; }
        /// <summary>
        /// Quantidade em reserva.
        /// </summary>
        public decimal QuantidadeReservada { get; set; }
    }
}
