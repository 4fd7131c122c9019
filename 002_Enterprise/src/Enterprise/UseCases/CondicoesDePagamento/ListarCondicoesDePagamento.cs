/*
 * Lists the payment conditions (FormaDePagar rows) a branch may use, as Oid, name and default
 * rate, for the option given in the input. Executar validates the input first, then
 * _ContinuarAposValidacoes loads the rows through _ObterRegistrosCondicaoPagamento and maps them
 * to output. Which rows qualify comes from Aditivos rows tied to named categories, with the
 * ItemOid 1 row read as the general value. Three lookups are held in readonly fields wrapped in
 * MemoizeOneArgument, so they belong to one instance and are keyed on their full argument,
 * including the DbContext. Validation failures and exceptions are returned as error results, not
 * thrown.
 */
using System.Reflection;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using System.Linq.Expressions;
using NucleoComercial = Enterprise.Utils.Parametros.NucleoComercial;

namespace Enterprise.UseCases.CondicoesDePagamento
{
    using Enterprise.Models;

    public class ListarCondicoesDePagamento
    {

        /// <summary>
        /// Values of input.Opcao; 0 lists every enabled condition, while 1, 2 and 3 also apply the
        /// rate, à vista and predated filters.
        /// </summary>
        private const int OPCAO_PADRAO = 0;
        private const int OPCAO_TAXA_PADRAO = 1;
        private const int OPCAO_CONFIGURACAO = 2;
        private const int OPCAO_TAXA_PADRAO_CHECKOUT = 3;

