/*
 * Computes prices as a use case: input is checked by a validation pipeline and only then handed to
 * the continuation, with any exception turned into an error result. Helpers keep a shared
 * List<ItemComposicao>. _OrdenarComposicao reorders it in place. The insert helpers upsert into it
 * by OidTipoPesquisa. _CalculaTratamentoEspecial turns one item into a monetary contribution and
 * may write derived items back into the list. Alongside the arithmetic, several helpers build
 * readable calculation logs on MemoriaCalculoPrecos by appending space-separated tokens with comma
 * decimal separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.CalcularPreco
{
    public partial class CalcularPrecos : ICalcularPrecos
    {
        /// <summary>
        /// Validation runs before anything reaches the database, so a failing rule returns a
        /// validation error result and _ContinuarAposValidacoes is never called.
        /// </summary>
        public ResultadoOperacao<CalcularPrecosOutput> Executar(CalcularPrecosInput dados, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(dados);
                if (!resultadoValidacao.DadosValidos)
                    return ResultadoOperacao<CalcularPrecosOutput>.ErroValidacao(resultadoValidacao.Mensagem);

                return _ContinuarAposValidacoes(dados, dbContext);
            }
            catch (Exception e)
            {
                // Any exception is converted into a result instead of reaching the caller,
                // including failures from database queries made after validation.
                return ObterResultadoOperacaoParaExcecao<CalcularPrecosOutput>.Obter(e);
            }
        }

        /// <summary>
        /// The rules run in the order added. The last rule makes CarregarComposicaoPorPesquisa
        /// mandatory only above 7: OidPesquisa 7 with a null loader passes, while 8 with a null
        /// loader fails.
        /// </summary>
        private static ResultadoValidacao<CalcularPrecosInput> _ExecutarValidacoes(CalcularPrecosInput dados)
        {
            return new PipelineValidacoes<CalcularPrecosInput>(dados)
                .Adicionar(d => d.PrecoInicial >= 0, "PrecoInicial não pode ser negativo.")
                .Adicionar(d => !string.IsNullOrWhiteSpace(d.CodigoProduto), "CodigoProduto não pode ser vazio.")
                .Adicionar(d => !string.IsNullOrWhiteSpace(d.CodigoFilial), "CodigoFilial não pode ser vazio.")
                .Adicionar(d => d.OidPesquisa <= 7 || d.CarregarComposicaoPorPesquisa != null, "CarregarComposicaoPorPesquisa é obrigatório quando OidPesquisa > 7.")
                .Executar();
        }

        /// <summary>
        /// Atualiza a string de log correspondente a um índice numérico.
        /// Mapeia índices para os campos de log do objeto pai.
        /// </summary>
        /// <param name="memoria">Objeto que contém as strings de log</param>
        /// <param name="indice">Índice do campo (1=NF, 2=Custo, 3=MargemZero, 4=Venda)</param>
        /// <param name="valor">Valor a ser concatenado ao log</param>
        /// <param name="sinal">Operador (+, -, *, /, =)</param>
        private static void _AtualizarLogCalculo(MemoriaCalculoPrecos memoria, int indice, object valor, string sinal = "")
        {
            // Text values are always wrapped in parentheses here. A null value, a zero number or a
            // blank string yields an empty token, and the log is then left unchanged.
            string valorLog = _FormatarTokenLog(valor, sinal, sempreParentetizarTexto: true);
            if (string.IsNullOrEmpty(valorLog))
                return;

            // Unlike _AtualizarLog, the sign is kept even on the first token. With an empty
            // LogPrecoNF, index 1, value 10m and sign "+", the log becomes "+ 10,00".
            string tokenCompleto = string.IsNullOrEmpty(sinal) ? valorLog : sinal + " " + valorLog;
            // Indices outside 1 to 4 match no case, so the token is silently discarded.
            switch (indice)
            {
                case 1: memoria.LogPrecoNF = _AnexarToken(memoria.LogPrecoNF, tokenCompleto); break;
                case 2: memoria.LogPrecoCusto = _AnexarToken(memoria.LogPrecoCusto, tokenCompleto); break;
                case 3: memoria.LogPrecoMargemZero = _AnexarToken(memoria.LogPrecoMargemZero, tokenCompleto); break;
                case 4: memoria.LogPrecoVenda = _AnexarToken(memoria.LogPrecoVenda, tokenCompleto); break;
            }
        }

        /// <summary>
        /// Atualiza uma string de log de campo.
        /// </summary>
        /// <param name="memoria">Objeto que contém as strings de log</param>
        /// <param name="campo">Nome do campo de log</param>
        /// <param name="valor">Valor a ser concatenado ao log</param>
        /// <param name="sinal">Operador (+, -, *, /, =)</param>
        private static void _AtualizarLog(MemoriaCalculoPrecos memoria, string campo, object valor, string sinal = "")
        {
            // Here text is parenthesized only when the sign is "-", "*" or "/". With "+" or "=",
            // the text is appended bare.
            string valorLog = _FormatarTokenLog(valor, sinal, sempreParentetizarTexto: false);
            if (string.IsNullOrEmpty(valorLog))
                return;

            string logAtual = _ObterLog(memoria, campo);
            // The sign is dropped when the log is still empty, except for "-", so a leading
            // negative keeps its sign. For example, an empty log given 5m with "+" becomes "5,00".
            // Adding 5m with "=" then makes it "5,00 = 5,00".
            if (!string.IsNullOrEmpty(sinal) && (sinal == "-" || !string.IsNullOrEmpty(logAtual)))
                valorLog = sinal + " " + valorLog;

            // The field is resolved by name on both read and write. An unknown name reads as
            // empty, and the write is ignored.
            _DefinirLog(memoria, campo, _AnexarToken(logAtual, valorLog));
        }

        /// <summary>
        /// Atualiza o log da composição.
        /// </summary>
        /// <param name="log">String de log a ser atualizada (ref)</param>
        /// <param name="valor">Valor a ser concatenado</param>
        /// <param name="sinal">Operador (+, -, *, /, =)</param>
        private static void _AtualizarLogComposicao(ref string log, object valor, string sinal = "")
        {
            // Applies the same sign rule as _AtualizarLog, but text is always parenthesized. The
            // caller's string is replaced through the ref parameter.
            string valorLog = _FormatarTokenLog(valor, sinal, sempreParentetizarTexto: true);
            if (string.IsNullOrEmpty(valorLog))
                return;

            if (!string.IsNullOrEmpty(sinal) && (sinal == "-" || !string.IsNullOrEmpty(log)))
                valorLog = sinal + " " + valorLog;

            log = _AnexarToken(log, valorLog);
        }

        /// <summary>
        /// Zero decimals and zero ints return an empty string, which makes every log helper skip
        /// them, so zero operands never appear in any log.
        /// </summary>
        private static string _FormatarTokenLog(object valor, string sinal, bool sempreParentetizarTexto)
        {
            if (valor == null)
                return "";

            switch (valor)
            {
                case decimal valorDecimal:
                    return valorDecimal == 0 ? "" : _FormatarNumeroLog(valorDecimal);
                case int valorInt:
                    return valorInt == 0 ? "" : valorInt.ToString();
                case string valorString:
                    if (string.IsNullOrWhiteSpace(valorString))
                        return "";

                    return (sempreParentetizarTexto || (!string.IsNullOrEmpty(sinal) && (sinal == "-" || sinal == "*" || sinal == "/")))
                        ? "(" + valorString + ")"
                        : valorString;
                default:
                    // Types other than decimal, int and string fall back to their own ToString and
                    // do not get the comma formatting.
                    return valor.ToString();
            }
        }

        private static string _AnexarToken(string atual, string token)
        {
            // Tokens are joined with a single space. An empty current log simply becomes the
            // token.
            return string.IsNullOrEmpty(atual) ? token : atual + " " + token;
        }

        private static string _FormatarNumeroLog(decimal valor, int minimoDecimais = 2)
        {
            // The value goes through double with "G16" so the result has at most 16 significant
            // digits. For example, 12.5m gives "12.5".
            string numero = ((double)valor).ToString("G16", CultureInfo.InvariantCulture);
            // Very small or very large values come out of G16 in exponent form. For example,
            // 0.0000001m gives "1E-07", so the decimal is reformatted with 15 fixed decimals
            // instead.
            if (numero.Contains('E') || numero.Contains('e'))
                numero = valor.ToString("F15", CultureInfo.InvariantCulture);
            var posSeparador = numero.IndexOf('.');
            if (posSeparador < 0)
            {
                // Whole numbers get the minimum decimals appended, so 3m becomes "3.00".
                numero = $"{numero}.{new string('0', minimoDecimais)}";
            }
            else
            {
                // Trailing zeros are trimmed and then padded back to the minimum. For example, the
                // fixed form "0.000000100000000" becomes "0.0000001", and "100.000000000000000"
                // becomes "100." and then "100.00".
                numero = numero.TrimEnd('0');
                var decimais = numero[(posSeparador + 1)..];
                if (decimais.Length < minimoDecimais)
                    numero = numero[..(posSeparador + 1)] + decimais.PadRight(minimoDecimais, '0');
            }
            // The invariant '.' is swapped for ',' only at the end, so every earlier step can rely
            // on '.' as the separator.
            return numero.Replace('.', ',');
        }

        private static string _ComExpressao(string expressao, decimal valor)
        {
            // Prefers an existing log expression so a log shows where a value came from. With a
            // blank expression and a value of 100m, it yields "100,00".
            return string.IsNullOrWhiteSpace(expressao) ? _FormatarNumeroLog(valor) : expressao;
        }

        private static string _ObterLog(MemoriaCalculoPrecos memoria, string campo)
        {
            // Maps log field names to MemoriaCalculoPrecos properties. It must list the same names
            // as _DefinirLog, or appends to a new field would be read as empty or dropped.
            return campo switch
            {
                "LogPercentualMargemZero" => memoria.LogPercentualMargemZero,
                "LogBaseCalculoPisCofins" => memoria.LogBaseCalculoPisCofins,
                "LogBaseCalculoPisCofinsCusto" => memoria.LogBaseCalculoPisCofinsCusto,
                "LogDespNInclusaSemPisCofins" => memoria.LogDespNInclusaSemPisCofins,
                "LogValorIcmsDespNIncl" => memoria.LogValorIcmsDespNIncl,
                "LogValorStDespNIncl" => memoria.LogValorStDespNIncl,
                "LogValorSubstEntrada" => memoria.LogValorSubstEntrada,
                "LogValorBaseCalculoSubst" => memoria.LogValorBaseCalculoSubst,
                "LogCreditoIcms" => memoria.LogCreditoIcms,
                "LogBaseIcms" => memoria.LogBaseIcms,
                "LogValorPis" => memoria.LogValorPis,
                "LogValorCofins" => memoria.LogValorCofins,
                "LogValorPisCusto" => memoria.LogValorPisCusto,
                "LogValorCofinsCusto" => memoria.LogValorCofinsCusto,
                "LogValorStDespNInclSomarStProduto" => memoria.LogValorStDespNInclSomarStProduto,
                _ => ""
            };
        }

        private static void _DefinirLog(MemoriaCalculoPrecos memoria, string campo, string valor)
        {
            // Unknown names match no case, so the assignment is skipped without error.
            switch (campo)
            {
                case "LogPercentualMargemZero": memoria.LogPercentualMargemZero = valor; break;
                case "LogBaseCalculoPisCofins": memoria.LogBaseCalculoPisCofins = valor; break;
                case "LogBaseCalculoPisCofinsCusto": memoria.LogBaseCalculoPisCofinsCusto = valor; break;
                case "LogDespNInclusaSemPisCofins": memoria.LogDespNInclusaSemPisCofins = valor; break;
                case "LogValorIcmsDespNIncl": memoria.LogValorIcmsDespNIncl = valor; break;
                case "LogValorStDespNIncl": memoria.LogValorStDespNIncl = valor; break;
                case "LogValorSubstEntrada": memoria.LogValorSubstEntrada = valor; break;
                case "LogValorBaseCalculoSubst": memoria.LogValorBaseCalculoSubst = valor; break;
                case "LogCreditoIcms": memoria.LogCreditoIcms = valor; break;
                case "LogBaseIcms": memoria.LogBaseIcms = valor; break;
                case "LogValorPis": memoria.LogValorPis = valor; break;
                case "LogValorCofins": memoria.LogValorCofins = valor; break;
                case "LogValorPisCusto": memoria.LogValorPisCusto = valor; break;
                case "LogValorCofinsCusto": memoria.LogValorCofinsCusto = valor; break;
                case "LogValorStDespNInclSomarStProduto": memoria.LogValorStDespNInclSomarStProduto = valor; break;
            }
        }

        /// <summary>
        /// Busca o OID da filial pelo código da filial.
        /// </summary>
       private static int _ObterOidFilial(string codigoFilial, EnterpriseDBContext dbContext)
       {
           // The cast to int? makes a missing branch yield null rather than 0, so the fallback 7
           // applies only when no CodigoFilial matches. With duplicate codes, the first row
           // returned wins.
           return dbContext.Filiais
               .Where(f => f.CodigoFilial == codigoFilial)
               .Select(f => (int?)f.Oid)
               .FirstOrDefault() ?? 7;
       }

        /// <summary>
        /// Busca o tipo de pesquisa no banco de dados.
        /// </summary>
        private static TipoPesquisa? _ObterTipoPesquisa(int oid, EnterpriseDBContext dbContext)
        {
            // Returns null when no TipoPesquisa has this Oid.
            return dbContext.TiposPesquisa.FirstOrDefault(t => t.Oid == oid);
        }

        /// <summary>
        /// Verifica se um tipo de pesquisa requer tratamento especial.
        /// </summary>
        private static bool _TemTratamentoEspecial(int oid, int sinal)
        {
            // OIDs up to 100000 always get special treatment. Larger OIDs get it only when their
            // sign is financial discount, financial expense or freight.
            if (oid <= 100000)
                return true;
            return sinal == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_FINANCEIRO
                || sinal == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_FINANCEIRA
                || sinal == Oid.Categoria.TipoPesquisa.Sinal.FRETE;
        }

        private static void _ResolverOidsVirtuaisNaComposicao(List<ItemComposicao> composicoes, EnterpriseDBContext dbContext)
        {
        }

        private static void _OrdenarComposicao(List<ItemComposicao> composicoes, EnterpriseDBContext dbContext)
        {
            // Sets the processing order. The entries 90000 to 90004 act as targets for items above
            // 100000: they are matched by the TipoPesquisa sign, not by equal OID.
            var ordem = new[]
            {
                23718, 90002, Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI, 23147, 90003,
                23198, 23157, 90000, 90001, 90004, 23160, 23163
            };

            var reordenada = new List<ItemComposicao>();
            var restantes = new List<ItemComposicao>(composicoes);

            // Pulls items out target by target. Within a target, items keep their original
            // relative order, and each item is placed at most once because it is removed once
            // matched.
            foreach (var oidAlvo in ordem)
            {
                for (var i = 0; i < restantes.Count; i++)
                {
                    var item = restantes[i];
                    // Items up to 100000 match by exact OID. Larger OIDs cost one TiposPesquisa
                    // query for each item and each target, and a missing row never matches. For
                    // example, [23163, an OID 200000 with sign FRETE, 23718] becomes [23718,
                    // 200000, 23163].
                    var combina = item.OidTipoPesquisa <= 100000
                        ? item.OidTipoPesquisa == oidAlvo
                        : _ObterTipoPesquisa(item.OidTipoPesquisa, dbContext) is { } tipo
                          && (
                              (oidAlvo == 90000 && tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_FINANCEIRA) ||
                              (oidAlvo == 90001 && tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_FINANCEIRO) ||
                              (oidAlvo == 90002 && tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE) ||
                              (oidAlvo == 90003 && tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_INCLUSA) ||
                              (oidAlvo == 90004 && tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_NAO_INCLUSA)
                          );

                    if (!combina)
                        continue;

                    reordenada.Add(item);
                    restantes.RemoveAt(i);
                    // The decrement keeps the loop from skipping the element that RemoveAt shifted
                    // into position i.
                    i--;
                }
            }

            // Items matching no target go to the end, still in their original order.
            reordenada.AddRange(restantes);
            // The list is rewritten in place so the caller's reference sees the new order.
            composicoes.Clear();
            composicoes.AddRange(reordenada);
        }

        /// <summary>
        /// Insere ou atualiza um item na composição.
        /// </summary>
        private static void _InserirItemComposicao(
            List<ItemComposicao> composicoes, int oidTipoPesquisa, decimal valor,
            int? oidCalculo, decimal percBase, EnterpriseDBContext dbContext)
        {
            // An explicit oidCalculo wins. Otherwise the type comes from TiposPesquisa, and a
            // missing row or a null OidCalculo falls back to PERCENTUAL.
            var oidTipoCalculo = oidCalculo ?? dbContext.TiposPesquisa
                .Where(t => t.Oid == oidTipoPesquisa)
                .Select(t => t.OidCalculo)
                .FirstOrDefault() ?? Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL;

            // Upsert by OID: the first existing item with the same OidTipoPesquisa is replaced
            // whole, not merged, and keeps its position, so an order set by _OrdenarComposicao
            // survives.
            var indice = composicoes.FindIndex(x => x.OidTipoPesquisa == oidTipoPesquisa);
            var novoItem = new ItemComposicao
            {
                OidTipoPesquisa = oidTipoPesquisa,
                Valor = valor,
                OidCalculo = oidTipoCalculo,
                PercBaseCalcIpi = percBase == 0 ? 1 : percBase
            };

            if (indice >= 0)
                composicoes[indice] = novoItem;
            else
                composicoes.Add(novoItem);
        }

        /// <summary>
        /// Busca o valor da base de cálculo para um item da composição.
        /// Retorna o PercBaseCalcIpi ou 1 se o item não for encontrado.
        /// </summary>
        private static decimal BuscarBaseCalcComposicao_Valor(List<ItemComposicao> composicoes, int oidTipoPesquisa)
        {
            // The first match wins. A stored 0 and a missing item both give 1, so multiplying by
            // the result leaves a value unchanged when no base was set.
            foreach (var item in composicoes)
            {
                if (item.OidTipoPesquisa == oidTipoPesquisa)
                    return item.PercBaseCalcIpi == 0 ? 1 : item.PercBaseCalcIpi;
            }
            return 1;
        }

        /// <summary>
        /// Calcula o valor de ICMS Operacional de um item.
        /// </summary>
        private static decimal _CalcularValorICMSOp(ItemComposicao item, string estadoFornecedor, Estado? estadoFilialData)
        {
            // The rate is a percentage. For example, Valor 200 at a rate of 12 gives 24.
            return item.Valor * (_ObterAliquotaICMSOp(item, estadoFornecedor, estadoFilialData) / 100);
        }

        private static decimal _ObterAliquotaICMSOp(ItemComposicao item, string estadoFornecedor, Estado? estadoFilialData)
        {
            // Without state data the rate is 0, so the ICMS value is 0 as well.
            if (estadoFilialData == null)
                return 0;

            // An empty supplier state never counts as the same state, so it always takes one of
            // the out-of-state rates.
            if (!string.IsNullOrEmpty(estadoFornecedor) && estadoFornecedor == estadoFilialData.Sigla)
                return estadoFilialData.AliquotaICMSDentroEstadoContribuinteFrete;

            // CodigoICMS "1" selects the Sul out-of-state rate. Any other code, including null,
            // selects the Norte rate.
            return estadoFilialData.CodigoICMS == "1"
                ? estadoFilialData.AliquotaICMSForaEstadoSulContribuinteFrete
                : estadoFilialData.AliquotaICMSForaEstadoNorteContribuinteFrete;
        }

        /// <summary>
        /// Returns the contribution of one composition item, chosen by the first matching branch of
        /// the if/else chain. OID-specific branches come first, then the branches that match by
        /// sign. Many branches need pnTipoDePreco 2, so an item matching no branch contributes 0.
        /// For example, OID 23718 with price type 3 falls through to the sign checks. The ref
        /// parameters carry ST values back to the caller, and some branches insert derived items
        /// (the ICMS credit, 23157, 23166) into composicoes.
        /// </summary>
        private static decimal _CalculaTratamentoEspecial(
            int pOID, decimal pnValor, decimal pnBaseDeCalculo, ref decimal pnBaseICMS,
            ref decimal pnBaseICMSDNInc, ref decimal pnBaseIPI,
            int pnTipoDePreco, int pnSinal, int pnCalculo,
            bool pbFimDeCalculo, bool pbBaseComIPI, decimal tnPercBaseCalcIpi,
            List<ItemComposicao> composicoes, decimal percSubsTrib,
            decimal percBaseIcmsDeb, decimal aliqIcmsDeb,
            bool tratarReducao, int comSubstituicao, ref decimal valSubstEntrada,
            int ignoraICMS, string usoMens, string cm, decimal valorBaseCalculoSubst,
            ref decimal valorBaseCalculoSubstCalculado,
            ref decimal valorStDespNInclSomarStProduto,
            bool inibirCreditoIcms,
            MemoriaCalculoPrecos memoria,
            EnterpriseDBContext dbContext)
        {
            decimal pnMargemNormalBaseIpi = 0;

            // --- Alíquota de IPI ---
            if (pOID == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI && pnTipoDePreco == 2)
            {
                // The IPI amount is base times base percentage times rate. For example, base IPI
                // 1000, base percentage 1 and rate 10 give 100.
                pnMargemNormalBaseIpi = pnBaseIPI * tnPercBaseCalcIpi * pnValor / 100;
            }
            else if (pOID == 23147 && pnTipoDePreco == 2)
            {
                // For 23147, the item value is used directly as an amount.
                pnMargemNormalBaseIpi = pnValor;
            }
            else if (pOID == _OID_CREDITO_ICMS)
            {
                pnMargemNormalBaseIpi = 0;
            }
            // --- Substituição Tributária (23198) ---
            else if (pOID == 23198 && pnTipoDePreco == 2)
            {
                // Reads the reduction from item 23188; zero or negative means 100, that is, no
                // reduction. For example, base ICMS 1000, no reduction and rate 18 give a credit
                // of 180.
                decimal valorReducaoBaseIcms = BuscarValorComposicao._BuscarValor(composicoes, 23188);
                if (valorReducaoBaseIcms <= 0)
                    valorReducaoBaseIcms = 100;
                pnMargemNormalBaseIpi = pnBaseICMS * (valorReducaoBaseIcms / 100) * (pnValor / 100);
                // This overwrites LogCreditoIcms rather than appending, so only the latest credit
                // computation is kept.
                memoria.LogCreditoIcms = $"{_ComExpressao(memoria.LogBaseIcms, pnBaseICMS)} = {_FormatarNumeroLog(pnBaseICMS)} * ({_FormatarNumeroLog(valorReducaoBaseIcms)} / 100) * ({_FormatarNumeroLog(pnValor)} / 100)";

                // The credit is stored in the composition so the 23163 branch can read it later.
                // This depends on 23198 being processed before 23163, as _OrdenarComposicao
                // arranges.
                _InserirItemComposicaoInterno(composicoes, _OID_CREDITO_ICMS,
                    pnMargemNormalBaseIpi, null, decimal.One, dbContext);

                // --- ST Aproveitamento (23157) ---
                if (comSubstituicao == 1)
                {
                    // Only an incoming -1 triggers the computation. Any other value of
                    // valSubstEntrada is inserted under 23157 as it is.
                    if (valSubstEntrada == decimal.MinusOne)
                    {
                        decimal aliqIpi = BuscarValorComposicao._BuscarValor(composicoes, Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI);
                        decimal vBaseIpi = pnBaseIPI * aliqIpi / 100;
                        decimal pnMargemNormalCalc1 = pnMargemNormalBaseIpi;

                        // A positive valorBaseCalculoSubst is used as given. Otherwise the base is
                        // base ICMS plus the IPI value. For example, 1000 plus 10% IPI on a base
                        // IPI of 1000 gives 1100.
                        decimal baseCalculo = valorBaseCalculoSubst > 0 ? valorBaseCalculoSubst : (pnBaseICMS + vBaseIpi);
                        valorBaseCalculoSubstCalculado = baseCalculo;
                        memoria.LogValorBaseCalculoSubst = _ComExpressao(memoria.LogBaseIcms, pnBaseICMS) + " = " + _FormatarNumeroLog(pnBaseICMS);
                        _AtualizarLog(memoria, "LogValorBaseCalculoSubst", vBaseIpi, "+");
                        _AtualizarLog(memoria, "LogValorBaseCalculoSubst", baseCalculo, "=");

                        decimal pnValordoSubs1 = baseCalculo;
                        // The percSubsTrib markup applies only to a computed base. For example,
                        // 1100 with 40 gives 1540, which is also reported through
                        // valorBaseCalculoSubstCalculado.
                        if (valorBaseCalculoSubst <= 0)
                        {
                            pnValordoSubs1 = baseCalculo * (1 + percSubsTrib / 100);
                            valorBaseCalculoSubstCalculado = pnValordoSubs1;
                            _AtualizarLog(memoria, "LogValorBaseCalculoSubst", "1 + (" + _FormatarNumeroLog(percSubsTrib) + " / 100)", "*");
                        }
                        else
                        {
                            valorBaseCalculoSubstCalculado = pnValordoSubs1;
                        }
                        _AtualizarLog(memoria, "LogValorSubstEntrada", pnValordoSubs1, "");
                        if (tratarReducao)
                        {
                            pnValordoSubs1 *= percBaseIcmsDeb / 100;
                            _AtualizarLog(memoria, "LogValorSubstEntrada", _FormatarNumeroLog(percBaseIcmsDeb) + " / 100", "*");
                        }
                        // Continuing the example, 1540 at a rate of 18 gives 277.2. With
                        // tratarReducao and percBaseIcmsDeb 50, it would first become 770 and then
                        // 138.6.
                        pnValordoSubs1 *= aliqIcmsDeb / 100;
                        _AtualizarLog(memoria, "LogValorSubstEntrada", _FormatarNumeroLog(aliqIcmsDeb) + " / 100", "*");

                        // The ICMS credit is subtracted only when credits are not inhibited and
                        // the credit is nonzero. For example, 277.2 minus 180 leaves 97.2.
                        if (!inibirCreditoIcms && pnMargemNormalCalc1 != 0)
                        {
                            _AtualizarLog(memoria, "LogValorSubstEntrada", pnValordoSubs1, "=");
                            pnValordoSubs1 -= pnMargemNormalCalc1;
                            _AtualizarLog(memoria, "LogValorSubstEntrada", pnMargemNormalCalc1, "-");
                        }

                        // A zero credit with credits allowed zeroes the ST entry and the out value
                        // valorStDespNInclSomarStProduto, and clears the three related logs. With
                        // inibirCreditoIcms set, the gross ST value is kept.
                        if (pnMargemNormalCalc1 == 0 && !inibirCreditoIcms)
                        {
                            valSubstEntrada = 0;
                            valorStDespNInclSomarStProduto = 0;
                            memoria.LogValorSubstEntrada = "";
                            memoria.LogValorBaseCalculoSubst = "";
                            memoria.LogValorStDespNInclSomarStProduto = "";
                            pnValordoSubs1 = 0;
                        }
                        else
                        {
                            valSubstEntrada = pnValordoSubs1;
                        }
                        // The result is stored under 23157 and returned as this item's
                        // contribution. Because valSubstEntrada is passed by ref, the caller keeps
                        // the computed value.
                        _InserirItemComposicaoInterno(composicoes,
                            23157,
                            valSubstEntrada, null, decimal.One, dbContext);

                        pnMargemNormalBaseIpi = valSubstEntrada;
                    }
                    else
                    {
                        _InserirItemComposicaoInterno(composicoes,
                            23157,
                            valSubstEntrada, null, decimal.One, dbContext);

                        pnMargemNormalBaseIpi = valSubstEntrada;
                    }
                }
                else
                {
                    // Without substitution, 23157 is stored as 0 so the composition shows no ST
                    // entry.
                    pnMargemNormalBaseIpi = 0;
                    _InserirItemComposicaoInterno(composicoes,
                        23157,
                        0, null, decimal.One, dbContext);
                }
            }
            // --- ST Aproveitamento Soma (23157) ---
            else if (pOID == 23157)
            {
                pnMargemNormalBaseIpi = 0;
            }
            // --- Condição para pular linha (23198) ---
            else if (pOID == 23198 && !pbFimDeCalculo && (pnTipoDePreco == 3 || pnTipoDePreco == 4))
            {
                pnMargemNormalBaseIpi = 0;
            }
            // --- Condição para pular linha (23154) ---
            else if (pOID == 23154)
            {
                pnMargemNormalBaseIpi = 0;
            }
            // --- Condição para pular linha (23188) ---
            else if (pOID == 23188)
            {
                pnMargemNormalBaseIpi = 0;
            }
            // --- IPI DNI (23160) ---
            else if (pOID == 23160 && pnTipoDePreco == 2)
            {
                // The value is taken as a percentage of pnBaseICMSDNInc and negated.
                pnMargemNormalBaseIpi = pnBaseICMSDNInc * (pnValor / 100) * (-1);
            }
            // --- IPI DNI diretamente (23504) ---
            else if (pOID == 23504 && pnTipoDePreco == 2)
            {
                pnMargemNormalBaseIpi = pnValor;
            }
            // --- IPI Ref Margem (23163) ---
            else if (pOID == 23163 && pnTipoDePreco == 2)
            {
                // A percentage of the base. For example, base 1000 and value 5 give 50.
                pnMargemNormalBaseIpi = pnBaseDeCalculo * pnValor / 100;

                // Reads the credit stored by the 23198 branch. The deduction happens only when
                // that credit is positive and no substitution applies.
                decimal creditoIcms = BuscarValorComposicao._BuscarValor(composicoes, _OID_CREDITO_ICMS);
                if (creditoIcms > 0 && comSubstituicao == 0)
                {
                    decimal valorReducaoBaseIcms = BuscarValorComposicao._BuscarValor(composicoes, 23188);
                    decimal valorAliquotaIcms = BuscarValorComposicao._BuscarValor(composicoes, 23198);
                    if (valorReducaoBaseIcms <= 0)
                        valorReducaoBaseIcms = 100;

                    // ICMS on the margin: 50 with no reduction and a 23198 rate of 18 gives 9.
                    // That amount is stored under 23166, leaving 41.
                    decimal valorCreditoMenosIcms = pnMargemNormalBaseIpi * (valorReducaoBaseIcms / 100) * valorAliquotaIcms / 100;

                    _InserirItemComposicaoInterno(composicoes,
                        23166,
                        valorCreditoMenosIcms, null, decimal.One, dbContext);

                    pnMargemNormalBaseIpi = pnMargemNormalBaseIpi - valorCreditoMenosIcms;
                }
                // The result is negated, so the example contributes -41.
                pnMargemNormalBaseIpi *= -1;
            }
            // --- Crédito de ICMS menos ICMS (23166) ---
            else if (pOID == 23166)
            {
                pnMargemNormalBaseIpi = 0;
            }
            // --- Item 23718 ---
            else if (pOID == 23718 && pnTipoDePreco == 2)
            {
                if (pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL)
                {
                    // With a percentage calculation, the result is a negative percentage of the
                    // base. Otherwise the item value itself is negated.
                    pnMargemNormalBaseIpi = pnBaseDeCalculo * pnValor / 100 * (-1);
                }
                else
                {
                    pnMargemNormalBaseIpi = pnValor * (-1);
                }
            }
            // --- Despesa Financeira ---
            else if (pnSinal == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_FINANCEIRA)
            {
                // Applies to any price type. When the base includes IPI and the calculation is a
                // percentage, the IPI value is added to the base first. For example, (1000 + 100)
                // at 2% gives 22. A non-percentage value is taken as it is.
                if (pbBaseComIPI)
                {
                    if (pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL)
                    {
                        decimal aliquotaIpi = BuscarValorComposicao._BuscarValor(composicoes, Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI);
                        decimal vBaseIpiFin = pnBaseIPI * aliquotaIpi / 100;
                        pnMargemNormalBaseIpi = (pnBaseDeCalculo + vBaseIpiFin) * pnValor / 100;
                    }
                    else
                    {
                        pnMargemNormalBaseIpi = pnValor;
                    }
                }
                else
                {
                    pnMargemNormalBaseIpi = pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL
                        ? pnBaseDeCalculo * pnValor / 100
                        : pnValor;
                }
            }
            // --- Desconto Financeiro ---
            else if (pnSinal == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_FINANCEIRO)
            {
                // Uses the same formulas as the financial expense branch.
                if (pbBaseComIPI)
                {
                    if (pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL)
                    {
                        decimal aliquotaIpi2 = BuscarValorComposicao._BuscarValor(composicoes, Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI);
                        decimal vBaseIpiFin2 = pnBaseIPI * aliquotaIpi2 / 100;
                        pnMargemNormalBaseIpi = (pnBaseDeCalculo + vBaseIpiFin2) * pnValor / 100;
                    }
                    else
                    {
                        pnMargemNormalBaseIpi = pnValor;
                    }
                }
                else
                {
                    pnMargemNormalBaseIpi = pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL
                        ? pnBaseDeCalculo * pnValor / 100
                        : pnValor;
                }
                // The discount is negated so it reduces the total.
                pnMargemNormalBaseIpi *= -1;
            }
            // --- Frete (sinal = FRETE) ---
            else if (pnSinal == Oid.Categoria.TipoPesquisa.Sinal.FRETE && pnTipoDePreco == 2)
            {
                if (pbBaseComIPI)
                {
                    if (pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL)
                    {
                        decimal aliquotaIpi3 = BuscarValorComposicao._BuscarValor(composicoes, Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI);
                        decimal vBaseIpiFin3 = pnBaseIPI * aliquotaIpi3 / 100;
                        pnMargemNormalBaseIpi = (pnBaseDeCalculo + vBaseIpiFin3) * pnValor / 100;
                    }
                    else
                    {
                        pnMargemNormalBaseIpi = pnValor;
                    }
                }
                else
                {
                    pnMargemNormalBaseIpi = pnCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL
                        ? pnBaseDeCalculo * pnValor / 100
                        : pnValor;
                }
            }

            return pnMargemNormalBaseIpi;
        }

        /// <summary>
        /// Insere ou atualiza um item na composição.
        /// </summary>
        private static void _InserirItemComposicaoInterno(
            List<ItemComposicao> composicoes, int oidTipoPesquisa, decimal valor,
            int? oidCalculo, decimal percBase, EnterpriseDBContext dbContext)
        {
            // Applies the same calculation-type resolution and upsert-by-OID rules as
            // _InserirItemComposicao. Every call in _CalculaTratamentoEspecial passes null for
            // oidCalculo, so each insert costs one TiposPesquisa query.
            var oidTipoCalculo = oidCalculo ?? dbContext.TiposPesquisa
                .Where(t => t.Oid == oidTipoPesquisa)
                .Select(t => t.OidCalculo)
                .FirstOrDefault() ?? Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL;

            var indice = composicoes.FindIndex(x => x.OidTipoPesquisa == oidTipoPesquisa);
            var novoItem = new ItemComposicao
            {
                OidTipoPesquisa = oidTipoPesquisa,
                Valor = valor,
                OidCalculo = oidTipoCalculo,
                PercBaseCalcIpi = percBase == 0 ? 1 : percBase
            };

            if (indice >= 0)
                composicoes[indice] = novoItem;
            else
                composicoes.Add(novoItem);
        }
    }
}
