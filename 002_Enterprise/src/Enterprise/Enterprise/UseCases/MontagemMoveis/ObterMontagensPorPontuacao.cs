using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.MontagemMoveis;

/// <summary>
/// Caso de uso que retorna as montagens com pontuação
/// </summary>
public class ObterMontagensPorPontuacao
{
    /// <inheritdoc cref="Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao"/>
    /// <param name="input"><inheritdoc cref="Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Input"/></param>
    /// <param name="dbContext">Contexto do Entity Framework</param>
    /// <param name="obterDadosUsuario"><inheritdoc cref="Enterprise.UseCases.Usuario.IObterDadosUsuario"/></param>
    /// <returns><inheritdoc cref="Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Output"/></returns>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
    {
        try
        {
            // A validation failure returns a failure result without touching the database.
            if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDadosUsuario));
        }
        catch (Exception excecao)
        {
            // Any exception, including one thrown while the query is enumerated, becomes a failure
            // result instead of propagating.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    /// <summary>
    /// Executa as validações do caso de uso
    /// </summary>
    /// <param name="input"><inheritdoc cref="Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Input"/></param>
    /// <param name="erroSistema">Erro de validação do caso de uso</param>
    /// <returns>Se os dados de entrada são válidos</returns>
    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        #region Validações inicias

        // The period rule applies only when both dates are given. A single date is always
        // accepted.
        ResultadoValidacao<Input> valido =
            new PipelineValidacoes<Input>(input)
                .Adicionar(p => p is not { DataInicial: not null, DataFinal: not null } || p.DataFinal >= p.DataInicial, "Período inválido: data final não pode ser menor que a data inicial.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Executar();

        if (!valido.DadosValidos)
        {
            // The validation message goes into the %mensagem placeholder of the E000A text.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(codigoErro: "E000A", new()
                {
                    ["%mensagem"] = valido.Mensagem
                })
            };

            return false;
        }

        // erroSistema is null whenever the method returns true.
        erroSistema = null;
        return true;

        #endregion
    }

    /// <summary>
    /// Obtém os dados do usuário, guardando o resultado por usuário
    /// </summary>
    private static readonly Func<(int, EnterpriseDBContext, IObterDadosUsuario), ObterDadosUsuarioOutput> _ObterDadosUsuario =
        new MemoizeOneArgument<(int, EnterpriseDBContext, IObterDadosUsuario), ObterDadosUsuarioOutput>(p =>
        {
            (int usuarioOid, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario) = p;

            // The memo key is the whole tuple, so the context and service instances take part in
            // it along with the user id.
            return obterDadosUsuario.Executar(oidUsuario: usuarioOid, dbContext).RBang()!;
        }).Memoize();

    /// <summary>
    /// Obtém o parâmetro de chave de movimentação do estoque da empresa, guardando o resultado por empresa
    /// </summary>
    private static readonly Func<(int, EnterpriseDBContext), string> _ObterParametroChaveMovimentacaoEstoque =
        new MemoizeOneArgument<(int, EnterpriseDBContext), string>(p =>
        {
            #region Obtém a configuração de chave por empresa do estoque 

            (int idEmpresa, EnterpriseDBContext dbContext) = p;

            ObterParametroInput obterParametroInput = new()
            {
                NomeInterno = Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE,
                OidItem = idEmpresa
            };

            // The parameter is read with usarCache enabled, on top of the per-company memo.
            ObterParametroOutput parametroEmpresa = new ObterParametros().Executar(obterParametroInput, dbContext, usarCache: true).RBang();

            string valorParametro = parametroEmpresa?.Valor;

            // Only "C" or "R" are accepted, in any case. A missing parameter or any other value
            // falls back to "C".
            if (valorParametro is not null
                   && (string.Compare(valorParametro, "C", ignoreCase: true) == 0 || string.Compare(valorParametro, "R", ignoreCase: true) == 0))
            {
                return valorParametro;
            }
            else
            {
                // Retorna o valor DEFAULT do parâmetro
                return "C";
            }

            #endregion
        }).Memoize();

    /// <summary>
    /// Continua com a execução do caso de uso, depois de executar as validações iniciais
    /// </summary>
    /// <param name="input"><inheritdoc cref="Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Input"/></param>
    /// <param name="dbContext">Contexto do Entity Framework</param>
    /// <param name="obterDadosUsuario"><inheritdoc cref="Enterprise.UseCases.Usuario.IObterDadosUsuario"/></param>
    /// <returns><inheritdoc cref="Enterprise.UseCases.MontagemMoveis.ObterMontagensPorPontuacao.Output"/></returns>
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
    {
        // Only the latest history of each order is joined, by date and then by type, both
        // descending. Orders with no history get no carrier code, so the transportadora join drops
        // them. Items whose whole quantity was returned are dropped too.
        var tb = dbContext.ItensNotasFiscaisSaidas
            .SelectMany(
                p => dbContext.HistoricosAtendimentosExpedicao.Where(q => q.NumeroOrdem == p.NumeroOrdem).OrderByDescending(q => q.DataHistorico).ThenByDescending(q => q.TipoHistorico).Take(1).DefaultIfEmpty(),
                (a, b) => new { ItemNotaFiscalSaida = a, HistoricoAtendimentoExpedicao = b }
            )
            .Join(dbContext.Transportadoras, a => a.HistoricoAtendimentoExpedicao.CodigoTransportadora, b => b.CodigoTran,
                (a, b) => new { a.ItemNotaFiscalSaida, a.HistoricoAtendimentoExpedicao, Montadora = b })
            .Join(dbContext.VendasRegistradasCaixa, a => a.ItemNotaFiscalSaida.Nota.NumeroPedido, b => b.NumeroPedido,
                (a, b) => new { a.ItemNotaFiscalSaida, a.HistoricoAtendimentoExpedicao, a.Montadora, VendaRegistradaCaixa = b })
            .Where(p => p.ItemNotaFiscalSaida.Quantidade > p.ItemNotaFiscalSaida.QuantidadeDevolvida);

        // A blank or whitespace-only branch code means no branch filter.
        if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
            tb = tb.Where(p => p.HistoricoAtendimentoExpedicao.CodigoFilial == input.CodigoFilial);

        // Only the date part is used, so a time on DataInicial never excludes rows from that day.
        if (input.DataInicial.HasValue)
            tb = tb.Where(p => p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega >= input.DataInicial.Value.Date);
        // Comparing against midnight of the next day keeps the whole final day whatever its time.
        // For example, DataFinal on the 10th at 15:30 keeps deliveries before the 11th at 00:00.
        if (input.DataFinal.HasValue)
            tb = tb.Where(p => p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega < input.DataFinal.Value.Date.AddDays(1));

        // A null list and an empty list both mean no carrier filter.
        if (input.CodigosMontadoras?.Count > 0)
            tb = tb.Where(p => input.CodigosMontadoras.Contains(p.HistoricoAtendimentoExpedicao.CodigoTransportadora));

        // A null Situacao behaves like Todas. Even then, history types other than "4", "5" and "6"
        // are excluded.
        if (input.Situacao is null or Situacao.Todas)
            tb = tb.Where(p => new[] { "4", "5", "6" }.Contains(p.HistoricoAtendimentoExpedicao.TipoHistorico));
        else if (input.Situacao == Situacao.Previsto)
            tb = tb.Where(p => p.HistoricoAtendimentoExpedicao.TipoHistorico == "5");
        else if (input.Situacao == Situacao.Confirmado)
            tb = tb.Where(p => p.HistoricoAtendimentoExpedicao.TipoHistorico == "6");
        else if (input.Situacao == Situacao.SemPrevisao)
            tb = tb.Where(p => p.HistoricoAtendimentoExpedicao.TipoHistorico == "4");

        // The first ToList runs the query in the database. The code-or-reference choice runs in
        // memory afterwards, because it calls the memoized delegates. Pontuacao is the quantity
        // not returned times the product score. For example, 3 sold, 1 returned and a score of 2.5
        // give 5.
        Output output =
            new()
            {
                Montagens = tb
                    .OrderBy(p => p.Montadora.Nome).ThenBy(p => p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega)
                    .Select(p => new OutputItem()
                    {
                        CodigoMontadora = p.HistoricoAtendimentoExpedicao.CodigoTransportadora.TrimEnd(),
                        Montadora = p.Montadora.Nome.TrimEnd(),
                        CodigoProduto = p.ItemNotaFiscalSaida.Produto.Codigo.TrimEnd(),
                        Referencia = p.ItemNotaFiscalSaida.Produto.Referencia.TrimEnd(),
                        Quantidade = p.ItemNotaFiscalSaida.Quantidade - p.ItemNotaFiscalSaida.QuantidadeDevolvida,
                        Pontuacao = (p.ItemNotaFiscalSaida.Quantidade - p.ItemNotaFiscalSaida.QuantidadeDevolvida) * p.ItemNotaFiscalSaida.Produto.Complemento.Pontuacao,
                        NumeroPedido = p.ItemNotaFiscalSaida.Nota.NumeroPedido,
                        NumeroNotaFiscal = p.ItemNotaFiscalSaida.NumeroNota.TrimEnd(),
                        Serie = p.ItemNotaFiscalSaida.Serie.TrimEnd(),
                        DataVenda = p.VendaRegistradaCaixa.DataVenda,
                        DataMontagem = p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega,
                        TipoHistorico = p.HistoricoAtendimentoExpedicao.TipoHistorico,
                        TipoHistoricoDescricao = p.HistoricoAtendimentoExpedicao.TipoHistorico == "4" ? "Sem previsão"
                                                    : p.HistoricoAtendimentoExpedicao.TipoHistorico == "5" ? "Previsto"
                                                        : p.HistoricoAtendimentoExpedicao.TipoHistorico == "6" ? "Confirmado"
                                                            : string.Empty,
                        Historico = p.HistoricoAtendimentoExpedicao.TextoLivre.TrimEnd(),
                    })
                    .ToList()
                    .Select(p => p with { CodigoProdutoOuReferencia = _ObterParametroChaveMovimentacaoEstoque((_ObterDadosUsuario((input.UsuarioOid, dbContext, obterDadosUsuario)).OidEmpresa, dbContext)) == "R" ? p.Referencia : p.CodigoProduto })
                    .ToList()
            };

        return output;
    }

    /// <summary>
    /// Dados de entrada do caso de uso
    /// </summary>
    public record Input
    {
        /// <summary>
        /// Filtro de CódigoFilial
        /// </summary>
        public string CodigoFilial { get; set; }

        /// <summary>
        /// Filtro de DataInicial
        /// </summary>
        public DateTime? DataInicial { get; set; }

        /// <summary>
        /// Filtro de DataFinal
        /// </summary>
        public DateTime? DataFinal { get; set; }

        /// <summary>
        /// Filtro de CódigosMontadoras
        /// </summary>
        public List<string> CodigosMontadoras { get; set; }

        /// <summary>
        /// Filtro de Situacao
        /// </summary>
        public Situacao? Situacao { get; set; }

        /// <summary>
        /// OID do usuário
        /// </summary>
        public int UsuarioOid { get; set; }
    }

    /// <summary>
    /// Enum de Situacao
    /// </summary>
    public enum Situacao
    {
        /// <summary>
        /// Todas is the first member and so the default value of the enum.
        /// </summary>
        Todas,
        Previsto,
        Confirmado,
        SemPrevisao
    }

    /// <summary>
    /// Dados de saída do caso de uso
    /// </summary>
    public record Output
    {
        /// <summary>
        /// Montagens
        /// </summary>
        public List<OutputItem> Montagens { get; set; }
    }

    /// <summary>
    /// Dados de saída de cada item da lista
    /// </summary>
    public record OutputItem
    {
        /// <summary>
        /// Código da montadora
        /// </summary>
        public string CodigoMontadora { get; set; }

        /// <summary>
        /// Nome da montadora
        /// </summary>
        public string Montadora { get; set; }

        /// <summary>
        /// Código do produto
        /// </summary>
        public string CodigoProduto { get; set; }

        /// <summary>
        /// Referência do produto
        /// </summary>
        public string Referencia { get; set; }

        /// <summary>
        /// Código do produto ou referência de acordo com o parâmetro da empresa do usuário
        /// </summary>
        public string CodigoProdutoOuReferencia { get; set; }

        /// <summary>
        /// Quantidade do produto
        /// </summary>
        public decimal Quantidade { get; set; }

        /// <summary>
        /// Pontuação do produto
        /// </summary>
        public decimal? Pontuacao { get; set; }

        /// <summary>
        /// Número do pedido
        /// </summary>
        public int NumeroPedido { get; set; }

        /// <summary>
        /// Número da NF de saída
        /// </summary>
        public string NumeroNotaFiscal { get; set; }

        /// <summary>
        /// Série da NF de saída
        /// </summary>
        public string Serie { get; set; }

        /// <summary>
        /// Data da venda
        /// </summary>
        public DateTime DataVenda { get; set; }

        /// <summary>
        /// Data da montagem
        /// </summary>
        public DateTime? DataMontagem { get; set; }

        /// <summary>
        /// Tipo histórico
        /// </summary>
        public string TipoHistorico { get; set; }

        /// <summary>
        /// Tipo histórico descrição
        /// </summary>
        public string TipoHistoricoDescricao { get; set; }

        /// <summary>
        /// Histórico
        /// </summary>
        public string Historico { get; set; }
    }
}