        /// <summary>
        /// Returns SUCCESS with the list, or ERROR; the validation message is placed into the E000A
        /// message through the %mensagem placeholder.
        /// </summary>
        public ResultadoOperacao<ListarCondicoesDePagamentoOutPut> Executar(CondicaoPagamentoInput input,
                                                                                   EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<string> resultadoValidacao = _ExecutarValidacoes(input, dbContext);

                ResultadoOperacao<ListarCondicoesDePagamentoOutPut> resultadoExecutarCondicoesDePagamento
                    = resultadoValidacao.DadosValidos ?
                        _ContinuarAposValidacoes(input, dbContext) :
                        new ResultadoOperacao<ListarCondicoesDePagamentoOutPut>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                                {
                                { "%mensagem", resultadoValidacao.Mensagem }
                                })
                            }
                        };

                return resultadoExecutarCondicoesDePagamento;
            }
            catch (Exception ex)
            {
                // Any exception raised while validating or querying, such as SingleOrDefault
                // finding two branches with one Oid, is converted into an error result here.
                return ObterResultadoOperacaoParaExcecao<ListarCondicoesDePagamentoOutPut>.Obter(ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(CondicaoPagamentoInput input,
                                              EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<string> validacoes = new PipelineValidacoes<string>();
            // Opcao must be at most 3 and FilialOID positive, and the branch must exist; the
            // lookup uses the memoized _ObterFilialPeloOID with the same DbContext.
            return validacoes.Adicionar(_ => input.Opcao <= 3,
                    @"Opção deve ser 0 para geral, 1 para venda sem pedido, 2 para configuração e 3 para Checkout")
                .Adicionar(_ => input.FilialOID > 0, @"Oid filial precisa ser maior do que zero")
                .Adicionar(_ => _ObterFilialPeloOID((input.FilialOID, dbContext)) != null, @$"Filial OID {input.FilialOID} não encontrada")
                .Executar();
        }

        public ResultadoOperacao<ListarCondicoesDePagamentoOutPut> _ContinuarAposValidacoes(CondicaoPagamentoInput input,
                                              EnterpriseDBContext dbContext
                                               )
        {
            // Only runs once validation has passed, so the branch is known to exist.
            List<FormaDePagar> condicaoDePagamento = _ObterRegistrosCondicaoPagamento(input, dbContext);
            var ResultOperation = new ResultadoOperacao<ListarCondicoesDePagamentoOutPut>();
            ResultOperation.Resultado = new ListarCondicoesDePagamentoOutPut { FormasPagamentos = _MontarListaCondicoesPagamentoOutput(condicaoDePagamento) };
            ResultOperation.Erro = null;
            ResultOperation.Status = StatusOperacao.SUCESSO;
            return ResultOperation;
        }


        private List<FormaDePagar> _ObterRegistrosCondicaoPagamento(CondicaoPagamentoInput input,
                                                               EnterpriseDBContext dbContext)
        {
            var log = new Log(MethodBase.GetCurrentMethod().Name, null);
            // Gives "S" or "N" in upper case; it decides how _ObterListaOidsFormaDePagar reads the
            // per-item aditivos.
            string ValorGerencialFormaDePagar = _ObterValorGeralFormaDePagar(dbContext);
            List<int> oIdsFiltrar = _ObterListaOidsFormaDePagar(dbContext, ValorGerencialFormaDePagar);

            // Opção 1 -> Venda sem Pedido, 2 - configuraçao, 3 - Checkout da Pre Venda
            List<FormaDePagar> FormaDePagamento = new List<FormaDePagar>();
            // Options 1, 2 and 3 share one query; any other value, 0 included, falls to the
            // unfiltered else branch.
            if (input.Opcao == OPCAO_TAXA_PADRAO || input.Opcao == OPCAO_TAXA_PADRAO_CHECKOUT || input.Opcao == OPCAO_CONFIGURACAO)
            {

                // Oids of conditions that have a single instalment of type A_VISTA with order 1,
                // zero days and 100 percent.
                IEnumerable<int> ListaParcelasAVista = _ObterListaParcelasAVista(dbContext).Select(l => l.FormaDePagarOid);

                List<int> ListaOidsCondicoesComPredatadoLigado = _ObterListaCondicoesComPredatadoLigado(dbContext);

                bool FilialUtilizaTaxaPadraoParaVendasSemPedido = _FilialTrabalhaComTaxaPadraoParaVendasSemPedido((input.FilialOID, dbContext));

                // Oid 7 is always left out. Outside option 1 a condition with a nonzero TaxaPadrao
                // is dropped. It must then be à vista, or predated with no rate or with a branch
                // that uses the default rate. Example: option 1, TaxaPadrao 2.5, predated but not
                // à vista, branch not using the rate, so it is excluded.
                FormaDePagamento = dbContext.FormasDePagar.Where(x => x.Oid != 7 && oIdsFiltrar.Contains(x.Oid) && ((x.TaxaPadrao ?? 0) == 0 || input.Opcao == OPCAO_TAXA_PADRAO)
                                                                && (ListaParcelasAVista.Contains(x.Oid)
                                                                || (ListaOidsCondicoesComPredatadoLigado.Contains(x.Oid) && ((x.TaxaPadrao ?? 0) == 0 || FilialUtilizaTaxaPadraoParaVendasSemPedido))))
                .ToList();

                // Configuration keeps only conditions whose payment confirmation aditivo resolves
                // to "S".
                if (input.Opcao == OPCAO_CONFIGURACAO)
                {
                    return _FiltrarFormaPagamenoCondicaoComConfirmacaoPagamento(dbContext, FormaDePagamento).ToList();
                }
                return FormaDePagamento;
            }
            else
            {
                // No rate or instalment rules here; only the enabled Oids from
                // _ObterListaOidsFormaDePagar, minus Oid 7.
                return dbContext.FormasDePagar.Where(x => x.Oid != 7 && oIdsFiltrar.Contains(x.Oid)).ToList();
            }
        }

        /// <summary>
        /// Lazily yields each item whose confirmation setting is "S" (case ignored); items with no
        /// non-blank setting, either their own or from ItemOid 1, are dropped.
        /// </summary>
        private static IEnumerable<FormaDePagar> _FiltrarFormaPagamenoCondicaoComConfirmacaoPagamento(EnterpriseDBContext dbContext, List<FormaDePagar> itens)
        {
            // Loads the confirmation aditivos for all items and the ItemOid 1 row in one query, so
            // the loop works in memory.
            var itemOidAvancado = dbContext.Aditivos.Where(p => itens.Select(q => q.Oid).Contains(p.ItemOid) || p.ItemOid == 1)
                                            .Where(p => p.DadoAdicional.Categoria.NomeInterno == NucleoComercial.FormaDePagamento.UTILIZADO_CONFIRMACAO_CONDICAO_PAGAMENTO)
                                            .Select(
                                                    p => new { p.ItemOid, p.ValorTexto }
                                            ).ToList();

            foreach (var item in itens)
            {

                // Descending ItemOid order lets an item's own non-blank value win over the ItemOid
                // 1 value for any item Oid above 1; blank values are skipped, so an item with only
                // a blank row falls back to ItemOid 1.
                var itemOidAvancadoFormaItem = itemOidAvancado.Where(p => p.ItemOid == item.Oid || p.ItemOid == 1)
                                                              .Where(p => !string.IsNullOrWhiteSpace(p.ValorTexto))
                                                              .OrderByDescending(p => p.ItemOid).FirstOrDefault();

                if (itemOidAvancadoFormaItem != null)
                {
                    if (string.Compare(itemOidAvancadoFormaItem.ValorTexto, "S", ignoreCase: true) == 0)
                        yield return item;

                }
            }
        }


        /// <summary>
        /// Returns non-deleted condition Oids, other than 7, that allow predated sales without a
        /// customer.
        /// </summary>
        private static List<int> _ObterListaCondicoesComPredatadoLigado(EnterpriseDBContext dbContext)
        {
            // Reads the PREDATADO_SEM_CLIENTE parameter for item 1; a null result counts as not
            // "S".
            var aditivoPredatadoSemCliente = new ObterParametros().Executar(new()
            {
                NomeInterno = NucleoComercial.FormaDePagamento.PREDATADO_SEM_CLIENTE,
                OidItem = 1
            }, dbContext, true).RBang()?.Valor;

            var queryPadrao = dbContext.FormasDePagar.Where(x => x.Oid != 7).Where(x => x.Excluido == false);

            // With the general value "S", every condition counts except those with an "N" aditivo;
            // otherwise only those with an "S" aditivo count. Example: general "S" and condition 5
            // set to "N" gives all but 5.
            if (aditivoPredatadoSemCliente is not null && string.Compare(aditivoPredatadoSemCliente, "S", ignoreCase: true) == 0)
            {
                var oidsDescartar = dbContext.Aditivos.Where(x => x.ValorTexto == "N")
                                                      .Where(x => x.DadoAdicional.Categoria.NomeInterno == NucleoComercial.FormaDePagamento.PREDATADO_SEM_CLIENTE)
                                                      .Select(x => x.ItemOid);
                queryPadrao = queryPadrao.Where(x => !oidsDescartar.Contains(x.Oid));
            }
            else
            {
                var oidsIncluir = dbContext.Aditivos.Where(x => x.ValorTexto == "S")
                                                    .Where(x => x.DadoAdicional.Categoria.NomeInterno == NucleoComercial.FormaDePagamento.PREDATADO_SEM_CLIENTE)
                                                    .Select(x => x.ItemOid);
                queryPadrao = queryPadrao.Where(x => oidsIncluir.Contains(x.Oid));
            }
            return queryPadrao.Select(x => x.Oid).ToList();
        }

        /// <summary>
        /// Returns the enabled, non-deleted condition Oids, excluding 7, for the given general
        /// value.
        /// </summary>
        private static List<int> _ObterListaOidsFormaDePagar(EnterpriseDBContext dbContext, string valorGeral)
        {
            // O valor dos aditivos da categoria FormaDePagarUtilizadaSistema prevalecem sobre o valor geral da categoria FormaDePagarUtilzadaSistemaGeral.
            List<int> oIdsAditivos = dbContext.Aditivos.Where(x => x.ValorTexto != null && x.ValorTexto.ToUpper() == (valorGeral == "S" ? "N" : "S") &&
                                                                x.DadoAdicional.Categoria.NomeInterno == NucleoComercial.FormaDePagamento.FORMADEPAGAR_SISTEMADEVENDAS)
                                                .Select(x => x.ItemOid)
                                                .ToList();
            // With valorGeral "S", conditions are enabled unless marked "N"; with anything else,
            // only those marked "S". Example: general "N" and aditivos marking 3 and 8 "S" gives
            // just 3 and 8, if neither is deleted.
            return dbContext.FormasDePagar.Where(x => x.Oid != 7)
                                          .Where(x => x.Excluido == false)
                                          .Where(x => valorGeral == "S" && !oIdsAditivos.Contains(x.Oid) || valorGeral != "S" && oIdsAditivos.Contains(x.Oid))
                                          .Select(x => x.Oid)
                                          .ToList();
        }

        /// <summary>
        /// Reads the ItemOid 1 FORMADEPAGAR_SISTEMADEVENDAS value; a null value or no row both give
        /// "N".
        /// </summary>
        private static string _ObterValorGeralFormaDePagar(EnterpriseDBContext dbContext)
        {

            var valor = dbContext.Aditivos.Where(x => x.DadoAdicional.Categoria.NomeInterno == NucleoComercial.FormaDePagamento.FORMADEPAGAR_SISTEMADEVENDAS
                                                && x.ItemOid == 1)
                                        .Select(x => x.ValorTexto ?? "N")
                                        .FirstOrDefault();

            return (valor ?? "N").ToUpper();
        }

        /// <summary>
        /// Copies Oid, Nome and TaxaPadrao of each condition in order; an empty input gives an
        /// empty list.
        /// </summary>
        public List<CondicaoPagamentoOutPut> _MontarListaCondicoesPagamentoOutput(List<FormaDePagar> condicoesPagamento)
        {
            var CondicaoPagamentoOutput = new List<CondicaoPagamentoOutPut>();

            condicoesPagamento.ForEach(condicao =>
            {
                CondicaoPagamentoOutput.Add(new CondicaoPagamentoOutPut
                {
                    Oid = condicao.Oid,
                    Nome = condicao.Nome,
                    TaxaPadrao = condicao.TaxaPadrao
                });
            });

            return CondicaoPagamentoOutput;
        }

        /// <summary>
        /// True only when the branch has an "S" aditivo for EMITE_NFCE_ECF or SAT_UTILIZA_CFE and
        /// also an "S" aditivo for UTILIZAR_TAXA_PADRAO_VENDA_SEM_PEDIDO; either missing gives
        /// false.
        /// </summary>
        private readonly Func<(int filialId, EnterpriseDBContext dbContext), bool> _FilialTrabalhaComTaxaPadraoParaVendasSemPedido = new MemoizeOneArgument<(int filialId, EnterpriseDBContext dbContext), bool>(new Func<(int filialId, EnterpriseDBContext dbContext), bool>(input =>
        {
            List<string> parametros = new List<string> { NucleoComercial.Filial.EMITE_NFCE_ECF,
                                                            "SAT_UTILIZA_CFE" };

            List<int> aditivosEmitePorNFCe = input.dbContext.Aditivos.Where(x => parametros.Contains(x.DadoAdicional.Categoria.NomeInterno) &&
                                                                  x.ItemOid == input.filialId &&
                                                                  x.ValorTexto == "S").Select(x => x.Oid).ToList();


            // The second query only runs when one of the two emission settings is "S".
            if (aditivosEmitePorNFCe != null && aditivosEmitePorNFCe.Count > 0)
            {
                List<int> aditivosUsarTaxaPadrao = input.dbContext.Aditivos.Where(x => x.DadoAdicional.Categoria.NomeInterno == "UTILIZAR_TAXA_PADRAO_VENDA_SEM_PEDIDO" &&
                                                                  x.ItemOid == input.filialId &&
                                                                  x.ValorTexto == "S").Select(x => x.Oid).ToList();

                return aditivosUsarTaxaPadrao is not null && aditivosUsarTaxaPadrao.Count > 0;
            }
            else { return false; }
        })).Memoize();

        /// <summary>
        /// Loads the qualifying à vista instalments as a list keyed on the DbContext alone.
        /// </summary>
        private readonly Func<EnterpriseDBContext, List<Parcela>> _ObterListaParcelasAVista = new MemoizeOneArgument<EnterpriseDBContext, List<Parcela>>(new Func<EnterpriseDBContext, List<Parcela>>(dbContext =>
        {
            IQueryable<Parcela> results = dbContext.Parcelas.Where(x => x.TipoOid == Oids.Oid.Categoria.TipoParcela.A_VISTA
                                                                && x.Ordem == 1
                                                                && x.NumeroDeDias == 0
                                                                && x.Percentual == 100);
            return results.ToList();
        })).Memoize();

        /// <summary>
        /// Finds the branch by Oid, or null when none exists; validation relies on the null.
        /// </summary>
        private readonly Func<(int filialOID, EnterpriseDBContext dbContext), Filial?> _ObterFilialPeloOID = new MemoizeOneArgument<(int filialOID, EnterpriseDBContext dbContext), Filial?>(new Func<(int filialOID, EnterpriseDBContext dbContext), Filial?>(input =>
        {
            // SingleOrDefault throws if more than one branch shares the Oid, and Executar turns
            // that into an error result.
            return input.dbContext.Filiais.Where(x => x.Oid == input.filialOID)
                                          .SingleOrDefault();
        })).Memoize();
    }
}
