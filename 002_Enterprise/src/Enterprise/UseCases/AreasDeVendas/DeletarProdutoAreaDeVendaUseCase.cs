/*
 * Removes one product's link to a sales area and records the removal in the operation log, inside
 * a transaction opened on the passed context. Executar runs the checks in _ExecutarValidacoes.
 * Only when they pass does _ContinuarAposValidacao delete the link row and write the log; a failed
 * check becomes an E000A error result and touches no data. The checks and the delete step share
 * one field-held link lookup. Any exception rolls the transaction back and is returned as an error
 * result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AreasDeVendas;
using Produto = Enterprise.Models.Produto;

public class DeletarProdutoAreaDeVendas
{
    /// <summary>
    /// SingleOrDefault gives null when no product has the code and throws when several do; the
    /// catch in Executar turns that into a rollback.
    /// </summary>
    public Produto _ObterProduto(string codigoProduto, EnterpriseDBContext dbContext)
    {
        var produto = dbContext.Produtos
            .Where(x => x.Codigo == codigoProduto)
            .SingleOrDefault();
        dbContext.DisposeEntity(produto);
        return produto;
    }

    public AreaDeVendas _ObterAreaDeVendas(int identificadorAreaDeVendas, EnterpriseDBContext dbContext)
    {
        var areaDeVendas = dbContext.AreasDeVendas
            .Where(x => x.IndetificadorAreaDeVendas == identificadorAreaDeVendas)
            .SingleOrDefault();
        dbContext.DisposeEntity(areaDeVendas);
        return areaDeVendas;
    }

    public ResultadoOperacao<bool?> Executar(
        string codigoProduto,
        int oidAreaVendas,
        int oidUsuario,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<string> validacao = _ExecutarValidacoes(codigoProduto, oidAreaVendas, oidUsuario, dbContext);
            // On failure the validation message is passed to ObterMensagemErro under the
            // "%mensagem" key for error E000A.
            ResultadoOperacao<bool?> resultadoOperacao = validacao.DadosValidos
             ? _ContinuarAposValidacao(codigoProduto, oidAreaVendas, oidUsuario, dbContext, transactionContext)
             : new ResultadoOperacao<bool?>
             {
                 Resultado = null,
                 Status = StatusOperacao.ERRO,
                 Erro = new ErroSistema
                 {
                     CodigoErro = "E000A",
                     Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{
                        { "%mensagem", validacao.Mensagem}
                    }),
                 },
             };

            // Commit also runs on the error branch, where nothing was changed.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception excecao)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool?>.Obter(excecao);
        }
    }


    public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, int oidAreaVendas, int oidUsuario, EnterpriseDBContext dbContext)
    {
        // Checks are registered in this order: a positive user id from the token, an existing
        // area, an existing product, then an existing link between them.
        var pipeline = new PipelineValidacoes<string>(codigoProduto)
            .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
            .Adicionar(_ => _ObterAreaDeVendas(oidAreaVendas, dbContext) is not null, _ => $"Área de vendas [{oidAreaVendas}] não cadastrada.")
            .Adicionar(_ => _ObterProduto(codigoProduto, dbContext) is not null, _ => $"Produto [{codigoProduto}] não cadastrado.")
            .Adicionar(_ => _ObterAreaDeVendasEspecificaProduto((codigoProduto, oidAreaVendas, dbContext)) is not null, _ => $"Área de vendas [{oidAreaVendas}] não cadastrada para este produto [{codigoProduto}].");

        return pipeline.Executar();
    }

    public ResultadoOperacao<bool?> _ContinuarAposValidacao(string codigoProduto, int oidAreaVendas, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        var dataHoraAgora = new ObterDataHoraBD().Executar(dbContext);

        // The same key tuple (code, area, context) that the last check used.
        var relacaoAreaDeVendaProduto = _ObterAreaDeVendasEspecificaProduto((codigoProduto, oidAreaVendas, dbContext));

        // SaveChanges runs inside the open transaction, so an exception thrown after this point
        // still lets Executar roll the delete back.
        dbContext.Remove(relacaoAreaDeVendaProduto);
        dbContext.SaveChanges();

        var resultadoOperacaoLog = new GravarLogOperacao()
             .Executar(
                _GerarDadosLog(codigoProduto, oidAreaVendas, oidUsuario),
                dbContext,
                transactionContext);

        var resultadoOperacao = new ResultadoOperacao<bool?>();
        // The result is true only when the log write reports SUCESSO, otherwise null, and the
        // log's error and status become the operation's.
        resultadoOperacao.Resultado = resultadoOperacaoLog.Status != StatusOperacao.SUCESSO ? null : true;
        resultadoOperacao.Erro = resultadoOperacaoLog.Erro;
        resultadoOperacao.Status = resultadoOperacaoLog.Status;

        return resultadoOperacao;
    }

    private GravarLogOperacaoInput _GerarDadosLog(
        string codigoProduto,
        int oidAreaVendas,
        int oidUsuario)
    {
        // Example: code "X10" and area 7 give Historico "Exclusão - Produto [X10] AreaVenda [7]";
        // Filial is empty.
        return new GravarLogOperacaoInput
        {
            Tipo = Operacao.EXCLUSAO,
            Historico = $"Exclusão - Produto [{codigoProduto}] AreaVenda [{oidAreaVendas}]",
            Filial = string.Empty,
            Opcao = "Cadastrar produto por área de vendas",
            Arquivo = "AreaPreCad",
            UsuarioOid = oidUsuario
        };
    }

    /// <summary>
    /// Link lookup by product code and area id, wrapped by MemoizeOneArgument(...).Memoize() in an
    /// instance field, so anything it retains belongs to this object and is keyed on the context
    /// too.
    /// </summary>
    readonly Func<(string codigoProduto, int oidAreaVendas, EnterpriseDBContext dbContext), RelacionaAreaDeVendasProduto> _ObterAreaDeVendasEspecificaProduto
    = new MemoizeOneArgument<(string, int, EnterpriseDBContext), RelacionaAreaDeVendasProduto>
    (((string codigoProduto, int oidAreaVendas, EnterpriseDBContext dbContext) input) =>
    {
        var relacaoAreaDeVendaProduto = input.dbContext.RelacionaAreasDeVendasProdutos
        .Where(x => x.CodigoProduto == input.codigoProduto)
        .Where(x => x.OidAreaDeVenda == input.oidAreaVendas)
        .SingleOrDefault();
        return relacaoAreaDeVendaProduto;
    }).Memoize();

}
