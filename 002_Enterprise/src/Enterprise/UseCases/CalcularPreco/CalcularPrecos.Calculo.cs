/*
 * _ContinuarAposValidacoes fills a CalcularPrecosOutput and a MemoriaCalculoPrecos log in one
 * pass. It merges input flags with loaded parameters, resolves the filial UF and the composition,
 * then runs the four stages in order, each starting from the previous stage's price. _ObterEtapa
 * routes items to stages, and _CalcularEtapaSimples runs stages 1 and 4. _RegistrarValorCalculado
 * writes results onto the ItemComposicao objects. When the caller supplied Composicoes, those same
 * objects come back changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;

namespace Enterprise.UseCases.CalcularPreco
{
    /// <summary>
    /// Cálculo da formação de preço a partir da composição (tipos de pesquisa), em quatro etapas,
    /// na ordem das colunas "Calculado sobre" do tipo de pesquisa:
    /// 1 - preço de lista -> preço da NF de compra (descontos/acréscimos do fornecedor);
    /// 2 - preço da NF -> preço de custo (IPI, ICMS/ST, frete, despesas, créditos de ICMS e PIS/COFINS);
    /// 3 - preço de custo -> preço margem zero (despesas de venda em percentual sobre o preço de venda);
    /// 4 - preço margem zero -> preço de venda (margem).
    /// </summary>
    public partial class CalcularPrecos
    {
        /// <summary>
        /// Stage numbers returned by _ObterEtapa; each stage uses the previous stage's result as
        /// its base.
        /// </summary>
        private const int _ETAPA_NF = 1;
        private const int _ETAPA_CUSTO = 2;
        private const int _ETAPA_MARGEM_ZERO = 3;
        private const int _ETAPA_VENDA = 4;

        /// <summary>
        /// Composition oid whose Valor is read as the ICMS credit after the cost stage.
        /// </summary>
        private const int _OID_CREDITO_ICMS = 23151;

        /// <summary>
        /// Assumes CodigoProduto and CodigoFilial are non-null; the ! only silences the compiler,
        /// and a null CodigoProduto throws on Trim. Failed parameter or composition loads end the
        /// run with ERRO; a failed UF lookup does not.
        /// </summary>
        private ResultadoOperacao<CalcularPrecosOutput> _ContinuarAposValidacoes(CalcularPrecosInput dados, EnterpriseDBContext dbContext)
        {
            var memoria = new MemoriaCalculoPrecos();
            var output = new CalcularPrecosOutput { CodigoProduto = dados.CodigoProduto!.Trim(), MemoriaCalculo = memoria };

            // Produto (descrição)
            output.DescricaoProduto = dbContext.Produtos
                .Where(p => p.Codigo == output.CodigoProduto)
                .Select(p => p.DescricaoCurta)
                .FirstOrDefault()?.Trim() ?? "";

            // Parâmetros da empresa/filial: os do input valem quando ligados
            int oidFilial = _ObterOidFilial(dados.CodigoFilial!, dbContext);
            ObterParametrosParaCalcularPrecoOutput parametros = new();
            // Parameters load only with a loader and both oids above 7; otherwise the default
            // instance is kept, e.g. OidEmpresa 5 skips the call.
            if (dados.ObterParametros != null && dados.OidEmpresa > 7 && oidFilial > 7)
            {
                var resultadoParametros = dados.ObterParametros.Executar(new ObterParametrosParaCalcularPrecoInput { OidEmpresa = dados.OidEmpresa, OidFilial = oidFilial }, dbContext);
                // A failed parameter load aborts the calculation, passing the loader's Erro
                // through unchanged.
                if (resultadoParametros.Status != StatusOperacao.SUCESSO)
                    return new ResultadoOperacao<CalcularPrecosOutput> { Status = StatusOperacao.ERRO, Erro = resultadoParametros.Erro };
                parametros = resultadoParametros.Resultado ?? parametros;
            }

            // Input and parameter flags are ORed, so either side can switch a flag on and neither
            // can switch the other off.
            output.ApuraIpiEfetivo = dados.ApuraIpi || parametros.ApuraIpi;
            output.ApuraIpiCustoEfetivo = dados.ApuraIpiCusto || parametros.ApuraIpiCusto;
            output.TratarReducaoEfetivo = dados.TratarReducao || parametros.TratarReducao;
            output.AbaterPisCofinsNoCusto = parametros.AbaterPisCofinsNoCusto;
            output.AbaterIcmsNoCusto = parametros.AbaterIcmsNoCusto;
            output.AbaterIcmsNaBasePisCofins = parametros.AbaterIcmsNaBasePisCofins;
            bool tratarPisCofins = dados.TratarPisCofins || parametros.TratarPisCofins;
            // With PIS/COFINS handling off on both sides, the aliquotas become 0, which zeroes the
            // stage 3 starting percentage and the sale PIS/COFINS; the stage 2 credit block is
            // skipped.
            output.AliquotaPis = tratarPisCofins ? parametros.AliquotaPis : 0;
            output.AliquotaCofins = tratarPisCofins ? parametros.AliquotaCofins : 0;
            output.Pis = output.AliquotaPis;
            output.Cofins = output.AliquotaCofins;

            // Estado da filial (ICMS das despesas não inclusas)
            Estado? estadoFilial = null;
            // The UF is looked up only with a loader and a filial oid above 7; a failed or blank
            // result leaves estadoFilial null instead of aborting.
            if (dados.ObterUfPorEntidade != null && oidFilial > 7)
            {
                var uf = dados.ObterUfPorEntidade.Executar(new ObterUfPorEntidadeInput { OidEntidade = oidFilial }, dbContext);
                string sigla = uf.Status == StatusOperacao.SUCESSO ? (uf.Resultado?.Uf ?? "") : "";
                if (!string.IsNullOrWhiteSpace(sigla))
                    estadoFilial = dbContext.Estados.FirstOrDefault(e => e.Sigla == sigla);
            }

            // Composição: a informada ou a da pesquisa de preço
            List<ItemComposicao> composicoes = (dados.Composicoes ?? new List<ItemComposicao>()).ToList();
            // A non-empty input composition always wins; the pesquisa is loaded only when that
            // list is empty, OidPesquisa exceeds 7 and a loader exists.
            if (composicoes.Count == 0 && dados.OidPesquisa > 7 && dados.CarregarComposicaoPorPesquisa != null)
            {
                var carregada = dados.CarregarComposicaoPorPesquisa.Executar(new CarregarComposicaoPorPesquisaInput { OidPesquisa = dados.OidPesquisa }, dbContext);
                if (carregada.Status != StatusOperacao.SUCESSO)
                    return new ResultadoOperacao<CalcularPrecosOutput> { Status = StatusOperacao.ERRO, Erro = carregada.Erro };
                // A null loaded list becomes empty, so stages 1 and 4 return their base unchanged.
                composicoes = carregada.Resultado?.Composicoes ?? new List<ItemComposicao>();
            }

            // Both run before any stage: later steps walk the list in the order left here, which
            // decides cascata bases and which duplicate gets updated.
            _ResolverOidsVirtuaisNaComposicao(composicoes, dbContext);
            _OrdenarComposicao(composicoes, dbContext);

            // ---------------- Etapa 1: preço da NF ----------------
            decimal precoNF = _CalcularEtapaSimples(_ETAPA_NF, dados.PrecoInicial, composicoes, dbContext, memoria);
            output.PrecoNFCompra = precoNF;
            // Set only when stage 1 lowered a positive PrecoInicial, e.g. 100 to 90 gives (1 -
            // 90/100) * 100 = 10.
            if (dados.PrecoInicial > 0 && precoNF < dados.PrecoInicial)
                output.PercDescontoEmCascata = (1 - precoNF / dados.PrecoInicial) * 100;

            // ---------------- Etapa 2: preço de custo ----------------
            decimal baseIcms = precoNF;
            // Base for despesas não inclusas, starting at 0; the pre-pass below and
            // _CalculaTratamentoEspecial (by ref) add to it.
            decimal baseIcmsDNInc = 0;
            decimal baseIpi = precoNF;
            // Starts from the input and may be changed by ref inside _CalculaTratamentoEspecial; a
            // negative final value is reported as 0.
            decimal valSubstEntrada = dados.ValorSubstEntrada;
            decimal valorBaseCalculoSubstCalculado = 0;
            decimal valorStDespNInclSomarStProduto = 0;
            // Running cost: every stage 2 item, the ST sum, the ICMS credit and the PIS/COFINS
            // credit are added or subtracted below.
            decimal custo = precoNF;
            _AtualizarLogCalculo(memoria, _ETAPA_CUSTO, precoNF);

            // Despesas/frete somam à base do ICMS (inclusas) ou à base das não inclusas
            foreach (var item in composicoes.Where(c => _ObterEtapa(c, dbContext) == _ETAPA_CUSTO))
            {
                TipoPesquisa? tipo = _ObterTipoPesquisa(item.OidTipoPesquisa, dbContext);
                // This pre-pass only builds the ICMS bases from despesa and frete items, and adds
                // nothing to custo yet; other sinals and items without a TipoPesquisa are skipped.
                if (tipo == null || (tipo.SinalOid != Oid.Categoria.TipoPesquisa.Sinal.DESPESA_INCLUSA && tipo.SinalOid != Oid.Categoria.TipoPesquisa.Sinal.DESPESA_NAO_INCLUSA && tipo.SinalOid != Oid.Categoria.TipoPesquisa.Sinal.FRETE))
                    continue;
                decimal valor = _CalcularValorItem(item, precoNF);
                // A not-included sinal or either frete flag set to "S" sends the value to the
                // separate base; e.g. a 5% frete on an NF price of 200 raises baseIcms to 210.
                if (tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESPESA_NAO_INCLUSA || item.FreteNaoIncluso == "S" || item.FreteNaoInclusoImportacao == "S")
                    baseIcmsDNInc += valor;
                else
                    baseIcms += valor;
            }
            memoria.LogBaseIcms = _FormatarNumeroLog(baseIcms);

            decimal aliquotaIpi = BuscarValorComposicao._BuscarValor(composicoes, Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI);
            // RecuperaIpi is nullable: null counts as yes, and only an explicit false stops
            // recovery.
            bool recuperaIpi = output.ApuraIpiCustoEfetivo && dados.RecuperaIpi != false;

            foreach (var item in composicoes.ToList())
            {
                if (_ObterEtapa(item, dbContext) != _ETAPA_CUSTO)
                    continue;

                TipoPesquisa? tipo = _ObterTipoPesquisa(item.OidTipoPesquisa, dbContext);
                // Items without a TipoPesquisa reach here with sinal 0, since _ObterEtapa places
                // them in the cost stage.
                int sinal = tipo?.SinalOid ?? 0;
                decimal valorCalculado;

                if (_TemTratamentoEspecial(item.OidTipoPesquisa, sinal))
                {
                    // Bases and accumulators go by ref, so values built by the pre-pass are read
                    // and may be changed by this call.
                    valorCalculado = _CalculaTratamentoEspecial(
                        item.OidTipoPesquisa, item.Valor, precoNF, ref baseIcms, ref baseIcmsDNInc, ref baseIpi,
                        _ETAPA_CUSTO, sinal, item.OidCalculo, false, tipo?.BaseComIPI ?? false,
                        BuscarBaseCalcComposicao_Valor(composicoes, item.OidTipoPesquisa), composicoes, dados.PercSubsTrib,
                        dados.PercBaseIcmsDeb, dados.AliqIcmsDeb, output.TratarReducaoEfetivo, dados.ComSubstituicao,
                        ref valSubstEntrada, dados.IgnoraIcms, "", "", dados.ValorBaseCalculoSubst,
                        ref valorBaseCalculoSubstCalculado, ref valorStDespNInclSomarStProduto,
                        dados.InibirCreditoIcms, memoria, dbContext);

                    // IPI recuperado (empresa apura IPI no custo) não entra no custo
                    if (item.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI && recuperaIpi)
                        valorCalculado = 0;
                }
                else
                {
                    valorCalculado = _CalcularValorItem(item, precoNF);
                    // In this stage only DESCONTO_GERAL is negated; every other sinal,
                    // DESCONTO_FINANCEIRO included, adds to the cost.
                    if (sinal == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_GERAL)
                        valorCalculado *= -1;
                }

                // Despesas não inclusas: ICMS e ST sobre elas
                if (item.FreteNaoIncluso == "S" || item.FreteNaoInclusoImportacao == "S")
                {
                    // Uses a throwaway ItemComposicao carrying only the computed value;
                    // estadoFilial may be null here.
                    item.ValorIcmsCalculado = _CalcularValorICMSOp(new ItemComposicao { Valor = valorCalculado }, dados.EstadoFornecedor, estadoFilial);
                    item.LogIcmsExpressao = $"{_FormatarNumeroLog(valorCalculado)} * ({_FormatarNumeroLog(_ObterAliquotaICMSOp(item, dados.EstadoFornecedor, estadoFilial))} / 100)";
                    output.ValorIcmsDespNIncl += item.ValorIcmsCalculado;
                    _AtualizarLog(memoria, "LogValorIcmsDespNIncl", item.ValorIcmsCalculado, "+");

                    // ST is computed only when ComSubstituicao is 1 and PercSubsTrib is positive.
                    if (dados.ComSubstituicao == 1 && dados.PercSubsTrib > 0)
                    {
                        // Value grossed up by the ST percentage, times the debit rate, minus the
                        // ICMS, e.g. 100 * 1.4 * 0.18 - 12 = 13.2.
                        item.ValorStCalculado = valorCalculado * (1 + dados.PercSubsTrib / 100) * (dados.AliqIcmsDeb / 100) - item.ValorIcmsCalculado;
                        item.LogStExpressao = $"{_FormatarNumeroLog(valorCalculado)} * (1 + {_FormatarNumeroLog(dados.PercSubsTrib)} / 100) * ({_FormatarNumeroLog(dados.AliqIcmsDeb)} / 100) - {_FormatarNumeroLog(item.ValorIcmsCalculado)}";
                        output.ValorStDespNIncl += item.ValorStCalculado;
                        _AtualizarLog(memoria, "LogValorStDespNIncl", item.ValorStCalculado, "+");
                        // Only flagged items add their ST to the sum that joins custo after the
                        // loop; the rest is only reported.
                        if (item.SomarStSobreFreteNaoIncluso == "S")
                        {
                            valorStDespNInclSomarStProduto += item.ValorStCalculado;
                            _AtualizarLog(memoria, "LogValorStDespNInclSomarStProduto", item.ValorStCalculado, "+");
                        }
                    }
                }

                // Writes onto the first item with this oid, with PercentualEquivalente relative to
                // the NF price.
                _RegistrarValorCalculado(composicoes, item.OidTipoPesquisa, valorCalculado, precoNF);
                custo += valorCalculado;
                _AtualizarLogCalculo(memoria, _ETAPA_CUSTO, Math.Abs(valorCalculado), valorCalculado < 0 ? "-" : "+");
            }

            // ST on not-included despesas enters the cost once, after all items, including any
            // amount added by ref.
            custo += valorStDespNInclSomarStProduto;
            if (valorStDespNInclSomarStProduto != 0)
                _AtualizarLogCalculo(memoria, _ETAPA_CUSTO, valorStDespNInclSomarStProduto, "+");

            // Crédito de ICMS
            output.CreditoIcms = dados.InibirCreditoIcms || dados.IgnoraIcms == 1 ? 0 : BuscarValorComposicao._BuscarValor(composicoes, _OID_CREDITO_ICMS);
            // The credit above is 0 when InibirCreditoIcms is set or IgnoraIcms is 1, because ?:
            // binds looser than ||; it is reported either way but subtracted only with
            // AbaterIcmsNoCusto.
            if (output.AbaterIcmsNoCusto && output.CreditoIcms > 0)
            {
                custo -= output.CreditoIcms;
                _AtualizarLogCalculo(memoria, _ETAPA_CUSTO, output.CreditoIcms, "-");
            }

            // Crédito de PIS/COFINS na entrada
            if (tratarPisCofins && dados.AbaterPisCofins && output.AbaterPisCofinsNoCusto)
            {
                // Needs all three flags; e.g. NF 100, credit 12 abated, aliquotas 1.65 and 7.6
                // give base 88, PIS 1.452, COFINS 6.688, so custo drops by 8.14.
                output.BaseCalculoPisCofinsCusto = precoNF - (output.AbaterIcmsNaBasePisCofins ? output.CreditoIcms : 0);
                memoria.LogBaseCalculoPisCofinsCusto = _FormatarNumeroLog(precoNF);
                if (output.AbaterIcmsNaBasePisCofins && output.CreditoIcms > 0)
                    _AtualizarLog(memoria, "LogBaseCalculoPisCofinsCusto", output.CreditoIcms, "-");

                output.ValorPisCusto = output.BaseCalculoPisCofinsCusto * output.AliquotaPis / 100;
                output.ValorCofinsCusto = output.BaseCalculoPisCofinsCusto * output.AliquotaCofins / 100;
                memoria.LogValorPisCusto = $"{_FormatarNumeroLog(output.BaseCalculoPisCofinsCusto)} * {_FormatarNumeroLog(output.AliquotaPis)} / 100";
                memoria.LogValorCofinsCusto = $"{_FormatarNumeroLog(output.BaseCalculoPisCofinsCusto)} * {_FormatarNumeroLog(output.AliquotaCofins)} / 100";

                custo -= output.ValorPisCusto + output.ValorCofinsCusto;
                _AtualizarLogCalculo(memoria, _ETAPA_CUSTO, output.ValorPisCusto, "-");
                _AtualizarLogCalculo(memoria, _ETAPA_CUSTO, output.ValorCofinsCusto, "-");
            }

            output.PrecoCusto = custo;
            output.ValorSubstEntrada = valSubstEntrada < 0 ? 0 : valSubstEntrada;
            output.ValorBaseCalculoSubst = valorBaseCalculoSubstCalculado;
            output.ValorStDespNInclSomarStProduto = valorStDespNInclSomarStProduto;

            // ---------------- Etapa 3: preço margem zero ----------------
            decimal percentualMargemZero = output.AliquotaPis + output.AliquotaCofins;
            decimal valoresMargemZero = 0;
            // The percentage starts at PIS + COFINS, so both are charged on the margin-zero price
            // itself.
            if (percentualMargemZero != 0)
                memoria.LogPercentualMargemZero = _FormatarNumeroLog(percentualMargemZero);

            foreach (var item in composicoes.Where(c => _ObterEtapa(c, dbContext) == _ETAPA_MARGEM_ZERO))
            {
                TipoPesquisa? tipo = _ObterTipoPesquisa(item.OidTipoPesquisa, dbContext);
                decimal sinal = tipo != null && (tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_GERAL || tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_FINANCEIRO) ? -1 : 1;

                // VALOR items add a signed fixed amount to the numerator; all other items add
                // their Valor to the percentage taken out of the price.
                if (item.OidCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR)
                {
                    valoresMargemZero += item.Valor * sinal;
                    _RegistrarValorCalculado(composicoes, item.OidTipoPesquisa, item.Valor * sinal, custo);
                }
                else
                {
                    percentualMargemZero += item.Valor * sinal;
                    _AtualizarLog(memoria, "LogPercentualMargemZero", item.Valor, sinal < 0 ? "-" : "+");
                }
            }

            output.PercentualMargemZero = percentualMargemZero;
            decimal custoMaisValores = custo + valoresMargemZero;
            // Gross-up, e.g. custo 100 with 9.25% gives 100 / 0.9075 ≈ 110.19; at 100% or more the
            // division is skipped, and a negative percentage gives a price below the numerator.
            output.PrecoMargemZero = percentualMargemZero < 100 ? custoMaisValores / (1 - percentualMargemZero / 100) : custoMaisValores;
            memoria.LogPrecoMargemZero = percentualMargemZero != 0 && percentualMargemZero < 100
                ? $"{_FormatarNumeroLog(custoMaisValores)} / (1 - {_FormatarNumeroLog(percentualMargemZero)} / 100)"
                : _FormatarNumeroLog(custoMaisValores);

            // Percentage items can be valued only once the price is known, so they are registered
            // here as a share of PrecoMargemZero.
            foreach (var item in composicoes.Where(c => _ObterEtapa(c, dbContext) == _ETAPA_MARGEM_ZERO && c.OidCalculo != Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR))
                _RegistrarValorCalculado(composicoes, item.OidTipoPesquisa, output.PrecoMargemZero * item.Valor / 100, output.PrecoMargemZero);

            // ---------------- Etapa 4: preço de venda ----------------
            output.PrecoVenda = _CalcularEtapaSimples(_ETAPA_VENDA, output.PrecoMargemZero, composicoes, dbContext, memoria);

            // IPI da venda (empresa contribuinte de IPI)
            output.IpiVenda = output.ApuraIpiEfetivo ? output.PrecoVenda * aliquotaIpi / 100 : 0;

            // PIS/COFINS da venda
            output.BaseCalculoPisCofins = output.PrecoVenda;
            // Sale PIS/COFINS use PrecoVenda alone as base; IpiVenda is not added to it.
            memoria.LogBaseCalculoPisCofins = _FormatarNumeroLog(output.PrecoVenda);
            output.ValorPis = output.BaseCalculoPisCofins * output.AliquotaPis / 100;
            output.ValorCofins = output.BaseCalculoPisCofins * output.AliquotaCofins / 100;
            memoria.LogValorPis = $"{_FormatarNumeroLog(output.BaseCalculoPisCofins)} * {_FormatarNumeroLog(output.AliquotaPis)} / 100";
            memoria.LogValorCofins = $"{_FormatarNumeroLog(output.BaseCalculoPisCofins)} * {_FormatarNumeroLog(output.AliquotaCofins)} / 100";

            output.ComposicoesCalculadas = composicoes;

            return new ResultadoOperacao<CalcularPrecosOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = output
            };
        }

        /// <summary>
        /// Etapa do cálculo a que o item pertence, pela coluna "Calculado sobre" do tipo de pesquisa.
        /// Itens sem tipo de pesquisa cadastrado (oids fixos do cálculo) ficam na etapa do custo.
        /// </summary>
        private static int _ObterEtapa(ItemComposicao item, EnterpriseDBContext dbContext)
        {
            TipoPesquisa? tipo = _ObterTipoPesquisa(item.OidTipoPesquisa, dbContext);
            if (tipo == null)
                return _ETAPA_CUSTO;

            if (tipo.TipoOid == Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_LISTA) return _ETAPA_NF;
            if (tipo.TipoOid == Oid.Categoria.TipoPesquisa.CalculadoSobre.PRECO_CUSTO) return _ETAPA_MARGEM_ZERO;
            if (tipo.TipoOid == Oid.Categoria.TipoPesquisa.CalculadoSobre.MARGEM_ZERO) return _ETAPA_VENDA;
            return _ETAPA_CUSTO;
        }

        /// <summary>
        /// Valor de um item: percentual sobre a base ou valor absoluto.
        /// </summary>
        private static decimal _CalcularValorItem(ItemComposicao item, decimal baseCalculo)
        {
            // Anything other than VALOR counts as a percentage, e.g. Valor 5 on base 200 gives 10.
            return item.OidCalculo == Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR
                ? item.Valor
                : baseCalculo * item.Valor / 100;
        }

        /// <summary>
        /// Etapa de acréscimos/descontos sobre uma base: descontos subtraem, os demais sinais somam;
        /// tipos "em cascata" incidem sobre o valor já acumulado, os outros sobre a base da etapa.
        /// </summary>
        private static decimal _CalcularEtapaSimples(int etapa, decimal baseEtapa, List<ItemComposicao> composicoes, EnterpriseDBContext dbContext, MemoriaCalculoPrecos memoria)
        {
            decimal acumulado = baseEtapa;
            _AtualizarLogCalculo(memoria, etapa, baseEtapa);
            if (etapa == _ETAPA_VENDA && string.IsNullOrEmpty(memoria.LogPrecoVenda))
                memoria.LogPrecoVenda = _FormatarNumeroLog(baseEtapa);

            foreach (var item in composicoes.Where(c => _ObterEtapa(c, dbContext) == etapa).ToList())
            {
                TipoPesquisa? tipo = _ObterTipoPesquisa(item.OidTipoPesquisa, dbContext);
                bool desconto = tipo != null && (tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_GERAL || tipo.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.DESCONTO_FINANCEIRO);
                // Two 10% discounts on 100 give 80 on the stage base, but 81 when the second is
                // cascata (10, then 9).
                decimal baseItem = tipo?.Cascata == true ? acumulado : baseEtapa;
                decimal valor = _CalcularValorItem(item, baseItem) * (desconto ? -1 : 1);

                _RegistrarValorCalculado(composicoes, item.OidTipoPesquisa, valor, baseItem);
                acumulado += valor;
                _AtualizarLogCalculo(memoria, etapa, Math.Abs(valor), desconto ? "-" : "+");
            }

            return acumulado;
        }

        /// <summary>
        /// Updates only the first item with the oid, so later duplicates keep their old values; an
        /// unknown oid is ignored.
        /// </summary>
        private static void _RegistrarValorCalculado(List<ItemComposicao> composicoes, int oidTipoPesquisa, decimal valorCalculado, decimal baseCalculo)
        {
            var item = composicoes.FirstOrDefault(c => c.OidTipoPesquisa == oidTipoPesquisa);
            if (item == null)
                return;

            item.ValorCalculado = valorCalculado;
            // A zero base yields 0 instead of dividing, e.g. 10 on 200 gives 5.
            item.PercentualEquivalente = baseCalculo != 0 ? valorCalculado / baseCalculo * 100 : 0;
        }
    }
}
