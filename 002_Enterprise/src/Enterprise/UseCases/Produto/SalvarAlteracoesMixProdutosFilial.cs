/*
 * Saves a batch of per-branch stock settings for products, inserting, updating or deleting
 * ItemFilialEstoque rows and adding a LogOperacao entry for each change that produces a log
 * message. Executar runs _ExecutarValidacoes first. Only when every check passes does it begin the
 * transaction, run _ContinuarAposValidacoes and commit. An exception rolls back and is turned into
 * a failure result. The validation checks use three lookup functions held in instance fields and
 * built with MemoizeOneArgument. For each item, the log message is built from the stored row
 * before the new values are copied onto it, and all changes reach the database through a single
 * SaveChanges at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto;

/// <summary>
/// Use case behind the interface; one Executar call handles the whole list of items as one unit.
/// </summary>
public class SalvarAlteracoesMixProdutosFilial : ISalvarAlteracoesMixProdutosFilial
{
    /// <summary>
    /// Descrição: Salva alterações do mix de produtos por filial efetuadas na tela Produtos x Filial
    /// Programa de origem: GravaMultiplosRegistrosItensFiliaisEstoque
    /// Data: 31/10/2025
    /// Observações: Dotnet enterprise
    /// Tabelas Utilizadas no Programa de origem: ItemFilialEstoque, LogOperacao
    /// </summary>
    public record Input
    {
        /// <summary>
        /// Lista de itens do mix.
        /// </summary>
        public required List<InputItem> Itens { get; set; }

        /// <summary>
        /// OID do usuário logado.
        /// </summary>
        public int UsuarioOid { get; set; }

        /// <summary>
        /// Informa o sistema: G (GESTOR) ou V (VENDAS).
        /// </summary>
        public string Sistema { get; set; }

        /// <summary>
        /// Informa código da opção.
        /// </summary>
        public string OpcaoSistema { get; set; }

        /// <summary>
        /// Informa versão do sistema.
        /// </summary>
        public string VersaoSistema { get; set; }
    }

    /// <summary>
    /// One product/branch pair; CodigoProduto plus CodigoFilial locate the ItemFilialEstoque row,
    /// and Excluir switches the item from upsert to delete.
    /// </summary>
    public record InputItem
    {
        public string CodigoProduto { get; set; }
        public string CodigoFilial { get; set; }
        public decimal EstoqueMinimo { get; set; }
        public decimal EstoqueMaximo { get; set; }
        public decimal LoteEconomico { get; set; }
        public decimal SaldoMinimoEstoque { get; set; }
        public decimal QuantidadeMinimaCompra { get; set; }
        public decimal QuantidadeMinimaVenda { get; set; }
        public string Localizacao { get; set; }
        public string TipoEntrega { get; set; }
        public bool ControlaLote { get; set; }
        public bool ParticipaSugestaoCompras { get; set; }
        public bool BloqueiaEntregaFutura { get; set; }
        public bool BloqueiaSolicitacaoTransferencia { get; set; }
        public bool BloquearVenda { get; set; }
        public bool BloqueiaReservaLote { get; set; }
        public bool BloqueiaSugestaoAbastecimento { get; set; }
        public bool ControlaValidade { get; set; }
        public bool BloquearCompra { get; set; }
        public bool BloquearRecebimentoTransferencia { get; set; }
        public bool Excluir { get; set; }
    }

    /// <summary>
    /// Gravou is set to true only on the path that reaches SaveChanges; failures come back through
    /// ResultadoOperacao instead.
    /// </summary>
    public record Output
    {
        /// <summary>
        /// Indica se houve gravação.
        /// </summary>
        public bool Gravou { get; set; }
    }

    /// <summary>
    /// Returns Falha with error E000A when validation fails, Sucesso wrapping the Output when all
    /// items were saved, or the result built from the exception when anything throws.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            // Validation runs before BeginTransaction, so invalid input returns without opening a
            // transaction, although the parameter lookups inside validation already query the
            // database.
            if (!_ExecutarValidacoes(input, dbContext, out ErroSistema? erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            transactionContext.BeginTransaction(dbContext);

            // All inserts, updates, deletes and log entries happen inside this call, between
            // BeginTransaction and Commit.
            ResultadoOperacao<Output> resultado = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));

            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            // Any exception from the steps above lands here. Pending work is rolled back and the
            // exception is converted into a failure result instead of propagating.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <summary>
    /// Returns true with erroSistema null when all checks pass. Otherwise it returns false with an
    /// E000A error whose text comes from the pipeline message.
    /// </summary>
    private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
    {
        // Rules in order: input not null; UsuarioOid equal to 1 or greater than 7 (5 is rejected,
        // 8 accepted); Itens not null and not empty (a null list makes Count?> 0 false); every
        // item has non-blank product and branch codes; then the three stock checks, whose message
        // lambdas call the same finder again to name the offending product and branch.
        ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
            // pipe de validação Dados de entrada informados
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")

            // pipe de validação ID do usuário informado
            .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                p => $"ID [{p.UsuarioOid}] do usuário é inválido.")

            // pipe de validação Itens informados
            .Adicionar(p => p.Itens?.Count > 0, "Nenhum item informado.")

            // pipe de validação CódigoProduto informado
            .Adicionar(p => p.Itens.All(q => !string.IsNullOrWhiteSpace(q.CodigoProduto)), "Campo \"CodigoProduto\" é obrigatório.")

            // pipe de validação CodigoFilial informado
            .Adicionar(p => p.Itens.All(q => !string.IsNullOrWhiteSpace(q.CodigoFilial)), "Campo \"CodigoFilial\" é obrigatório.")

            // pipe de validação Estoque máximo igual ou maior que estoque mínimo
            .Adicionar(p => _ObterRegistroEstoqueMaximoInferiorEstoqueMinimo(input.Itens) is null,
                p => $"Estoque máximo não pode ser inferior ao estoque mínimo. Produto: {_ObterRegistroEstoqueMaximoInferiorEstoqueMinimo(input.Itens)?.CodigoProduto} Filial: {_ObterRegistroEstoqueMaximoInferiorEstoqueMinimo(input.Itens)?.CodigoFilial}")

            // pipe de validação Saldo mínimo em estoque menor que zero
            .Adicionar(p => _ObterRegistroSaldoMinimoEstoqueNegativo(input.Itens) is null,
                p => $"Saldo mínimo em estoque deve ser maior ou igual a zero. Produto: {_ObterRegistroSaldoMinimoEstoqueNegativo(input.Itens)?.CodigoProduto} Filial: {_ObterRegistroSaldoMinimoEstoqueNegativo(input.Itens)?.CodigoFilial}")

            // Pipe de validação Quantidade mínima de compra igual a zero ou negativa
            .Adicionar(p => _ObterRegistroQuantidadeMinimaCompraNaoInformada((input.Itens, dbContext)) is null,
                p => $"Quantidade mínima de compra deve ser maior que zero. Produto: {_ObterRegistroQuantidadeMinimaCompraNaoInformada((input.Itens, dbContext))?.CodigoProduto} Filial: {_ObterRegistroQuantidadeMinimaCompraNaoInformada((input.Itens, dbContext))?.CodigoFilial}")
            .Executar();

        // The pipeline message is placed into the E000A template under the key %mensagem.
        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    { "%mensagem", resultadoValidacao.Mensagem }
                })
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Produto que possui o estoque máximo inferior ao estoque mínimo.
    /// </summary>
    private readonly Func<List<InputItem>, InputItem?> _ObterRegistroEstoqueMaximoInferiorEstoqueMinimo =
        new MemoizeOneArgument<List<InputItem>, InputItem?>(itens => itens.FirstOrDefault(p => p.EstoqueMaximo < p.EstoqueMinimo)).Memoize();

    /// <summary>
    /// Produto que possui o saldo mínimo em estoque negativo.
    /// </summary>
    private readonly Func<List<InputItem>, InputItem?> _ObterRegistroSaldoMinimoEstoqueNegativo =
        new MemoizeOneArgument<List<InputItem>, InputItem?>(itens => itens.FirstOrDefault(p => p.SaldoMinimoEstoque < 0)).Memoize();

    /// <summary>
    /// Produto que possui a quantidade mínima de compra igual a zero ou negativa.
    /// </summary>
    private readonly Func<(List<InputItem> Itens, EnterpriseDBContext dbContext), InputItem?> _ObterRegistroQuantidadeMinimaCompraNaoInformada =
            new MemoizeOneArgument<(List<InputItem> Itens, EnterpriseDBContext dbContext), InputItem?>(input =>
            {
                // Decides per branch code whether the branch requires a positive minimum purchase
                // quantity. It is created anew on each run of the outer function.
                Func<(string codigoFilial, EnterpriseDBContext dbContext), bool> _ObterParametroExigirQuantidadeMinimaCompraCadastroProduto = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), bool>(p =>
                {
                    (string codigoFilial, EnterpriseDBContext dbContext) = p;

                    // First() throws when no branch has the code. The exception reaches Executar's
                    // catch and the call fails.
                    ObterParametroInput obterParametroInput = new ObterParametroInput
                    {
                        NomeInterno = "EXIGIR_QUANTIDADE_MINIMA_COMPRA_CADASTRO_PRODUTO",
                        OidItem = dbContext.Filiais.Where(p => p.CodigoFilial == codigoFilial).Select(p => p.Oid).First()
                    };
                    // The parameter named here is read for the branch's Oid through
                    // ObterParametros, and the result passes through RBang.
                    ObterParametroOutput? obterParametroOutput = new ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

                    string? valorParametro = obterParametroOutput?.Valor;

                    // Comparison ignores case, so "S" and "s" both mean required. A null value or
                    // any other text means not required.
                    if (valorParametro is not null && string.Compare(valorParametro, "S", ignoreCase: true) == 0)
                        return true;

                    return false;
                }).Memoize();

                // Only items with QuantidadeMinimaCompra of zero or less reach the parameter
                // lookup, and FirstOrDefault stops at the first match. For example, quantity 0 in
                // a branch whose parameter is "N" passes, but the same item in a branch with "S"
                // is reported.
                return input.Itens
                    .Where(p => p.QuantidadeMinimaCompra <= 0)
                    .Where(p => _ObterParametroExigirQuantidadeMinimaCompraCadastroProduto((p.CodigoFilial, input.dbContext)))
                    .FirstOrDefault();
            }).Memoize();

    /// <summary>
    /// Processes the items in input order and stages every change in the context, then saves once.
    /// Returns Gravou true.
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        // One database timestamp is read up front and shared by all log entries of this batch.
        DateTime dataHoraAtual = obterDataHoraBD.Executar(dbContext);

        foreach (InputItem item in input.Itens)
        {
            // Finds the existing row for this product and branch; null means the pair is not
            // stored yet.
            ItemFilialEstoque? itemFilialEstoque = dbContext.ItensFiliaisEstoque
                .Where(p => p.CodigoProduto == item.CodigoProduto)
                .Where(p => p.CodigoFilial == item.CodigoFilial)
                .FirstOrDefault();

            string? codigoOperacao = null;
            string? mensagemLogOperacao = null;

            if (item.Excluir)
            {
                // Deleting a pair that has no row does nothing and writes no log.
                if (itemFilialEstoque is not null)
                {
                    dbContext.ItensFiliaisEstoque.Remove(itemFilialEstoque);

                    codigoOperacao = "E";
                    // For exclusion the message is built from the values of the row being removed.
                    mensagemLogOperacao = _MontarMensagemLogOperacao(codigoOperacao, itemFilialEstoque, item);
                }
            }
            else
            {
                if (itemFilialEstoque is null)
                {
                    // New row; the check digit is copied from the product. First() throws when the
                    // product code is unknown, which aborts the whole batch through Executar's
                    // catch.
                    itemFilialEstoque = new ItemFilialEstoque
                    {
                        CodigoProduto = item.CodigoProduto,
                        CodigoFilial = item.CodigoFilial,
                        DigitoVerificador = dbContext.Produtos
                            .Where(p => p.Codigo == item.CodigoProduto)
                            .Select(p => p.DigitoVerificador)
                            .First()
                    };

                    dbContext.ItensFiliaisEstoque.Add(itemFilialEstoque);

                    codigoOperacao = "I";
                    // For inclusion the message uses only the incoming values, since the new row
                    // has none of its own yet.
                    mensagemLogOperacao = _MontarMensagemLogOperacao(codigoOperacao, itemFilialEstoque, item);
                }
                else
                {
                    codigoOperacao = "A";
                    // Built before the assignments below because it compares stored values with
                    // incoming ones. Moved after them, every comparison would be equal and no
                    // change would be logged.
                    mensagemLogOperacao = _MontarMensagemLogOperacao(codigoOperacao, itemFilialEstoque, item);
                }

                // Insert and update both copy every field from the item, including those the log
                // message does not track, such as LoteEconomico and the blocking flags.
                itemFilialEstoque.QuantidadeEstoqueMinimo = item.EstoqueMinimo;
                itemFilialEstoque.QuantidadeEstoqueMaximo = item.EstoqueMaximo;
                itemFilialEstoque.LoteEconomico = item.LoteEconomico;
                itemFilialEstoque.SaldoMinimoEstoque = item.SaldoMinimoEstoque;
                itemFilialEstoque.QuantidadeMinimaCompra = item.QuantidadeMinimaCompra;
                itemFilialEstoque.VendaMinima = item.QuantidadeMinimaVenda;
                itemFilialEstoque.Localizacao = item.Localizacao;
                itemFilialEstoque.TipoEntrega = item.TipoEntrega;
                itemFilialEstoque.ControlaLote = item.ControlaLote;
                itemFilialEstoque.ParticipaSugestaoCompras = item.ParticipaSugestaoCompras;
                itemFilialEstoque.BloqueiaEntregaFutura = item.BloqueiaEntregaFutura;
                itemFilialEstoque.BloqueiaSolicitacaoTransferencia = item.BloqueiaSolicitacaoTransferencia;
                itemFilialEstoque.BloquearVenda = item.BloquearVenda;
                itemFilialEstoque.BloqueiaReservaLote = item.BloqueiaReservaLote;
                itemFilialEstoque.BloqueiaSugestaoAbastecimento = item.BloqueiaSugestaoAbastecimento;
                itemFilialEstoque.ControlaValidade = item.ControlaValidade;
                itemFilialEstoque.BloquearCompra = item.BloquearCompra;
                itemFilialEstoque.BloquearRecebimentoTransferencia = item.BloquearRecebimentoTransferencia;
            }

            // An update that changes none of the five logged fields yields an empty message, so no
            // log entry is written even though the row is still reassigned.
            if (!string.IsNullOrWhiteSpace(codigoOperacao) && !string.IsNullOrWhiteSpace(mensagemLogOperacao))
            {
                _GravarLogOperacao(input, codigoOperacao, itemFilialEstoque, mensagemLogOperacao, dataHoraAtual, dbContext);
            }
        }

        // Nothing is written before this single call. Changes become permanent when Executar
        // commits the transaction.
        dbContext.SaveChanges();

        return new Output
        {
            Gravou = true
        };
    }

    /// <summary>
    /// Monta a mensagem de referência para o log de operação conforme o padrão original Delphi.
    /// </summary>
    /// <param name="codigoOperacao">Tipo da operação: A=Alteração, I=Inclusão, E=Exclusão</param>
    /// <param name="itemFilialEstoque">Item antes da alteração (só é necessário na alteração)</param>
    /// <param name="item">Input do novo item fique o item depois da alteração (na exclusão ignorar esse parâmetro)</param>
    /// <returns>Mensagem de log de operação</returns>
    private static string _MontarMensagemLogOperacao(string codigoOperacao, ItemFilialEstoque itemFilialEstoque, InputItem item)
    {
        // Only five fields appear in the log: minimum sale quantity, minimum stock, maximum stock,
        // lot control and validity control. Any other operation code yields an empty string.
        List<string> partes = [];

        if (codigoOperacao == "A") // Alteração
        {
            // VendaMinima is nullable, and a null stored value differs from any incoming decimal,
            // so the change is logged and printed as 0. For example, null to 2 gives "de 0,000
            // para 2,000".
            if (itemFilialEstoque.VendaMinima != item.QuantidadeMinimaVenda)
                partes.Add($"Quant. Mínima Venda: de {_FormatarNumero(itemFilialEstoque.VendaMinima ?? 0)} para {_FormatarNumero(item.QuantidadeMinimaVenda)}");

            if (itemFilialEstoque.QuantidadeEstoqueMinimo != item.EstoqueMinimo)
                partes.Add($"Estoque Mínimo: de {_FormatarNumero(itemFilialEstoque.QuantidadeEstoqueMinimo)} para {_FormatarNumero(item.EstoqueMinimo)}");

            if (itemFilialEstoque.QuantidadeEstoqueMaximo != item.EstoqueMaximo)
                partes.Add($"Estoque Máximo: de {_FormatarNumero(itemFilialEstoque.QuantidadeEstoqueMaximo)} para {_FormatarNumero(item.EstoqueMaximo)}");

            if (itemFilialEstoque.ControlaLote != item.ControlaLote)
                partes.Add($"Controle de lote {(item.ControlaLote ? "marcado" : "desmarcado")}.");

            if (itemFilialEstoque.ControlaValidade != item.ControlaValidade)
                partes.Add($"Controle de validade {(item.ControlaValidade ? "marcado" : "desmarcado")}.");
        }
        else if (codigoOperacao == "I") // Inclusão
        {
            partes.Add($"Quant. Mínima Venda: {_FormatarNumero(item.QuantidadeMinimaVenda)}");
            partes.Add($"Estoque Mínimo: {_FormatarNumero(item.EstoqueMinimo)}");
            partes.Add($"Estoque Máximo: {_FormatarNumero(item.EstoqueMaximo)}");
            partes.Add($"Controle de lote {(item.ControlaLote ? "marcado" : "desmarcado")}.");
            partes.Add($"Controle de validade {(item.ControlaValidade ? "marcado" : "desmarcado")}.");
        }
        else if (codigoOperacao == "E") // Exclusão
        {
            partes.Add($"Quant. Mínima Venda: {_FormatarNumero(itemFilialEstoque.VendaMinima ?? 0)}");
            partes.Add($"Estoque Mínimo: {_FormatarNumero(itemFilialEstoque.QuantidadeEstoqueMinimo)}");
            partes.Add($"Estoque Máximo: {_FormatarNumero(itemFilialEstoque.QuantidadeEstoqueMaximo)}");
            // A flag counts as "marcado" only when it equals true; false or null prints
            // "desmarcado".
            partes.Add($"Controle de lote {(itemFilialEstoque.ControlaLote == true ? "marcado" : "desmarcado")}.");
            partes.Add($"Controle de validade {(itemFilialEstoque.ControlaValidade == true ? "marcado" : "desmarcado")}.");
        }

        // Parts are joined with single spaces. An update with no tracked differences produces an
        // empty string.
        string mensagemOperacao = string.Join(" ", partes);

        return mensagemOperacao;
    }

    private static void _GravarLogOperacao(Input input, string codigoOperacao, ItemFilialEstoque itemFilialEstoque, string mensagem, DateTime dataHora, EnterpriseDBContext dbContext)
    {
        // Builds one log row per changed item. Filial and product come from the stored row, and
        // user, option and system come from the input.
        LogOperacao logOperacao = new()
        {
            Oid = new GerarOid().Executar<LogOperacao>(dbContext),
            Data = dataHora,
            NumeroOrdem = 0,
            Arquivo = "ITEMFILEST", // Itens das Filiais Estoque
            UsuarioOid = input.UsuarioOid,
            CodigoOperacao = codigoOperacao,
            Opcao = input.OpcaoSistema,
            CodigoFilial = itemFilialEstoque.CodigoFilial,
            NumeroDocumento = string.Empty,
            Referencia = $"{mensagem} V:{input.VersaoSistema}",
            ClienteOid = 7,
            CodigoProduto = itemFilialEstoque.CodigoProduto,
            Sistema = input.Sistema
        };

        // Only staged here; it is saved by the SaveChanges in _ContinuarAposValidacoes together
        // with the stock changes.
        dbContext.LogsDeOperacao.Add(logOperacao);
    }

    private static string _FormatarNumero(decimal valor)
    {
        // Always three decimals with the pt-BR comma and no group separators, so 1234.5 becomes
        // "1234,500" and 0 becomes "0,000".
        return valor.ToString("F3", new CultureInfo("pt-BR"));
    }
}
