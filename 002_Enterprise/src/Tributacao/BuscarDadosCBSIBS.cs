/*
 * Reads the CBS/IBS tax data of one invoice, chosen by its order number and its type (entry or
 * exit), and returns the invoice totals together with one row per item. Executar validates the
 * input first, then _ContinuarAposValidacoes finds the user's company and uses it to read the
 * company parameter that picks long or short product descriptions. It then reads the totals row
 * and builds the item rows by joining the item tax rows with the entry or exit invoice items, the
 * products and the standard texts. For an entry invoice with no joined items and one of four model
 * codes, rows with item number zero are used instead. Any exception becomes a failed result.
 */
using Enterprise.Models;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Tributacao;

public class BuscarDadosCBSIBS : IBuscarDadosCBSIBS
{
    /// <summary>
    /// Returns a failure carrying the validation error when a rule fails, and a success wrapping
    /// the built Output otherwise.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext)
    {
        try
        {
            #region Validações

            if (!_ExecutarValidacoes(input, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            #endregion

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception excecao)
        {
            // Any exception thrown by validation or by the database queries is turned into a
            // failed result here instead of propagating to the caller.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // The null check is added first, ahead of the rules that read members of p. UsuarioOid
        // passes when it is above 7 or exactly 1, so 1 is accepted and 2 to 7 are rejected.
        // TipoNotaFiscal must be a defined member of the enum, so a value cast from an
        // out-of-range integer fails.
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(static p => p is not null,
                "Dados de entrada inválidos.")
            .Adicionar(static p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                static p => $"Campo \"{nameof(p.UsuarioOid)}\" deve ser maior que 7.")
            .Adicionar(static p => p.NumeroOrdem > 7,
                static p => $"Campo \"{nameof(p.NumeroOrdem)}\" deve ser maior que 7.")
            .Adicionar(static p => Enum.IsDefined(p.TipoNotaFiscal),
                static p => "Campo \"TipoNotaFiscal\" com valor inválido.")
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            // Every failed rule is reported under the single code E000A, with the pipeline's
            // message inserted into the template in place of %mensagem.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new Erros.ObterMensagemErro()
                    .Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = resultadoValidacao.Mensagem })
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Runs only after validation has passed. Its two outer joins only make sense once
    /// TipoNotaFiscal is known to be a defined value.
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext)
    {
        // The user's company is needed only to look up the description parameter on the next line.
        var obterDadosUsuarioOutput = new ObterDadosUsuario().Executar(input.UsuarioOid, dbContext)!.RBang();
        // Read once before the query is built; the resulting bool is then used inside the item
        // projection.
        var utilizarDescricaoLongaProdutos = _ObterParametroUtilizarDescricaoLongaProdutos(obterDadosUsuarioOutput.OidEmpresa, dbContext);

        // FirstOrDefault yields null when the invoice has no totals row; the ?. accesses in the
        // final Output then leave all six totals null.
        var totais = dbContext.DadosNotasTributos
            .Where(p => p.NumeroDeOrdem == input.NumeroOrdem)
            .Select(p => new
            {
                p.TotalCBS,
                p.TotalIBSEstado,
                p.TotalIBSMunicipio,
                p.TotalDiferimentoCBS,
                p.TotalDiferimentoEstado,
                p.TotalDiferimentoMunicipio
            })
            .FirstOrDefault();

        // Both item joins are left joins whose composite key includes the requested note type on
        // the left and a fixed type on the right. For an ENTRADA request the exit-item key
        // compares ENTRADA with SAIDA, so it never matches and itemSaida is always empty. Only the
        // item table matching the requested type can supply a row. Item is converted with
        // Convert.ToInt32 so it can be compared with the numeric NumeroItem.
        var queryItensTributos = from a in dbContext.DadosItensTributos.AsQueryable()
            join b in dbContext.ItensNotasFiscaisSaidas on new { NumeroOrdem = a.NumeroDeOrdem, Item = a.NumeroItem, TipoNota = input.TipoNotaFiscal } equals new
                { NumeroOrdem = b.NumeroOrdem, Item = Convert.ToInt32(b.Item), TipoNota = TipoNota.SAIDA } into
                itensSaida
            from itemSaida in itensSaida.DefaultIfEmpty()
            join c in dbContext.ItensNotasFiscaisEntradas on new { NumeroOrdem = a.NumeroDeOrdem, Item = a.NumeroItem, TipoNota = input.TipoNotaFiscal } equals new
                { NumeroOrdem = c.NumeroOrdem, Item = Convert.ToInt32(c.Item), TipoNota = TipoNota.ENTRADA } into
                itensEntrada
            from itemEntrada in itensEntrada.DefaultIfEmpty()
            select new
            {
                // The projection takes each item field from the joined row of the requested type,
                // giving the later joins a single shape whatever the invoice type.
                DadosItemTributos = a,
                ItemNotaFiscal = new
                {
                    NumeroOrdem = input.TipoNotaFiscal == TipoNota.ENTRADA ? itemEntrada.NumeroOrdem : itemSaida.NumeroOrdem,
                    Item = input.TipoNotaFiscal == TipoNota.ENTRADA ? itemEntrada.Item : itemSaida.Item,
                    CodigoProduto = input.TipoNotaFiscal == TipoNota.ENTRADA ? itemEntrada.CodigoProduto : itemSaida.CodigoProduto
                }
            }
            into itemTributos
            where itemTributos.ItemNotaFiscal.NumeroOrdem == input.NumeroOrdem
            join d in dbContext.Produtos on itemTributos.ItemNotaFiscal.CodigoProduto equals d.Codigo into produtos
            from produto in produtos.DefaultIfEmpty()
            join e in dbContext.TextosPadrao on itemTributos.ItemNotaFiscal.CodigoProduto equals e.CodigoProduto into textosPadrao
            from textoPadrao in textosPadrao.DefaultIfEmpty()
            select new OutputItem
            {
                // A product found by code supplies the description: its long description when the
                // company parameter is on, otherwise its short one. With no product, the five
                // standard-text description fields are joined together and then trimmed.
                Item = itemTributos.ItemNotaFiscal.Item,
                CodigoProduto = itemTributos.ItemNotaFiscal.CodigoProduto,
                Referencia = produto.Referencia.TrimEnd(),
                CodigoFabricante = produto.Complemento.CodigoProdutoNoFabricante.TrimEnd(),
                Descricao = produto != null
                    ? (utilizarDescricaoLongaProdutos
                        ? produto.Complemento.DescricaoLonga
                        : produto.DescricaoCurta).TrimEnd()
                    : (textoPadrao.Descricao + textoPadrao.Descricao2 + textoPadrao.Descricao3 + textoPadrao.Descricao4 +
                       textoPadrao.Descricao5).TrimEnd(),
                ClassificacaoTributaria = itemTributos.DadosItemTributos.CodigoClassificacaoTributariaCBSIBS,
                CST = itemTributos.DadosItemTributos.CSTCBSIBS,
                BaseCalculoCBSIBS = itemTributos.DadosItemTributos.ValorBaseCalculoCBSIBS,
                PercentualReducaoAliquotaCBS = itemTributos.DadosItemTributos.PercentualReducaoAliquotaCBS,
                PercentualCBS = itemTributos.DadosItemTributos.PercentualCBS,
                PercentualAliquotaEfetivaCBS = itemTributos.DadosItemTributos.AliquotaEfetivaCBS,
                ValorCBS = itemTributos.DadosItemTributos.ValorCBS,
                PercentualReducaoAliquotaIBS = itemTributos.DadosItemTributos.PercentualReducaoAliquotaEstado,
                PercentualIBSUF = itemTributos.DadosItemTributos.PercentualIBSEstado,
                PercentualAliquotaEfetivaIBSUF = itemTributos.DadosItemTributos.AliquotaEfetivaEstado,
                ValorIBSUF = itemTributos.DadosItemTributos.ValorIBSEstado,
                PercentualIBSMunicipio = itemTributos.DadosItemTributos.PercentualIBSMunicipio,
                PercentualAliquotaEfetivaIBSMunicipio = itemTributos.DadosItemTributos.AliquotaEfetivaMunicipio,
                ValorIBSMunicipio = itemTributos.DadosItemTributos.ValorIBSMunicipio,
                PercentualDiferimentoCBS = itemTributos.DadosItemTributos.PercentualDiferimentoCBS,
                ValorDiferimentoCBS = itemTributos.DadosItemTributos.ValorDiferimentoCBS,
                PercentualDiferimentoIBSUF = itemTributos.DadosItemTributos.PercentualDiferimentoEstado,
                ValorDiferimentoIBSUF = itemTributos.DadosItemTributos.ValorDiferimentoEstado,
                PercentualDiferimentoIBSMunicipio = itemTributos.DadosItemTributos.PercentualDiferimentoMunicipio,
                ValorDiferimentoIBSMunicipio = itemTributos.DadosItemTributos.ValorDiferimentoMunicipio,
                ValorTotal = itemTributos.DadosItemTributos.ValorItem
            };

        // The query is built lazily and only runs against the database here.
        var itens = queryItensTributos.ToList();

        // The fallback runs only when three things hold: no item rows were joined, the invoice is
        // an entry, and its model is one of the four listed codes. A null model from
        // _ObterModeloNotaFiscal matches none of them, so no fallback happens.
        if (itens.Count == 0 && input.TipoNotaFiscal == TipoNota.ENTRADA &&
            _ObterModeloNotaFiscal(input.NumeroOrdem, input.TipoNotaFiscal, dbContext) is "57" or "62" or "66" or "67")
        {
            // Only tax rows with NumeroItem zero for this order are used. They carry no invoice
            // item, so every product-related field is set to empty and Item is fixed at "00000".
            itens = dbContext.DadosItensTributos
                .Where(p => p.NumeroDeOrdem == input.NumeroOrdem)
                .Where(p => p.NumeroItem == 0)
                .Select(p => new OutputItem
                {
                    Item = "00000",
                    CodigoProduto = string.Empty,
                    Referencia = string.Empty,
                    CodigoFabricante = string.Empty,
                    Descricao = string.Empty,
                    ClassificacaoTributaria = p.CodigoClassificacaoTributariaCBSIBS,
                    CST = p.CSTCBSIBS,
                    BaseCalculoCBSIBS = p.ValorBaseCalculoCBSIBS,
                    PercentualReducaoAliquotaCBS = p.PercentualReducaoAliquotaCBS,
                    PercentualCBS = p.PercentualCBS,
                    PercentualAliquotaEfetivaCBS = p.AliquotaEfetivaCBS,
                    ValorCBS = p.ValorCBS,
                    PercentualReducaoAliquotaIBS = p.PercentualReducaoAliquotaEstado,
                    PercentualIBSUF = p.PercentualIBSEstado,
                    PercentualAliquotaEfetivaIBSUF = p.AliquotaEfetivaEstado,
                    ValorIBSUF = p.ValorIBSEstado,
                    PercentualIBSMunicipio = p.PercentualIBSMunicipio,
                    PercentualAliquotaEfetivaIBSMunicipio = p.AliquotaEfetivaMunicipio,
                    ValorIBSMunicipio = p.ValorIBSMunicipio,
                    PercentualDiferimentoCBS = p.PercentualDiferimentoCBS,
                    ValorDiferimentoCBS = p.ValorDiferimentoCBS,
                    PercentualDiferimentoIBSUF = p.PercentualDiferimentoEstado,
                    ValorDiferimentoIBSUF = p.ValorDiferimentoEstado,
                    PercentualDiferimentoIBSMunicipio = p.PercentualDiferimentoMunicipio,
                    ValorDiferimentoIBSMunicipio = p.ValorDiferimentoMunicipio,
                    ValorTotal = p.ValorItem
                }).ToList();
        }

        // Itens always holds a list on this path, possibly empty; only the totals can be null.
        return new Output
        {
            ValorTotalCBS = totais?.TotalCBS,
            ValorTotalIBSUF = totais?.TotalIBSEstado,
            ValorTotalIBSMunicipio = totais?.TotalIBSMunicipio,
            ValorTotalDiferimentoCBS = totais?.TotalDiferimentoCBS,
            ValorTotalDiferimentoIBSUF = totais?.TotalDiferimentoEstado,
            ValorTotalDiferimentoIBSMunicipio = totais?.TotalDiferimentoMunicipio,
            Itens = itens
        };
    }

    /// <summary>
    /// Reads the model from the exit or entry invoice header that matches the given type. It
    /// returns null when no header has that order number.
    /// </summary>
    private static string _ObterModeloNotaFiscal(int numeroOrdem, TipoNota tipoNotaFiscal, DB.EnterpriseDBContext dbContext)
    {
        return tipoNotaFiscal == TipoNota.SAIDA
            ? dbContext.NotasFiscaisSaidas
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => p.ModeloNF)
                .FirstOrDefault()
            : dbContext.NotasFiscaisEntradas
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => p.ModeloNF)
                .FirstOrDefault();
    }

    /// <summary>
    /// Returns true only when the parameter's value equals "S", ignoring case, so "s" also turns it
    /// on. A null output, a null value or any other text gives false and selects the short
    /// description.
    /// </summary>
    private static bool _ObterParametroUtilizarDescricaoLongaProdutos(int empresaOid, DB.EnterpriseDBContext dbContext)
    {
        var obterParametroInput = new Parametro.ObterParametroInput
        {
            NomeInterno = NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
            OidItem = empresaOid
        };

        var obterParametroOutput = new Parametro.ObterParametros().Executar(obterParametroInput, dbContext, true)!.RBang();

        var parametroUtilizarDescricaoLongaProdutos = obterParametroOutput?.Valor;
        if (parametroUtilizarDescricaoLongaProdutos is not null &&
            string.Compare(parametroUtilizarDescricaoLongaProdutos, "S", true) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// All three values are checked in _ExecutarValidacoes before any database access.
    /// </summary>
    public record Input
    {
        public int NumeroOrdem { get; set; }
        public TipoNota TipoNotaFiscal { get; set; }
        public int UsuarioOid { get; set; }
    }

    /// <summary>
    /// Header totals for the invoice, taken from its tax totals row, and the list of per-item tax
    /// rows.
    /// </summary>
    public record Output
    {
        public decimal? ValorTotalCBS { get; set; }
        public decimal? ValorTotalIBSUF { get; set; }
        public decimal? ValorTotalIBSMunicipio { get; set; }
        public decimal? ValorTotalDiferimentoCBS { get; set; }
        public decimal? ValorTotalDiferimentoIBSUF { get; set; }
        public decimal? ValorTotalDiferimentoIBSMunicipio { get; set; }
        public List<OutputItem>? Itens { get; set; }
    }

    /// <summary>
    /// One item's CBS/IBS tax figures. Text fields are trimmed at the end when they come from a
    /// product or standard text, and are empty strings in the item-zero fallback.
    /// </summary>
    public record OutputItem
    {
        /// <summary>
        /// The invoice item number as stored on the item row; it holds "00000" for fallback rows.
        /// </summary>
        public string? Item { get; set; }
        public string? CodigoProduto { get; set; }
        public string? Referencia { get; set; }
        public string? CodigoFabricante { get; set; }
        public string? Descricao { get; set; }
        public string? ClassificacaoTributaria { get; set; }
        public string? CST { get; set; }
        public decimal? BaseCalculoCBSIBS { get; set; }
        public decimal? PercentualReducaoAliquotaCBS { get; set; }
        public decimal? PercentualCBS { get; set; }
        public decimal? PercentualAliquotaEfetivaCBS { get; set; }
        public decimal? ValorCBS { get; set; }
        public decimal? PercentualReducaoAliquotaIBS { get; set; }
        public decimal? PercentualIBSUF { get; set; }
        public decimal? PercentualAliquotaEfetivaIBSUF { get; set; }
        public decimal? ValorIBSUF { get; set; }
        public decimal? PercentualIBSMunicipio { get; set; }
        public decimal? PercentualAliquotaEfetivaIBSMunicipio { get; set; }
        public decimal? ValorIBSMunicipio { get; set; }
        public decimal? PercentualDiferimentoCBS { get; set; }
        public decimal? ValorDiferimentoCBS { get; set; }
        public decimal? PercentualDiferimentoIBSUF { get; set; }
        public decimal? ValorDiferimentoIBSUF { get; set; }
        public decimal? PercentualDiferimentoIBSMunicipio { get; set; }
        public decimal? ValorDiferimentoIBSMunicipio { get; set; }
        /// <summary>
        /// Copied from the tax row's item value, not computed here.
        /// </summary>
        public decimal? ValorTotal { get; set; }
    }
}
