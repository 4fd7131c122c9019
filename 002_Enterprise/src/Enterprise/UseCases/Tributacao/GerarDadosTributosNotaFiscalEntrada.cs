/*
 * Builds and stores the per-item CBS/IBS tax records of an incoming note identified by its order
 * number. The records are built either while the note is open or when an NF-e is being emitted for
 * it. Executar validates the input. _ContinuarAposValidacoes then decides whether any work is
 * needed, loads the items, works out rates, base, referenced document and derived values for each
 * item, and queues only new or changed records. _GravarDados writes the queued records, removes
 * leftover rows, totals the order in SQL and passes the totals to the injected
 * ISalvarDadosNotaTributos, all in one transaction. Items with a NumOrdDev above 7 take their
 * rates from that returned order's stored records.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.TPO;

namespace Enterprise.UseCases.Tributacao;

/// <summary>
/// Holds no state beyond the readonly lookup delegates below, which are built through Memoize for
/// each instance of the class.
/// </summary>
public class GerarDadosTributosNotaFiscalEntrada : IGerarDadosTributosNotaFiscalEntrada
{
    /// <summary>
    /// True only when the NUMORD read back from NFENTRACAD for the given order is greater than
    /// zero.
    /// </summary>
    private readonly Func<int, EnterpriseDBContext, bool> _VerificarNotaExiste = new Memoize<int, EnterpriseDBContext, bool>(
        (int numOrd, EnterpriseDBContext dbContext) =>
            ExecutarSQL.ObterColuna<int>("NUMORD", "NFENTRACAD", "NUMORD", numOrd, dbContext) > 0).Memoize();
    /// <summary>
    /// Checks whether ITNFENTCAD has the given item for the order.
    /// </summary>
    private readonly Func<int, int, EnterpriseDBContext, bool> _VerificarItemNotaExiste
        = new Memoize<int, int, EnterpriseDBContext, bool>(
            (int numOrd, int nItem, EnterpriseDBContext dbContext) =>
            {
                // ITEM is stored as text, so the number is zero-padded to five characters, e.g.
                // item 7 is sent as 00007.
                List<ParametroSQL> parametros = new()
                {
                    new ParametroSQL() { Nome = "@NUMORD", Valor = numOrd },
                    new ParametroSQL() { Nome = "@ITEM", Valor = nItem.ToString().PadLeft(5, '0') }
                };
                return ExecutarSQL.VerificarExisteRegistro(@"SELECT 1 FROM ITNFENTCAD WHERE NUMORD = @NUMORD AND ITEM = @ITEM", dbContext,
                    parametros);
            }).Memoize();

    /// <summary>
    /// Projects the note header and its complement fields into DadosNota, or returns null when no
    /// note has that order number. The validation rules, _ContinuarAposValidacoes and _GravarDados
    /// all call it with the same order and context, through the Memoize wrapper.
    /// </summary>
    private readonly Func<int, EnterpriseDBContext, DadosNota> _BuscarDadosDaNota =
        new Memoize<int, EnterpriseDBContext, DadosNota>((numeroOrdem, dbContext) =>
            dbContext.NotasFiscaisEntradas
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => new DadosNota
                {
                    NumeroOrdem = p.NumeroOrdem,
                    CodigoFilial = p.CodigoFilial,
                    TPO = p.TPO,
                    DataChegada = p.DataChegada,
                    ModeloNF = p.ModeloNF,
                    Atualizado = p.Atualizado,
                    DataCancelamento = p.DataCancelamento,
                    SituacaoNFe = p.ComplementoNotaFiscalEntrada.SituacaoNFe,
                    DeclaracaoImportacao = p.ComplementoNotaFiscalEntrada.DeclaracaoImportacao,
                    DataEmissao = p.DataEmissao,
                    FinalidadeNFe = p.ComplementoNotaFiscalEntrada.FinalidadeNFe,
                    TipoNotaFiscalCredito = p.ComplementoNotaFiscalEntrada.TipoNotaFiscalCredito
                }).FirstOrDefault()).Memoize();

    /// <summary>
    /// Returns the first commercial address of the branch. Its SiglaUF and OidCidade feed every
    /// rate lookup by location in this class.
    /// </summary>
    private readonly Func<string, EnterpriseDBContext, ObterEnderecosPessoaOutput> _BuscarEnderecoFilial =
        new Memoize<string, EnterpriseDBContext, ObterEnderecosPessoaOutput>((filial, dbContext) =>
        {
            ObterEnderecosPessoa useCase = new();
            ObterEnderecosPessoaInput useCaseInput = new()
            {
                CodigoFilial = filial,
                OidClassificacaoEndereco = new[] { global::Enterprise.Oids.Oid.Classificacao.Endereco.COMERCIAL }
            };
            ObterEnderecosPessoaOutput enderecoFilial =
                useCase.Executar(useCaseInput, dbContext).RBang().FirstOrDefault();
            return enderecoFilial;
        }).Memoize();

    /// <summary>
    /// Reads CHAVEDEACESSONFE from the COMPLEMENTONFSAIDA row of the given order; used to fill the
    /// referenced access key of a returned item.
    /// </summary>
    private readonly Func<int, EnterpriseDBContext, string> _BuscarChaveDeAcessoNotaDevolvida =
        (new Memoize<int, EnterpriseDBContext, string>(
            (numOrd, dbContext) => ExecutarSQL.ObterColuna<string>("CHAVEDEACESSONFE",
                "COMPLEMENTONFSAIDA", "NUMORD", numOrd, dbContext))).Memoize();

    /// <summary>
    /// Resolves the branch's company through FILIALCAD.OIDEMPRESA and reads the company-level
    /// parameter for it. Only a value equal to S, ignoring case, counts as true, and a null value
    /// counts as false.
    /// </summary>
    private readonly Func<string, EnterpriseDBContext, bool> _ObterParametroUtilizarUnidade3UnidadeComercialExportacao
        = (new Memoize<string, EnterpriseDBContext, bool>((codigoFilial, dbContext) =>
        {
            ObterParametroInput useCaseInput = new()
            {
                NomeInterno = Parametros.Faturamento.Empresa.UTILIZAR_UNIDADE_COMERCIAL_EXPORTACAO,
                OidItem = ExecutarSQL.ObterColuna<int>("OIDEMPRESA", "FILIALCAD", "FILIAL", codigoFilial, dbContext)
            };
            var output = new ObterParametros().Executar(useCaseInput, dbContext).RBang();
            return (output.Valor?.ToUpper() ?? "") == "S";
        }).Memoize());

    /// <summary>
    /// Returns Resultado true with SUCESSO when the work finished or nothing had to be done.
    /// Returns an ERRO result with code E000A, wrapping the validation message, when the input is
    /// rejected. An exception from validation or processing becomes a result through
    /// ObterResultadoOperacaoParaExcecao instead of propagating.
    /// </summary>
    public ResultadoOperacao<bool> Executar(GerarDadosTributosNotaFiscalEntradaInput input,
        EnterpriseDBContext dbContext, ISalvarDadosNotaTributos salvarDadosNotaTributos)
    {
        try
        {
            // A null input is replaced by a default one, so it reaches the validation rules
            // instead of failing on a null reference.
            input ??= new GerarDadosTributosNotaFiscalEntradaInput();
            ResultadoValidacao<GerarDadosTributosNotaFiscalEntradaInput> resultValidacoes =
                _ExecutarValidacoes(input, dbContext);
            // Only valid input reaches the processing path; the %mensagem placeholder of E000A is
            // filled with the message the pipeline produced.
            return resultValidacoes.DadosValidos ?
                _ContinuarAposValidacoes(input, dbContext, salvarDadosNotaTributos) :
                new ResultadoOperacao<bool>()
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro()
                            .Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultValidacoes.Mensagem } })
                    }
                };
        }
        catch (Exception e)
        {
            // Failures inside _GravarDados are caught there and come back as ERRO results, so this
            // catch sees the ones raised before saving.
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
        }
    }

    /// <summary>
    /// Runs the input rules through PipelineValidacoes and returns its outcome, whose DadosValidos
    /// and Mensagem drive Executar.
    /// </summary>
    private ResultadoValidacao<GerarDadosTributosNotaFiscalEntradaInput> _ExecutarValidacoes(
        GerarDadosTributosNotaFiscalEntradaInput input, EnterpriseDBContext dbContext)
    {
        // The note-found rule is placed before the rules that read the note's fields, because
        // those dereference the result of _BuscarDadosDaNota. A null Atualizado fails the
        // not-confirmed rule, since null == false is false; that rule is waived when emitting.
        // ModeloNF must be one of the five listed codes, and null fails. NumeroItem 0 means the
        // whole note and skips the item check. A positive item is rejected when ComEmissao is set.
        return new PipelineValidacoes<GerarDadosTributosNotaFiscalEntradaInput>(input)
            .Adicionar(r => r.NumeroDeOrdem > 0,
                "Informe o Número de Ordem da nota.")
            .Adicionar(r => r.NumeroItem >= 0,
                "Número do Item da nota é inválido.")
            .Adicionar(r => !r.ComEmissao || !(r.NumeroItem > 0),
                "Número do Item da nota não pode ser informado quando está gerando para emissão de NF-e.")
            .Adicionar(r => _BuscarDadosDaNota(r.NumeroDeOrdem, dbContext) != null,
                $"Número de Ordem [{input.NumeroDeOrdem}] não foi encontrado nas notas de entrada.")
            .Adicionar(r => r.ComEmissao || _BuscarDadosDaNota(r.NumeroDeOrdem, dbContext).Atualizado == false,
                "Nota Fiscal não pode estar confirmada.")
            .Adicionar(r => _BuscarDadosDaNota(r.NumeroDeOrdem, dbContext).ModeloNF is "55" or "57" or "62" or "66" or "67",
                "Nota Fiscal deve ser de um Modelo permitido para geração de tributos [55, 57, 62, 66, 67].")
            .Adicionar(r => !_BuscarDadosDaNota(r.NumeroDeOrdem, dbContext).DataCancelamento.HasValue,
                "Nota Fiscal não pode estar cancelada.")
            .Adicionar(r => r.NumeroItem == 0 || _VerificarItemNotaExiste(r.NumeroDeOrdem, r.NumeroItem, dbContext),
                $"Item [{input.NumeroItem}] não foi encontrado para essa nota.")
            .Executar();
    }

    /// <summary>
    /// Decides whether the order needs tax records at all, then builds one DadosItemTributos per
    /// item and hands the ones to store to _GravarDados. Early exits return SUCESSO without writing
    /// anything: an import note being emitted, a TpO whose integration value is S, and a regime-1
    /// branch whose additional data is S while SIMPLES_NACIONAL_RECOLHER_CBSIBSIS is not S.
    /// </summary>
    private ResultadoOperacao<bool> _ContinuarAposValidacoes(GerarDadosTributosNotaFiscalEntradaInput input,
        EnterpriseDBContext dbContext, ISalvarDadosNotaTributos salvarDadosNotaTributos)
    {
        // Collects only the records that must be written; it stays empty when every item already
        // matches what is stored.
        List<DadosItemTributos> dadosItemTributosList = new();
        DadosNota dadosNota = _BuscarDadosDaNota(input.NumeroDeOrdem, dbContext);
        // A note counts as an import when its complement carries a non-blank DeclaracaoImportacao.
        // This changes both the item value formulas and where the regime is read from.
        bool nfImportacao = !string.IsNullOrWhiteSpace(dadosNota.DeclaracaoImportacao);

        // Import notes are left untouched when emitting.
        if (nfImportacao && input.ComEmissao)
            return new ResultadoOperacao<bool>() { Resultado = true, Erro = null, Status = StatusOperacao.SUCESSO };
        // The integration value is read for the note's TpO. A value of S, in any case, ends the
        // run successfully without writes; a null Valor does not.
        var tpOIntegracao = new ObterValorIntegracaoTpO().Executar(
            new ObterValorIntegracaoTpOInput
            {
                TPO = dadosNota.TPO,
                OidTpoIntegracao = 41456
            }, dbContext, true).RBang();
        if (tpOIntegracao.Valor?.ToUpper() == "S")
        {
            return new ResultadoOperacao<bool>() { Resultado = true, Erro = null, Status = StatusOperacao.SUCESSO };
        }
        
        if (input.ComEmissao || nfImportacao)
        {
            // The regime check runs only when emitting or for import notes. When emitting, the
            // regime is the CRT stored for the NF-e in DADOSNOTANFE; otherwise it is the branch
            // parameter, which falls back to 3 when blank.
            var codRegimeTrib = input.ComEmissao
                ? ExecutarSQL.ObterColuna<string>("CRT", "DADOSNOTANFE", "NUMORD", input.NumeroDeOrdem, dbContext)
                : _ObterCodRegimeTributario(dadosNota.CodigoFilial, dbContext);
            if (codRegimeTrib == "1")//Simples Nacional
            {
                // For regime 1 the run stops with success only when additional data 32079 of the
                // branch is S and the SIMPLES_NACIONAL_RECOLHER_CBSIBSIS parameter is not S. A
                // null parameter value also counts as not S.
                if (new ObterValorDadoAdicional().Executar(
                        new ObterValorDadoAdicionalInput { RDefinicao = 32079, CodigoFilial = dadosNota.CodigoFilial },
                        dbContext,
                        true).RBang().ValorTexto?.ToUpper() == "S")
                {
                    if (new ObterParametros()
                            .Executar(new ObterParametroInput()
                            {
                                NomeInterno = "SIMPLES_NACIONAL_RECOLHER_CBSIBSIS",
                                CodigoFilial = dadosNota.CodigoFilial
                            }, dbContext, true)
                            .RBang().Valor?.ToUpper() != "S")
                    {
                        return new ResultadoOperacao<bool>()
                            { Resultado = true, Erro = null, Status = StatusOperacao.SUCESSO };
                    }
                }
            }
        }

        // emissaoNFe is set only when emitting and the note already has a non-blank SituacaoNFe
        // other than 1. It selects the lookup by stored classification further down.
        bool emissaoNFe = input.ComEmissao &&
                          (!string.IsNullOrWhiteSpace(dadosNota.SituacaoNFe) && dadosNota.SituacaoNFe != "1");
        // Loads the items from the NF-e data when emitting, or from the note tables otherwise,
        // each with the Id of its stored tax record or 0.
        List<ItemNFEntrada> itensNota = _BuscarItensNota(input, dbContext);

        //Ordens de devolução que entrarão no tratamento de tributos como notas que devolveram algo.
        var numOrdDev = itensNota.Where(x => x.NumOrdDev > 7).Select(x => x.NumOrdDev).Distinct()
            .ToArray();
        // Returned orders are the distinct NumOrdDev values above 7. If none of them has a
        // DadosNotasTributos row, the run goes straight to _GravarDados with
        // devolucaoSemTributacao set. That deletes this order's stored tax rows and writes
        // nothing.
        if (numOrdDev.Length > 0)
        {
            var existeDevolucao = dbContext.DadosNotasTributos.Any(x =>
                numOrdDev.Contains(x.NumeroDeOrdem));

            if (!existeDevolucao)
            {
                return _GravarDados(dadosItemTributosList, input.NumeroDeOrdem, dbContext, salvarDadosNotaTributos, true);
            }
        }

        // Stored records of all returned orders, read once for the loop; null when no item returns
        // anything. Every read of it below sits behind a NumOrdDev > 7 check, which no item passes
        // in that case.
        List<DadosItemTributos> dadosTributacaoNotaDevolvida = _BuscarTributacaoItensNotaDevolvida(numOrdDev, dbContext);
        //Se true, nota ni atualizada, pega infos de tributos gravado na ni. Se false, nota ni, pega de sql importa xml,
        //e atualiza dados ou só detecta diferença que a legislação mudou e atualiza para essa nova legislação
        List<DadosItemTributos> dadosItemTributosJaGravados = _ObterDadosItemTributosJaGravados(
            input.NumeroDeOrdem,
            dbContext);
        // The stored item records are matched to items by Id below. The note-level row supplies
        // the TipoEnteGovernamental saved last time, which is compared with the value derived now
        // to tell whether stored data is current.
        var dadoItemTributosNota = dbContext.DadosNotasTributos.FirstOrDefault(x => x.NumeroDeOrdem == input.NumeroDeOrdem);
        // Taken from the returned orders' note-level rows; 0 when no item returns anything or none
        // of those rows has a non-zero type.
        var tipoEnteGovernamentalDevolucao = _ObterTipoEnteGovernamentalDevolucao(numOrdDev, dbContext);
        
        foreach (ItemNFEntrada item in itensNota)
        {
            // An item with a stored record reuses it, matched on Id; SingleOrDefault throws if two
            // records share that Id.
            DadosItemTributos itemTributos =
                item.IdDadosItemTributos > 0
                    ? dadosItemTributosJaGravados
                        .Where(x => x.Id == item.IdDadosItemTributos).SingleOrDefault()
                    : null;
            // The clone keeps the stored values, so the changes made in this pass can be compared
            // against them.
            DadosItemTributos itemClone =
                itemTributos != null ? itemTributos.ClonePublic() : null;
            if (itemTributos == null)
            {
                // Items without a stored record start from a new record for this order, with
                // NumeroItem parsed from the zero-padded item text.
                itemTributos = new DadosItemTributos()
                {
                    NumeroDeOrdem = input.NumeroDeOrdem,
                    NumeroItem = item.Item.ToInt32()
                };
                // The remaining properties of the new record are set to their defaults.
                itemTributos.SetPropertiesDefaultValues();
            }

            // Left empty when rates are not recomputed, so IndicadorDeGTribRegular reads false and
            // the regular-taxation step further down is skipped for that item.
            ObterTributacaoCBSIBSPorOperacaoOutput aliquotas = new();
            //Quando for ordem de devolução, mas aquela com no máximo até 7 é a ordem de compra e esse valor, está
            //sendo utilizado para saber se o registro é uma devolução, não pode ir direto na base de compra e buscar a
            //tributação, para o caso de fazer novamente a emissão da nota, pois nesse caso irá buscar a tributação na
            //ordem de devolução.
            if (string.IsNullOrWhiteSpace(itemTributos.CodigoClassificacaoTributariaCBSIBS) || input.ComEmissao ||
                (emissaoNFe || (item.NumOrdDev > 7))) //Nota ni atualizada, não grima dados, apenas detcta diferença de legislação e atualiza registro.
            {
                // With emissaoNFe and a stored classification, rates are looked up by that
                // classification. In every other case they come from the returned order's record
                // or from the operation lookup.
                aliquotas = emissaoNFe && !string.IsNullOrWhiteSpace(itemTributos.CodigoClassificacaoTributariaCBSIBS) ?
                    _ObterTributacaoCBSIBSClassificacaoTributaria(dadosNota, itemTributos.CodigoClassificacaoTributariaCBSIBS, dbContext) :
                    _ObterTributacaoCBSIBSItem(dadosNota, item, dadosTributacaoNotaDevolvida, tipoEnteGovernamentalDevolucao,
                        dbContext);
                // The classification and CST are overwritten before the percentages are set,
                // because _AtualizarPercentuaisDeTributacao branches on CSTCBSIBS.
                itemTributos.CodigoClassificacaoTributariaCBSIBS = aliquotas.CodigoClassificacaoTributaria;
                itemTributos.CSTCBSIBS = aliquotas.CST;

                _AtualizarPercentuaisDeTributacao(itemTributos, aliquotas);
            }

            // Value and base are recomputed for every item, even when the rates were kept, so a
            // price change on the note is always picked up.
            _AtualizarValorItemEBaseCalculoCBSIBS(itemTributos, item, nfImportacao);

            // A reference is kept only for a returned item on a note whose finality is
            // NFeDevolucaoRetorno, or on a NotaCredito of type 06. All other items get an empty
            // key and item 0, which clears any reference stored earlier.
            if (item.NumOrdDev > 7
                && (dadosNota.FinalidadeNFe == FinalidadeNFe.NFeDevolucaoRetorno ||
                    (dadosNota.FinalidadeNFe == FinalidadeNFe.NotaCredito && dadosNota.TipoNotaFiscalCredito == "06")))
            {
                itemTributos.ChaveAcessoNFeReferenciado = _BuscarChaveDeAcessoNotaDevolvida(item.NumOrdDev, dbContext);
                itemTributos.NumeroItemReferenciado = item.ItemDev.ToInt32();
            }
            else
            {
                itemTributos.ChaveAcessoNFeReferenciado = string.Empty;
                itemTributos.NumeroItemReferenciado = 0;
            }

            // Stored data counts as current only when all of these hold: not emitting, the item
            // already had a record, every listed field equals the clone, and the saved note-level
            // ente type (0 when absent) equals the one derived now. When it is current, the
            // calculator and the regular and fuel steps are skipped.
            bool dadosEstaoCorretos = false;
            if (!input.ComEmissao &&
                item.IdDadosItemTributos != 0 //NF já tem registros salvos
                && itemClone.ValorItem == itemTributos.ValorItem
                && itemClone.ValorBaseCalculoCBSIBS == itemTributos.ValorBaseCalculoCBSIBS
                && itemClone.CodigoClassificacaoTributariaCBSIBS == itemTributos.CodigoClassificacaoTributariaCBSIBS
                && itemClone.CSTCBSIBS == itemTributos.CSTCBSIBS
                && itemClone.PercentualCBS == itemTributos.PercentualCBS
                && itemClone.PercentualIBSEstado == itemTributos.PercentualIBSEstado
                && itemClone.PercentualIBSMunicipio == itemTributos.PercentualIBSMunicipio
                && itemClone.PercentualReducaoAliquotaCBS == itemTributos.PercentualReducaoAliquotaCBS
                && itemClone.PercentualReducaoAliquotaEstado == itemTributos.PercentualReducaoAliquotaEstado
                && itemClone.PercentualReducaoAliquotaMunicipio == itemTributos.PercentualReducaoAliquotaMunicipio
                && itemClone.PercentualDiferimentoCBS == itemTributos.PercentualDiferimentoCBS
                && itemClone.PercentualDiferimentoEstado == itemTributos.PercentualDiferimentoEstado
                && itemClone.PercentualDiferimentoMunicipio == itemTributos.PercentualDiferimentoMunicipio
                && itemClone.NumeroItemReferenciado == itemTributos.NumeroItemReferenciado
                && itemClone.ChaveAcessoNFeReferenciado == itemTributos.ChaveAcessoNFeReferenciado
                && (dadoItemTributosNota?.TipoEnteGovernamental ?? 0) == tipoEnteGovernamentalDevolucao)
            {
                dadosEstaoCorretos = true;//Dados já gravados estão corretos.
            }

            if (!dadosEstaoCorretos)
            {
                // The calculator works from the percentages and base set above. The public-body
                // values then use the returned orders' ente type, which is 0 for notes without
                // returns.
                CalculadoraCBSIBS.CalcularCBSIBSDadosItemTributo(itemTributos);
                CalculadoraCBSIBS.GerarValoresOrgaoPublicoDadosItemTributo(tipoEnteGovernamentalDevolucao, itemTributos);

                //Dados tributação regular
                DadosItemTributos dadosItemDevolvido =
                    item.NumOrdDev > 7
                        ? dadosTributacaoNotaDevolvida
                            .Where(x => x.NumeroDeOrdem == item.NumOrdDev &&
                                x.NumeroItem == item.ItemDev.ToInt32()).SingleOrDefault()
                        : null;
                // dadosItemDevolvido is the returned order's record for the same item, or null for
                // items that return nothing. The regular step runs before the fuel step because it
                // reads ValorBaseCalculoCBSIBS, which the fuel step sets to 0 when the returned
                // record was taxed by quantity.
                _AtualizarDadosTributacaoRegularDevolucao(itemTributos, dadosItemDevolvido);
                _AtualizarValoresDerivadosCombustiveisDevolucao(itemTributos, dadosItemDevolvido, dadosNota.CodigoFilial, item, dbContext);

                // The item's own product regular taxation applies only when the item returns
                // nothing and its freshly looked-up classification has the regular indicator. For
                // returned items the regular data was copied above.
                if (item.NumOrdDev <= 7 && aliquotas.IndicadorDeGTribRegular)
                {
                    // The product code comes from the note item entity; an item not found yields
                    // an empty code.
                    ItemNotaFiscalEntrada itemNotaFiscal = dbContext.ItensNotasFiscaisEntradas
                        .Where(x => x.NumeroOrdem == input.NumeroDeOrdem)
                        .Where(x => x.Item == item.Item)
                        .FirstOrDefault();
                    ObterEnderecosPessoaOutput enderecoFilial = _BuscarEnderecoFilial(dadosNota.CodigoFilial, dbContext);
                    _AtualizarDadosTributacaoRegular(itemTributos, aliquotas.IndicadorDeGTribRegular, itemNotaFiscal?.CodigoProduto ?? string.Empty, enderecoFilial.SiglaUF,
                        enderecoFilial.OidCidade, dadosNota.DataEmissao, dbContext);
                }
            }

            // A record is queued when its values were recalculated or when they differ from the
            // stored copy.
            if (!dadosEstaoCorretos || !itemTributos.PropertiesAreEqual(itemClone))
            {
                dadosItemTributosList.Add(itemTributos);
            }
        }

        // The ente type is passed on so the note-level totals record it together with the item
        // rows.
        return _GravarDados(dadosItemTributosList, input.NumeroDeOrdem, dbContext, salvarDadosNotaTributos, false, tipoEnteGovernamentalDevolucao);
    }

    /// <summary>
    /// Sets percentages from the looked-up rates by CST. CST 400, 410 and 550 get zero rates. For
    /// CST 515 the looked-up reduction is stored as reduction and its complement to 100 as
    /// deferral, e.g. a reduction of 60 gives a deferral of 40. For CST 510 the looked-up reduction
    /// is stored as deferral, with zero reduction. Any other CST keeps the reduction and clears the
    /// deferral. The municipal figure repeats the IBS value used for the state.
    /// </summary>
    private static void _AtualizarPercentuaisDeTributacao(DadosItemTributos dadosItemTributos,
        ObterTributacaoCBSIBSPorOperacaoOutput aliquotas)
    {
        const int TOTAL = 100;
        if (dadosItemTributos.CSTCBSIBS.IsIn("400", "410", "550"))
        {
            dadosItemTributos.PercentualCBS = 0.ToDecimal();
            dadosItemTributos.PercentualIBSEstado = 0.ToDecimal();
            dadosItemTributos.PercentualIBSMunicipio = 0.ToDecimal();
        }
        else
        {
            dadosItemTributos.PercentualCBS = aliquotas.AliquotaCBS;
            dadosItemTributos.PercentualIBSEstado = aliquotas.AliquotaIBSEstadual;
            dadosItemTributos.PercentualIBSMunicipio = aliquotas.AliquotaIBSMunicipal;
        }

        if (dadosItemTributos.CSTCBSIBS == "510" || dadosItemTributos.CSTCBSIBS == "515")
        {
            if (dadosItemTributos.CSTCBSIBS == "515")
            {
                dadosItemTributos.PercentualReducaoAliquotaCBS = aliquotas.PercentualReducaoCBS;
                dadosItemTributos.PercentualReducaoAliquotaEstado = aliquotas.PercentualReducaoIBS;
                dadosItemTributos.PercentualReducaoAliquotaMunicipio = aliquotas.PercentualReducaoIBS;

                dadosItemTributos.PercentualDiferimentoCBS =
                    TOTAL - dadosItemTributos.PercentualReducaoAliquotaCBS;
                dadosItemTributos.PercentualDiferimentoEstado =
                    TOTAL - dadosItemTributos.PercentualReducaoAliquotaEstado;
                dadosItemTributos.PercentualDiferimentoMunicipio =
                    TOTAL - dadosItemTributos.PercentualReducaoAliquotaMunicipio;
            }
            else
            {
                dadosItemTributos.PercentualDiferimentoCBS = aliquotas.PercentualReducaoCBS;
                dadosItemTributos.PercentualDiferimentoEstado = aliquotas.PercentualReducaoIBS;
                dadosItemTributos.PercentualDiferimentoMunicipio = aliquotas.PercentualReducaoIBS;

                dadosItemTributos.PercentualReducaoAliquotaCBS = 0.ToDecimal();
                dadosItemTributos.PercentualReducaoAliquotaEstado = 0.ToDecimal();
                dadosItemTributos.PercentualReducaoAliquotaMunicipio = 0.ToDecimal();
            }
        }
        else
        {
            dadosItemTributos.PercentualReducaoAliquotaCBS = aliquotas.PercentualReducaoCBS;
            dadosItemTributos.PercentualReducaoAliquotaEstado = aliquotas.PercentualReducaoIBS;
            dadosItemTributos.PercentualReducaoAliquotaMunicipio = aliquotas.PercentualReducaoIBS;

            dadosItemTributos.PercentualDiferimentoCBS = 0.ToDecimal();
            dadosItemTributos.PercentualDiferimentoEstado = 0.ToDecimal();
            dadosItemTributos.PercentualDiferimentoMunicipio = 0.ToDecimal();
        }
    }

    /// <summary>
    /// Sets the item value and the CBS/IBS base. A base is computed only for CST 000, 200, 510, 515
    /// and 550; any other CST gets 0.
    /// </summary>
    private static void _AtualizarValorItemEBaseCalculoCBSIBS(DadosItemTributos itemTributos, ItemNFEntrada item,
        bool nfImportacao)
    {
        // A row without a product code, such as the row 00000 built from note totals, uses the
        // price total as its value. Its base is that total minus PIS, COFINS and ICMS.
        if (string.IsNullOrWhiteSpace(item.CodPro))
        {
            itemTributos.ValorItem = item.PrecoTotal;
            itemTributos.ValorBaseCalculoCBSIBS =
                (itemTributos.CSTCBSIBS.IsIn("000", "200", "510", "515", "550")
                    ? item.PrecoTotal - item.Valor_PIS - item.Valor_COFINS - item.ValorICMS
                    : 0.ToDecimal());
            return;
        }

        // Import notes also add import duty, IOF, customs expenses, ICMS, PIS, COFINS, IPI on
        // freight and AFRMM to the item value.
        if (nfImportacao)
        {
            itemTributos.ValorItem = item.PrecoTotal + item.ValorIPI + item.ValSubstri + item.ValorFrete +
                                     item.ValorSeguro + item.ValorDespIncl + item.VFCPST + item.ValorImportacao +
                                     item.ValorIOF + item.ValorDespAduaneiras +
                                     item.ValorICMS + item.Valor_PIS + item.Valor_COFINS + item.ValorIPIFrete +
                                     item.VAFRMM - item.ValorDesconto;
        }
        else
        {
            // Example for a domestic item: price 100, IPI 5, freight 10, discount 5 and nothing
            // else give a value of 110.
            itemTributos.ValorItem = item.PrecoTotal + item.ValorIPI + item.ValSubstri + item.ValorFrete +
                                     item.ValorSeguro + item.ValorDespIncl + item.VFCPST - item.ValorDesconto;
        }

        // Continuing the example with PIS 1.65, COFINS 7.60, ICMS 18 and no FCP, the base is 100 +
        // 10 - 5 - 1.65 - 7.60 - 18 = 77.75. IPI and ST are not part of the base.
        if (itemTributos.CSTCBSIBS.IsIn("000", "200", "510", "515", "550"))
        {
            if (nfImportacao)
            {
                // The import base also adds import duty, IOF, customs expenses and AFRMM. Unlike
                // the import value, it subtracts ICMS, PIS and COFINS instead of adding them.
                itemTributos.ValorBaseCalculoCBSIBS = item.PrecoTotal + item.ValorFrete + item.ValorSeguro +
                                                      item.ValorDespIncl +
                                                      item.ValorImportacao + item.ValorIOF + item.ValorDespAduaneiras +
                                                      item.VAFRMM -
                                                      item.ValorDesconto - item.Valor_PIS -
                                                      item.Valor_COFINS - item.ValorICMS - item.VFCP;
            }
            else
            {
                itemTributos.ValorBaseCalculoCBSIBS = item.PrecoTotal + item.ValorFrete + item.ValorSeguro +
                                                      item.ValorDespIncl -
                                                      item.ValorDesconto - item.Valor_PIS -
                                                      item.Valor_COFINS - item.ValorICMS - item.VFCP;
            }
        }
        else
        {
            itemTributos.ValorBaseCalculoCBSIBS = 0;
        }
    }

    /// <summary>
    /// Gives the rates for one item. A returned item with a non-blank ItemDev and a matching
    /// returned record copies its classification, CST, reductions and rates, with indicators from
    /// ClassificacoesTributarias. Otherwise the rates come from the operation lookup by TpO,
    /// product, the branch's UF and city, and the arrival date.
    /// </summary>
    private ObterTributacaoCBSIBSPorOperacaoOutput _ObterTributacaoCBSIBSItem(DadosNota dadosNota,
        ItemNFEntrada item, List<DadosItemTributos> dadosTributacaoNotaDevolvida,
        byte tipoEnteGovernamentalDevolucao, EnterpriseDBContext dbContext)
    {
        //Quando o item tem devolução, pega a tributaração que a nota devolvida tem, pois a que ela tem é a correta.
        ObterTributacaoCBSIBSPorOperacaoOutput tributacao = null;
        if (item.NumOrdDev > 7
        && !string.IsNullOrWhiteSpace(item.ItemDev))
        {
            DadosItemTributos aliquotaNotaDevolvida = dadosTributacaoNotaDevolvida
                .Where(x => x.NumeroDeOrdem == item.NumOrdDev &&
                            x.NumeroItem == item.ItemDev.ToInt32()).SingleOrDefault();
            if (aliquotaNotaDevolvida != null)
            {
                // For CST 510 or 515 the reduction fields carry the returned record's deferral
                // percentages; for any other CST they carry its reduction percentages. Only the
                // state IBS values are taken, and _AtualizarPercentuaisDeTributacao repeats them
                // for the municipality.
                tributacao = new()
                {
                    CodigoClassificacaoTributaria = aliquotaNotaDevolvida.CodigoClassificacaoTributariaCBSIBS,
                    CST = aliquotaNotaDevolvida.CSTCBSIBS,
                    PercentualReducaoCBS = aliquotaNotaDevolvida.CSTCBSIBS.IsIn("510", "515")
                    ? aliquotaNotaDevolvida.PercentualDiferimentoCBS.GetValueOrDefault()
                    : aliquotaNotaDevolvida.PercentualReducaoAliquotaCBS.GetValueOrDefault(),
                    PercentualReducaoIBS = aliquotaNotaDevolvida.CSTCBSIBS.IsIn("510", "515")
                    ? aliquotaNotaDevolvida.PercentualDiferimentoEstado.GetValueOrDefault()
                    : aliquotaNotaDevolvida.PercentualReducaoAliquotaEstado.GetValueOrDefault(),
                };

                // When the returned orders carry a public-body ente type, the rates come from the
                // returned record's governmental rate fields instead of its ordinary percentages.
                if (tipoEnteGovernamentalDevolucao > 0)
                {
                    tributacao.AliquotaCBS = aliquotaNotaDevolvida.AliquotaGovernamentalCBS.GetValueOrDefault();
                    tributacao.AliquotaIBSEstadual = aliquotaNotaDevolvida.AliquotaGovernamentalEstado.GetValueOrDefault();
                    tributacao.AliquotaIBSMunicipal = aliquotaNotaDevolvida.AliquotaGovernamentalMunicipio.GetValueOrDefault();
                }
                else
                {
                    tributacao.AliquotaCBS = aliquotaNotaDevolvida.PercentualCBS.GetValueOrDefault();
                    tributacao.AliquotaIBSEstadual = aliquotaNotaDevolvida.PercentualIBSEstado.GetValueOrDefault();
                    tributacao.AliquotaIBSMunicipal = aliquotaNotaDevolvida.PercentualIBSMunicipio.GetValueOrDefault();
                }

                // A classification code missing from the table leaves every indicator false.
                var parametroClassificacaoTributaria = dbContext.ClassificacoesTributarias.Where(x => x.Codigo == tributacao.CodigoClassificacaoTributaria).FirstOrDefault();
                tributacao.IndicadorDeCredPres = parametroClassificacaoTributaria?.IndicadorDeCredPres ?? false;
                tributacao.IndicadorDeGTribRegular = parametroClassificacaoTributaria?.IndicadorDeGTribRegular ?? false;
                tributacao.IndicadorDeMono = parametroClassificacaoTributaria?.IndicadorDeMono ?? false;
                tributacao.IndicadorDeMonoDif = parametroClassificacaoTributaria?.IndicadorDeMonoDif ?? false;
                tributacao.IndicadorDeMonoRet = parametroClassificacaoTributaria?.IndicadorDeMonoRet ?? false;
                tributacao.IndicadorDeMonoReten = parametroClassificacaoTributaria?.IndicadorDeMonoReten ?? false;
                tributacao.IndicadorDeRedutorBC = parametroClassificacaoTributaria?.IndicadorDeRedutorBC ?? false;
            }
        }

        // Reached when the item returns nothing, ItemDev is blank, or no matching returned record
        // exists.
        if (tributacao == null)
        {
            ObterEnderecosPessoaOutput enderecoFilial = _BuscarEnderecoFilial(dadosNota.CodigoFilial, dbContext);
            tributacao = new ObterTributacaoCBSIBSPorOperacao().Executar(
                    new ObterTributacaoCBSIBSPorOperacaoInput()
                    {
                        TpO = dadosNota.TPO,
                        CodigoProduto = item.CodPro,
                        SiglaUF = enderecoFilial.SiglaUF,
                        OidCidade = enderecoFilial.OidCidade,
                        DataOperacao = dadosNota.DataChegada
                    }, dbContext)
                .RBang();
        }

        return tributacao;
    }

    /// <summary>
    /// Looks up rates by a stored classification code, using the branch's commercial address and
    /// the note's arrival date. Used when emitting for an item that already has a classification.
    /// </summary>
    private ObterTributacaoCBSIBSPorOperacaoOutput _ObterTributacaoCBSIBSClassificacaoTributaria(DadosNota dadosNota, string codigoClassificacaoTributaria, EnterpriseDBContext dbContext)
    {
        ObterTributacaoCBSIBSPorOperacaoOutput tributacao = null;
        if (tributacao == null)
        {
            ObterEnderecosPessoaOutput enderecoFilial = _BuscarEnderecoFilial(dadosNota.CodigoFilial, dbContext);
            tributacao = new ObterTributacaoCBSIBSPorOperacao().Executar(
                    new ObterTributacaoCBSIBSPorOperacaoInput()
                    {
                        CodigoClassificacaoTributaria = codigoClassificacaoTributaria,
                        SiglaUF = enderecoFilial.SiglaUF,
                        OidCidade = enderecoFilial.OidCidade,
                        DataOperacao = dadosNota.DataChegada
                    }, dbContext)
                .RBang();
        }

        return tributacao;
    }

    /// <summary>
    /// Writes the queued records and the note totals in one transaction. With nothing queued and no
    /// devolution flag, it returns success without opening a transaction. Any exception, or an ERRO
    /// from salvarDadosNotaTributos, rolls everything back.
    /// </summary>
    private ResultadoOperacao<bool> _GravarDados(List<DadosItemTributos> itensSalvar, int numeroOrdem,
        EnterpriseDBContext dbContext, ISalvarDadosNotaTributos salvarDadosNotaTributos, 
        bool devolucaoSemTributacao = false, byte tipoEnteGovernamentalDevolucao = 0)
    {
        if (itensSalvar.Count == 0 && !devolucaoSemTributacao)
        {
            // No item changed, so neither the rows nor the note totals need rewriting.
            return new ResultadoOperacao<bool>() { Resultado = true, Erro = null, Status = StatusOperacao.SUCESSO };
        }

        ResultadoOperacao<bool> resultado = new();
        // The note is read again for its model and credit-note type, which are used below.
        DadosNota dadosNota = _BuscarDadosDaNota(numeroOrdem, dbContext);
        TransactionContext transactionContext = new();
        transactionContext.BeginTransaction(dbContext);
        // Starts as commit and is cleared by any failure; the finally block uses it to choose
        // commit or rollback and to set the returned status.
        bool commitSQL = true;
        try
        {
            // The devolution flag deletes every item and note tax row of the order and skips the
            // rest, leaving the order with no tax data. ExecuteSqlRaw turns the {0} placeholders
            // into database parameters.
            if (devolucaoSemTributacao)
            {
                dbContext.Database.ExecuteSqlRaw(
                    "DELETE FROM DADOSITEMTRIBUTOS WHERE NumOrd = {0}", numeroOrdem);
                dbContext.Database.ExecuteSqlRaw(
                    "DELETE FROM DADOSNOTATRIBUTOS WHERE NumOrd = {0}", numeroOrdem);
            }
            else if (itensSalvar.Count > 0)
            {
                foreach (DadosItemTributos item in itensSalvar)
                {
                    // Records with an Id were loaded through the context earlier and are updated;
                    // new ones are added.
                    if (item.Id > 0)
                    {
                        dbContext.Update(item);
                    }
                    else
                    {
                        dbContext.Add(item);
                    }
                }

                // Saving before the raw deletes and the totals query lets those statements, which
                // run in the same transaction, see the rows just written.
                dbContext.SaveChanges();
                
                //Remove iten tributos que possam ter sido excluídos na nota de entrada
                dbContext.Database.ExecuteSqlRaw(
                    @"DELETE FROM DADOSITEMTRIBUTOS
                    WHERE NumOrd = {0}
                    AND NITEM > 0 AND NOT EXISTS(SELECT 1 FROM ITNFENTCAD I WHERE I.NUMORD = DADOSITEMTRIBUTOS.NUMORD 
                                                AND CAST(I.ITEM AS INT) = DADOSITEMTRIBUTOS.NITEM)", numeroOrdem);

                //Remove item de frete, que pode ter sido incluído, no caso de uma nota de descarte, conforme lançado no SQL para carga de tributos
                //Mas a nota foi atualizada, alterou o modelo da nota e agora não é mais uma nota de descarte e portanto esse registro deve ser removido
                if (dadosNota.ModeloNF is "57" or "62" or "66" or "67")
                {
                    // For models 57, 62, 66 and 67, the NITEM 0 row is dropped only when
                    // ITNFENTCAD now holds items for the order. A note still relying on the
                    // note-level row keeps it.
                    dbContext.Database.ExecuteSqlRaw(
                       @"DELETE FROM DADOSITEMTRIBUTOS
                    WHERE NumOrd = {0}
                    AND NITEM = 0 AND EXISTS(SELECT 1 FROM ITNFENTCAD I WHERE I.NUMORD = DADOSITEMTRIBUTOS.NUMORD)", numeroOrdem);
                }

                // Totals are summed in SQL over every stored item row of the order, not just the
                // queued ones, with nulls counted as 0. GROUP BY on one order yields at most one
                // row; Single throws if none is left, and the catch then rolls back.
                SalvarDadosNotaTributosInput salvarDadosNotaTributosInput = ExecutarSQL.ReadAsObject<SalvarDadosNotaTributosInput>(
                        $@"SELECT NumOrd NumeroDeOrdem, SUM(ISNULL(vIS,0)) TotalImpostoSeletivo, SUM(ISNULL(vBCCBSIBS,0)) TotalBaseCalculoIBSCBS, SUM(ISNULL(vDifUF,0)) TotalDiferimentoEstado, 
                    SUM(ISNULL(vIBSUF,0)) TotalIBSEstado, SUM(ISNULL(vDifMun,0)) TotalDiferimentoMunicipio, SUM(ISNULL(vIBSMun,0)) TotalIBSMunicipio, 
                    (SUM(ISNULL(vIBS,0))) TotalIBS, SUM(ISNULL(vDifCBS,0)) TotalDiferimentoCBS, SUM(ISNULL(vCBS,0)) TotalCBS, 
                    SUM(ISNULL(vTribRegIBSUF,0)), SUM(ISNULL(vTribRegIBSMun,0)), SUM(ISNULL(vTribRegCBS,0)), SUM(ISNULL(vIBSMono,0)) TotalIBSMonofasico, 
                    SUM(ISNULL(vCBSMono,0)) TotalCBSMonofasica, SUM(ISNULL(vIBSMonoDif,0)), SUM(ISNULL(vItem,0)) TotalNotaFiscal
                    FROM DADOSITEMTRIBUTOS
                    WHERE NumOrd = {numeroOrdem}
                    GROUP BY NumOrd", dbContext, usarConexaoTransacao: true).Single();

                salvarDadosNotaTributosInput.TipoNota = TipoNota.ENTRADA;
                salvarDadosNotaTributosInput.TipoEnteGovernamental = tipoEnteGovernamentalDevolucao;
                // TipoOperacaoGovernamental is 1 whenever an ente type is present and 0 otherwise,
                // e.g. ente type 2 gives 1.
                salvarDadosNotaTributosInput.TipoOperacaoGovernamental = (tipoEnteGovernamentalDevolucao > 0 ? 1 : 0).ToByte();
                salvarDadosNotaTributosInput.TipoNotaFiscalCredito = dadosNota.TipoNotaFiscalCredito;
                // An ERRO from this save rolls back the item rows written above, and its error is
                // returned.
                var resultSalvar = salvarDadosNotaTributos.Executar(salvarDadosNotaTributosInput, dbContext, transactionContext);
                if (resultSalvar.Status == StatusOperacao.ERRO)
                {
                    commitSQL = false;
                    resultado.Erro = resultSalvar.Erro;
                }
            }

        }
        catch (Exception e)
        {
            // Only the exception message is kept; no error code is set.
            commitSQL = false;
            resultado.Erro = new ErroSistema() { Mensagem = e.Message };
        }
        finally
        {
            if (commitSQL)
            {
                transactionContext.Commit();
            }
            else
            {
                transactionContext.Rollback();
            }
            // Resultado mirrors the commit, so a rolled-back save returns false even though the
            // item rows were written first.
            resultado.Resultado = commitSQL;
            resultado.Status = commitSQL ? StatusOperacao.SUCESSO : StatusOperacao.ERRO;
        }

        return resultado;
    }


    /// <summary>
    /// Reads the items as ItemNFEntrada rows, each with the Id of its stored tax record or 0. When
    /// emitting, values come from DADOSITEMNFE joined to the note items. Only items with such a row
    /// are returned, and the single-item filter is not applied. Import-only fields are not selected
    /// and keep their default of 0.
    /// </summary>
    private static List<ItemNFEntrada> _BuscarItensNota(GerarDadosTributosNotaFiscalEntradaInput input,
        EnterpriseDBContext dbContext)
    {
        List<ItemNFEntrada> itensNota;
        List<ParametroSQL> parametros = new()
        {
            new ParametroSQL() { Nome = "@NUMORD", Valor = input.NumeroDeOrdem }
        };
        if (input.ComEmissao)
        {
            string sqlItens = @"SELECT I.Item, I.CodPro, I.Quant, I.Unidade, DI.vProd PrecoTotal, DI.vFrete ValorFrete, 
                    DI.vSeg ValorSeguro, DI.vICMSST ValSubstri, DI.vOutro ValorDespIncl, DI.vDesc ValorDesconto, 
                    DI.vPIS Valor_PIS, DI.vCOFINS Valor_COFINS, DI.vICMS ValorICMS, DI.vIPI ValorIPI, DI.vFCP VFCP, 
                    DI.vFCPST VFCPST, I.NumOrdDev, I.ItemDev, 
                    ISNULL(DIT.ID,0) IdDadosItemTributos
                    FROM ITNFENTCAD I
                     JOIN DADOSITEMNFE DI ON DI.NUMORD = I.NUMORD AND DI.NITEM = CAST(I.ITEM AS INT)
                     LEFT JOIN DADOSITEMTRIBUTOS DIT ON DIT.NUMORD = DI.NUMORD AND DIT.NITEM = DI.NITEM
                    WHERE I.NUMORD = @NumOrd 
                    ORDER BY I.ITEM";

            itensNota = ExecutarSQL.ReadAsObject<ItemNFEntrada>(sqlItens, dbContext, parametros);
        }
        else
        {
            // Outside emission, values come from ITNFENTCAD and its complement. The item filter is
            // added to the text only for a positive NumeroItem, and the matching parameter is
            // added just below.
            string sqlItens = $@"SELECT I.Item, I.CodPro, I.PrecoTotal, I.Quant, I.Unidade, IC.ValorFrete, IC.ValorSeguro, I.ValSubstri, IC.ValorDespIncl, 
                    IC.ValorDesconto, IC.Valor_PIS, IC.Valor_COFINS, IC.ValorICMS, I.ValorIPI, IC.vFCP VFCP, IC.vFCPST VFCPST,
                    ISNULL(DI.ID,0) IdDadosItemTributos, I.NumOrdDev, I.ItemDev, IC.ValorIPIFrete, 
                    IC.ValorImportacao, IC.ValorIOF, IC.ValorDespAduaneiras, IC.vAFRMM VAFRMM
                    FROM ITNFENTCAD I
                     LEFT JOIN DADOSITEMTRIBUTOS DI ON DI.NUMORD = I.NUMORD AND DI.NITEM = CAST(I.ITEM AS INT)
                     LEFT JOIN ITNFENTCOMPLEMENTO IC ON IC.NUMORD = I.NUMORD AND IC.ITEM = I.ITEM
                    WHERE I.NUMORD = @NumOrd {(input.NumeroItem > 0 ? "AND I.ITEM = @ITEM" : "")}
                    ORDER BY I.ITEM";
            if (input.NumeroItem > 0)
            {
                // ITEM is stored as zero-padded text, e.g. 12 is sent as 00012.
                parametros.Add(new ParametroSQL() { Nome = "@ITEM", Valor = input.NumeroItem.ToString().PadLeft(5, '0') });
            }

            itensNota = ExecutarSQL.ReadAsObject<ItemNFEntrada>(sqlItens, dbContext, parametros);
            if (itensNota.Count == 0 && input.NumeroItem == 0)//Nota sem itens lançados no portal, verifica se tem os impostos rateados por nota
            {
                // The fallback builds one row with item 00000 from the note's VALCONTAB, plus PIS,
                // COFINS and the five ICMS columns summed over the note's CFOP rows. It returns
                // nothing unless the model is 57, 62, 66 or 67. The row has no product code, which
                // selects the simple base formula, and it is stored as NITEM 0.
                sqlItens = @"SELECT '00000' AS Item, NF.VALCONTAB AS PrecoTotal, 1 AS Quant, C.Valor_PIS, C.Valor_COFINS, C.ValorICMS, 
                    ISNULL(DI.ID,0) IdDadosItemTributos
                    FROM NFENTRACAD NF 
                     LEFT JOIN DADOSITEMTRIBUTOS DI ON DI.NUMORD = NF.NUMORD AND DI.NITEM = 0 
                     LEFT JOIN (SELECT CF.NUMORD, SUM(CFC.Valor_PIS) Valor_PIS, SUM(CFC.Valor_COFINS) Valor_COFINS, 
		                    SUM(CF.VALICM + CF.VALICM2 + CF.VALICM3 + CF.VALICM4 + CF.VALICM5) ValorICMS
		                    FROM CFOENTRCAD CF 
			                    LEFT JOIN CFOENTRCOMPLEMENTO CFC ON CFC.NUMORD = CF.NUMORD 
		                    WHERE CF.NUMORD = @NUMORD
                            GROUP BY CF.NUMORD) C ON C.NUMORD = NF.NUMORD 
                    WHERE NF.NUMORD = @NUMORD 
                    AND NF.MODELONF IN ('57','62','66','67')";
                itensNota = ExecutarSQL.ReadAsObject<ItemNFEntrada>(sqlItens, dbContext, parametros);
            }
        }

        return itensNota;
    }

    /// <summary>
    /// Reads every stored item row of the order, including any NITEM 0 row, so each item can be
    /// matched to its record by Id.
    /// </summary>
    private static List<DadosItemTributos> _ObterDadosItemTributosJaGravados(int numOrd,
        EnterpriseDBContext dbContext)
    {
        return dbContext.DadosItensTributos.Where(x => x.NumeroDeOrdem == numOrd).ToList();
    }

    /// <summary>
    /// Returns the stored item rows of all returned orders in one query, or null when the array is
    /// empty.
    /// </summary>
    private static List<DadosItemTributos> _BuscarTributacaoItensNotaDevolvida(int[] numOrdDev,
        EnterpriseDBContext dbContext)
    {
        if (numOrdDev.Length > 0)
        {
            return dbContext.DadosItensTributos.Where(x => numOrdDev.Contains(x.NumeroDeOrdem)).ToList();
        }

        return null;
    }

    /// <summary>
    /// Returns the ente type of the first note-level row the query yields among returned orders
    /// with a non-zero type, or 0. With several such orders, the winner depends on the order the
    /// database returns rows in.
    /// </summary>
    private static byte _ObterTipoEnteGovernamentalDevolucao(int[] numOrdDev, EnterpriseDBContext dbContext)
    {
        if (numOrdDev.Length > 0)
        {
            return dbContext.DadosNotasTributos.Where(x => numOrdDev.Contains(x.NumeroDeOrdem) && x.TipoEnteGovernamental > 0).FirstOrDefault()?.TipoEnteGovernamental ?? 0;
        }

        return 0;
    }

    /// <summary>
    /// Reads the branch's CODIGO_REGIME_TRIBUTARIO parameter. A null or blank value becomes 3, so
    /// regime 1 is never assumed by default.
    /// </summary>
    private static string _ObterCodRegimeTributario(string filial, EnterpriseDBContext dbContext)
    {
        string result = new ObterParametros().Executar(new ObterParametroInput
        {
            NomeInterno = "CODIGO_REGIME_TRIBUTARIO",
            CodigoFilial = filial
        }, dbContext, true).RBang().Valor;
        if (string.IsNullOrWhiteSpace(result))
        {
            result = "3";
        }

        return result;
    }

    /// <summary>
    /// When the returned record has a regular classification, copies its regular CST,
    /// classification and effective rates. The regular values are then recomputed on this item's
    /// own base rather than the returned one's. Otherwise every regular field is cleared.
    /// </summary>
    private static void _AtualizarDadosTributacaoRegularDevolucao(DadosItemTributos dadosItemTributos, DadosItemTributos dadosItemDevolvido)
    {
        if (!string.IsNullOrWhiteSpace(dadosItemDevolvido?.CodigoClassificacaoTributariaRegular))
        {
            dadosItemTributos.CSTRegular = dadosItemDevolvido.CSTRegular;
            dadosItemTributos.CodigoClassificacaoTributariaRegular = dadosItemDevolvido.CodigoClassificacaoTributariaRegular;
            dadosItemTributos.AliquotaEfetivaRegularCBS = dadosItemDevolvido.AliquotaEfetivaRegularCBS;
            dadosItemTributos.AliquotaEfetivaRegularIBSEstado = dadosItemDevolvido.AliquotaEfetivaRegularIBSEstado;
            dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = dadosItemDevolvido.AliquotaEfetivaRegularIBSMunicipio;
            dadosItemTributos.ValorTributoRegularCBS = CalculadoraCBSIBS.CalcularValorImposto(
                dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularCBS);
            dadosItemTributos.ValorTributoRegularIBSEstado = CalculadoraCBSIBS.CalcularValorImposto(
                dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularIBSEstado);
            dadosItemTributos.ValorTributoRegularIBSMunicipio = CalculadoraCBSIBS.CalcularValorImposto(
                dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio);
        }
        else
        {
            dadosItemTributos.CSTRegular = "";
            dadosItemTributos.CodigoClassificacaoTributariaRegular = "";
            dadosItemTributos.AliquotaEfetivaRegularCBS = 0.ToDecimal();
            dadosItemTributos.AliquotaEfetivaRegularIBSEstado = 0.ToDecimal();
            dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = 0.ToDecimal();
            dadosItemTributos.ValorTributoRegularCBS = 0.ToDecimal();
            dadosItemTributos.ValorTributoRegularIBSEstado = 0.ToDecimal();
            dadosItemTributos.ValorTributoRegularIBSMunicipio = 0.ToDecimal();
        }
    }

    /// <summary>
    /// Applies quantity-based taxation when the returned record has a normal or withheld taxed
    /// quantity. The quantity comes from _DefinirQuantidadeTributavel, each kind's rate is copied
    /// from the returned record, and the item totals add both kinds. The base, percentages,
    /// effective rates and ordinary values are then set to 0.
    /// </summary>
    private void _AtualizarValoresDerivadosCombustiveisDevolucao(DadosItemTributos dadosItemTributos,
        DadosItemTributos dadosItemDevolvido, string codigoFilial, ItemNFEntrada item, EnterpriseDBContext dbContext)
    {
        // A null returned record makes both comparisons false and takes the clearing branch.
        if (dadosItemDevolvido?.QuantidadeTributadaMonofasica > 0 || dadosItemDevolvido?.QuantidadeTributadaMonofasicaRetida > 0)
        {
            var quantidadeTributavel = _DefinirQuantidadeTributavel(codigoFilial, item, dbContext);
            if (dadosItemDevolvido.QuantidadeTributadaMonofasica > 0)
            {
                dadosItemTributos.QuantidadeTributadaMonofasica = quantidadeTributavel;
                dadosItemTributos.AliquotaAdRemIBS = dadosItemDevolvido.AliquotaAdRemIBS;
                dadosItemTributos.AliquotaAdRemCBS = dadosItemDevolvido.AliquotaAdRemCBS;
                dadosItemTributos.ValorIBSMonofasico = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, dadosItemTributos.AliquotaAdRemIBS);
                dadosItemTributos.ValorCBSMonofasico = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, dadosItemTributos.AliquotaAdRemCBS);
            }

            if (dadosItemDevolvido.QuantidadeTributadaMonofasicaRetida > 0)
            {
                dadosItemTributos.QuantidadeTributadaMonofasicaRetida = quantidadeTributavel;
                dadosItemTributos.AliquotaAdRemIBSRetida = dadosItemDevolvido.AliquotaAdRemIBSRetida;
                dadosItemTributos.AliquotaAdRemCBSRetida = dadosItemDevolvido.AliquotaAdRemCBSRetida;
                dadosItemTributos.ValorIBSMonofasicoRetido = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, dadosItemTributos.AliquotaAdRemIBSRetida);
                dadosItemTributos.ValorCBSMonofasicoRetido = CalculadoraCBSIBS.CalcularValorMonofasico(quantidadeTributavel, dadosItemTributos.AliquotaAdRemCBSRetida);
            }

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
            // Clearing here removes monophasic values that a stored record may still hold when the
            // returned record carries no taxed quantity.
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
    /// Starts from the item quantity and converts it only when the company parameter is on and the
    /// product uses a commercial taxable unit whose Unidade3 differs from the item's unit. The
    /// quantity is first scaled by FatorConversao when the item is in Unidade2. It is then
    /// multiplied by a FatorConversao3 below 1, or divided by one of 1 or more, and rounded to 4
    /// places.
    /// </summary>
    private decimal _DefinirQuantidadeTributavel(string codigoFilial, ItemNFEntrada itemNFEntrada, EnterpriseDBContext dbContext)
    {
        decimal quantTributavel = itemNFEntrada.Quant;
        if (_ObterParametroUtilizarUnidade3UnidadeComercialExportacao(codigoFilial, dbContext))
        {
            var resultadoConvercao = dbContext.Produtos.Where(p =>
                            p.Codigo == itemNFEntrada.CodPro
                            && p.Complemento.UtilizaUnidadeComercialTributavel == true
                            && !string.IsNullOrWhiteSpace(p.Unidade3)
                            && p.Unidade3 != itemNFEntrada.Unidade)
                        .Select(p => new
                        {
                            Unidade3 = p.Unidade3.TrimEnd(),
                            FatorConversao3 = p.FatorConversao3,
                            Unidade2 = p.Unidade2.TrimEnd(),
                            FatorConversao = p.FatorConversao
                        })
                        .FirstOrDefault();
            if (resultadoConvercao != null)
            {
                // Example: 10 units in Unidade2 with FatorConversao 12 and FatorConversao3 0.5
                // give 10 × 12 × 0.5 = 60. With FatorConversao3 4 and the item not in Unidade2,
                // they give 10 / 4 = 2.5. A factor of 0 falls in this branch and yields 0 instead
                // of a division.
                if (resultadoConvercao.FatorConversao3 < 1)
                {
                    quantTributavel =
                        Math.Round(itemNFEntrada.Quant * (itemNFEntrada.Unidade.TrimEnd() == resultadoConvercao.Unidade2 ? resultadoConvercao.FatorConversao : 1) * resultadoConvercao.FatorConversao3, 4);
                }
                else
                {
                    quantTributavel =
                        Math.Round(itemNFEntrada.Quant *
                                   (itemNFEntrada.Unidade.TrimEnd() == resultadoConvercao.Unidade2 ? resultadoConvercao.FatorConversao : 1) /
                                   resultadoConvercao.FatorConversao3, 4);
                }
            }
        }
        // Without the parameter or a matching product, the item quantity is returned unchanged.
        return quantTributavel;
    }

    /// <summary>
    /// When the regular indicator is set, picks the product's own classification from PRODUTOCAD,
    /// else from its fiscal class in CLAFISCCAD. If that classification exists and differs from the
    /// item's, its rates are looked up for the emission date. Otherwise the item's CST,
    /// classification and percentages are copied. Regular values are computed on the item's base,
    /// and the ordinary percentages are zeroed afterwards.
    /// </summary>
    private static void _AtualizarDadosTributacaoRegular(DadosItemTributos dadosItemTributos, bool temTributacaoRegular,
       string codigoProduto, string uf, int oidCidade, DateTime? dataEmissao, EnterpriseDBContext dbContext)
    {
        if (temTributacaoRegular)
        {
            dynamic classificacaoFiscalsProduto = ExecutarSQL.ReadAsDynamic(
                                                                @"SELECT P.cCLASSTRIB_CBSIBS cCLASSTRIB_CBSIBS1, C.cCLASSTRIB_CBSIBS cCLASSTRIB_CBSIBS2 
                                        FROM PRODUTOCAD P (NOLOCK) LEFT JOIN CLAFISCCAD C (NOLOCK) ON C.CF = P.CF 
                                        WHERE P.CODPRO = @CODPRO", dbContext, new List<ParametroSQL>
                                                                { new ParametroSQL { Nome = "@CODPRO", Valor = codigoProduto } }).FirstOrDefault();
            // Null when the product is not found, which gives an empty code and the copy branch.
            var cCLASSTRIB_CBSIBS = classificacaoFiscalsProduto == null ? "" :
                (!string.IsNullOrWhiteSpace(classificacaoFiscalsProduto.cCLASSTRIB_CBSIBS1)
                    ? classificacaoFiscalsProduto.cCLASSTRIB_CBSIBS1
                    : classificacaoFiscalsProduto.cCLASSTRIB_CBSIBS2);
            if (!string.IsNullOrWhiteSpace(cCLASSTRIB_CBSIBS) && cCLASSTRIB_CBSIBS != dadosItemTributos.CodigoClassificacaoTributariaCBSIBS)
            {
                var aliquotaPrevistaConfiguracao = _ObterTributacaoCBSIBSClassificacaoTributaria(cCLASSTRIB_CBSIBS, uf, oidCidade, dataEmissao, dbContext);
                dadosItemTributos.CSTRegular = aliquotaPrevistaConfiguracao.CST;
                dadosItemTributos.CodigoClassificacaoTributariaRegular = aliquotaPrevistaConfiguracao.CodigoClassificacaoTributaria;
                dadosItemTributos.AliquotaEfetivaRegularCBS = aliquotaPrevistaConfiguracao.AliquotaCBS;
                dadosItemTributos.AliquotaEfetivaRegularIBSEstado = aliquotaPrevistaConfiguracao.AliquotaIBSEstadual;
                dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = aliquotaPrevistaConfiguracao.AliquotaIBSMunicipal;
            }
            else
            {
                // With a missing or equal product classification, the regular data mirrors the
                // ordinary one.
                dadosItemTributos.CSTRegular = dadosItemTributos.CSTCBSIBS;
                dadosItemTributos.CodigoClassificacaoTributariaRegular = dadosItemTributos.CodigoClassificacaoTributariaCBSIBS;
                dadosItemTributos.AliquotaEfetivaRegularCBS = dadosItemTributos.PercentualCBS;
                dadosItemTributos.AliquotaEfetivaRegularIBSEstado = dadosItemTributos.PercentualIBSEstado;
                dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = dadosItemTributos.PercentualIBSMunicipio;
            }
            dadosItemTributos.ValorTributoRegularCBS = CalculadoraCBSIBS.CalcularValorImposto(
                dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularCBS);
            dadosItemTributos.ValorTributoRegularIBSEstado = CalculadoraCBSIBS.CalcularValorImposto(
                dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularIBSEstado);
            dadosItemTributos.ValorTributoRegularIBSMunicipio = CalculadoraCBSIBS.CalcularValorImposto(
                dadosItemTributos.ValorBaseCalculoCBSIBS, dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio);
            // Zeroed last because the copy branch above reads these percentages.
            dadosItemTributos.PercentualCBS = 0;
            dadosItemTributos.PercentualIBSEstado = 0;
            dadosItemTributos.PercentualIBSMunicipio = 0;
        }
        else
        {
            dadosItemTributos.CSTRegular = "";
            dadosItemTributos.CodigoClassificacaoTributariaRegular = "";
            dadosItemTributos.AliquotaEfetivaRegularCBS = 0.ToDecimal();
            dadosItemTributos.AliquotaEfetivaRegularIBSEstado = 0.ToDecimal();
            dadosItemTributos.AliquotaEfetivaRegularIBSMunicipio = 0.ToDecimal();
            dadosItemTributos.ValorTributoRegularCBS = 0.ToDecimal();
            dadosItemTributos.ValorTributoRegularIBSEstado = 0.ToDecimal();
            dadosItemTributos.ValorTributoRegularIBSMunicipio = 0.ToDecimal();
        }
    }

    /// <summary>
    /// Rates for a classification code at a given UF, city and date; here used for the product's
    /// regular classification with the note's emission date.
    /// </summary>
    private static ObterTributacaoCBSIBSPorOperacaoOutput _ObterTributacaoCBSIBSClassificacaoTributaria(string codigoClassificacaoTributaria,
        string uf, int oidCidade, DateTime? dataEmissao, EnterpriseDBContext dbContext)
    {
        ObterTributacaoCBSIBSPorOperacaoOutput tributacao = null;
        if (tributacao == null)
        {
            tributacao = new ObterTributacaoCBSIBSPorOperacao().Executar(
                    new ObterTributacaoCBSIBSPorOperacaoInput()
                    {
                        CodigoClassificacaoTributaria = codigoClassificacaoTributaria,
                        SiglaUF = uf,
                        OidCidade = oidCidade,
                        DataOperacao = dataEmissao
                    }, dbContext)
                .RBang();
        }

        return tributacao;
    }

    #region Classes do Indigo

    /// <summary>
    /// Row shape read by _BuscarItensNota; its SELECT aliases use these property names, e.g.
    /// DI.vProd is aliased PrecoTotal. Item and ItemDev are zero-padded text, converted with
    /// ToInt32 where a number is needed.
    /// </summary>
    private record ItemNFEntrada
    {
        public string Item { get; set; }
        /// <summary>
        /// Only values above 7 mark a returned order anywhere in this class.
        /// </summary>
        public int NumOrdDev { get; set; }
        public string ItemDev { get; set; }
        public string CodPro { get; set; }
        public decimal PrecoTotal { get; set; }
        public decimal Quant { get; set; }
        public string Unidade { get; set; }
        public decimal ValorFrete { get; set; }
        public decimal ValorSeguro { get; set; }
        public decimal ValSubstri { get; set; }
        public decimal ValorDespIncl { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal Valor_PIS { get; set; }
        public decimal Valor_COFINS { get; set; }
        public decimal ValorICMS { get; set; }
        public decimal ValorIPI { get; set; }
        public decimal ValorIPIFrete { get; set; }
        public decimal VFCP { get; set; }
        public decimal VFCPST { get; set; }
        public decimal ValorImportacao { get; set; }
        public decimal ValorIOF { get; set; }
        public decimal ValorDespAduaneiras { get; set; }
        public decimal VAFRMM { get; set; }
        /// <summary>
        /// 0 when the item has no stored tax record, because the queries wrap the joined Id in
        /// ISNULL.
        /// </summary>
        public int IdDadosItemTributos { get; set; }
    }

    /// <summary>
    /// Note header fields projected by _BuscarDadosDaNota, including the complement's NF-e status,
    /// import declaration, finality and credit-note type.
    /// </summary>
    private record DadosNota
    {
        public int NumeroOrdem { get; set; }
        public string CodigoFilial { get; set; }
        public string TPO { get; set; }
        public DateTime? DataChegada { get; set; }
        public string ModeloNF { get; set; }
        /// <summary>
        /// Nullable; outside emission, only false passes the not-confirmed rule.
        /// </summary>
        public bool? Atualizado { get; set; }
        public DateTime? DataCancelamento { get; set; }
        public string SituacaoNFe { get; set; }
        public string DeclaracaoImportacao { get; set; }
        public DateTime? DataEmissao { get; set; }
        /// <summary>
        /// Compared with NFeDevolucaoRetorno and NotaCredito to decide whether a returned item
        /// keeps a reference key.
        /// </summary>
        public FinalidadeNFe? FinalidadeNFe { get; set; }
        public string TipoNotaFiscalCredito { get; set; }
    }

    private record EnderecoParaTributos
    {
        public string UF { get; set; }
        public int CidadeOid { get; set; }
        public string TipoLocal { get; set; }
    }
    #endregion
}
