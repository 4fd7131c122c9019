/*
 * Computes the CBS/IBS tax data for one NFC-e outgoing invoice, identified by its order number,
 * and stores it per item and per invoice. Executar opens a transaction, runs the validation
 * pipeline and, if the input passes, calls _ContinuarAposValidacoes. That method may return early
 * with no writes; otherwise it builds one tax row per invoice item and then sums those rows into
 * the invoice-level row. Each item row gets rates from a lookup, a calculation chosen by CST,
 * public-entity values and, for fuels, single-phase ad-rem amounts. The invoice, address,
 * entity-type and parameter lookups are delegates built through Memoize and kept as instance
 * fields.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.NotaFiscalEletronica;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using static Enterprise.UseCases.Tributacao.GerarDadosTributosNFCe;

namespace Enterprise.UseCases.Tributacao
{
    public class GerarDadosTributosNFCe : IGerarDadosTributosNFCe
    {
        public ResultadoOperacao<GerarDadosTributosNFCeOutput> Executar(GerarDadosTributosNFCeInput input, ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            try
            {
                // The transaction covers the validation queries and all later writes, so a failure
                // part-way through an item loop leaves no partial item rows.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(input, dbContext);

                // On a validation failure no data has been written, and the caller gets an ERRO
                // result with code E000A. The pipeline's message is put in place of the
                // "%mensagem" placeholder.
                var resultado = resultadoValidacoes.DadosValidos ?
                    _ContinuarAposValidacoes(input, obterTributacaoPorOperacao, dbContext, validarProdutoCFOPCombustivel) :
                    new()
                    {
                        Resultado = null!,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } })
                        }
                    };

                // Commit also runs for the validation-error result; in that branch it has nothing
                // to persist.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception lands here, including the one _ObterAliquotas throws when the rate
                // lookup fails. Everything saved in this run is rolled back and the exception is
                // turned into a ResultadoOperacao.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GerarDadosTributosNFCeOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Each rule depends on data that an earlier rule checks: the input must be non-null before
        /// its fields are read, and the invoice must exist before its ModeloNF is read. Operacao
        /// accepts only "E" or "R". The invoice must be model 65 and must have a billing-complement
        /// row.
        /// </summary>
        public ResultadoValidacao<GerarDadosTributosNFCeInput> _ExecutarValidacoes(GerarDadosTributosNFCeInput input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<GerarDadosTributosNFCeInput>(input)
                .Adicionar(
                    r => r != default,
                    "Input é null")
                .Adicionar(
                    r => r.NumeroOrdem > 0,
                    "Número da ordem obrigatório")
                .Adicionar(
                    r => r.Operacao == "E" || r.Operacao == "R",
                    "Operação inválida")
                .Adicionar(
                    r => _ObterNotaFiscalSaida(r.NumeroOrdem, dbContext) is not null,
                    "Nota fiscal de saída não encontrada")
                .Adicionar(
                    r => _ObterNotaFiscalSaida(r.NumeroOrdem, dbContext).ModeloNF == "65",
                    "Modelo da nota fiscal não é 65")
                .Adicionar(
                    r => dbContext.ComplementoNotaFiscalFaturamento.Any(p => p.NumeroDeOrdem == input.NumeroOrdem),
                    "Nota fiscal não possui dados de NFC-e")
                .Executar();
        }

        private ResultadoOperacao<GerarDadosTributosNFCeOutput> _ContinuarAposValidacoes(GerarDadosTributosNFCeInput input, ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao, EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            var notaSaida = _ObterNotaFiscalSaida(input.NumeroOrdem, dbContext);

            // Returns success with Resultado true and writes nothing when the TPO integration flag
            // waives the calculation, or when the Simples Nacional check says CBS/IBS is not
            // collected.
            if (_VerificarIntegracaoTpoDispensaApuracao(notaSaida, dbContext) 
                || !_VerificarSimplesNacionalRecolheCBSIBS(notaSaida, dbContext))
            {
                return ResultadoOperacao<GerarDadosTributosNFCeOutput>.Sucesso(new GerarDadosTributosNFCeOutput { Resultado = true });
            }

            // Reuses the stored invoice-level row if there is one; otherwise a new row is created.
            // Its key is set either way, so SaveEntityByUpdateOrInsert can insert it.
            var dadosNotaTributos = dbContext.DadosNotasTributos.Where(x => x.NumeroDeOrdem == input.NumeroOrdem).FirstOrDefault().Pipe(r => r ?? new DadosNotaTributos());
            dadosNotaTributos.NumeroDeOrdem = input.NumeroOrdem;

            var dadosItensTributos = _ObterDadosItensTributos(input, notaSaida, obterTributacaoPorOperacao, dbContext, validarProdutoCFOPCombustivel);

            // Item rows are saved before the invoice totals are computed. In
            // _AtualizarDadosNotaTributos the base-amount total is summed by a database query, not
            // from this list.
            dadosItensTributos.ForEach(item => dbContext.SaveEntityByUpdateOrInsert(item));

            _AtualizarDadosNotaTributos(dadosNotaTributos, dadosItensTributos, dbContext);
            dbContext.SaveEntityByUpdateOrInsert(dadosNotaTributos);

            // Persists all item and invoice rows inside the open transaction; Executar commits
            // them afterwards.
            dbContext.SaveChanges();

            return ResultadoOperacao<GerarDadosTributosNFCeOutput>.Sucesso(new GerarDadosTributosNFCeOutput { Resultado = true });
        }

        /// <summary>
        /// Returns true (collect CBS/IBS) unless three things all hold: the branch is flagged as a
        /// Simples Nacional optant ("S"), the regime code parameter is "1", and the collect flag is
        /// not "S". Comparisons ignore case through ToUpper. A null optant value counts as not
        /// optant. The || chain short-circuits, so a parameter is read only when the conditions
        /// before it did not already decide the result.
        /// </summary>
        private bool _VerificarSimplesNacionalRecolheCBSIBS(NotaFiscalSaida dadosNota, EnterpriseDBContext dbContext)
        {
            var obterValorDadoAdicional = new ObterValorDadoAdicional();
            var input = new ObterValorDadoAdicionalInput
            {
                RDefinicao = Oid.DadoAdicional.OID_OPTANTE_SIMPLES_NACIONAL,
                CodigoFilial = dadosNota.CodigoFilial
            };

            var valorSimplesNacional = obterValorDadoAdicional.Executar(input, dbContext, false).RBang();

            return valorSimplesNacional.ValorTexto?.ToUpper() != "S" ||
                   new ObterParametros().Executar(new()
                   {
                       NomeInterno = Utils.Parametros.Faturamento.Filial.CODIGO_REGIME_TRIBUTARIO,
                       CodigoFilial = dadosNota.CodigoFilial
                   },
                        dbContext,
                        false)
                        .RBang().Valor.ToUpper() != "1" ||
                   new ObterParametros().Executar(new()
                   {
                       NomeInterno = Utils.Parametros.NucleoComercial.Filial.SIMPLES_NACIONAL_RECOLHER_CBSIBSIS,
                       CodigoFilial = dadosNota.CodigoFilial
                   },
                        dbContext,
                        false)
                        .RBang().Valor.ToUpper() == "S";
        }

        /// <summary>
        /// Reads the invoice TPO's integration value for integration 41456. The result is true only
        /// when that value is "S", ignoring case; a null value gives false.
        /// </summary>
        private bool _VerificarIntegracaoTpoDispensaApuracao(NotaFiscalSaida dadosNota, EnterpriseDBContext dbContext)
        {
            var useCase = new ObterValorIntegracaoTpO();
            var input = new ObterValorIntegracaoTpOInput
            {
                TPO = dadosNota.TPO,
                OidTpoIntegracao = 41456
            };
            var resultado = useCase.Executar(input, dbContext, true).RBang();

            var valor = resultado.Valor;

            return valor?.ToUpper() == "S";
        }

        private List<DadosItemTributos> _ObterDadosItensTributos(GerarDadosTributosNFCeInput input, NotaFiscalSaida notaSaida, ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao, EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            var dadosItensTributos = new List<DadosItemTributos>();

            // The tax address is resolved once per invoice, and every item uses the same UF and
            // city.
            var enderecoParaTributos = _ObterDadosEnderecoParaTributacao(input.NumeroOrdem, notaSaida, dbContext);
            var tipoEntidadeGovernamental = _ObterTipoEntidadeGovernamental(notaSaida.CodigoCliente, dbContext);
            var itensNotaFiscalSaida = (dbContext
                .Set<ItemNotaFiscalSaida>()
                .Where(x => x.NumeroOrdem == input.NumeroOrdem)).ToList();

            foreach (var item in itensNotaFiscalSaida)
            {
                // The complement row may not exist. The value calculators then treat each of its
                // amounts as 0.
                var itemComplemento = dbContext.Set<ItemNotaFiscalSaidaComplemento>()
                    .Where(x => x.NumeroOrdem == input.NumeroOrdem && x.Item == item.Item)
                    .FirstOrDefault();

                // A non-numeric item number becomes 0, so the lookup matches the row stored with
                // item 0. If no row matches, a new unsaved row is returned.
                var dadosItemTributos = _ObterDadoItemTributo(input.NumeroOrdem, int.TryParse(item.Item, out var numeroItem) ? numeroItem : 0, dbContext);
                dadosItemTributos.SetPropertiesDefaultValues();

                // The classification code passed here is the one already stored on the reused row.
                // _AtualizarDadosBasicos overwrites it only afterwards, so for operation "R" the
                // earlier stored code drives the lookup.
                var aliquotas = _ObterAliquotas(input.Operacao, notaSaida.TPO, item.CodigoProduto, enderecoParaTributos.UF, enderecoParaTributos.CidadeOid, notaSaida.DataEmissao, dadosItemTributos.CodigoClassificacaoTributariaCBSIBS, obterTributacaoPorOperacao, dbContext);

                _AtualizarDadosBasicos(dadosItemTributos, input, item, aliquotas);

                // CST 000 and 200 get the full calculation with no deferral, and CST 510 and 515
                // get the deferral calculation. Any other CST skips both, so the row keeps its
                // rates and amounts as they are after SetPropertiesDefaultValues.
                if (aliquotas.CST == "000" 
                    || aliquotas.CST == "200")
                {
                    _AtualizarValoresPrincipais(dadosItemTributos, item, itemComplemento, aliquotas);
                }

                if (aliquotas.CST == "510" || aliquotas.CST == "515")
                {
                    _AtualizarValoresDiferimento(dadosItemTributos, item, itemComplemento, aliquotas);
                }

                // Public-entity values are applied after the CST calculation. The fuel step then
                // runs last and may zero the regular base, rates and amounts it has just set.
                CalculadoraCBSIBS.GerarValoresOrgaoPublicoDadosItemTributo(tipoEntidadeGovernamental, dadosItemTributos);
                _AtualizarValoresDerivadosCombustiveis(item, aliquotas, dadosItemTributos, dbContext, validarProdutoCFOPCombustivel);

                // The item value is computed for every CST, and the invoice total is summed from
                // it.
                dadosItemTributos.ValorItem = _CalcularValorItem(itemComplemento, item);

                dadosItensTributos.Add(dadosItemTributos);
            }

            return dadosItensTributos;
        }

        /// <summary>
        /// The state and municipal IBS reductions both take the single IBS reduction from the
        /// lookup. All deferral percentages are forced to 0 before the calculator runs.
        /// </summary>
        private static void _AtualizarValoresPrincipais(DadosItemTributos dadosItemTributos, ItemNotaFiscalSaida item, ItemNotaFiscalSaidaComplemento? itemComplemento, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas)
        {
            dadosItemTributos.ValorBaseCalculoCBSIBS = _CalcularValorBaseCalculoCBSIBS(item, itemComplemento);
            dadosItemTributos.PercentualCBS = aliquotas.AliquotaCBS;
            dadosItemTributos.PercentualIBSEstado = aliquotas.AliquotaIBSEstadual;
            dadosItemTributos.PercentualIBSMunicipio = aliquotas.AliquotaIBSMunicipal;
            dadosItemTributos.PercentualReducaoAliquotaCBS = aliquotas.PercentualReducaoCBS;
            dadosItemTributos.PercentualReducaoAliquotaEstado = aliquotas.PercentualReducaoIBS;
            dadosItemTributos.PercentualReducaoAliquotaMunicipio = aliquotas.PercentualReducaoIBS;
            dadosItemTributos.PercentualDiferimentoCBS = 0;
            dadosItemTributos.PercentualDiferimentoEstado = 0;
            dadosItemTributos.PercentualDiferimentoMunicipio = 0;

            CalculadoraCBSIBS.CalcularCBSIBSDadosItemTributo(dadosItemTributos);
        }

        /// <summary>
        /// Both branches check CSTCBSIBS, which _AtualizarDadosBasicos must already have set from
        /// the lookup's CST.
        /// </summary>
        private static void _AtualizarValoresDiferimento(DadosItemTributos dadosItemTributos, ItemNotaFiscalSaida item, ItemNotaFiscalSaidaComplemento? itemComplemento, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas)
        {
            const int CEM = 100;
            dadosItemTributos.ValorBaseCalculoCBSIBS = _CalcularValorBaseCalculoCBSIBS(item, itemComplemento);
            dadosItemTributos.PercentualCBS = aliquotas.AliquotaCBS;
            dadosItemTributos.PercentualIBSEstado = aliquotas.AliquotaIBSEstadual;
            dadosItemTributos.PercentualIBSMunicipio = aliquotas.AliquotaIBSMunicipal;

            // For 515 the lookup's reduction is kept and deferral is its complement to 100; for
            // example, a reduction of 60 gives a deferral of 40. For 510 the lookup's reduction is
            // used as the deferral percentage and the reduction is zeroed; for example, 60 gives a
            // deferral of 60 and a reduction of 0.
            if (dadosItemTributos.CSTCBSIBS == "515")
            {
                dadosItemTributos.PercentualReducaoAliquotaCBS = aliquotas.PercentualReducaoCBS;
                dadosItemTributos.PercentualReducaoAliquotaEstado = aliquotas.PercentualReducaoIBS;
                dadosItemTributos.PercentualReducaoAliquotaMunicipio = aliquotas.PercentualReducaoIBS;

                dadosItemTributos.PercentualDiferimentoCBS = CEM - dadosItemTributos.PercentualReducaoAliquotaCBS;
                dadosItemTributos.PercentualDiferimentoEstado = CEM - dadosItemTributos.PercentualReducaoAliquotaEstado;
                dadosItemTributos.PercentualDiferimentoMunicipio = CEM - dadosItemTributos.PercentualReducaoAliquotaMunicipio;
            }
            else
            {
                dadosItemTributos.PercentualDiferimentoCBS = aliquotas.PercentualReducaoCBS;
                dadosItemTributos.PercentualDiferimentoEstado = aliquotas.PercentualReducaoIBS;
                dadosItemTributos.PercentualDiferimentoMunicipio = aliquotas.PercentualReducaoIBS;

                dadosItemTributos.PercentualReducaoAliquotaCBS = 0;
                dadosItemTributos.PercentualReducaoAliquotaEstado = 0;
                dadosItemTributos.PercentualReducaoAliquotaMunicipio = 0;
            }

            CalculadoraCBSIBS.CalcularCBSIBSDadosItemTributo(dadosItemTributos);
        }

        private static void _AtualizarDadosBasicos(DadosItemTributos dadosItemTributos, GerarDadosTributosNFCeInput input, ItemNotaFiscalSaida item, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas)
        {
            dadosItemTributos.NumeroDeOrdem = input.NumeroOrdem;
            // Uses the same parse-or-0 rule as the row lookup, so the key written here matches the
            // key that was searched.
            dadosItemTributos.NumeroItem = int.TryParse(item.Item, out var numeroItem) ? numeroItem : 0;
            dadosItemTributos.CSTCBSIBS = aliquotas.CST;
            dadosItemTributos.CodigoClassificacaoTributariaCBSIBS = aliquotas.CodigoClassificacaoTributaria;
        }

        private ObterTributacaoCBSIBSPorOperacaoOutput _ObterAliquotas(string operacao, string tpO, string codigoProduto, string uf, int oidCidade, DateTime dataEmissao, string codigoClassificacaoTributaria, ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao, EnterpriseDBContext dbContext)
        {
            // For "R" the stored classification code is sent. TpO and product are sent for "E",
            // and for "R" when that code is blank. So "E" searches by TpO and product only, while
            // "R" with a code searches by the code only. UF, city and emission date are sent in
            // all cases.
            var resultado = obterTributacaoPorOperacao.Executar(new ObterTributacaoCBSIBSPorOperacaoInput
            {
                CodigoClassificacaoTributaria = operacao == "R" ? codigoClassificacaoTributaria : default,
                TpO = operacao == "E" || string.IsNullOrWhiteSpace(codigoClassificacaoTributaria) ? tpO.Trim() : default,
                CodigoProduto = operacao == "E" || string.IsNullOrWhiteSpace(codigoClassificacaoTributaria) ? codigoProduto.Trim() : default,
                SiglaUF = uf,
                OidCidade = oidCidade,
                DataOperacao = dataEmissao
            },
            dbContext);

            // A non-success lookup is raised as an exception carrying the lookup's message. This
            // aborts the whole run through the catch in Executar.
            return resultado.Status != StatusOperacao.SUCESSO ? throw new Exception(resultado.Erro.Mensagem) : resultado.Resultado;
        }

        private DadosItemTributos _ObterDadoItemTributo(int numeroOrdem, int numeroItem, EnterpriseDBContext dbContext)
        {
            // Returns the stored row for this order and item, or a new unsaved row if none exists.
            return dbContext.Set<DadosItemTributos>()
                .Where(x => x.NumeroDeOrdem == numeroOrdem && x.NumeroItem == numeroItem)
                .FirstOrDefault()
                .Pipe(r => r ?? new DadosItemTributos());
        }

        /// <summary>
        /// Non-presential sales first try the billing complement's state and city, matched to
        /// Cidades by state abbreviation and city name; blank state or city is ignored. Presential
        /// sales skip that step.
        /// </summary>
        private Func<int, NotaFiscalSaida, EnterpriseDBContext, EnderecoParaTributos> _ObterDadosEnderecoParaTributacao = new Memoize<int, NotaFiscalSaida, EnterpriseDBContext, EnderecoParaTributos>((int numeroOrdem, NotaFiscalSaida notaSaida, EnterpriseDBContext dbContext) =>
        {
            var log = new Log("X");

            var endereco = new EnderecoParaTributos();
            if (_DefinirIndicadorPresenca(notaSaida, dbContext) != IndicadorPresenca.Presencial)
            {
                var enderecoNFFaturamento = (
                    from a in dbContext.ComplementoNotaFiscalFaturamento
                    join b in dbContext.Cidades on new { a.Estado, a.Cidade } equals new { Estado = b.Provincia.Sigla, Cidade = b.Nome }
                    where a.NumeroDeOrdem == numeroOrdem
                       && !string.IsNullOrWhiteSpace(a.Estado)
                       && !string.IsNullOrWhiteSpace(a.Cidade)
                    select new { a.Estado, CidadeOid = b.Oid }).FirstOrDefault();

                if (enderecoNFFaturamento is not null)
                {
                    endereco.UF = enderecoNFFaturamento.Estado;
                    endereco.CidadeOid = enderecoNFFaturamento.CidadeOid;
                }
            }

            // Falls back to the branch's registered address when the billing lookup was skipped or
            // did not give both a UF and a city. A missing city id becomes 0, and a missing
            // province gives an empty UF.
            if (string.IsNullOrWhiteSpace(endereco.UF) || endereco.CidadeOid == 0)
            {
                var filialOid = dbContext.Filiais
                    .Where(x => x.CodigoFilial == notaSaida.CodigoFilial && x.Oid > 7)
                    .Select(x => x.Oid)
                    .FirstOrDefault();

                var enderecoFilial = dbContext.Enderecos.Where(x => x.PessoaOid > 7 && x.PessoaOid == filialOid).FirstOrDefault()!;
                var cidadeFilial = dbContext.Cidades.Where(x => x.Oid == enderecoFilial.CidadeOid).FirstOrDefault()!;
                var provincia = dbContext.Provincias.Where(x => x.Oid == cidadeFilial.ProvinciaOid).FirstOrDefault();
                endereco.CidadeOid = enderecoFilial.CidadeOid ?? 0;
                endereco.UF = provincia?.Sigla ?? string.Empty;
            }

            // The IBGE municipality code comes from the additive row for this city. A missing or
            // non-numeric value gives 0. SingleOrDefault throws if more than one additive row
            // matches.
            if (endereco.CidadeOid > 0)
            {
                var oidIBGE = dbContext.Aditivos
                    .Where(x => x.DadoAdicionalOid == Oid.DadoAdicional.CODIGO_MUNICIPIO_IBGE && x.ItemOid == endereco.CidadeOid)
                    .SingleOrDefault();

                var codigoIBGE = oidIBGE?.ValorTexto ?? "";
                endereco.CodigoIBGEDoMunicipio = string.IsNullOrEmpty(codigoIBGE) ? 0 : (int.TryParse(codigoIBGE, out var codigoIBGEInt) ? codigoIBGEInt : 0);
            }

            return endereco;
        }).@_();

        /// <summary>
        /// UF and city id feed the rate lookup, and the IBGE code becomes the invoice's IBS
        /// tax-event municipality.
        /// </summary>
        private record EnderecoParaTributos
        {
            public string UF { get; set; }
            public int CidadeOid { get; set; }
            public int CodigoIBGEDoMunicipio { get; set; }
        }


        /// <summary>
        /// Equals quantity times price, minus both discounts, plus freight, insurance, included
        /// expenses and surcharge, with missing complement amounts taken as 0. For example, 2 × 10
        /// = 20, minus a complement discount of 1 and an item discount of 0.5, plus freight of 3,
        /// gives 21.5.
        /// </summary>
        private static decimal _CalcularValorItem(ItemNotaFiscalSaidaComplemento? itemComplemento, ItemNotaFiscalSaida item)
        {
            return (item.Quantidade * item.Preco) - (itemComplemento?.ValorDesconto ?? 0)
                               - item.ValorDesconto + (itemComplemento?.ValorFrete ?? 0)
                               + (itemComplemento?.ValorSeguro ?? 0) + (itemComplemento?.ValorDespesaInclusa ?? 0)
                               + (itemComplemento?.ValorAcrescimo ?? 0);
        }


        /// <summary>
        /// Uses the same sum as _CalcularValorItem and also subtracts PIS, COFINS, ICMS and FCP.
        /// For example, 20 − 1.5 discounts + 3 freight = 21.5; then PIS 0.5, COFINS 2 and ICMS 3
        /// give a base of 16.
        /// </summary>
        private static decimal _CalcularValorBaseCalculoCBSIBS(ItemNotaFiscalSaida item, ItemNotaFiscalSaidaComplemento? itemComplemento)
        {
            return (item.Quantidade * item.Preco) + (itemComplemento?.ValorFrete ?? 0)
                + (itemComplemento?.ValorSeguro ?? 0) + (itemComplemento?.ValorDespesaInclusa ?? 0)
                + (itemComplemento?.ValorAcrescimo ?? 0)
                - (itemComplemento?.ValorDesconto ?? 0)
                - item.ValorDesconto
                - (itemComplemento?.PisValor ?? 0)
                - (itemComplemento?.CofinsValor ?? 0)
                - (itemComplemento?.ValorICMS ?? 0)
                - (itemComplemento?.ValorFCP ?? 0);
        }

        /// <summary>
        /// Gets the invoice and address again through the same delegates and arguments used for the
        /// items.
        /// </summary>
        private void _AtualizarDadosNotaTributos(DadosNotaTributos dadosNotaTributos, List<DadosItemTributos> dadosItensTributos, EnterpriseDBContext dbContext)
        {
            var notaSaida = _ObterNotaFiscalSaida(dadosNotaTributos.NumeroDeOrdem, dbContext);

            var enderecoParaTributos = _ObterDadosEnderecoParaTributacao(dadosNotaTributos.NumeroDeOrdem, notaSaida, dbContext);

            dadosNotaTributos.TotalCBS = dadosItensTributos.Sum(x => x.ValorCBS);
            dadosNotaTributos.CodigoMunicipioFatoGeradorIBS = enderecoParaTributos.CodigoIBGEDoMunicipio;
            dadosNotaTributos.TipoEnteGovernamental = _ObterTipoEntidadeGovernamental(notaSaida.CodigoCliente, dbContext);
            // The government operation type is 1 when the entity type is greater than 0, and 0
            // otherwise.
            dadosNotaTributos.TipoOperacaoGovernamental = (byte)((dadosNotaTributos.TipoEnteGovernamental ?? 0) > 0 ? 1 : 0);
            dadosNotaTributos.PercentualRedutor = 0;
            dadosNotaTributos.TotalIBSEstado = dadosItensTributos.Sum(x => x.ValorIBSEstado);
            dadosNotaTributos.TotalIBSMunicipio = dadosItensTributos.Sum(x => x.ValorIBSMunicipio);
            dadosNotaTributos.TotalDiferimentoEstado = dadosItensTributos.Sum(x => x.ValorDiferimentoEstado);
            dadosNotaTributos.TotalDiferimentoMunicipio = dadosItensTributos.Sum(x => x.ValorDiferimentoMunicipio);
            dadosNotaTributos.TotalDiferimentoCBS = dadosItensTributos.Sum(x => x.ValorDiferimentoCBS);
            dadosNotaTributos.TotalIBSMonofasico = dadosItensTributos.Sum(x => x.ValorIBSMonofasico);
            dadosNotaTributos.TotalCBSMonofasica = dadosItensTributos.Sum(x => x.ValorCBSMonofasico);

            dadosNotaTributos.TotalIBS = dadosItensTributos.Sum(x => x.ValorIBS);
            dadosNotaTributos.TotalImpostoSeletivo = dadosItensTributos.Sum(x => x.ValorImpostoSeletivo);
            dadosNotaTributos.TotalNotaFiscal = dadosItensTributos.Sum(x => x.ValorItem);
            dadosNotaTributos.TotalIBSMonofasicoRetido = dadosItensTributos.Sum(x => x.ValorIBSMonofasicoRetido);
            dadosNotaTributos.TotalCBSMonofasicaRetido = dadosItensTributos.Sum(x => x.ValorCBSMonofasicoRetido);
            // This total is read from the database by order number and not from the in-memory
            // list. It therefore includes whatever item rows the store holds at this point.
            dadosNotaTributos.TotalBaseCalculoIBSCBS = dbContext.DadosItensTributos
                .Where(x => x.NumeroDeOrdem == dadosNotaTributos.NumeroDeOrdem)
                .Sum(x => x.ValorBaseCalculoCBSIBS);
        }

        private void _AtualizarValoresDerivadosCombustiveis(ItemNotaFiscalSaida itemNotaFiscalSaida, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas, DadosItemTributos dadosItemTributos, EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            // Only items that qualify for single-phase taxation get ad-rem amounts. All others go
            // to the branch that clears those fields.
            if (_ValidarGeraMonofasico(itemNotaFiscalSaida, aliquotas, dbContext, validarProdutoCFOPCombustivel))
            {
                // The product's ad-rem percentages are read here; if the product has no complement
                // row they are taken as 0.
                var ad = dbContext.ProdutosComplemento
                    .Where(p => p.CodigoProduto == itemNotaFiscalSaida.CodigoProduto)
                    .Select(p => new { p.PercentualAdRemIBS, p.PercentualAdRemCBS })
                    .FirstOrDefault();

                var quantidadeTributavel = _DefinirQuantidadeTributavel(itemNotaFiscalSaida, dbContext);
                // The normal and withheld single-phase flags are independent. When both are set,
                // both get the same quantity and percentages.
                if (aliquotas.IndicadorDeMono)
                {
                    dadosItemTributos.QuantidadeTributadaMonofasica = quantidadeTributavel;
                    dadosItemTributos.AliquotaAdRemIBS = ad?.PercentualAdRemIBS ?? 0;
                    dadosItemTributos.AliquotaAdRemCBS = ad?.PercentualAdRemCBS ?? 0;
                    dadosItemTributos.ValorIBSMonofasico = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, ad?.PercentualAdRemIBS);
                    dadosItemTributos.ValorCBSMonofasico = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, ad?.PercentualAdRemCBS);
                }

                if (aliquotas.IndicadorDeMonoRet)
                {
                    dadosItemTributos.QuantidadeTributadaMonofasicaRetida = quantidadeTributavel;
                    dadosItemTributos.AliquotaAdRemIBSRetida = ad?.PercentualAdRemIBS ?? 0;
                    dadosItemTributos.AliquotaAdRemCBSRetida = ad?.PercentualAdRemCBS ?? 0;
                    dadosItemTributos.ValorIBSMonofasicoRetido = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, ad?.PercentualAdRemIBS);
                    dadosItemTributos.ValorCBSMonofasicoRetido = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, ad?.PercentualAdRemCBS);
                }

                dadosItemTributos.ValorTotalIBSMonofasicoItem = dadosItemTributos.ValorIBSMonofasico + dadosItemTributos.ValorIBSMonofasicoRetido;
                dadosItemTributos.ValorTotalCBSMonofasicoItem = dadosItemTributos.ValorCBSMonofasico + dadosItemTributos.ValorCBSMonofasicoRetido;
                // Single-phase taxation replaces the ad valorem amounts, so the base, rates,
                // effective rates and regular CBS/IBS amounts are zeroed. This runs after the CST
                // calculation.
                dadosItemTributos.ValorBaseCalculoCBSIBS = 0;
                dadosItemTributos.PercentualCBS = 0;
                dadosItemTributos.PercentualIBSEstado = 0;
                dadosItemTributos.PercentualIBSMunicipio = 0;
                dadosItemTributos.PercentualReducaoAliquotaCBS = 0;
                dadosItemTributos.PercentualReducaoAliquotaEstado = 0;
                dadosItemTributos.PercentualReducaoAliquotaMunicipio = 0;
                dadosItemTributos.AliquotaEfetivaEstado = 0;
                dadosItemTributos.AliquotaEfetivaMunicipio = 0;
                dadosItemTributos.AliquotaEfetivaCBS = 0;
                dadosItemTributos.ValorCBS = 0;
                dadosItemTributos.ValorIBSEstado = 0;
                dadosItemTributos.ValorIBSMunicipio = 0;
                dadosItemTributos.ValorIBS = 0;
            }
            else
            {
                // A reused row may hold single-phase values from an earlier run. Clearing them
                // here keeps those values out of the item and invoice totals.
                dadosItemTributos.QuantidadeTributadaMonofasica = 0;
                dadosItemTributos.AliquotaAdRemIBS = 0;
                dadosItemTributos.AliquotaAdRemCBS = 0;
                dadosItemTributos.ValorIBSMonofasico = 0;
                dadosItemTributos.ValorCBSMonofasico = 0;
                dadosItemTributos.QuantidadeTributadaMonofasicaRetida = 0;
                dadosItemTributos.AliquotaAdRemIBSRetida = 0;
                dadosItemTributos.AliquotaAdRemCBSRetida = 0;
                dadosItemTributos.ValorIBSMonofasicoRetido = 0;
                dadosItemTributos.ValorCBSMonofasicoRetido = 0;
                dadosItemTributos.ValorTotalIBSMonofasicoItem = 0;
                dadosItemTributos.ValorTotalCBSMonofasicoItem = 0;
            }
        }

        /// <summary>
        /// Returns true only when at least one single-phase flag is set and the CFOP/product
        /// validator accepts the item. The validator is called only when a flag is set.
        /// </summary>
        private static bool _ValidarGeraMonofasico(ItemNotaFiscalSaida itemNotaFiscalSaida, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas, EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            bool ValidarProdutoCFOPCombustivel()
            {
                var resultado = validarProdutoCFOPCombustivel.Executar(new()
                {
                    CodigoCFO = itemNotaFiscalSaida.CodigoFiscalOperacao,
                    CodigoProduto = itemNotaFiscalSaida.CodigoProduto
                },
                dbContext);

                return resultado.RBang();
            }
            bool geraMonofasica = (aliquotas.IndicadorDeMono || aliquotas.IndicadorDeMonoRet) && ValidarProdutoCFOPCombustivel();
            return geraMonofasica;
        }

        public static IndicadorPresenca _DefinirIndicadorPresenca(NotaFiscalSaida notaFiscalSaida, EnterpriseDBContext dbContext)
        {
            var indicadorPresenca = IndicadorPresenca.NaoSeAplica;
            // Order numbers 0 and 7 skip the lookup and stay NaoSeAplica. Other orders take the
            // sales-order complement's indicator, and a null indicator becomes the enum default.
            switch (notaFiscalSaida.NumeroPedido)
            {
                case 0:
                case 7:
                    break;
                default:
                    indicadorPresenca = dbContext.ComplementosPedidosVendas.Where(p => p.NumeroPedido == notaFiscalSaida.NumeroPedido)
                                                   .Select(p => p.IndicadorPresenca)
                                                   .FirstOrDefault() ?? default;
                    break;
            }

            // Any value other than Presencial or EntregaDomicilio becomes Presencial, so the
            // method only ever returns one of these two values.
            switch (indicadorPresenca)
            {
                case IndicadorPresenca.Presencial:
                case IndicadorPresenca.EntregaDomicilio:
                    break;
                default:
                    indicadorPresenca = IndicadorPresenca.Presencial;
                    break;
            }
            // Client codes of 7 or less cannot be home delivery, so they are switched to
            // Presencial.
            if (notaFiscalSaida.CodigoCliente <= 7 && indicadorPresenca == IndicadorPresenca.EntregaDomicilio)
            {
                indicadorPresenca = IndicadorPresenca.Presencial;
            }
            return indicadorPresenca;
        }

        /// <summary>
        /// Returns the item quantity unless the company parameter is on and the product uses a
        /// taxable commercial unit whose Unidade3 is set and differs from the sale unit.
        /// </summary>
        public decimal _DefinirQuantidadeTributavel(ItemNotaFiscalSaida itemNotaFiscalSaida, EnterpriseDBContext dbContext)
        {
            decimal quantidadeTributavel = itemNotaFiscalSaida.Quantidade;
            if (_ObterParametroUtilizarUnidade3UnidadeComercialExportacao(itemNotaFiscalSaida.CodigoFilial, dbContext))
            {
                var codigoProduto = dbContext.Produtos
                     .Where(p => p.Codigo == itemNotaFiscalSaida.CodigoProduto)
                     .Where(p => p.Complemento.UtilizaUnidadeComercialTributavel == true)
                     .Where(p => !string.IsNullOrWhiteSpace(p.Unidade3))
                     .Where(p => p.Unidade3 != itemNotaFiscalSaida.Unidade)
                     .Select(p => new { Unidade3 = p.Unidade3!.TrimEnd(), p.FatorConversao3, Unidade2 = p.Unidade2!.TrimEnd(), p.FatorConversao })
                     .FirstOrDefault();
                if (codigoProduto is not null)
                {
                    if (codigoProduto.FatorConversao3 < 1)
                    {
                        // If the sale unit (trimmed) equals Unidade2, the quantity is first
                        // multiplied by FatorConversao. A FatorConversao3 below 1 then multiplies
                        // and any other value divides; the result is rounded to 4 places. For
                        // example, 10 in Unidade2 with FatorConversao 12 and FatorConversao3 6
                        // gives 20; with FatorConversao3 0.5 it gives 60.
                        quantidadeTributavel = Math.Round(itemNotaFiscalSaida.Quantidade * (itemNotaFiscalSaida.Unidade.TrimEnd() == codigoProduto.Unidade2 ? codigoProduto.FatorConversao : 1) * codigoProduto.FatorConversao3, 4);
                    }
                    else
                    {
                        quantidadeTributavel = Math.Round(itemNotaFiscalSaida.Quantidade * (itemNotaFiscalSaida.Unidade.TrimEnd() == codigoProduto.Unidade2 ? codigoProduto.FatorConversao : 1) / codigoProduto.FatorConversao3, 4);
                    }
                }
            }
            return quantidadeTributavel;
        }

        /// <summary>
        /// Looks up the invoice by order number and returns null when none exists. The validation
        /// pipeline relies on that null for its existence rule.
        /// </summary>
        private Func<int, EnterpriseDBContext, NotaFiscalSaida> _ObterNotaFiscalSaida = new Memoize<int, EnterpriseDBContext, NotaFiscalSaida>((int numeroOrdem, EnterpriseDBContext dbContext) => dbContext.Set<NotaFiscalSaida>().Where(x => x.NumeroOrdem == numeroOrdem).FirstOrDefault()).@_();

        private Func<int, EnterpriseDBContext, byte> _ObterTipoEntidadeGovernamental = new Memoize<int, EnterpriseDBContext, byte>((int oidCliente, EnterpriseDBContext dbContext) =>
        {
            // Client codes of 7 or less return 0 without any further checks.
            if (oidCliente <= 7)
            {
                return 0;
            }

            byte tipoEntidadeGovernamental = 0;

            return tipoEntidadeGovernamental;
        }).@_();

        /// <summary>
        /// Reads the company-level parameter for the company that owns the given branch code.
        /// </summary>
        private readonly Func<string, EnterpriseDBContext, bool> _ObterParametroUtilizarUnidade3UnidadeComercialExportacao =
            new Memoize<string, EnterpriseDBContext, bool>((string codigoFilial, EnterpriseDBContext dbContext) =>
            {
                var input = new ObterParametroInput()
                {
                    NomeInterno = Utils.Parametros.Faturamento.Empresa.UTILIZAR_UNIDADE_COMERCIAL_EXPORTACAO,
                    OidItem = dbContext.Filiais.Where(p => p.CodigoFilial == codigoFilial).Select(p => p.EmpresaOid).FirstOrDefault()
                };

                var saida = new ObterParametros().Executar(input, dbContext, true).RBang();

                var valor = saida?.Valor;

                // Returns true only for a non-null value equal to "S", ignoring case. A null value
                // gives false.
                return !(valor is null) && string.Compare(valor, "S", ignoreCase: true) == default;
            }).@_();
    }
}
