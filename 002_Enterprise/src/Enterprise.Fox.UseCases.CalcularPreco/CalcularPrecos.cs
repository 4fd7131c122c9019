/*
 * Wraps the price-calculation use case in an object that keeps state between calls and returns
 * doubles and strings. A caller queues composition entries with fInserirComposicao, runs _ with
 * the purchase and tax parameters, and then reads prices, tax values and log texts through the
 * getters. fLimpar empties the queue. _ opens its own database context and looks up the branch's
 * company and state. It then adds the calculation type and S/N flags to the queued entries, using
 * batched queries, and runs the use case. Finally it keeps the output, works out the ST entry
 * values and builds readable logs that print decimals with a comma.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.CalcularPreco;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Enterprise.Fox.UseCases.CalcularPreco
{
    public class CalcularPrecos
    {
        #region Fields

        /// <summary>
        /// Fallback company when the branch is not found. It is also the lower bound: OIDs at or
        /// below it are treated as unset in the branch check, the calculation type and the
        /// description lookups.
        /// </summary>
        private const int OidPadrao = 7;
        /// <summary>
        /// Composition type whose calculated value is taken as the ST entry amount in _.
        /// </summary>
        private const int OidDespesaStEntrada = 23198;
        /// <summary>
        /// These additional-data OIDs are each looked up in Aditivos for every composition type to
        /// set an S/N flag. They are also looked up in DadoAdicionais for the label printed in the
        /// composition log.
        /// </summary>
        private const int OidFreteNaoInclusoImportacao = 38245;
        private const int OidFreteNaoIncluso = 38844;
        private const int OidStSobreFreteNaoIncluso = 41408;
        private const int OidRecuperaPisCofins = 38843;

        /// <summary>
        /// Entries queued by fInserirComposicao. They survive calls to _ and are removed only by
        /// fLimpar, so a second run without it calculates with the old entries plus any new ones.
        /// </summary>
        private readonly List<ItemComposicao> _composicoes = new List<ItemComposicao>();
        /// <summary>
        /// Log texts filled by _ and returned by the ObterLog getters. Each is reset to empty at
        /// the start of every run.
        /// </summary>
        private string _logParametros = "";
        private string _logComposicao = "";
        private string _logValores = "";
        private string _logPrecoNF = "";
        private string _logPrecoCusto = "";
        private string _logPrecoMargemZero = "";
        private string _logPrecoVenda = "";
        /// <summary>
        /// ValorSubstEntrada copied from the last successful output.
        /// </summary>
        private decimal _valorSubstEntrada;
        /// <summary>
        /// ST entry value worked out in _ from the OidDespesaStEntrada composition, plus
        /// ValorStDespNIncl when a flag asks for it.
        /// </summary>
        private decimal _valorCalculadoSTEntrada;
        /// <summary>
        /// Output of the last successful run. It is null until then, and neither fLimpar nor a
        /// failed run clears it, so the getters keep returning the previous results in those cases.
        /// </summary>
        private CalcularPrecosOutput? _output;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Resets the queue, the logs and the ST values; _output is kept.
        /// </summary>
        public void fLimpar()
        {
            this._composicoes.Clear();
            this._LimparLogs();
        }

        /// <summary>
        /// Limpa logs e valores calculados.
        /// </summary>
        private void _LimparLogs()
        {
            this._valorSubstEntrada = 0;
            this._valorCalculadoSTEntrada = 0;
            this._logParametros = "";
            this._logComposicao = "";
            this._logValores = "";
            this._logPrecoNF = "";
            this._logPrecoCusto = "";
            this._logPrecoMargemZero = "";
            this._logPrecoVenda = "";
        }

        /// <summary>
        /// Queues one composition entry. Converting the double to decimal throws OverflowException
        /// for NaN, infinities or values outside the decimal range. A tipoCalculo at or below
        /// OidPadrao is later replaced in _EnriquecerComposicoes by the type's own calculation OID.
        /// </summary>
        public void fInserirComposicao(int oidTipoPesquisa, double valor, int tipoCalculo)
        {
            this._composicoes.Add(new ItemComposicao
            {
                OidTipoPesquisa = oidTipoPesquisa,
                Valor = (decimal)valor,
                OidCalculo = tipoCalculo
            });
        }

        /// <summary>
        /// Runs the calculation for the queued compositions and stores the result in this instance.
        /// It returns SUCCESS with Resultado true, or the use case's status and error when the use
        /// case fails, or an exception result when anything else throws.
        /// </summary>
        public ResultadoOperacaoFox _(
            double precoUnitario,
            string codigoProduto,
            string codigoFilial,
            bool fornecedorSimplesNacional,
            bool transportadorSimplesNacional,
            int comSubstituicao,
            double valorSubstEntrada,
            string tipoSubstituicao,
            string estadoFornecedor,
            int oidPesquisa,
            bool apuraIpi,
            bool apuraIpiCusto,
            bool tratarReducao,
            double percBaseIcmsDeb,
            double aliqIcmsDeb,
            double percSubsTrib,
            int ignoraIcms,
            bool tratarPisCofins,
            double valorBaseCalculoSubst = 0,
            bool recuperaIpi = true,
            bool inibirCreditoIcms = false,
            bool abaterPisCofins = true,
            int oidFornecedor = OidPadrao)
        {
            try
            {
                // The context is disposed when _ returns, so everything that reads from it,
                // including the log builders, has to run inside this method.
                using var db = new ObterDBContext().Obter();

                // Only the logs and ST values are cleared here. The queued compositions are kept,
                // because they are the input of this run.
                this._LimparLogs();

                // Obter OidEmpresa e AliquotaICMS da filial
                var filialData = db.Filiais
                    .Where(f => f.CodigoFilial == codigoFilial)
                    .Select(f => new { f.Oid, f.EmpresaOid })
                    .FirstOrDefault();

                // When the branch is unknown, the company falls back to OidPadrao.
                var oidEmpresa = filialData?.EmpresaOid ?? OidPadrao;

                var estadoFilial = "";
                // The state lookup runs only when the branch was found with an OID above
                // OidPadrao. A null filialData gives OidPadrao and fails this test, so the
                // null-forgiving access below never sees null.
                if ((filialData?.Oid ?? OidPadrao) > OidPadrao)
                {
                    // Para filial, o estado vem da cidade dela
                    var entidadeQuery = new ObterUfPorEntidade().Executar(
                        new ObterUfPorEntidadeInput { OidEntidade = filialData!.Oid },
                        db
                    );

                    // A failed state lookup leaves estadoFilial empty instead of failing the run.
                    if (entidadeQuery.Status == StatusOperacao.SUCESSO)
                    {
                        estadoFilial = entidadeQuery.Resultado?.Uf ?? "";
                    }
                }

                // Obter AliquotaICMS da tabela Estado
                decimal aliqIcmsFilial = 0;
                // estadoFilial and aliqIcmsFilial are used only in the parameter log, not in the
                // calculation input.
                if (!string.IsNullOrWhiteSpace(estadoFilial))
                {
                    var uf = estadoFilial; // Copiar para evitar closure issue
                    aliqIcmsFilial = db.Estados
                        .Where(e => e.Sigla == uf)
                        .Select(e => e.AliquotaICMS)
                        .FirstOrDefault() ?? 0m;
                }

                // Enriquecer composições com configurações adicionais
                var composicoesEnriquecidas = this._EnriquecerComposicoes(db);

                // CarregarComposicaoPorPesquisa is null because the compositions are passed in
                // already enriched. A null supplier state becomes an empty string.
                var input = new CalcularPrecosInput
                {
                    PrecoInicial = (decimal)precoUnitario,
                    OidPesquisa = oidPesquisa,
                    CodigoProduto = codigoProduto,
                    CodigoFilial = codigoFilial,
                    OidEmpresa = oidEmpresa,
                    ComSubstituicao = comSubstituicao,
                    ValorSubstEntrada = (decimal)valorSubstEntrada,
                    ValorBaseCalculoSubst = (decimal)valorBaseCalculoSubst,
                    TipoSubstituicao = tipoSubstituicao,
                    EstadoFornecedor = estadoFornecedor ?? "",
                    OidFornecedor = oidFornecedor,
                    FornecedorSimplesNacional = fornecedorSimplesNacional,
                    TransportadorSimplesNacional = transportadorSimplesNacional,
                    ApuraIpi = apuraIpi,
                    ApuraIpiCusto = apuraIpiCusto,
                    RecuperaIpi = recuperaIpi,
                    TratarReducao = tratarReducao,
                    PercBaseIcmsDeb = (decimal)percBaseIcmsDeb,
                    AliqIcmsDeb = (decimal)aliqIcmsDeb,
                    PercSubsTrib = (decimal)percSubsTrib,
                    IgnoraIcms = ignoraIcms,
                    TratarPisCofins = tratarPisCofins,
                    AbaterPisCofins = abaterPisCofins,
                    InibirCreditoIcms = inibirCreditoIcms,
                    Composicoes = composicoesEnriquecidas,
                    ObterParametros = new ObterParametrosParaCalcularPreco(),
                    ObterUfPorEntidade = new ObterUfPorEntidade(),
                    CarregarComposicaoPorPesquisa = null
                };

                var useCase = new Enterprise.UseCases.CalcularPreco.CalcularPrecos();
                var resultado = useCase.Executar(input, db);

                // On failure the logs stay empty from the reset above, and _output keeps its
                // previous value.
                if (resultado.Status != StatusOperacao.SUCESSO)
                {
                    return new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro
                    };
                }

                this._output = resultado.Resultado;

                // Calcular ST limpa
                this._valorSubstEntrada = this._output.ValorSubstEntrada;

                // ST limpa: compara diretamente
                this._valorCalculadoSTEntrada = this._output.ComposicoesCalculadas?
                    .FirstOrDefault(c => c.OidTipoPesquisa == OidDespesaStEntrada)
                    ?.ValorCalculado ?? 0;

                // Se SomarStSobreFreteNaoIncluso = "S", ST Limpa = ST Entrada + ST (Desp Não Incl)
                // Caso contrário, ST Limpa = ST Entrada (sem desp não inclusa)
                if (this._output.ComposicoesCalculadas?.Any(c => c.SomarStSobreFreteNaoIncluso == "S") == true)
                {
                    // The check looks at every calculated composition, not only the ST entry one.
                    // Example: an ST entry composition of 12.30 and a ValorStDespNIncl of 1.70,
                    // with any flag set, give 14.00; with no flag the value stays 12.30.
                    this._valorCalculadoSTEntrada += this._output.ValorStDespNIncl;
                }

                // Gerar logs de debug
                try
                {
                    // Exceptions while building logs are caught and ignored below, so the run
                    // still reports success. Logs built before the exception keep their text and
                    // the rest stay empty.
                    this._logParametros = _ConstruirLogParametros(input, this._output, codigoFilial, estadoFilial, aliqIcmsFilial);
                    // Falls back to the enriched input list when the output has no calculated
                    // compositions.
                    this._logComposicao = _ConstruirLogComposicao(this._output.ComposicoesCalculadas ?? composicoesEnriquecidas, db);
                    this._logValores = _ConstruirLogValores(input, this._output, db);

                    // Logs de cálculo usando logs capturados em MemoriaCalculo
                    this._logPrecoNF = this._output.MemoriaCalculo?.LogPrecoNF ?? _FormatarNumero(this._output.PrecoNFCompra, 2);
                    // Each price log uses the text captured by the use case. When that text is
                    // missing, the log is just the price with at least two decimals.
                    this._logPrecoCusto = this._output.MemoriaCalculo?.LogPrecoCusto ?? _FormatarNumero(this._output.PrecoCusto, 2);
                    this._logPrecoMargemZero = this._output.MemoriaCalculo?.LogPrecoMargemZero ?? _FormatarNumero(this._output.PrecoMargemZero, 2);
                    this._logPrecoVenda = this._output.MemoriaCalculo?.LogPrecoVenda ?? _FormatarNumero(this._output.PrecoVenda, 2);
                }
                catch
                {
                }

                return new ResultadoOperacaoFox
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = true
                };
            }
            catch (Exception ex)
            {
                // Covers the database access, the double-to-decimal conversions and the use case
                // call.
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }

        #endregion Public Methods

        #region Methods off Results

        /// <summary>
        /// Result getters convert to double and return 0 until a run succeeds.
        /// </summary>
        public double ObterPrecoNFCompra() => (double)(this._output?.PrecoNFCompra ?? 0);

        public double ObterPrecoCusto() => (double)(this._output?.PrecoCusto ?? 0);

        public double ObterPrecoMargemZero() => (double)(this._output?.PrecoMargemZero ?? 0);

        public double ObterPrecoVenda() => (double)(this._output?.PrecoVenda ?? 0);

        /// <summary>
        /// Returns ValorStDespNIncl, the amount _ adds to the ST entry when a composition is
        /// flagged.
        /// </summary>
        public double ObterValorST() => (double)(this._output?.ValorStDespNIncl ?? 0);

        public double ObterValorIpiVenda() => (double)(this._output?.IpiVenda ?? 0);

        public double ObterCreditoIcms() => (double)(this._output?.CreditoIcms ?? 0);

        public double ObterPercDescontoEmCascata() => (double)(this._output?.PercDescontoEmCascata ?? 0);

        public double ObterPis() => (double)(this._output?.Pis ?? 0);

        public double ObterCofins() => (double)(this._output?.Cofins ?? 0);

        public double ObterBaseCalculoPisCofins() => (double)(this._output?.BaseCalculoPisCofins ?? 0);

        public double ObterValorPis() => (double)(this._output?.ValorPis ?? 0);

        public double ObterValorCofins() => (double)(this._output?.ValorCofins ?? 0);

        /// <summary>
        /// Unlike the getters above, this one and ObterValorCalculadoSTEntrada read the fields set
        /// in _, not _output.
        /// </summary>
        public double ObterValorSubstEntrada() => (double)this._valorSubstEntrada;

        public double ObterValorStDespNInclSomarStProduto() => (double)(this._output?.ValorStDespNInclSomarStProduto ?? 0);

        public double ObterValorCalculadoSTEntrada() => (double)this._valorCalculadoSTEntrada;

        /// <summary>
        /// Retorna o código do produto calculado.
        /// Se houve intersubstituição, retorna o código do produto de destino.
        /// </summary>
        public string ObterCodigoProduto() => this._output?.CodigoProduto ?? "";

        /// <summary>
        /// Retorna a descrição do produto calculado.
        /// Se houve intersubstituição, retorna a descrição do produto de destino.
        /// </summary>
        public string ObterDescricaoProduto() => this._output?.DescricaoProduto ?? "";

        #endregion Methods off Results

        #region Methods off Logs

        /// <summary>
        /// Log getters return the texts of the last run. They are empty after a failed run or a
        /// reset.
        /// </summary>
        public string ObterLogParametros() => this._logParametros;

        public string ObterLogComposicao() => this._logComposicao;

        public string ObterLogValores() => this._logValores;

        public string ObterLogPrecoNF() => this._logPrecoNF;

        public string ObterLogPrecoCusto() => this._logPrecoCusto;

        public string ObterLogPrecoMargemZero() => this._logPrecoMargemZero;

        public string ObterLogPrecoVenda() => this._logPrecoVenda;

        #endregion Methods off Logs

        #region Methods off Get Composition Data

        /// <summary>
        /// Counts calculated compositions, duplicates included; returns 0 until a run succeeds.
        /// </summary>
        public int ObterQuantidadeComposicoes() => this._output?.ComposicoesCalculadas?.Count ?? 0;

        /// <summary>
        /// Returns the value of the first calculated composition with that type OID. It returns 0
        /// when nothing matches or no run has succeeded, and it returns decimal rather than double.
        /// </summary>
        public decimal ObterValorCalculadoComposicao(int oidTipoPesquisa)
        {
            return this._output?.ComposicoesCalculadas?
                .FirstOrDefault(c => c.OidTipoPesquisa == oidTipoPesquisa)
                ?.ValorCalculado ?? 0;
        }

        /// <summary>
        /// Formats a decimal with a comma separator, at least minimoDecimais decimals and at most
        /// 15. More than three trailing nines are rounded away: 2.49999999 has seven, so it is
        /// rounded to 8-7=1 decimal, giving 2.5, printed as 2,50.
        /// </summary>
        private static string _FormatarNumero(decimal valor, int minimoDecimais)
        {
            var texto = valor.ToString("G29", CultureInfo.InvariantCulture);
            var ponto = texto.IndexOf('.');
            if (ponto >= 0)
            {
                // Reduz números longos repetidos (ex: 176.926923076923 -> 176.9269230769) – até 3 ocorrências
                var decimais = texto[(ponto + 1)..];
                var trunc = decimais.TrimEnd('0');
                int noveFinais = 0;
                for (int i = trunc.Length - 1; i >= 0 && trunc[i] == '9'; i--) noveFinais++;
                if (noveFinais > 3)
                {
                    valor = decimal.Round(valor, Math.Max(0, trunc.Length - noveFinais));
                }
                texto = valor.ToString("G29", CultureInfo.InvariantCulture);
                ponto = texto.IndexOf('.');
                if (ponto >= 0)
                {
                    decimais = texto[(ponto + 1)..];
                    trunc = decimais.TrimEnd('0');
                    int zerosFinaisExc = 0;
                    for (int i = trunc.Length - 1; i >= 1 && trunc[i] == '0'; i--) zerosFinaisExc++; // mantém pelo menos 1 decimal
                    if (zerosFinaisExc > 3)
                        valor = decimal.Round(valor, Math.Max(0, trunc.Length - zerosFinaisExc));
                }
            }
            // F15 rounds to 15 decimals, and trimming zeros always leaves the point. For example,
            // 5 becomes '5.' and 1.5 stays 1.5.
            texto = valor.ToString("F15", CultureInfo.InvariantCulture).TrimEnd('0');
            ponto = texto.IndexOf('.');
            if (ponto < 0)
            {
                texto += "." + new string('0', minimoDecimais);
            }
            else
            {
                var complemento = texto[(ponto + 1)..];
                // Pads short fractions: '5.' becomes 5.00 and 1.5 becomes 1.50 with two minimum
                // decimals. Longer fractions are kept as they are.
                if (complemento.Length < minimoDecimais)
                    texto = texto[..(ponto + 1)] + complemento.PadRight(minimoDecimais, '0');
            }
            // The result uses comma decimals, for example 1,50.
            return texto.Replace('.', ',');
        }

        /// <summary>
        /// Appends one line 'nome = value', or 'nome: value' when valorDescricao is set, starting
        /// with CRLF when the text already has content. A non-empty composicao is printed between
        /// the name and the value. Example: name ValorPIS, expression X and value 1.5 give
        /// 'ValorPIS = X = 1,50'.
        /// </summary>
        private static void _AdicionarLinha(ref string conteudo, string nome, object? valor, string? composicao = null, bool valorDescricao = false)
        {
            if (!string.IsNullOrEmpty(conteudo)) conteudo += "\r\n";
            conteudo += nome + (valorDescricao ? ": " : " = ");
            if (!string.IsNullOrEmpty(composicao)) conteudo += composicao + " = ";

            // Strings are trimmed and quoted unless valorDescricao is set, and bools print 'S' or
            // 'N'. Decimals go through _FormatarNumero with two decimals, ints use the invariant
            // culture, and null prints nothing after the separator.
            string valorFormatado = valor switch
            {
                null => "",
                string t => valorDescricao ? t.Trim() : $"'{t.Trim()}'",
                bool b => b ? "'S'" : "'N'",
                decimal d => _FormatarNumero(d, 2),
                int i => i.ToString(CultureInfo.InvariantCulture),
                _ => valor.ToString() ?? ""
            };

            conteudo += valorFormatado;
        }

        private static void _AcumularToken(ref string acumulador, object? valor, string? sinal = null)
        {
            if (valor == null) return;

            string? formatado = valor switch
            {
                decimal d when d != 0 => _FormatarNumero(d, 2),
                string s when !string.IsNullOrEmpty(s) => "(" + s + ")",
                _ => null
            };

            if (formatado == null) return;

            if (!string.IsNullOrEmpty(acumulador))
                acumulador = acumulador + " ";

            if (!string.IsNullOrEmpty(sinal))
            {
                if (sinal == "-" || !string.IsNullOrEmpty(acumulador))
                {
                    acumulador = acumulador + sinal + " ";
                }
            }

            acumulador = acumulador + formatado;
        }

        /// <summary>
        /// Builds the parameter log with one line per setting, mixing values from the caller's
        /// input with effective flags from the output.
        /// </summary>
        private static string _ConstruirLogParametros(
            CalcularPrecosInput input,
            CalcularPrecosOutput output,
            string? codigoFilial,
            string estadoFilial,
            decimal aliqIcmsFilial)
        {
            var conteudo = "";

            _AdicionarLinha(ref conteudo, "Filial", codigoFilial, null, false);
            _AdicionarLinha(ref conteudo, "Estado_Filial", estadoFilial, null, false);
            _AdicionarLinha(ref conteudo, "AliqICMS_Filial", aliqIcmsFilial, null, false);
            _AdicionarLinha(ref conteudo, "Estado_Fornecedor", input.EstadoFornecedor, null, false);

            // A false effective flag passes null, which prints an empty value rather than 'N'.
            _AdicionarLinha(ref conteudo, "ApuraIPI",                    output.ApuraIpiEfetivo ? true : null, null, false);
            _AdicionarLinha(ref conteudo, "ApuraIPICusto",               output.ApuraIpiCustoEfetivo ? true : null, null, false);
            _AdicionarLinha(ref conteudo, "TratarReducao",               output.TratarReducaoEfetivo, null, false);
            _AdicionarLinha(ref conteudo, "InibirCreditoIcms",           input.InibirCreditoIcms, null, false);
            // True prints '' and false prints 'N'.
            _AdicionarLinha(ref conteudo, "RecuperaIPI",                 input.RecuperaIpi == true ? "" : input.RecuperaIpi == false ? "N" : null, null, false);
            _AdicionarLinha(ref conteudo, "AbaterPISCOFINS",             input.AbaterPisCofins, null, false);
            _AdicionarLinha(ref conteudo, "AbaterPISCOFINSNoPrecoDeCustoProduto", output.AbaterPisCofinsNoCusto, null, false);
            _AdicionarLinha(ref conteudo, "AbaterICMSNoPrecoDeCustoProduto",      output.AbaterIcmsNoCusto, null, false);
            _AdicionarLinha(ref conteudo, "AbaterICMSNaBasePISCOFINSNasEntradas", output.AbaterIcmsNaBasePisCofins, null, false);
            _AdicionarLinha(ref conteudo, "Cofins",                      output.AliquotaCofins, null, false);
            _AdicionarLinha(ref conteudo, "Pis",                         output.AliquotaPis, null, false);
            // Printed as S when either the PIS or the COFINS rate from the output is positive.
            _AdicionarLinha(ref conteudo, "Tratar_PIS_COFINS_Pesquisa",  output.AliquotaPis > 0 || output.AliquotaCofins > 0, null, false);
            // Only a value of 1 counts as with substitution.
            _AdicionarLinha(ref conteudo, "ComSubstituicao",             input.ComSubstituicao == 1, null, false);
            _AdicionarLinha(ref conteudo, "TipoSubstituicao",            input.TipoSubstituicao, null, false);
            _AdicionarLinha(ref conteudo, "Fornecedor_Simples",          input.FornecedorSimplesNacional, null, false);
            _AdicionarLinha(ref conteudo, "Transportador_Simples",       input.TransportadorSimplesNacional, null, false);

            return conteudo;
        }

        /// <summary>
        /// Builds one block per composition. Each block holds the type name, the descriptions of
        /// its base, sign, calculation and 'calculated over' items, and four S/N lines for the
        /// additional-data flags. Three batched queries serve all compositions, so the query count
        /// does not grow with the number of entries.
        /// </summary>
        private static string _ConstruirLogComposicao(List<ItemComposicao> composicoes, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            // Duplicate type OIDs are queried once, but each composition still gets its own block.
            var oids = composicoes.Select(c => c.OidTipoPesquisa).Distinct().ToArray();

            // Buscar TipoPesquisa com todos os campos necessários (QUERY ÚNICA)
            var tiposPesquisa = dbContext.TiposPesquisa
                .Where(t => oids.Contains(t.Oid))
                .Select(t => new
                {
                    t.Oid,
                    t.Nome,
                    t.OidBaseCalculo,
                    t.SinalOid,
                    t.OidCalculo,
                    t.TipoOid
                })
                .ToDictionary(t => t.Oid);

            // Buscar TODOS os Itens de uma vez para resolver descrições
            var oidsDescricoes = tiposPesquisa.Values
                .SelectMany(t => new[] { t.OidBaseCalculo, t.SinalOid, t.OidCalculo, t.TipoOid })
                .Where(oid => oid > OidPadrao)  // Filtrar apenas valores válidos (> 7) antes de converter
                .Distinct()
                .ToArray();

            // Only item OIDs above OidPadrao are fetched. Lower ones get an empty description, and
            // their line is left out.
            var descricoes = dbContext.Itens
                .Where(i => oidsDescricoes.Contains(i.Oid))
                .Select(i => new { i.Oid, i.Nome })
                .ToDictionary(i => i.Oid, i => i.Nome ?? "");

            // OIDs de DadoAdicional para widgets específicos
            var dadosAdicionaisOids = new[]
            {
                OidFreteNaoInclusoImportacao,
                OidFreteNaoIncluso,
                OidStSobreFreteNaoIncluso,
                OidRecuperaPisCofins
            };

            // Labels come from the DadoAdicional value, or 'Dado Adicional: <oid>' when that value
            // is null or the row is missing.
            var dadosAdicionais = dbContext.DadoAdicionais
                .Where(d => dadosAdicionaisOids.Contains(d.Oid))
                .Select(d => new { d.Oid, Nome = d.Valor ?? ("Dado Adicional: " + d.Oid) })
                .ToDictionary(d => d.Oid, d => d.Nome);

            // Função auxiliar para obter descrição de um Item
            string obterDescricao(int oid) => descricoes.TryGetValue(oid, out var desc) ? desc : "";

            // Função auxiliar para obter nome de dado adicional
            string obterDadoAdicional(int oid) => dadosAdicionais.TryGetValue(oid, out var nome) ? nome : $"Dado Adicional: {oid}";

            var conteudo = "";
            foreach (var composicao in composicoes)
            {
                // Compositions whose type is unknown or has no name are left out of the log.
                if (!tiposPesquisa.TryGetValue(composicao.OidTipoPesquisa, out var tp))
                    continue;

                if (string.IsNullOrEmpty(tp.Nome))
                    continue;

                // Blocks are separated by a blank line.
                if (!string.IsNullOrEmpty(conteudo))
                    conteudo += "\r\n\r\n";

                conteudo += $"{tp.Nome}:";
                var bloco = "";

                var baseCalculoDescricao = obterDescricao(tp.OidBaseCalculo);
                var sinalDescricao = obterDescricao(tp.SinalOid);
                // A null calculation OID becomes 0, which has no description.
                var calculoDescricao = obterDescricao(tp.OidCalculo ?? 0);
                var tipoDescricao = obterDescricao(tp.TipoOid);

                // Each description line appears only when its item has a non-blank name.
                if (!string.IsNullOrWhiteSpace(baseCalculoDescricao))
                    _AdicionarLinha(ref bloco, "Base de cálculo", baseCalculoDescricao, null, true);
                if (!string.IsNullOrWhiteSpace(sinalDescricao))
                    _AdicionarLinha(ref bloco, "Sinal", sinalDescricao, null, true);
                if (!string.IsNullOrWhiteSpace(calculoDescricao))
                    _AdicionarLinha(ref bloco, "Cálculo", calculoDescricao, null, true);
                if (!string.IsNullOrWhiteSpace(tipoDescricao))
                    _AdicionarLinha(ref bloco, "Calculado sobre", tipoDescricao, null, true);

                // Exibir dados adicionais
                _AdicionarLinha(ref bloco, obterDadoAdicional(OidFreteNaoInclusoImportacao), composicao.FreteNaoInclusoImportacao == "S", null, false);
                _AdicionarLinha(ref bloco, obterDadoAdicional(OidFreteNaoIncluso), composicao.FreteNaoIncluso == "S", null, false);
                _AdicionarLinha(ref bloco, obterDadoAdicional(OidStSobreFreteNaoIncluso), composicao.SomarStSobreFreteNaoIncluso == "S", null, false);
                _AdicionarLinha(ref bloco, obterDadoAdicional(OidRecuperaPisCofins), composicao.RecuperaPisCofins == "S", null, false);

                // The block starts on the line after the type name. Its four additional-data lines
                // are always present, and any flag other than 'S' prints 'N'.
                conteudo += "\r\n" + bloco;
            }
            return conteudo;
        }

        /// <summary>
        /// Builds the values log. It holds fixed input and output values, each with the calculation
        /// expression from MemoriaCalculo when present, then one line per calculated composition.
        /// </summary>
        private static string _ConstruirLogValores(CalcularPrecosInput input, CalcularPrecosOutput output, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            var conteudo = "";

            // Valores fixos
            _AdicionarLinha(ref conteudo, "PrecoInicial", input.PrecoInicial, null, false);
            _AdicionarLinha(ref conteudo, "IPIVenda", output.IpiVenda, null, false);
            _AdicionarLinha(ref conteudo, "PercDescontoEmCascata", output.PercDescontoEmCascata, null, false);

            // Acessar logs detalhados de memória de cálculo
            var memoria = output.MemoriaCalculo ?? new MemoriaCalculoPrecos();

            // Valores com logs de cálculo
            _AdicionarLinha(ref conteudo, "BaseCalculoPisCofins", output.BaseCalculoPisCofins, memoria.LogBaseCalculoPisCofins, false);
            // A missing MemoriaCalculo is replaced by a fresh instance, so these lines still print
            // with whatever log text that instance holds.
            _AdicionarLinha(ref conteudo, "ValorPIS", output.ValorPis, memoria.LogValorPis, false);
            _AdicionarLinha(ref conteudo, "ValorCOFINS", output.ValorCofins, memoria.LogValorCofins, false);
            _AdicionarLinha(ref conteudo, "BaseCalculoPisCofinsCusto", output.BaseCalculoPisCofinsCusto, memoria.LogBaseCalculoPisCofinsCusto, false);
            _AdicionarLinha(ref conteudo, "ValorPISCusto", output.ValorPisCusto, memoria.LogValorPisCusto, false);
            _AdicionarLinha(ref conteudo, "ValorCOFINSCusto", output.ValorCofinsCusto, memoria.LogValorCofinsCusto, false);
            _AdicionarLinha(ref conteudo, "CreditoICMS", output.CreditoIcms, memoria.LogCreditoIcms, false);
            _AdicionarLinha(ref conteudo, "PercBaseICMSDeb", input.PercBaseIcmsDeb, null, false);
            _AdicionarLinha(ref conteudo, "AliqICMSDeb", input.AliqIcmsDeb, null, false);
            _AdicionarLinha(ref conteudo, "PercSubsTrib", input.PercSubsTrib, null, false);
            _AdicionarLinha(ref conteudo, "ValorBaseCalculoSubst", output.ValorBaseCalculoSubst, memoria.LogValorBaseCalculoSubst, false);
            // ValorST shows the output's ValorSubstEntrada; the ST value worked out in _ is not
            // logged here.
            _AdicionarLinha(ref conteudo, "ValorST", output.ValorSubstEntrada, memoria.LogValorSubstEntrada, false);
            _AdicionarLinha(ref conteudo, "ValorST_DespNIncl", output.ValorStDespNIncl, memoria.LogValorStDespNIncl, false);
            _AdicionarLinha(ref conteudo, "ValorICMS_DespNIncl", output.ValorIcmsDespNIncl, memoria.LogValorIcmsDespNIncl, false);

            // Valores calculados em cada passo
            var composicoes = output.ComposicoesCalculadas ?? new List<ItemComposicao>();
            // Names for all types are loaded in one query. Compositions with an unknown or unnamed
            // type are skipped.
            var oids = composicoes.Select(c => c.OidTipoPesquisa).Distinct().ToArray();

            // Buscar TODOS os TipoPesquisas de uma vez (SOLUÇÃO PERFORMÁTICA)
            var tiposPesquisa = dbContext.TiposPesquisa
                .Where(t => oids.Contains(t.Oid))
                .Select(t => new { t.Oid, t.Nome })
                .ToDictionary(t => t.Oid, t => t.Nome ?? "");

            foreach (var composicao in composicoes)
            {
                if (!tiposPesquisa.TryGetValue(composicao.OidTipoPesquisa, out var nomeTp))
                    continue;

                if (string.IsNullOrEmpty(nomeTp))
                    continue;

                _AdicionarLinha(ref conteudo, nomeTp, composicao.ValorCalculado, null, false);
                // ICMS and ST lines are added only for non-zero values, each with its logged
                // expression. Example: a type with a calculated value of 10 and ICMS of 1.8 gives
                // '<type> = 10,00' followed by '<type> (ICMS) = <expr> = 1,80'.
                if (composicao.ValorIcmsCalculado != 0)
                    _AdicionarLinha(ref conteudo, nomeTp + " (ICMS)", composicao.ValorIcmsCalculado, composicao.LogIcmsExpressao, false);
                if (composicao.ValorStCalculado != 0)
                    _AdicionarLinha(ref conteudo, nomeTp + " (ST)", composicao.ValorStCalculado, composicao.LogStExpressao, false);
            }
            return conteudo;
        }

        /// <summary>
        /// Enriquece as composições com tipo de cálculo e dados adicionais.
        /// </summary>
        private List<ItemComposicao> _EnriquecerComposicoes(Enterprise.DB.EnterpriseDBContext dbContext)
        {
            // Builds new objects and leaves _composicoes unchanged, producing one output item per
            // queued entry in the same order.
            var enriquecidas = new List<ItemComposicao>(this._composicoes.Count);

            // OIDs de definição: 38245 (FreteNaoInclusoImportacao) e 38844 (FreteNaoIncluso), 41408 (StSobreFreteNaoIncluso), 38843 (RecuperaPisCofins)
            var rdefinicoes = new int[] { OidFreteNaoInclusoImportacao, OidFreteNaoIncluso, OidStSobreFreteNaoIncluso, OidRecuperaPisCofins };

            // Carregar aditivos para todas as composições de uma vez (busca em lote)
            var oidsTp = this._composicoes.Select(c => c.OidTipoPesquisa).Distinct().ToArray();
            // One query loads every flag for all queued types, so the per-entry lookups below run
            // in memory.
            var aditivos = dbContext.Aditivos
                .Where(a => oidsTp.Contains(a.ItemOid) && rdefinicoes.Contains(a.DadoAdicionalOid))
                .Select(a => new { a.ItemOid, a.DadoAdicionalOid, a.ValorTexto })
                .ToList();

            foreach (var comp in this._composicoes)
            {
                var oid = comp.OidTipoPesquisa;

                int tipoCalculo = comp.OidCalculo;
                // A calculation OID at or below OidPadrao is treated as unset and taken from the
                // type, with one query per such entry. If the type is missing or has no
                // calculation, PERCENTUAL is used.
                if (comp.OidCalculo <= OidPadrao)
                {
                    var tipoPesquisa = dbContext.TiposPesquisa
                        .Where(t => t.Oid == oid)
                        .Select(t => t.OidCalculo)
                        .FirstOrDefault();

                    tipoCalculo = tipoPesquisa ?? Enterprise.Oids.Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL;
                }

                // Helper local para extrair aditivos por ItemOid
                string obterAditivoTexto(int rdefinicao)
                {
                    // A missing aditivo, a null text, or anything other than 's' or 'S' after
                    // trimming gives 'N'. When several rows match, the first one returned is used.
                    var aditivo = aditivos.FirstOrDefault(a => a.ItemOid == oid && a.DadoAdicionalOid == rdefinicao);
                    var valor = aditivo?.ValorTexto?.Trim().ToUpper();
                    return valor == "S" ? "S" : "N";
                }

                // A PercBaseCalcIpi of 0 becomes 1; other values pass through unchanged.
                enriquecidas.Add(new ItemComposicao
                {
                    OidTipoPesquisa = comp.OidTipoPesquisa,
                    Valor = comp.Valor,
                    OidCalculo = tipoCalculo,
                    PercBaseCalcIpi = comp.PercBaseCalcIpi == 0 ? 1 : comp.PercBaseCalcIpi,
                    FreteNaoInclusoImportacao = obterAditivoTexto(OidFreteNaoInclusoImportacao),
                    FreteNaoIncluso = obterAditivoTexto(OidFreteNaoIncluso),
                    SomarStSobreFreteNaoIncluso = obterAditivoTexto(OidStSobreFreteNaoIncluso),
                    RecuperaPisCofins = obterAditivoTexto(OidRecuperaPisCofins)
                });
            }

            return enriquecidas;
        }

        #endregion Methods off Get Composition Data
    }
}
