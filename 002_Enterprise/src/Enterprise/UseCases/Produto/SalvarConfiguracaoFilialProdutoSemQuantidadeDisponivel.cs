/*
 * Applies a batch of per-product and per-branch changes to the "sale without available quantity"
 * setting, writing an operation-log row for each change. Executar validates the input first. Only
 * valid input starts a transaction. _ContinuarAposValidacoes then does the work in two passes:
 * product-level flags on Produtos, then branch-level records in ProdutosSemDisponibilidade. Every
 * change is staged on the shared dbContext and flushed by one SaveChanges, followed by Commit. The
 * _GravarLogOperacao overloads add the matching LogOperacao row in the same context, so data and
 * logs commit or roll back together.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto;

/// <summary>
///     UC:
///     Salvar a configuração do cadastro de produtos sem quantidade disponível por filial.
/// </summary>
public class SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel
    : ISalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel
{
    /// <summary>
    /// Builds one user-data lookup per instance around ObterDadosUsuario.Executar, whose result
    /// passes through RBang. It takes the whole tuple as its single argument. The product loop
    /// calls it with the same tuple for each changed product, so repeated calls in one run go
    /// through this wrapper rather than straight to Executar.
    /// </summary>
    private readonly
        Func<(int UsuarioOid, EnterpriseDBContext dbContext, IObterDadosUsuario ObterDadosUsuario),
            ObterDadosUsuarioOutput> _ObterDadosUsuario = new MemoizeOneArgument<
            (int UsuarioOid, EnterpriseDBContext dbContext, IObterDadosUsuario ObterDadosUsuario),
            ObterDadosUsuarioOutput>(input =>
            input.ObterDadosUsuario.Executar(input.UsuarioOid, input.dbContext)
                .RBang()).Memoize();

    /// <summary>
    /// Returns a failure result without opening a transaction when validation fails. Otherwise the
    /// data changes and the commit happen inside the transaction. Output.Gravou is true on success.
    /// </summary>
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        IObterDadosUsuario obterDadosUsuario)
    {
        try
        {
            // Validation runs before BeginTransaction, so rejected input never touches the
            // transaction context.
            if (!_ExecutarValidacoes(input, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            // Must come before _ContinuarAposValidacoes, because its SaveChanges has to run inside
            // this transaction for the later Commit or Rollback to cover it.
            transactionContext.BeginTransaction(dbContext);

            var res = ResultadoOperacao<Output>.Sucesso(
                _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD, obterDadosUsuario)
            );

            // Commit runs only after SaveChanges has flushed all staged updates, removals, inserts
            // and logs, so they become permanent together.
            transactionContext.Commit();

            return res;
        }
        catch (Exception e)
        {
            // Any exception, from validation or persistence, lands here. The transaction is rolled
            // back and the exception is turned into an operation result instead of propagating.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Returns true with a null error when every rule holds. Otherwise it returns false and builds
    /// an ErroSistema with code "E000A", whose message embeds the pipeline's failure text through
    /// the "%mensagem" placeholder.
    /// </summary>
    private static bool _ExecutarValidacoes(
        Input input,
        out ErroSistema? erroSistema)
    {
        // Rules are added in this order: input present, user id accepted, item list present,
        // branch flag present, and removal id present. UsuarioOid passes only when it is above 7
        // or exactly 1, so 8 passes while 5 and 0 fail. The last two rules use Itens with a
        // null-forgiving operator, so they rely on the earlier Itens check.
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(
                p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(p => p.Itens is not null, "Nenhum item informado.")
            .Adicionar(
                p => _ValidarCampoVendaSemQuantidadeDisponivelFilial(p.Itens!),
                "Campo \"VendaSemQuantidadeDisponivelFilial\" é obrigatório quando informado valor no campo \"CodigoFilial\".")
            .Adicionar(
                p => _ValidarCampoExclusao(p.Itens!),
                "Campo \"IdProdutoSemDisponibilidade\" é obrigatório quando o campo \"Excluir\" for verdadeiro.")
            .Executar();

        // The ErroSistema exists only on this path. The success path sets it to null.
        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new()
                        { { "%mensagem", resultadoValidacao.Mensagem } }
                )
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Runs two independent passes over the same item list and then one SaveChanges. The first pass
    /// updates product flags, and the second creates, updates or removes branch records.
    /// </summary>
    private Output _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDataHoraBD obterDataHoraBD,
        IObterDadosUsuario obterDadosUsuario)
    {
        // One database timestamp is read up front and reused for every AtualizadoEm and log Data
        // in this call.
        var dataHoraBD = obterDataHoraBD.Executar(dbContext);
        // Keeps only items whose product flag actually changed, and DistinctBy keeps the first
        // item per product code. For example, items A(false→true), A(false→true) and B(true→true)
        // yield just the first A, so A is updated and logged once and B is left alone. The query
        // is deferred and is enumerated again by the query below and by the loop.
        var produtosAlterados = input.Itens!
            .Where(p => p.VendaSemQuantidadeDisponivelProdutoAnterior !=
                        p.VendaSemQuantidadeDisponivelProduto)
            .DistinctBy(p => p.CodigoProduto);


        // Loads all affected products in one query by matching their codes, rather than querying
        // once per item.
        var produtos = dbContext.Produtos
            .Where(p => produtosAlterados.Select(p => p.CodigoProduto).Contains(p.Codigo))
            .ToList();

        // Each changed item sets the product's flag and logs the old and new values. Codes with no
        // loaded product are skipped without error or log.
        foreach (var item in produtosAlterados)
        {
            var produto = produtos.FirstOrDefault(p => p.Codigo == item.CodigoProduto);
            if (produto is null)
                continue;

            produto!.VendaSemQuantidadeDisponivel = item.VendaSemQuantidadeDisponivelProduto;
            _GravarLogOperacao(
                input,
                dataHoraBD,
                item.CodigoProduto,
                item.VendaSemQuantidadeDisponivelProdutoAnterior,
                item.VendaSemQuantidadeDisponivelProduto,
                dbContext,
                obterDadosUsuario
            );
        }

        // The branch pass considers only items with a non-blank CodigoFilial. An item marked
        // Excluir but with a blank branch is therefore ignored here, even though it was validated.
        var configuracoesFiliais = input.Itens!
            .Where(p => !string.IsNullOrWhiteSpace(p.CodigoFilial))
            .ToList();

        // Ids of null or 0 mean a new record should be inserted, so only positive ids are looked
        // up. For example, ids [12, null, 0, 15] load records 12 and 15.
        var ids = configuracoesFiliais
            .Where(q => (q.IdProdutoSemDisponibilidade ?? 0) > 0)
            .Select(q => q.IdProdutoSemDisponibilidade!.Value);
        var produtosSemDisponibilidade = dbContext.ProdutosSemDisponibilidade
            .Where(p => ids.Contains(p.Id))
            .ToList();


        // The branch is chosen per item. A positive id with Excluir removes the record. A positive
        // id whose branch flag changed updates it. A positive id with an unchanged flag does
        // nothing. A missing or non-positive id inserts a new record.
        foreach (var item in configuracoesFiliais)
        {
            if ((item.IdProdutoSemDisponibilidade ?? 0) > 0)
            {
                var produtoSemDisponibilidade = produtosSemDisponibilidade.FirstOrDefault(p =>
                    p.Id == item.IdProdutoSemDisponibilidade!.Value);

                // A positive id not found in the loaded records is silently skipped, with no
                // insert and no log.
                if (produtoSemDisponibilidade is null)
                {
                    continue;
                }

                // Removal takes precedence over any flag change on the same item. Only the
                // exclusion log, code "E", is written.
                if (item.Excluir)
                {
                    dbContext.ProdutosSemDisponibilidade.Remove(produtoSemDisponibilidade);
                    _GravarLogOperacao(
                        input,
                        dataHoraBD,
                        item.CodigoProduto,
                        item.CodigoFilial!,
                        dbContext
                    );
                }
                else if (item.VendaSemQuantidadeDisponivelFilialAnterior !=
                         item.VendaSemQuantidadeDisponivelFilial)
                {
                    // This uses .Value on both branch flags, and the log below uses them as well.
                    // Any InvalidOperationException raised here is caught by Executar and rolled
                    // back.
                    produtoSemDisponibilidade.VendaSemQuantidadeDisponivel =
                        item.VendaSemQuantidadeDisponivelFilial!.Value;
                    produtoSemDisponibilidade.AtualizadoEm = dataHoraBD;
                    produtoSemDisponibilidade.AtualizadoPor = input.UsuarioOid;
                    _GravarLogOperacao(
                        input,
                        dataHoraBD,
                        item.CodigoProduto,
                        item.CodigoFilial!,
                        item.VendaSemQuantidadeDisponivelFilialAnterior!.Value,
                        item.VendaSemQuantidadeDisponivelFilial!.Value,
                        dbContext
                    );
                }
            }
            else
            {
                // The new record takes its flag from the item. The validation rule guarantees that
                // the flag has a value for non-removal items with a branch. The record is stamped
                // with the shared timestamp and the calling user.
                var produtoSemDisponibilidade = new ProdutoSemDisponibilidade
                {
                    CodigoProduto = item.CodigoProduto,
                    CodigoFilial = item.CodigoFilial!,
                    VendaSemQuantidadeDisponivel =
                        item.VendaSemQuantidadeDisponivelFilial!.Value,
                    AtualizadoEm = dataHoraBD,
                    AtualizadoPor = input.UsuarioOid
                };
                dbContext.ProdutosSemDisponibilidade.Add(produtoSemDisponibilidade);
                _GravarLogOperacao(
                    input,
                    dataHoraBD,
                    item.CodigoProduto,
                    item.CodigoFilial!,
                    item.VendaSemQuantidadeDisponivelFilial!.Value,
                    dbContext
                );
            }
        }

        // This single flush persists every staged change from both passes and all log rows. It
        // runs even when nothing changed, and it still returns Gravou true.
        dbContext.SaveChanges();

        return new Output { Gravou = true };
    }

    /// <summary>
    /// Every item with a non-blank branch that is not being removed must carry a branch flag.
    /// Removals are exempt because they only need the id. An empty list passes.
    /// </summary>
    private static bool _ValidarCampoVendaSemQuantidadeDisponivelFilial(
        List<InputItem> itens)
    {
        var resultado = itens
            .Where(p => !string.IsNullOrWhiteSpace(p.CodigoFilial))
            .Where(p => !p.Excluir)
            .All(p => p.VendaSemQuantidadeDisponivelFilial.HasValue);
        return resultado;
    }

    /// <summary>
    /// Every item marked Excluir needs a positive IdProdutoSemDisponibilidade, so null and 0 both
    /// fail. Items not being removed are unconstrained, and an empty list passes.
    /// </summary>
    private static bool _ValidarCampoExclusao(
        List<InputItem> itens)
    {
        var resultado = itens
            .Where(p => p.Excluir)
            .All(p => (p.IdProdutoSemDisponibilidade ?? 0) > 0);
        return resultado;
    }

    /// <summary>
    /// Logs a product-level flag change under "PRODUTOCAD" with operation "A". It is the only
    /// overload that looks up user data, because its CodigoFilial comes from the user's data rather
    /// than from the item. The history text renders the flags as S or N, so false→true reads "[N]
    /// para: [S]".
    /// </summary>
    private void _GravarLogOperacao(
        Input input,
        DateTime dataHora,
        string codigoProduto,
        bool vendaSemQuantidadeDisponivelAnterior,
        bool vendaSemQuantidadeDisponivel,
        EnterpriseDBContext dbContext,
        IObterDadosUsuario obterDadosUsuario)
    {
        var dadosUsuario = _ObterDadosUsuario((input.UsuarioOid, dbContext, obterDadosUsuario));
        LogOperacao logOperacao;
        dbContext.LogsDeOperacao.Add(logOperacao = new LogOperacao
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = dataHora,
                NumeroOrdem = 0,
                Arquivo = "PRODUTOCAD",
                UsuarioOid = input.UsuarioOid,
                CodigoOperacao = "A",
                Opcao = input.OpcaoSistema,
                CodigoFilial = dadosUsuario.CodigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = "Alterada configuração da venda sem quantidade disponível V:" +
                             input.VersaoSistema,
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = input.Sistema,
                HistoricoAlteracao =
                    $"Atualização da PRODUTOCAD.SEMDISP de [{(vendaSemQuantidadeDisponivelAnterior ? "S" : "N")}] para: [{(vendaSemQuantidadeDisponivel ? "S" : "N")}]"
            }
        );
    }

    /// <summary>
    /// Logs the insertion of a branch record under "PRODUTOSEMD" with operation "I". It records the
    /// item's branch code and the new flag only.
    /// </summary>
    private static void _GravarLogOperacao(
        Input input,
        DateTime dataHora,
        string codigoProduto,
        string codigoFilial,
        bool vendaSemQuantidadeDisponivel,
        EnterpriseDBContext dbContext)
    {
        LogOperacao logOperacao;
        dbContext.LogsDeOperacao.Add(logOperacao = new LogOperacao
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = dataHora,
                NumeroOrdem = 0,
                Arquivo = "PRODUTOSEMD",
                UsuarioOid = input.UsuarioOid,
                CodigoOperacao = "I",
                Opcao = input.OpcaoSistema,
                CodigoFilial = codigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = "Incluída configuração da venda sem quantidade disponível por filial V:" +
                             input.VersaoSistema,
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = input.Sistema,
                HistoricoAlteracao =
                    $"Inclusão da PRODUTOSEMDISP.SEMDISP [{(vendaSemQuantidadeDisponivel ? "S" : "N")}] da filial [{codigoFilial}]"
            }
        );
    }

    /// <summary>
    /// Logs an update of a branch record under "PRODUTOSEMD" with operation "A". It records the
    /// previous and new flags as S or N together with the item's branch code.
    /// </summary>
    private static void _GravarLogOperacao(
        Input input,
        DateTime dataHora,
        string codigoProduto,
        string codigoFilial,
        bool vendaSemQuantidadeDisponivelAnterior,
        bool vendaSemQuantidadeDisponivel,
        EnterpriseDBContext dbContext)
    {
        LogOperacao logOperacao;
        dbContext.LogsDeOperacao.Add(logOperacao = new LogOperacao
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = dataHora,
                NumeroOrdem = 0,
                Arquivo = "PRODUTOSEMD",
                UsuarioOid = input.UsuarioOid,
                CodigoOperacao = "A",
                Opcao = input.OpcaoSistema,
                CodigoFilial = codigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = "Alterada configuração da venda sem quantidade disponível por filial V:" +
                             input.VersaoSistema,
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = input.Sistema,
                HistoricoAlteracao =
                    $"Atualização da PRODUTOSEMDISP.SEMDISP de [{(vendaSemQuantidadeDisponivelAnterior ? "S" : "N")}] para: [{(vendaSemQuantidadeDisponivel ? "S" : "N")}] da filial [{codigoFilial}]"
            }
        );
    }

    /// <summary>
    /// Logs the removal of a branch record under "PRODUTOSEMD" with operation "E". The history text
    /// names the branch but carries no flag values.
    /// </summary>
    private static void _GravarLogOperacao(
        Input input,
        DateTime dataHora,
        string codigoProduto,
        string codigoFilial,
        EnterpriseDBContext dbContext)
    {
        LogOperacao logOperacao;
        dbContext.LogsDeOperacao.Add(logOperacao = new LogOperacao
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = dataHora,
                NumeroOrdem = 0,
                Arquivo = "PRODUTOSEMD",
                UsuarioOid = input.UsuarioOid,
                CodigoOperacao = "E",
                Opcao = input.OpcaoSistema,
                CodigoFilial = codigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = "Excluída configuração da venda sem quantidade disponível por filial V:" +
                             input.VersaoSistema,
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = input.Sistema,
                HistoricoAlteracao =
                    $"Exclusão da PRODUTOSEMDISP da filial [{codigoFilial}]"
            }
        );
    }

    /// <summary>
    ///     Entradas do serviço.
    /// </summary>
    public record Input
    {
        /// <summary>
        ///     Itens.
        /// </summary>
        public List<InputItem>? Itens { get; set; }

        /// <summary>
        ///     ID do usuário.
        /// </summary>
        public int UsuarioOid { get; set; }

        /// <summary>
        ///     Sistema que está chamando o serviço.
        /// </summary>
        public string? Sistema { get; set; }

        /// <summary>
        ///     Opção do sistema utilizado ser for o Plataforma Web.
        /// </summary>
        public string? OpcaoSistema { get; set; }

        /// <summary>
        ///     Versão do sistema.
        /// </summary>
        public string? VersaoSistema { get; set; }
    }

    /// <summary>
    ///     Item da entrada do serviço.
    /// </summary>
    public record InputItem
    {
        /// <summary>
        ///     Código do produto.
        /// </summary>
        public string? CodigoProduto { get; set; }

        /// <summary>
        ///     Venda com quantidade em estoque disponível anteriormente alterada.
        /// </summary>
        public bool VendaSemQuantidadeDisponivelProdutoAnterior { get; set; }

        /// <summary>
        ///     Venda de mercadoria sem disponibilidade alterada.
        /// </summary>
        public bool VendaSemQuantidadeDisponivelProduto { get; set; }

        /// <summary>
        ///     ID do produto sem disponibilidade.
        /// </summary>
        public int? IdProdutoSemDisponibilidade { get; set; }

        /// <summary>
        ///     Excluir item por filial.
        /// </summary>
        public bool Excluir { get; set; }

        /// <summary>
        ///     Código da filial
        /// </summary>
        public string? CodigoFilial { get; set; }

        /// <summary>
        ///     Venda com quantidade em estoque disponível anteriormente alterada.
        /// </summary>
        public bool? VendaSemQuantidadeDisponivelFilialAnterior { get; set; }

        /// <summary>
        ///     Venda de mercadoria sem disponibilidade alterada.
        /// </summary>
        public bool? VendaSemQuantidadeDisponivelFilial { get; set; }
    }

    /// <summary>
    ///     Saída do serviço.
    /// </summary>
    public record Output
    {
        /// <summary>
        ///     Gravou os resultados no banco de dados.
        /// </summary>
        public bool Gravou { get; set; }
    }
}
