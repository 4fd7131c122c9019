/*
 * Generates and stores the CBS/IBS tax data for an outgoing NF-e (model 55), identified by its
 * order number. Executar opens a transaction and runs the input validations. When they pass,
 * _ContinuarAposValidacoes decides whether the note needs taxes at all, builds one
 * DadosItemTributos per item through _ObterDadosItensTributos, and saves the item rows and the
 * note-level DadosNotaTributos row. For each item the rates come either from the referenced entry
 * note (returns) or from ObterTributacaoCBSIBSPorOperacao. Principal or deferral values, then
 * regular-taxation values, then monophasic fuel values are applied in that order, and later steps
 * overwrite fields set earlier. Lookups by order number sit in Memoize-wrapped delegate fields
 * that the validations and the processing share.
 */
using GalraRo.Core;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.NotaFiscalEletronica;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Parametros = Enterprise.Utils.Parametros.NucleoComercial.Filial;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;
using static Enterprise.UseCases.NotaFiscalEletronica.ValidarProdutoCFOPCombustivel;

namespace Enterprise.UseCases.Tributacao
{
    public partial class GerarDadosTributosNotaFiscalSaida : IGerarDadosTributosNotaFiscalSaida
    {
        /// <summary>
        /// Classification of the client as a government entity. The validations use the ordering of
        /// these values as ranges. NaoConfigurado fails the first range check and Invalido fails
        /// the second. Nenhum through Municipio pass both, and their numeric value (0 to 4) is what
        /// reaches CalculadoraCBSIBS.
        /// </summary>
        private enum TipoEnteGovernamental
        {
            NaoConfigurado = -2,
            Invalido = -1,
            Nenhum = 0,
            Uniao = 1,
            Estado = 2,
            DistritoFederal = 3,
            Municipio = 4,
        }

        private const int DECIMAIS_ALIQUOTAS = 4;
        private const int DECIMAIS_VALORES = 2;

        /// <summary>
        /// Returns null when no outgoing note has this order number. Several validation rules call
        /// it with the same order number and context through the Memoize wrapper.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, NotaFiscalSaida> _ObterNotaFiscalSaida = new Memoize<int, EnterpriseDBContext, NotaFiscalSaida>((numeroOrdem, dbContext) => dbContext.NotasFiscaisSaidas.FirstOrDefault(x => x.NumeroOrdem == numeroOrdem)).Memoize();
        /// <summary>
        /// Returns null when the note has no NF-e data row. That row supplies the CRT used by
        /// _VerificarSimplesNacionalRecolheCBSIBS.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, DadosNotaNfe> _ObterDadosNotaNFE = new Memoize<int, EnterpriseDBContext, DadosNotaNfe>((numeroOrdem, dbContext) => dbContext.DadosNotaNfe.FirstOrDefault(x => x.NumeroDeOrdem == numeroOrdem)).Memoize();
        /// <summary>
        /// Resolves the UF and city Oid used to look up rates. A presencial note uses the branch's
        /// address. Otherwise a local of type "E" uses the delivery UF and municipality name.
        /// Whenever the UF is still empty or the city Oid is still 0, it falls back to the
        /// recipient's UF and municipality from DadosNotaNfe.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, EnderecoParaTributos> _ObterDadosEnderecoParaTributacao = new Memoize<int, EnterpriseDBContext, EnderecoParaTributos>((numeroOrdem, dbContext) =>
            {
                // Only the first local row for the order is read. A missing row leaves TipoLocal
                // as an empty string, and the presencial check below can still supply the address.
                var enderecoEntrega = dbContext.DadosLocaisNFe.Where(x => x.NumeroDeOrdem == numeroOrdem).Select(p => new { p.TipoLocal, p.Uf, p.Municipio }).FirstOrDefault();
                var endereco = new EnderecoParaTributos()
                {
                    TipoLocal = enderecoEntrega?.TipoLocal ?? string.Empty
                };

                // A presencial sale takes priority over any delivery local, so a presencial note
                // with a type "E" local still uses the branch address.
                var indPresenca = dbContext.DadosNotaNfe.Where(p => p.NumeroDeOrdem == numeroOrdem && p.IndicadorPresenca == IndicadorPresenca.Presencial).Any();
                if (indPresenca)
                {
                    // Joins each branch to its addresses by person Oid and keeps the branch whose
                    // code matches the note's CodigoFilial. Only the UF abbreviation and city Oid
                    // of the first matching address are projected.
                    var enderecoFilial = dbContext.Filiais.Join(dbContext.Enderecos, a => a.Oid, b => b.PessoaOid, (a, b) => new { Filial = a, Endereco = b })
                        .Where(p => p.Filial.CodigoFilial == dbContext.NotasFiscaisSaidas.Where(p => p.NumeroOrdem == numeroOrdem).Select(x => x.CodigoFilial).First())
                        .Select(p => new { p.Endereco.Cidade.Provincia.Sigla, p.Endereco.CidadeOid })
                        .FirstOrDefault();
                    // No branch address yields an empty UF and a city Oid of 0. Either one
                    // triggers the recipient fallback below.
                    endereco.UF = enderecoFilial?.Sigla ?? string.Empty;
                    endereco.CidadeOid = enderecoFilial?.CidadeOid ?? 0;
                }
                else if (enderecoEntrega?.TipoLocal == "E")
                {
                    endereco.UF = enderecoEntrega.Uf;
                    // The delivery local stores the municipality by name, so it is turned into an
                    // Oid by matching the name within the UF. An unmatched name gives 0.
                    endereco.CidadeOid = BuscarOidCidade(enderecoEntrega.Municipio, enderecoEntrega.Uf);
                }

                // The fallback runs both when no earlier branch set the address and when a lookup
                // came back empty. Example: a delivery municipality name that is not in Cidades
                // leaves CidadeOid at 0, so the recipient's data replaces the delivery UF as well.
                if (string.IsNullOrEmpty(endereco.UF) || endereco.CidadeOid == default)
                {
                    var destinatario = dbContext.DadosNotaNfe.Where(x => x.NumeroDeOrdem == numeroOrdem)
                        .Select(p => new { p.UFDestinatario, p.MunicipioDestinatario })
                        .FirstOrDefault();
                    endereco.UF = destinatario.UFDestinatario;
                    endereco.CidadeOid = BuscarOidCidade(destinatario.MunicipioDestinatario, destinatario.UFDestinatario);
                }

                return endereco;

                // Returns 0 (the int default) when either argument is null or empty, or when no
                // city with that exact name exists in a province with that abbreviation.
                int BuscarOidCidade(string nomeCidade, string siglaEstado)
                {
                    if (!string.IsNullOrEmpty(nomeCidade) && !string.IsNullOrEmpty(siglaEstado))
                        return dbContext.Cidades.Where(x => x.Nome == nomeCidade).Where(x => x.Provincia.Sigla == siglaEstado).Select(x => x.Oid).FirstOrDefault();
                    return default;
                }
            })._();

