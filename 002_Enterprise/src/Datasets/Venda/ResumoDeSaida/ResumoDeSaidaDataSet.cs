/*
 * Helpers for the ResumoDeSaida dataset. They build ArquivoTemporario report rows for
 * cancellations and recompute their markup and gross margin. They also look up a seller by code,
 * read company and branch parameters through ObterParametros, and run IN-list queries in batches.
 * The AcrescentarClienteDaNfPedido and AnaliticoOuSintetico settings decide how much detail each
 * row gets and how duplicates are matched.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
{
    /// <summary>
    /// Starts every record with the seller's code and name and ValorCancelado at zero. Order and
    /// client fields are filled only when relAnalitico is true.
    /// </summary>
    private ArquivoTemporario CriarRegistroCancelamento(
        string codigoVendedor,
        string nomeVendedor,
        dynamic item,
        bool relAnalitico
    )
    {
        var registro = new ArquivoTemporario()
        {
            Codigo = codigoVendedor,
            Descricao = nomeVendedor,
            ValorCancelado = 0,
        };

        // In synthetic mode the record stays at seller level, so order, series and client fields
        // are left unset.
        if (!relAnalitico)
        {
            return registro;
        }

        registro.NumeroNota = "";
        registro.NumeroPedido = item.NumPed;
        registro.NumeroOrdem = 0;
        registro.Serie = "";
        // The client name is added only when the setting is exactly "S". RazaoSocial is preferred,
        // trimmed and cut to 40 characters, so a 55-character name keeps its first 40.
        if (AcrescentarClienteDaNfPedido.Valor == "S")
        {
            string nomeCliente = "";

            if (!string.IsNullOrEmpty(item.RazaoSocial))
            {
                var razaoSocial = item.RazaoSocial.Trim();
                var sobra = (razaoSocial).Length;
                nomeCliente = (razaoSocial.Substring(
                            0,
                            Math.Min(40, sobra)
                        ));
            }
            else
            {
                // Falls back to NomePessoa, turning null into an empty string. Math.Min then gives
                // Substring(0, 0), which yields "".
                var rs = (item.NomePessoa ?? "").Trim() ?? "";
                var sobra = (rs).Length;
                nomeCliente = (rs.Substring(
                            0,
                            Math.Min(40, sobra)
                        ));

            }

            registro.NomeCliente = nomeCliente;
        }

        return registro;
    }

    /// <summary>
    /// Markup is (net sold / cost - 1) * 100, rounded to 2 places, where net is sold minus
    /// cancelled. Gross margin is (1 - cost / net) * 100 and is not rounded. Example: sold 150,
    /// cancelled 30 and cost 100 give a net of 120, a markup of 20.00 and a margin of about 16.67.
    /// Both stay zero when the cost is not positive.
    /// </summary>
    private void RecalcularMarkupMargemBruta(ArquivoTemporario registro)
    {
        var markup = decimal.Zero;
        var markupMargemBruta = decimal.Zero;

        if (this.CustoParaMarkup(registro) > 0)
        {
            var valorPrecoVendidio = registro.ValorPrecoVendido - registro.ValorCancelado;
            markup = Math.Round((valorPrecoVendidio / this.CustoParaMarkup(registro) - decimal.One) * 100, 2);
        }

        // The net != 0 check keeps a fully cancelled sale from dividing by zero.
        if (registro.ValorPrecoVendido > 0 && this.CustoParaMarkup(registro) > 0 && registro.ValorPrecoVendido - registro.ValorCancelado != 0)
        {
            markupMargemBruta = (this.CustoParaMarkup(registro) / (registro.ValorPrecoVendido - registro.ValorCancelado) - decimal.One) * -100;
        }

        registro.Markup = markup;
        registro.ValorMargemBruta = markupMargemBruta;
    }

    /// <summary>
    /// Returns null for an empty code or when no row matches; otherwise it maps the first row
    /// found. Single quotes are doubled so the code fits inside the SQL string literal.
    /// </summary>
    private ObjetoVendedor ObterVendedorPorCodigo(string codVend)
    {
        if (string.IsNullOrEmpty(codVend))
        {
            return null;
        }

        var sql = @"
            SELECT CodVend, Nome, CodGer, AreaVend 
            FROM VendedoCad 
            WHERE CodVend = '" + codVend.Replace("'", "''") + @"'";

        return ExecutarSQL
            .DictAsObject(sql, this.dbContext)
            .Select(row => new ObjetoVendedor
            {
                CodVend = GetStringValue(row, "CodVend"),
                Nome = GetStringValue(row, "Nome"),
                CodGer = GetStringValue(row, "CodGer"),
                AreaVend = GetIntValue(row, "AreaVend")
            })
            .FirstOrDefault();
    }

    /// <summary>
    /// True only when the parameter value is exactly "S"; any other value means false.
    /// </summary>
    private static bool ParametroOrcamentoComRevenda(EnterpriseDBContext dbContext, int oidEmpresa)
    {
        var input = new Enterprise.UseCases.Parametro.ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.ORCAMENTO_COM_REVENDA,
            OidItem = oidEmpresa,
        };

        var parametros = new Enterprise.UseCases.Parametro.ObterParametros();
        var output = parametros.Executar(input, dbContext, true).Resultado;

        return output.Valor == "S";
    }

    /// <summary>
    /// Returns the raw parameter value for the given branch, with no parsing.
    /// </summary>
    private static string ParametroOrcamentoReducaoZ(EnterpriseDBContext dbContext, int oidFilial)
    {
        var input = new Enterprise.UseCases.Parametro.ObterParametroInput
        {
            NomeInterno = "TPO_REDUCAOZ",
            OidItem = oidFilial,
        };

        var parametros = new Enterprise.UseCases.Parametro.ObterParametros();
        var output = parametros.Executar(input, dbContext, true).Resultado;

        return output.Valor;
    }

    /// <summary>
    /// Returns an empty string when the parameter is missing, blank or not an integer. Otherwise it
    /// returns HIERARQUIANUMERO of the TPO row with that OID, or null when no such row exists.
    /// </summary>
    private static string ParametroOrcamentoTpoVarejo(EnterpriseDBContext dbContext, int oidEmpresa)
    {
        var input = new Enterprise.UseCases.Parametro.ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.TPOVAREJO,
            OidItem = oidEmpresa,
        };

        var parametros = new Enterprise.UseCases.Parametro.ObterParametros();
        var output = parametros.Executar(input, dbContext, true).Resultado;

        if (output == null || string.IsNullOrWhiteSpace(output.Valor))
        {
            return string.Empty;
        }

        if (!long.TryParse(output.Valor.Trim(), out var oidTpo))
        {
            return string.Empty;
        }

        var sql = @"SELECT HIERARQUIANUMERO FROM TPO WHERE OID = " + oidTpo;
        return ExecutarSQL
            .DictAsObject(sql, dbContext)
            .Select(row => GetStringValue(row, "HIERARQUIANUMERO")).FirstOrDefault();
    }

    private static bool ParametroUtilizaTratamentoComissaoPorIndicacao(EnterpriseDBContext dbContext, int oidEmpresa)
    {
        var input = new Enterprise.UseCases.Parametro.ObterParametroInput
        {
            NomeInterno = Enterprise.Utils.Parametros.SistemaVendas.Empresa.UTILIZA_TRATAMENTO_COMISSAO_POR_INDICACAO,
            OidItem = oidEmpresa,
        };

        var parametros = new Enterprise.UseCases.Parametro.ObterParametros();
        var output = parametros.Executar(input, dbContext, true).Resultado;

        return output.Valor == "S";
    }

    /// <summary>
    /// Splits the values into chunks of TAMANHO_LOTE_LISTA_IN and substitutes each comma-joined
    /// chunk for MARCADOR_LISTA_IN, then concatenates the rows. With a chunk size of 1000, 2500
    /// values would run three queries. Values are joined as given, so callers must pass them
    /// already in SQL form.
    /// </summary>
    private List<Dictionary<string, object>> ConsultarEmLotes(string query, IReadOnlyCollection<string> valoresDoIn)
    {
        return valoresDoIn
            .Chunk(TAMANHO_LOTE_LISTA_IN)
            .SelectMany(lote => ExecutarSQL.DictAsObject(query.Replace(MARCADOR_LISTA_IN, string.Join(",", lote)), this.dbContext))
            .ToList();
    }

    /// <summary>
    /// In analytic mode ("A") a match also needs the same order and pedido numbers. Otherwise
    /// seller name and code alone identify an entry.
    /// </summary>
    public bool VerificarExistenciaNaLista(string nomeVendedor, string codigoVendedor, int numeroOrdem, int numeroPedido, List<ArquivoTemporario> listaArquivoTemporario)
    {
        if (AnaliticoOuSintetico.Valor == "A")
        {
            return listaArquivoTemporario.Exists(p => p.Descricao == nomeVendedor && p.Codigo == codigoVendedor && p.NumeroOrdem == numeroOrdem && p.NumeroPedido == numeroPedido);
        }
        return listaArquivoTemporario.Exists(p => p.Descricao == nomeVendedor && p.Codigo == codigoVendedor);
    }
}