        private readonly Func<int, EnterpriseDBContext, TipoEnteGovernamental> _ObterTipoEntidadeGovernamental = new Memoize<int, EnterpriseDBContext, TipoEnteGovernamental>((int oidCliente, EnterpriseDBContext dbContext) =>
        {
            return TipoEnteGovernamental.Nenhum;
        }).Memoize();

        /// <summary>
        /// Static, so one wrapper is shared by every instance of the class. It projects only the
        /// two complement fields that the debit-note and complementary-note checks read, and yields
        /// null when the note has no complement row.
        /// </summary>
        private static readonly Func<int, EnterpriseDBContext, DadosComplementoNotaFiscalSaida> _ObterDadosComplementoNotaFiscalSaida = new Memoize<int, EnterpriseDBContext, DadosComplementoNotaFiscalSaida>((numeroOrdem, dbContext) => dbContext.ComplementosNotaFiscalSaida
        .Where(p => p.NumeroOrdem == numeroOrdem)
        .Select(p => new DadosComplementoNotaFiscalSaida
        {
            FinalidadeNFe = p.FinalidadeNFe,
            TipoNotaFiscalDebito = p.TipoNotaFiscalDebito
        }).FirstOrDefault()).Memoize();

        /// <summary>
        /// Runs the whole use case inside one transaction started on dbContext. A validation
        /// failure is still committed and returned as error E000A, with the pipeline's message
        /// substituted for %mensagem. Any exception, including the one _ObterAliquotas throws when
        /// the rate lookup reports an error, rolls the transaction back and is converted into an
        /// error result instead of propagating.
        /// </summary>
        public ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput> Executar(
        GerarDadosTributosNotaFiscalSaidaInput input,
        ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                // Rules are registered in order. The input-null and order-number rules precede
                // those that dereference the note, the NF-e data and the complement.
                var validacoes = _ExecutarValidacoes(input, dbContext);
                var resultadoOperacao = validacoes.DadosValidos ?
                    _ContinuarAposValidacoes(
                        input,
                        obterTributacaoPorOperacao,
                        dbContext,
                        validarProdutoCFOPCombustivel) :
                    new ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                        }
                    };

                // Commit also runs on the validation-error branch. Only an exception reaches
                // Rollback.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GerarDadosTributosNotaFiscalSaidaOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// The final rule blocks a note whose complement says FinalidadeNFe.NotaDebito while its
        /// DadosNotaTributos row already holds a debit type other than "06" or "07". Example:
        /// finality NotaDebito with stored type "01" fails, and the same finality with stored type
        /// "07" passes. A note without a complement row passes, because the null-conditional
        /// comparison is false.
        /// </summary>
        public ResultadoValidacao<GerarDadosTributosNotaFiscalSaidaInput> _ExecutarValidacoes(GerarDadosTributosNotaFiscalSaidaInput input, EnterpriseDBContext dbContext)
        {
            var validacoes = new PipelineValidacoes<GerarDadosTributosNotaFiscalSaidaInput>(input)
                .Adicionar(r => r != null, "Input é null")
                .Adicionar(r => r.NumeroOrdem > 0, "Número da ordem obrigatório")
                .Adicionar(r => r.Operacao == "E" || r.Operacao == "R", "Operação inválida")
                .Adicionar(r => _ObterNotaFiscalSaida(r.NumeroOrdem, dbContext) != null, "Nota fiscal de saída não encontrada")
                .Adicionar(r => _ObterNotaFiscalSaida(r.NumeroOrdem, dbContext).ModeloNF == MixModelosNF.MODELO_NFE, "Modelo da nota fiscal não é 55")
                .Adicionar(r => _ObterDadosNotaNFE(r.NumeroOrdem, dbContext) != null, "Nota fiscal não possui dados de NFe")
                .Adicionar(r => TipoEnteGovernamental.NaoConfigurado < _ObterTipoEntidadeGovernamental(_ObterNotaFiscalSaida(r.NumeroOrdem, dbContext).CodigoCliente, dbContext) && _ObterTipoEntidadeGovernamental(_ObterNotaFiscalSaida(r.NumeroOrdem, dbContext).CodigoCliente, dbContext) <= TipoEnteGovernamental.Municipio, "Dado adicional \"Tipo de ente Governamental\" do cliente não foi configurado.")
                .Adicionar(r => TipoEnteGovernamental.Nenhum <= _ObterTipoEntidadeGovernamental(_ObterNotaFiscalSaida(r.NumeroOrdem, dbContext).CodigoCliente, dbContext) && _ObterTipoEntidadeGovernamental(_ObterNotaFiscalSaida(r.NumeroOrdem, dbContext).CodigoCliente, dbContext) <= TipoEnteGovernamental.Municipio, "Dado adicional \"Tipo de ente Governamental\" do cliente deve ser 1, 2, 3 ou 4.")
                .Adicionar(r => !((_ObterDadosComplementoNotaFiscalSaida(r.NumeroOrdem, dbContext)?.FinalidadeNFe == FinalidadeNFe.NotaDebito) &&
                                 _ObterSeNotaDebitoCadastradaNoTradeWin(r.NumeroOrdem, dbContext)),
                    "Tributo deve ser gerado exclusivamente pelo cadastro \"NF-e de Débito IBS/CBS\".");

            return validacoes.Executar();
        }
        /// <summary>
        /// Returns success without writing anything in two cases: the TpO integration marks the
        /// operation as dispensed from apuração, or the issuer is a Simples Nacional optant whose
        /// branch parameter says not to collect CBS/IBS. Otherwise it computes and upserts every
        /// item row, then the note-level row, and persists all of them with one SaveChanges.
        /// </summary>
        private ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput> _ContinuarAposValidacoes(GerarDadosTributosNotaFiscalSaidaInput input, ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao, EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            var notaSaida = _ObterNotaFiscalSaida(input.NumeroOrdem, dbContext);

            if (_VerificarIntegracaoTpoDispensaApuracao(notaSaida, dbContext) || !_VerificarSimplesNacionalRecolheCBSIBS(notaSaida, dbContext))
            {
                return ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput>.Sucesso(new GerarDadosTributosNotaFiscalSaidaOutput
                {
                    Resultado = true
                });
            }

            // The note-level row is loaded before the items. If it already exists it is updated in
            // place, otherwise a new one keyed by the order number is created below.
            var dadosNTributos = dbContext.DadosNotasTributos.Where(x => x.NumeroDeOrdem == input.NumeroOrdem).FirstOrDefault();

            if (dadosNTributos == null)
            {
                // For operation "R" with no note-level row yet, nothing is generated while the
                // database server's date is on or before the fixed cutoff. The comparison uses
                // dates only, so the cutoff day itself still returns early. The server's date is
                // used here, not the local clock.
                if (
                    input.Operacao == "R" &&
                    new DateTime(2026, 07, 31).Date >= new ObterDataHoraBD().Executar(dbContext).Date)
                {
                    return ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput>.Sucesso(new GerarDadosTributosNotaFiscalSaidaOutput
                    {
                        Resultado = true
                    });
                }

                dadosNTributos = new DadosNotaTributos
                {
                    NumeroDeOrdem = input.NumeroOrdem
                };
            }

            // Runs only after both early returns, so it happens only when tax rows are actually
            // going to be written, and before the items are read.
            _RemoverPISCofinsNotaDebitoPagamentoAntecipado(input.NumeroOrdem, dbContext);

            var dadosItensTributos = _ObterDadosItensTributos(
            input,
            notaSaida,
            obterTributacaoPorOperacao,
            dbContext,
            validarProdutoCFOPCombustivel);

            // Every item row is upserted before _AtualizarDadosNotaTributos receives the same
            // list. Nothing reaches the database until the SaveChanges below.
            dadosItensTributos.ForEach(item => dbContext.SaveEntityByUpdateOrInsert(item));

            _AtualizarDadosNotaTributos(dadosNTributos, dadosItensTributos, dbContext);

            dbContext.SaveEntityByUpdateOrInsert(dadosNTributos);
            dbContext.SaveChanges();

            return ResultadoOperacao<GerarDadosTributosNotaFiscalSaidaOutput>.Sucesso(new GerarDadosTributosNotaFiscalSaidaOutput
            {
                Resultado = true
            });
        }
        /// <summary>
        /// Builds one tax row per item that exists both in DadosItemNFe and in the outgoing-note
        /// items. An existing row for the same order and item is reused, so regenerating overwrites
        /// it instead of duplicating it. The address and government-entity type are resolved once
        /// per note, and each item then goes through rates, CST-specific values, public-entity
        /// values, regular taxation, fuels, the return reference and the item value, in that order.
        /// </summary>
        private List<DadosItemTributos> _ObterDadosItensTributos(
            GerarDadosTributosNotaFiscalSaidaInput input,
            NotaFiscalSaida notaSaida,
            ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao,
            EnterpriseDBContext dbContext,
            IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            var listaDadosItensTributos = new List<DadosItemTributos>();
            var endereco = _ObterDadosEnderecoParaTributacao(input.NumeroOrdem, dbContext);
            var itens = _ObterItensDaNotaFiscalSaida(input.NumeroOrdem, dbContext);
            var itensReferenciados = _ObterListaItensReferenciados(input.NumeroOrdem, dbContext);
            var tipoEnteGovernamental = _ObterTipoEntidadeGovernamental(notaSaida.CodigoCliente, dbContext);

            foreach (var item in itens)
            {
                // Returns the stored row for this order and item, or a new DadosItemTributos when
                // none exists. Defaults are applied before any field is set, so values left over
                // from a previous run are reset first.
                var dadosItemTributos = _ObterDadoItemTributo(input.NumeroOrdem, item.NumeroItem, dbContext);
                dadosItemTributos.SetPropertiesDefaultValues();

                // Item is stored as text on the outgoing item, so it is converted to int to match
                // the numeric item number.
                var itemNotaSaida = dbContext.ItensNotasFiscaisSaidas.Where(x => x.NumeroOrdem == input.NumeroOrdem)
                                                            .Where(x => item.NumeroItem == Convert.ToInt32(x.Item))
                                                            .FirstOrDefault();

                // A missing item gives null for NumeroOrdemDevolucao, and null > 0 is false, so
                // such an item is not treated as a return. A return needs both a positive entry
                // order and a non-blank entry item.
                var temDevolucao = itemNotaSaida?.NumeroOrdemDevolucao > 0 && !string.IsNullOrWhiteSpace(itemNotaSaida.ItemDevolucao);

                ObterTributacaoCBSIBSPorOperacaoOutput aliquotas;
                if (temDevolucao)
                {
                    // Returns reuse the CST, classification and rates already stored for the
                    // referenced entry-note item, instead of looking them up by operation.
                    aliquotas = _ObterAliquotasNotaEntrada(itemNotaSaida, dbContext);
                }
                else
                {
                    // The classification passed here is the one already stored on the item row
                    // from an earlier run, or the value set by the defaults for a new row.
                    // _ObterAliquotas uses it for operation "R".
                    aliquotas = _ObterAliquotas(input.Operacao, notaSaida, item.CodigoProduto, endereco, dadosItemTributos.CodigoClassificacaoTributariaCBSIBS, obterTributacaoPorOperacao, dbContext);
                }

                _AtualizarDadosBasicos(dadosItemTributos, input, item, aliquotas);

                // Only CST 000 and 200 get the full base, rates and reductions. CST 510 and 515
                // take the deferral path below, and any other CST keeps the values left by the
                // defaults.
                if (aliquotas.CST == CST.CST000 || aliquotas.CST == CST.CST200)
                {
                    _AtualizarValoresPrincipais(dadosItemTributos, item, aliquotas, dbContext);
                }

                if (aliquotas.CST == CST.CST510 || aliquotas.CST == CST.CST515)
                {
                    _AtualizarValoresDiferimento(dadosItemTributos, item, aliquotas, dbContext);
                }

                // The enum is passed as its numeric value (0 for Nenhum up to 4 for Municipio).
                CalculadoraCBSIBS.GerarValoresOrgaoPublicoDadosItemTributo((int)tipoEnteGovernamental, dadosItemTributos);
                // Runs after the principal and deferral values, because it reads the base and
                // percentages they set and may then zero those percentages.
                _AtualizarDadosTributacaoRegular(dadosItemTributos, aliquotas.IndicadorDeGTribRegular, itemNotaSaida.CodigoProduto, endereco.UF, endereco.CidadeOid, notaSaida.DataEmissao, dbContext);
                // Runs last among the calculations. For a qualifying fuel item it zeroes the base,
                // rates and values set by the earlier steps.
                _AtualizarValoresDerivadosCombustiveis(item, aliquotas, dadosItemTributos, dbContext, validarProdutoCFOPCombustivel);

                if (temDevolucao)
                {
                    // Links the item to the access key of the entry note being returned, read from
                    // that note's complement. It stays null when the complement has no row.
                    dadosItemTributos.ChaveAcessoNFeReferenciado = dbContext.ComplementosNotaFiscalEntrada
                        .Where(x => x.NumeroOrdem == itemNotaSaida.NumeroOrdemDevolucao)
                        .Select(x => x.ChaveDeAcessoNFe)
                        .FirstOrDefault();
                    // The referenced item number is parsed from text. Example: "12" gives 12, and
                    // "A" or an empty string gives null.
                    dadosItemTributos.NumeroItemReferenciado = int.TryParse(itemNotaSaida.ItemDevolucao, out var resultInteger) ? resultInteger : null;
                }

                // Computed from the NF-e item values regardless of CST or the monophasic branch.
                dadosItemTributos.ValorItem = _CalcularValorItem(item);

                listaDadosItensTributos.Add(dadosItemTributos);
            }

            return listaDadosItensTributos;
        }

        /// <summary>
        /// Looks up the tax row of the returned entry-note item by its order and item number. When
        /// no row is found, the output keeps its constructor defaults. The IBS reduction is copied
        /// from the state reduction, and no municipal reduction is read.
        /// </summary>
        private static ObterTributacaoCBSIBSPorOperacaoOutput _ObterAliquotasNotaEntrada(ItemNotaFiscalSaida item, EnterpriseDBContext dbContext)
        {
            var dadosItemNFe = dbContext.DadosItensTributos
                .Where(x => x.NumeroDeOrdem == item.NumeroOrdemDevolucao && x.NumeroItem == item.ItemDevolucao.ToInt32())
                .FirstOrDefault();

            var aliquotas = new ObterTributacaoCBSIBSPorOperacaoOutput();

            if (dadosItemNFe != null)
            {
                aliquotas.CodigoClassificacaoTributaria = dadosItemNFe.CodigoClassificacaoTributariaCBSIBS;
                aliquotas.CST = dadosItemNFe.CSTCBSIBS;
                aliquotas.AliquotaCBS = dadosItemNFe.PercentualCBS.GetValueOrDefault();
                aliquotas.AliquotaIBSEstadual = dadosItemNFe.PercentualIBSEstado.GetValueOrDefault();
                aliquotas.AliquotaIBSMunicipal = dadosItemNFe.PercentualIBSMunicipio.GetValueOrDefault();

                aliquotas.PercentualReducaoCBS = dadosItemNFe.PercentualReducaoAliquotaCBS.GetValueOrDefault();
                aliquotas.PercentualReducaoIBS = dadosItemNFe.PercentualReducaoAliquotaEstado.GetValueOrDefault();
            }

            return aliquotas;
        }

        /// <summary>
        /// Deferral path for CST 510 and 515. The base is rounded to 2 places and the three rates
        /// to DECIMAIS_ALIQUOTAS (4) places, while the principal path stores them unrounded. For
        /// 515 the reduction from the rates is kept and the deferral is its complement to 100. For
        /// 510 the reduction value from the rates becomes the deferral, and the stored reductions
        /// are set to 0.
        /// </summary>
        private void _AtualizarValoresDiferimento(DadosItemTributos dadosItemTributos, DadosItemNFe item, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas, EnterpriseDBContext dbContext)
        {
            const int _100 = 100;
            dadosItemTributos.ValorBaseCalculoCBSIBS = decimal.Round(_CalcularValorBaseCalculoCBSIBS(item, dbContext), 2);
            dadosItemTributos.PercentualCBS = decimal.Round(aliquotas.AliquotaCBS, DECIMAIS_ALIQUOTAS);
            dadosItemTributos.PercentualIBSEstado = decimal.Round(aliquotas.AliquotaIBSEstadual, DECIMAIS_ALIQUOTAS);
            dadosItemTributos.PercentualIBSMunicipio = decimal.Round(aliquotas.AliquotaIBSMunicipal, DECIMAIS_ALIQUOTAS);

            // Example for 515: a CBS reduction of 40 is stored as the reduction, and the CBS
            // deferral becomes 100 - 40 = 60. For 510 the same 40 would be stored as a deferral of
            // 40, with a reduction of 0.
            if (dadosItemTributos.CSTCBSIBS == CST.CST515)
            {
                dadosItemTributos.PercentualReducaoAliquotaCBS = aliquotas.PercentualReducaoCBS;
                dadosItemTributos.PercentualReducaoAliquotaEstado = aliquotas.PercentualReducaoIBS;
                // The municipal reduction reuses the IBS reduction, because the rate output
                // carries one IBS reduction for both state and municipality.
                dadosItemTributos.PercentualReducaoAliquotaMunicipio = aliquotas.PercentualReducaoIBS;

                // Percentual de diferimento = 100 - PercentualReducaoAliquota
                dadosItemTributos.PercentualDiferimentoCBS = _100 - dadosItemTributos.PercentualReducaoAliquotaCBS;
                dadosItemTributos.PercentualDiferimentoEstado = _100 - dadosItemTributos.PercentualReducaoAliquotaEstado;
                dadosItemTributos.PercentualDiferimentoMunicipio = _100 - dadosItemTributos.PercentualReducaoAliquotaMunicipio;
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

            // Called only after the base, rates, reductions and deferrals are all set, since it
            // works from those fields of the row.
            CalculadoraCBSIBS.CalcularCBSIBSDadosItemTributo(dadosItemTributos);
        }

        /// <summary>
        /// Path for CST 000 and 200. It copies the base, rates and reductions as they are, with the
        /// municipal reduction again taken from the single IBS reduction, and clears all deferral
        /// percentages before the calculator runs.
        /// </summary>
        private void _AtualizarValoresPrincipais(DadosItemTributos dadosItemTributos, DadosItemNFe item, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas, EnterpriseDBContext dbContext)
        {
            dadosItemTributos.ValorBaseCalculoCBSIBS = _CalcularValorBaseCalculoCBSIBS(item, dbContext);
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
        /// When the rates flag regular taxation, it fills the Regular fields and their tax values
        /// computed on the item's current base, then sets the normal CBS and IBS percentages to 0.
        /// When the flag is off, every Regular field is cleared, so a row regenerated after the
        /// flag is turned off does not keep old values.
        /// </summary>
        private static void _AtualizarDadosTributacaoRegular(DadosItemTributos dadosItemTributos, bool temTributacaoRegular, string codigoProduto,
            string uf, int oidCidade, DateTime dataEmissao, EnterpriseDBContext dbContext)
        {
            if (temTributacaoRegular)
            {
                // Reads the product's own classification and, through a left join, its fiscal
                // class's classification. NOLOCK is a SQL Server hint that reads without taking
                // shared locks.
                var classeTribut = ExecutarSQL.ReadAsDynamic(@"SELECT P.cCLASSTRIB_CBSIBS cCLASSTRIB_CBSIBS1, C.cCLASSTRIB_CBSIBS cCLASSTRIB_CBSIBS2 
                                        FROM PRODUTOCAD P (NOLOCK) LEFT JOIN CLAFISCCAD C (NOLOCK) ON C.CF = P.CF 
                                        WHERE P.CODPRO = @CODPRO", dbContext,
                                            new List<ParametroSQL>() { new ParametroSQL() { Nome = "@CODPRO", Valor = codigoProduto } }, false, false)
                                                .FirstOrDefault();

                var cCLASSTRIB_CBSIBS_1 = classeTribut?.cCLASSTRIB_CBSIBS1?.ToString() ?? "";
                var cCLASSTRIB_CBSIBS_2 = classeTribut?.cCLASSTRIB_CBSIBS2?.ToString() ?? "";
                // The product's own classification wins. The fiscal class's value is used only
                // when the product's is blank.
                var classificacaoTributariaItem = !string.IsNullOrWhiteSpace(cCLASSTRIB_CBSIBS_1) ? cCLASSTRIB_CBSIBS_1 : cCLASSTRIB_CBSIBS_2;

                // With no classification on the product, or one equal to the item's current
                // classification, the regular values mirror the item's own CST, classification and
                // percentages, and no rate lookup is made.
                if (string.IsNullOrWhiteSpace(classificacaoTributariaItem) || classificacaoTributariaItem == dadosItemTributos.CodigoClassificacaoTributariaCBSIBS)
                {
                    dadosItemTributos.CSTRegular = dadosItemTributos.CSTCBSIBS;
                    dadosItemTributos.CodigoClassificacaoTributariaRegular = dadosItemTributos.CodigoClassificacaoTributariaCBSIBS;
                    dadosItemTributos.AliquotaEfetivaRegularCBS = dadosItemTributos.PercentualCBS;
                    dadosItemTributos.AliquotaEfetivaRegularIBSEstado = dadosItemTributos.PercentualIBSEstado;
                    dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = dadosItemTributos.PercentualIBSMunicipio;
                }
                else
                {
                    // A different classification is looked up with the same UF, city and emission
                    // date as the item, but without TpO or product.
                    var aliquotasRegular = _ObterTributacaoCBSIBSClassificacaoTributaria(classificacaoTributariaItem, uf, oidCidade, dataEmissao, dbContext);

                    dadosItemTributos.CSTRegular = aliquotasRegular.CST;
                    dadosItemTributos.CodigoClassificacaoTributariaRegular = aliquotasRegular.CodigoClassificacaoTributaria;
                    dadosItemTributos.AliquotaEfetivaRegularCBS = aliquotasRegular.AliquotaCBS;
                    dadosItemTributos.AliquotaEfetivaRegularIBSEstado = aliquotasRegular.AliquotaIBSEstadual;
                    dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = aliquotasRegular.AliquotaIBSMunicipal;
                }

                // The regular taxes always use the item's current CBS/IBS base, whichever branch
                // set the effective rates.
                dadosItemTributos.ValorTributoRegularCBS = CalculadoraCBSIBS.CalcularValorImposto(dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularCBS);
                dadosItemTributos.ValorTributoRegularIBSEstado = CalculadoraCBSIBS.CalcularValorImposto(dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularIBSEstado);
                dadosItemTributos.ValorTributoRegularIBSMunicipio = CalculadoraCBSIBS.CalcularValorImposto(dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio);

                // Zeroed after the regular values are derived from them, so the order of these two
                // blocks matters.
                dadosItemTributos.PercentualCBS = 0;
                dadosItemTributos.PercentualIBSEstado = 0;
                dadosItemTributos.PercentualIBSMunicipio = 0;
            }
            else
            {
                dadosItemTributos.CSTRegular = "";
                dadosItemTributos.CodigoClassificacaoTributariaRegular = "";
                dadosItemTributos.AliquotaEfetivaRegularCBS = 0;
                dadosItemTributos.AliquotaEfetivaRegularIBSEstado = 0;
                dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = 0;
                dadosItemTributos.ValorTributoRegularCBS = 0;
                dadosItemTributos.ValorTributoRegularIBSEstado = 0;
                dadosItemTributos.ValorTributoRegularIBSMunicipio = 0;
            }
        }

        /// <summary>
        /// True when the TpO's integration value for the dispensa apuração setting is "S", compared
        /// without case. A null value gives false, so the normal calculation proceeds. RBang is
        /// applied to the lookup result before Valor is read.
        /// </summary>
        private static bool _VerificarIntegracaoTpoDispensaApuracao(NotaFiscalSaida notaFiscalSaida, EnterpriseDBContext dbContext)
        {
            int oidTpoIntegracao = 41456; //NFS(618) - CBS/IBS - Dispensa Apuração

            var retorno = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput
            {
                TPO = notaFiscalSaida.TPO,
                OidTpoIntegracao = oidTpoIntegracao
            }, dbContext, true).RBang();

            return retorno.Valor?.ToUpper() == "S";
        }

        /// <summary>
        /// Returns false only when the note's CRT is "1" or "4", the branch's optante-do-Simples
        /// additional data is "S" (any case), and the SIMPLES_NACIONAL_RECOLHER_CBSIBSIS parameter
        /// for the branch is not "S". Every other combination returns true, so taxes are generated.
        /// A null CRT is treated as an empty string and so is not in the list.
        /// </summary>
        private bool _VerificarSimplesNacionalRecolheCBSIBS(NotaFiscalSaida dadosNota, EnterpriseDBContext dbContext)
        {
            var dadosNFE = _ObterDadosNotaNFE(dadosNota.NumeroOrdem, dbContext);
            var listaCrtsOptantesSimples = new List<string>() { "1", "4" };
            if (listaCrtsOptantesSimples.Contains(dadosNFE.CRT ?? ""))
            {
                var obterValorDadoAdicional = new ObterValorDadoAdicional();

                var input = new ObterValorDadoAdicionalInput
                {
                    RDefinicao = Oid.DadoAdicional.OID_OPTANTE_SIMPLES_NACIONAL,
                    CodigoFilial = dadosNota.CodigoFilial
                };

                var retornoOptanteSimples = obterValorDadoAdicional.Executar(input, dbContext, false).RBang();

                if (retornoOptanteSimples.ValorTexto?.ToUpper() == "S")
                {
                    var obterParametro = new ObterParametros();
                    var retornoParametro = obterParametro.Executar(new ObterParametroInput
                    {
                        NomeInterno = Parametros.SIMPLES_NACIONAL_RECOLHER_CBSIBSIS,
                        CodigoFilial = dadosNota.CodigoFilial
                    }, dbContext, false).RBang();

                    return retornoParametro.Valor.ToUpper() == "S";
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the row's keys and copies the CST and classification from the chosen rates. Later
        /// steps pick their branch from this CST.
        /// </summary>
        private static void _AtualizarDadosBasicos(DadosItemTributos dadosItemTributos, GerarDadosTributosNotaFiscalSaidaInput input, DadosItemNFe item, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas)
        {
            dadosItemTributos.NumeroDeOrdem = input.NumeroOrdem;
            dadosItemTributos.NumeroItem = item.NumeroItem;
            dadosItemTributos.CSTCBSIBS = aliquotas.CST;
            dadosItemTributos.CodigoClassificacaoTributariaCBSIBS = aliquotas.CodigoClassificacaoTributaria;
        }

        /// <summary>
        /// Chooses what identifies the rate lookup. A debit note of type "07" has its
        /// classification forced to "410030". Operation "E" without that debit passes TpO and
        /// product but no classification. Operation "R" (or the forced debit) passes the
        /// classification, and also TpO and product if the classification is blank. A lookup status
        /// of ERRO is raised as an exception so that Executar rolls back.
        /// </summary>
        private ObterTributacaoCBSIBSPorOperacaoOutput _ObterAliquotas(string operacao, NotaFiscalSaida notaSaida, string codigoProduto, EnderecoParaTributos endereco,
            string codigoClassificacaoTributaria, ObterTributacaoCBSIBSPorOperacao obterTributacaoPorOperacao, EnterpriseDBContext dbContext)
        {
            // The memoized complement is read twice here. A note without a complement row gives
            // false through the null-conditional.
            var devolucaoDebito = _ObterDadosComplementoNotaFiscalSaida(notaSaida.NumeroOrdem, dbContext)?.FinalidadeNFe == FinalidadeNFe.NotaDebito
                && _ObterDadosComplementoNotaFiscalSaida(notaSaida.NumeroOrdem, dbContext).TipoNotaFiscalDebito == "07";

            if (devolucaoDebito)
            {
                codigoClassificacaoTributaria = "410030";
            }

            var obterTributacaoPorOperacaoRetorno = obterTributacaoPorOperacao.Executar(new ObterTributacaoCBSIBSPorOperacaoInput
            {
                CodigoClassificacaoTributaria = operacao == "R" || devolucaoDebito ? codigoClassificacaoTributaria : null,
                TpO = !devolucaoDebito && operacao == "E" || string.IsNullOrWhiteSpace(codigoClassificacaoTributaria) ? notaSaida.TPO : null,
                CodigoProduto = !devolucaoDebito && operacao == "E" || string.IsNullOrWhiteSpace(codigoClassificacaoTributaria) ? codigoProduto : null,
                SiglaUF = endereco.UF,
                OidCidade = endereco.CidadeOid,
                DataOperacao = notaSaida.DataEmissao
            }, dbContext);

            if (obterTributacaoPorOperacaoRetorno.Status == StatusOperacao.ERRO)
            {
                throw new Exception(obterTributacaoPorOperacaoRetorno.Erro.Mensagem);
            }

            return obterTributacaoPorOperacaoRetorno.Resultado;
        }

        /// <summary>
        /// Looks up rates by classification, UF, city and date alone, with no TpO or product, using
        /// a new ObterTributacaoCBSIBSPorOperacao rather than the one injected into Executar. RBang
        /// is applied to the result.
        /// </summary>
        private static ObterTributacaoCBSIBSPorOperacaoOutput _ObterTributacaoCBSIBSClassificacaoTributaria(string codigoClassificacaoTributaria,
            string uf, int oidCidade, DateTime dataEmissao, EnterpriseDBContext dbContext)
        {
            ObterTributacaoCBSIBSPorOperacaoOutput aliquotas = null;
            if (aliquotas == null)
            {
                aliquotas = new ObterTributacaoCBSIBSPorOperacao().Executar(new ObterTributacaoCBSIBSPorOperacaoInput
                {
                    CodigoClassificacaoTributaria = codigoClassificacaoTributaria,
                    SiglaUF = uf,
                    OidCidade = oidCidade,
                    DataOperacao = dataEmissao
                }, dbContext).RBang();
            }

            return aliquotas;
        }

        /// <summary>
        /// Reads through dbContext.Set, so a row found here is an existing row that the later
        /// SaveEntityByUpdateOrInsert call updates. A new empty row is returned when none matches.
        /// </summary>
        private static DadosItemTributos _ObterDadoItemTributo(int numeroOrdem, int numeroItem, EnterpriseDBContext dbContext)
        {
            return dbContext.Set<DadosItemTributos>()
                  .Where(x => x.NumeroDeOrdem == numeroOrdem && x.NumeroItem == numeroItem).FirstOrDefault().Pipe(r => r ?? new DadosItemTributos());
        }

        /// <summary>
        /// True when the note-level tax row already holds a non-blank debit type that is neither
        /// "07" nor "06". With no row, or a blank type, it returns false.
        /// </summary>
        private static bool _ObterSeNotaDebitoCadastradaNoTradeWin(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            const string DEVOLUCAO = "07";
            const string COMPLEMENTAR = "06";
            var tipoNotaFiscalDebito = dbContext.DadosNotasTributos
                .Where(x => x.NumeroDeOrdem == numeroOrdem)
                .Select(p => p.TipoNotaFiscalDebito).FirstOrDefault();
            return !string.IsNullOrWhiteSpace(tipoNotaFiscalDebito) && tipoNotaFiscalDebito != DEVOLUCAO && tipoNotaFiscalDebito != COMPLEMENTAR;
        }

        /// <summary>
        /// Stored as the item value. Example: product 100, discount 10, desoneração 5 with the
        /// deduction flag set, ST ICMS 3, freight 2 gives 100 - 10 - 5 + 3 + 2 = 90. With the flag
        /// unset, the 5 is not subtracted and the result is 95. Null amounts count as 0.
        /// </summary>
        private static decimal _CalcularValorItem(DadosItemNFe item)
        {
            return item.ValorProduto.GetValueOrDefault() -
                item.ValorDesconto.GetValueOrDefault() -
                (item.IndicacaoDeducaoDesoneracao.GetValueOrDefault() ? item.ValorICMSDesonaracao.GetValueOrDefault() : 0) +
                item.ValorICMSSubstituicaoTributaria.GetValueOrDefault() +
                item.ValorICMSMonofasicoRetencao.GetValueOrDefault() +
                item.ValorFCPRetidoPorSubstituicaoTributaria.GetValueOrDefault() +
                item.ValorFrete.GetValueOrDefault() +
                item.ValorSeguro.GetValueOrDefault() +
                item.ValorOutrasDespesas.GetValueOrDefault() +
                item.ValorImpostoImportacao.GetValueOrDefault() +
                item.ValorIPI.GetValueOrDefault() +
                item.ValorIPIDevolucao.GetValueOrDefault();
        }

        /// <summary>
        /// A complementary NF-e (FinalidadeNFe.NFeComplementar) gets a base of 0. Otherwise the
        /// base is the product plus freight, insurance, other expenses and import tax, minus the
        /// discount, PIS, COFINS, ICMS, destination-state ICMS and both poverty-fund amounts.
        /// Example: 100 + 10 - 5 - 1.65 - 7.60 - 18 = 77.75.
        /// </summary>
        private decimal _CalcularValorBaseCalculoCBSIBS(DadosItemNFe item, EnterpriseDBContext dbContext)
        {
            if (_ObterDadosComplementoNotaFiscalSaida(item.NumeroDeOrdem, dbContext)?.FinalidadeNFe == FinalidadeNFe.NFeComplementar)
            {
                return 0;
            }

            return item.ValorProduto.GetValueOrDefault() +
                   item.ValorFrete.GetValueOrDefault() +
                   item.ValorSeguro.GetValueOrDefault() +
                   item.ValorOutrasDespesas.GetValueOrDefault() +
                   item.ValorImpostoImportacao.GetValueOrDefault() -
                   item.ValorDesconto.GetValueOrDefault() -
                   item.ValorPIS.GetValueOrDefault() -
                   item.ValorCOFINS.GetValueOrDefault() -
                   item.ValorICMS.GetValueOrDefault() -
                   item.ValorICMSEstadoDestino.GetValueOrDefault() -
                   item.ValorFundoCombatePobreza.GetValueOrDefault() -
                   item.ValorFundoCombatePobrezaEstadoDestino.GetValueOrDefault();
        }

        private static List<ReferenciaLigacaoNFE_NFCE> _ObterListaItensReferenciados(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var parametros = new List<ParametroSQL> { new ParametroSQL { Nome = "@NUMORD", Valor = numeroOrdem } };
            var sql =
            @"SELECT CP.ChaveDeAcessoNFe ChaveAcesso, ITNfce.ITEM ItemNFCE, ITNFCE.CODPRO CodPro, CAST(ITNfe.ITEM  as int) ItemNFE 
            FROM REFERENCIANFCOMPLEMENTAR RC
            JOIN ITNFSAICAD ITNFCE ON RC.NUMORDNFSAIDA = ITNFCE.NUMORD
            JOIN ITNFSAICAD ITNFE ON RC.NUMORDNFCOMPLEMENTAR = ITNFE.NUMORD AND ITNFCE.CODPRO = ITNFE.CODPRO
            JOIN COMPLEMENTONFSAIDA CP ON RC.NUMORDNFSAIDA = CP.NUMORD
            WHERE RC.NUMORDNFCOMPLEMENTAR = @NUMORD
            ORDER BY ITNFE.ITEM";
            return ExecutarSQL.ReadAsObject<ReferenciaLigacaoNFE_NFCE>(sql, dbContext, parametros, false, false);
        }

        /// <summary>
        /// Inner join on order and item number, so NF-e data rows without a matching outgoing item,
        /// or the reverse, are left out. The product code comes from the outgoing item. Only the
        /// fields copied here are populated on the returned DadosItemNFe objects, which are new
        /// objects rather than tracked entities.
        /// </summary>
        private static List<DadosItemNFe> _ObterItensDaNotaFiscalSaida(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            return dbContext.DadosItemNFe.Where(x => x.NumeroDeOrdem == numeroOrdem)
                       .Join(dbContext.ItensNotasFiscaisSaidas,
                           dadosItem => new { dadosItem.NumeroDeOrdem, dadosItem.NumeroItem },
                           itemNota => new { NumeroDeOrdem = itemNota.NumeroOrdem, NumeroItem = Convert.ToInt32(itemNota.Item) },
                            (dadosItem, itemNota) => new DadosItemNFe
                            {
                                CodigoProduto = itemNota.CodigoProduto,
                                NumeroDeOrdem = dadosItem.NumeroDeOrdem,
                                NumeroItem = dadosItem.NumeroItem,
                                CFOP = dadosItem.CFOP,
                                CST = dadosItem.CST,
                                QuantidadeTributada = dadosItem.QuantidadeTributada,
                                CodigoANP = dadosItem.CodigoANP,
                                DescricaoANP = dadosItem.DescricaoANP,
                                UFConsumidor = dadosItem.UFConsumidor,
                                PercentualGLP = dadosItem.PercentualGLP,
                                PercentualGNN = dadosItem.PercentualGNN,
                                PercentualGNI = dadosItem.PercentualGNI,
                                ValorPartida = dadosItem.ValorPartida,
                                QuantidadeBCMonoRet = dadosItem.QuantidadeBCMonoRet,
                                PercentualADRemIcmsRET = dadosItem.PercentualADRemIcmsRET,
                                ValorICMSMonoRET = dadosItem.ValorICMSMonoRET,
                                ValorProduto = dadosItem.ValorProduto,
                                ValorFrete = dadosItem.ValorFrete,
                                ValorSeguro = dadosItem.ValorSeguro,
                                ValorOutrasDespesas = dadosItem.ValorOutrasDespesas,
                                ValorImpostoImportacao = dadosItem.ValorImpostoImportacao,
                                ValorDesconto = dadosItem.ValorDesconto,
                                ValorPIS = dadosItem.ValorPIS,
                                ValorCOFINS = dadosItem.ValorCOFINS,
                                ValorICMS = dadosItem.ValorICMS,
                                ValorICMSEstadoDestino = dadosItem.ValorICMSEstadoDestino,
                                ValorFundoCombatePobreza = dadosItem.ValorFundoCombatePobreza,
                                ValorFundoCombatePobrezaEstadoDestino = dadosItem.ValorFundoCombatePobrezaEstadoDestino,
                                IndicacaoDeducaoDesoneracao = dadosItem.IndicacaoDeducaoDesoneracao,
                                ValorICMSDesonaracao = dadosItem.ValorICMSDesonaracao,
                                ValorICMSSubstituicaoTributaria = dadosItem.ValorICMSSubstituicaoTributaria,
                                ValorICMSMonofasicoRetencao = dadosItem.ValorICMSMonofasicoRetencao,
                                ValorFCPRetidoPorSubstituicaoTributaria = dadosItem.ValorFCPRetidoPorSubstituicaoTributaria,
                                ValorIPI = dadosItem.ValorIPI,
                                ValorIPIDevolucao = dadosItem.ValorIPIDevolucao,
                            }).ToList();
        }

        /// <summary>
        /// For an item that qualifies as monophasic fuel, it fills the own and/or retained ad rem
        /// quantities, rates and values from the product complement. It then sums them into the
        /// item totals and zeroes the ad valorem base, rates, reductions, effective rates and
        /// values. Otherwise it clears every monophasic field, so a row regenerated without the
        /// flag loses its old values.
        /// </summary>
        private static void _AtualizarValoresDerivadosCombustiveis(DadosItemNFe dadosItemNFe, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas,
            DadosItemTributos dadosItemTributos, EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {
            if (_ValidarGeraMonofasico(dadosItemNFe, aliquotas, dbContext, validarProdutoCFOPCombustivel))
            {
                // Reads the ad rem rates from the product's complement. With no complement row the
                // rates become 0, and the calculator receives null.
                var dadosProdutoComplemento = dbContext.ProdutosComplemento
                    .Where(p => p.CodigoProduto == dadosItemNFe.CodigoProduto)
                    .Select(p => new
                    {
                        p.PercentualAdRemIBS,
                        p.PercentualAdRemCBS
                    })
                    .FirstOrDefault();

                // IndicadorDeMono and IndicadorDeMonoRet are checked independently, so an item can
                // get both the own and the retained values from the same quantity and rates.
                if (aliquotas.IndicadorDeMono)
                {
                    dadosItemTributos.QuantidadeTributadaMonofasica = dadosItemNFe.QuantidadeTributada;
                    dadosItemTributos.AliquotaAdRemIBS = dadosProdutoComplemento?.PercentualAdRemIBS ?? 0;
                    dadosItemTributos.AliquotaAdRemCBS = dadosProdutoComplemento?.PercentualAdRemCBS ?? 0;
                    dadosItemTributos.ValorIBSMonofasico = CalculadoraCBSIBS.CalcularValorMonofasico(dadosItemNFe.QuantidadeTributada, dadosProdutoComplemento?.PercentualAdRemIBS);
                    dadosItemTributos.ValorCBSMonofasico = CalculadoraCBSIBS.CalcularValorMonofasico(dadosItemNFe.QuantidadeTributada, dadosProdutoComplemento?.PercentualAdRemCBS);
                }

                if (aliquotas.IndicadorDeMonoRet)
                {
                    dadosItemTributos.QuantidadeTributadaMonofasicaRetida = dadosItemNFe.QuantidadeTributada;
                    dadosItemTributos.AliquotaAdRemIBSRetida = dadosProdutoComplemento?.PercentualAdRemIBS ?? 0;
                    dadosItemTributos.AliquotaAdRemCBSRetida = dadosProdutoComplemento?.PercentualAdRemCBS ?? 0;
                    dadosItemTributos.ValorIBSMonofasicoRetido = CalculadoraCBSIBS.CalcularValorMonofasico(dadosItemNFe.QuantidadeTributada, dadosProdutoComplemento?.PercentualAdRemIBS);
                    dadosItemTributos.ValorCBSMonofasicoRetido = CalculadoraCBSIBS.CalcularValorMonofasico(dadosItemNFe.QuantidadeTributada, dadosProdutoComplemento?.PercentualAdRemCBS);
                }

                // Each total is own plus retained. The side whose indicator is off contributes
                // whatever value the row already holds for it.
                dadosItemTributos.ValorTotalIBSMonofasicoItem = dadosItemTributos.ValorIBSMonofasico + dadosItemTributos.ValorIBSMonofasicoRetido;
                dadosItemTributos.ValorTotalCBSMonofasicoItem = dadosItemTributos.ValorCBSMonofasico + dadosItemTributos.ValorCBSMonofasicoRetido;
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
        /// Address used for rate lookups. A CidadeOid of 0 or an empty UF means the location could
        /// not be resolved.
        /// </summary>
        private record EnderecoParaTributos
        {
            public string UF { get; set; }
            public int CidadeOid { get; set; }
            public string TipoLocal { get; set; }
        }

        /// <summary>
        /// Property names match the column aliases of the SQL in _ObterListaItensReferenciados,
        /// which is how ReadAsObject maps the rows.
        /// </summary>
        private record ReferenciaLigacaoNFE_NFCE
        {
            public string ChaveAcesso { get; set; }
            public string CodPro { get; set; }
            public string ItemNFCE { get; set; }
            public int ItemNFE { get; set; }
        }

        /// <summary>
        /// Projection of the complement row. FinalidadeNFe is nullable, so a missing value compares
        /// unequal to every finality.
        /// </summary>
        private record DadosComplementoNotaFiscalSaida
        {
            public FinalidadeNFe? FinalidadeNFe { get; set; }
            public string TipoNotaFiscalDebito { get; set; }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits: the fuel product/CFOP validator is called only when at
        /// least one monophasic indicator is set. CFOP is sent as text and a null CFOP is sent as
        /// null.
        /// </summary>
        private static bool _ValidarGeraMonofasico(DadosItemNFe dadosItemNFe, ObterTributacaoCBSIBSPorOperacaoOutput aliquotas,
            EnterpriseDBContext dbContext, IValidarProdutoCFOPCombustivel validarProdutoCFOPCombustivel)
        {

            bool ValidarProdutoCFOPCombustivel() => validarProdutoCFOPCombustivel.Executar(new Input
            {
                CodigoCFO = dadosItemNFe.CFOP?.ToString(),
                CodigoProduto = dadosItemNFe.CodigoProduto
            }, dbContext).RBang();

            return (aliquotas.IndicadorDeMono || aliquotas.IndicadorDeMonoRet) && ValidarProdutoCFOPCombustivel();
        }

        private static string _ObterIntegracaoTpoClassificacaoTributariaOperacao(NotaFiscalSaida notaFiscalSaida, EnterpriseDBContext dbContext)
        {
            int oidTpoIntegracao = 41457; //NFS(618) - CBS/IBS - Classificação tributária

            var retorno = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput
            {
                TPO = notaFiscalSaida.TPO,
                OidTpoIntegracao = oidTpoIntegracao
            }, dbContext, true).RBang();

            return retorno.Valor;
        }
    }
}
