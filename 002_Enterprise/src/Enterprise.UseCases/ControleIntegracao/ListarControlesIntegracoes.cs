/*
 * Lists integration control records for one operation, optionally narrowed by integration type,
 * status, primary or related key and a status date range, and returns one page of them as output
 * objects. Executar replaces null filters with defaults and runs the validation pipeline against
 * category lists read from the database. Only if validation passes does it build the query, page
 * it and map each entity. Records of the two conference operations also get invoice or order data.
 * Validation failures become an ERRO result with code E000A, and exceptions are turned into
 * results by ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ControleIntegracao
{
    /// <summary>
    /// Caso de Uso: Listar Controles de Integrações;
    /// Recebe:
    ///     Filtros para busca de controles de integrações.
    /// E devolve:
    ///     Lista paginada de controles de integrações.
    /// </summary>
    public class ListarControlesIntegracoes
    {
        public ResultadoOperacao<ListarControlesIntegracoesOutput> Executar(ListarControlesIntegracoesInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input becomes an empty filter whose OidOperacao is 0. That fails the
                // first rule (greater than 7), so the caller gets an E000A error rather than a
                // NullReferenceException.
                filtros = filtros ?? new ListarControlesIntegracoesInput();

                // The pipeline's message is placed into the E000A template under the %mensagem key
                // when DadosValidos is false.
                ResultadoValidacao<ListarControlesIntegracoesInput> resultadoValidacoes = this._ExecutarValidacoes(filtros, dbContext);

                return resultadoValidacoes.DadosValidos ?
                    this._ContinuarAposValidacoes(filtros, dbContext) :
                    new ResultadoOperacao<ListarControlesIntegracoesOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacoes.Mensagem }
                            })
                        }
                    };
            }
            catch (Exception excecaoCapturada)
            {
                // Any exception in validation, querying or mapping, including database errors
                // raised by the enrichment lookups, is returned as an operation result instead of
                // propagating to the caller.
                return ObterResultadoOperacaoParaExcecao<ListarControlesIntegracoesOutput>.Obter(excecaoCapturada);
            }
        }

        public ResultadoValidacao<ListarControlesIntegracoesInput> _ExecutarValidacoes(ListarControlesIntegracoesInput filtros, EnterpriseDBContext dbContext)
        {
            // OidOperacao is mandatory and must be above 7 and among the operation categories.
            // OidIntegracao and OidStatus are optional and pass when null, but when given they
            // must match a WMS integration type or a status category.
            ResultadoValidacao<ListarControlesIntegracoesInput> resultadoPipeline = new PipelineValidacoes<ListarControlesIntegracoesInput>(filtros)
                .Adicionar(
                    _ => filtros.OidOperacao > 7,
                    _ => "É obrigatório informar o OidOperacao (maior que 7)."
                )
                .Adicionar(
                    _ => _ObterOperacoesIntegracao(dbContext).Select(x => x.Oid).Contains(filtros.OidOperacao),
                    _ => $"OidOperacao [{filtros.OidOperacao}] inválido."
                )
                .Adicionar(
                    _ => !filtros.OidIntegracao.HasValue || _ObterTiposIntegracaoWMS(dbContext).Select(x => x.Oid).Contains(filtros.OidIntegracao.Value),
                    _ => $"OidIntegracao [{filtros.OidIntegracao}] inválido."
                )
                .Adicionar(
                    _ => !filtros.OidStatus.HasValue || _ObterStatusIntegracao(dbContext).Select(x => x.Oid).Contains(filtros.OidStatus.Value),
                    _ => $"OidStatus [{filtros.OidStatus}] inválido."
                )
                .Executar();

            return resultadoPipeline;
        }

        // O metodo _ContinuarAposValidacoes deve ser invocado apenas se as validações retornarem
        // com sucesso em _ExecutarValidacoes.
        private ResultadoOperacao<ListarControlesIntegracoesOutput> _ContinuarAposValidacoes(ListarControlesIntegracoesInput filtros, EnterpriseDBContext dbContext)
        {
            // Missing paging values fall back to page 1 and 10 rows. For example, NumeroPagina
            // null and TamanhoPagina 25 request the first 25 matching rows.
            var resultadoPaginado = Paging.GetPaged(this._ObterQueryControlesIntegracao(filtros, dbContext), filtros.NumeroPagina ?? 1, filtros.TamanhoPagina ?? 10);

            // A page with no entities still reports SUCESSO, but with a null Resultado rather than
            // an empty list, so callers must check for null.
            return new ResultadoOperacao<ListarControlesIntegracoesOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = resultadoPaginado.HasEntities ? this._ObterDadosFormatoOutput(resultadoPaginado,dbContext) : null
            };
        }

        /// <summary>
        /// Paging metadata is copied unchanged from the entity page; only the entity list is
        /// converted.
        /// </summary>
        public ListarControlesIntegracoesOutput _ObterDadosFormatoOutput(PagedResult<Enterprise.Models.ControleIntegracao> controlesIntegracaoPaginados, EnterpriseDBContext dbContext)
        {
            return new ListarControlesIntegracoesOutput
            {
                ControlesIntegracao = new PagedResult<ControlesIntegracoesOutput>
                {
                    ActualPage = controlesIntegracaoPaginados.ActualPage,
                    PageCount = controlesIntegracaoPaginados.PageCount,
                    PageSize = controlesIntegracaoPaginados.PageSize,
                    RowsCount = controlesIntegracaoPaginados.RowsCount,
                    Entities = this._ConverterParaControleIntegracaoOutput(controlesIntegracaoPaginados.Entities, dbContext)
                }
            };
        }

        private IList<ControlesIntegracoesOutput> _ConverterParaControleIntegracaoOutput(IList<Enterprise.Models.ControleIntegracao> listaControlesIntegracao, EnterpriseDBContext dbContext)
        {
            var listaOutput = new List<ControlesIntegracoesOutput>();
            // ChavePrimaria, ChavePrimariaRelacionada and Observacao are trimmed directly, so
            // these columns must be non-null. Descriptions use ?. and become null when no category
            // matches the record's Oid.
            listaControlesIntegracao.ToList()
                .ForEach(controleIntegracao => {

                    var controleIntegracaoOutput = new ControlesIntegracoesOutput
                    {
                        ChavePrimaria = controleIntegracao.ChavePrimaria.Trim(),
                        ChavePrimariaRelacionada = controleIntegracao.ChavePrimariaRelacionada.Trim(),
                        OidOperacao = controleIntegracao.OidOperacao,
                        DescricaoOperacao = this._ObterOperacoesIntegracao(dbContext).Where(x => x.Oid == controleIntegracao.OidOperacao).SingleOrDefault()?.Nome.Trim(),
                        OidIntegracao = controleIntegracao.OidIntegracao,
                        DescricaoIntegracao = this._ObterTiposIntegracaoWMS(dbContext).Where(x => x.Oid == controleIntegracao.OidIntegracao).SingleOrDefault()?.Nome.Trim(),
                        OidStatus = controleIntegracao.OidStatus,
                        DescricaoStatus = this._ObterStatusIntegracao(dbContext).Where(x => x.Oid == controleIntegracao.OidStatus).SingleOrDefault()?.Nome.Trim(),
                        DataOperacao = controleIntegracao.DataOperacao,
                        DataStatus = controleIntegracao.DataStatus,
                        IdTipoErro = controleIntegracao.IdTipoErro,
                        Observacao = controleIntegracao.Observacao.Trim()
                    };

                    // Order-conference records are completed with order data and
                    // entrance-conference records with invoice data; other operations are kept as
                    // built. Because the query filters on a single OidOperacao, every record on a
                    // page takes the same branch.
                    controleIntegracaoOutput = (controleIntegracao.OidOperacao == Oid.Categoria.TipoOperacaoIntegracao.CONFERENCIA_SEPARACAO_PEDIDO_VENDA) ? 
                        this._CompletarDadosPedidoControleIntegracaoOutput(controleIntegracaoOutput,dbContext) : 
                        (controleIntegracao.OidOperacao == Oid.Categoria.TipoOperacaoIntegracao.CONFERENCIA_ENTRADA) ? 
                        this._CompletarDadosNotaControleIntegracaoOutput(controleIntegracaoOutput,dbContext) : 
                        controleIntegracaoOutput;
                    
                    listaOutput.Add(controleIntegracaoOutput);
                });

            return listaOutput;
        }

        public ControlesIntegracoesOutput _CompletarDadosNotaControleIntegracaoOutput(ControlesIntegracoesOutput controleIntegracaoOutput, EnterpriseDBContext dbContext)
        {
            // For entrance conference, ChavePrimaria is expected to hold the numeric Id of the
            // entry invoice item.
            var itemNotaFiscalEntrada = dbContext.ItensNotasFiscaisEntradas
                .Where(x => x.Id == Convert.ToInt32(controleIntegracaoOutput.ChavePrimaria))
                .SingleOrDefault();
            dbContext.DisposeEntity(itemNotaFiscalEntrada);

            // When no item is found, NumeroOrdem and NumeroNota stay null and the record is still
            // returned.
            controleIntegracaoOutput.NumeroOrdem = itemNotaFiscalEntrada?.NumeroOrdem;
            controleIntegracaoOutput.NumeroNota = itemNotaFiscalEntrada?.NumeroNota?.Trim();
            return controleIntegracaoOutput;
        }
        public ControlesIntegracoesOutput _CompletarDadosPedidoControleIntegracaoOutput(ControlesIntegracoesOutput controleIntegracaoOutput, EnterpriseDBContext dbContext)
        {
            // For order conference, ChavePrimariaRelacionada is read as the order number and
            // ChavePrimaria as the item number. Both must be numeric, and at most one invoiced
            // item may match the pair.
            var itemPedidoFaturado = dbContext.ItensFaturados
                .Where(x => x.NumeroPedido == Convert.ToInt32(controleIntegracaoOutput.ChavePrimariaRelacionada)
                && x.Item == Convert.ToInt32(controleIntegracaoOutput.ChavePrimaria))
                .SingleOrDefault();
            dbContext.DisposeEntity(itemPedidoFaturado);

            // A missing invoiced item leaves NumeroPedido and NumeroCarga null.
            controleIntegracaoOutput.NumeroPedido = itemPedidoFaturado?.NumeroPedido;
            controleIntegracaoOutput.NumeroCarga = itemPedidoFaturado?.NumeroCarga;
            return controleIntegracaoOutput;
        }

        /// <summary>
        /// The operation filter is always applied; each other filter is added only when given.
        /// Blank or whitespace key filters are ignored, and keys are compared after trimming both
        /// the column and the filter value.
        /// </summary>
        public IQueryable<Enterprise.Models.ControleIntegracao> _ObterQueryControlesIntegracao(ListarControlesIntegracoesInput filtros, EnterpriseDBContext dbContext)
        {
            IQueryable<Enterprise.Models.ControleIntegracao> query = dbContext.ControlesIntegracoes.Where(x => x.OidOperacao == filtros.OidOperacao);

            query = (filtros.OidIntegracao.HasValue) ?
                        query.Where(x => x.OidIntegracao == filtros.OidIntegracao.Value)
                        : query;

            query = (filtros.OidStatus.HasValue) ?
                        query.Where(x => x.OidStatus == filtros.OidStatus.Value)
                        : query;

            query = (!String.IsNullOrWhiteSpace(filtros.ChavePrimaria)) ?
                        query.Where(x => x.ChavePrimaria.Trim() == filtros.ChavePrimaria.Trim())
                        : query;

            query = (!String.IsNullOrWhiteSpace(filtros.ChaveRelacionada)) ?
                        query.Where(x => x.ChavePrimariaRelacionada.Trim() == filtros.ChaveRelacionada.Trim())
                        : query;

            // The start bound is truncated to midnight, so a start value carrying a time still
            // includes everything from the start of that day.
            query = filtros.DataStatusInicial.HasValue ?
                        query.Where(x => x.DataStatus >= filtros.DataStatusInicial.Value.Date)
                        : query;

            // The end bound is exclusive midnight of the following day, so the whole final day is
            // included. For example, a final value of day D at 15:30 becomes D+1 at 00:00, and a
            // status at D 23:59 still matches.
            var dataStatusFinalLimite = filtros.DataStatusFinal?.Date.AddDays(1);
            query = filtros.DataStatusFinal.HasValue ?
                        query.Where(x => x.DataStatus < dataStatusFinalLimite.Value)
                        : query;

            return query;
        }

        /// <summary>
        /// WMS integration types are the WMS category itself plus its direct children, restricted
        /// to Oid greater than 7. The list is read through MemoizeOneArgument with the context as
        /// its argument.
        /// </summary>
        private Func<EnterpriseDBContext, List<Models.Categoria>> _ObterTiposIntegracaoWMS =
            new MemoizeOneArgument<EnterpriseDBContext, List<Models.Categoria>>(
                dbContext => dbContext.Categorias
                                    .Where(x => (x.Oid == Oid.Categoria.TipoIntegracao.WMS || x.CategoriaPaiOid == Oid.Categoria.TipoIntegracao.WMS) && x.Oid > 7).ToList())
                                    .Memoize();

        /// <summary>
        /// Operation categories are the direct children of OPERACAO_INTEGRACAO with Oid greater
        /// than 7. The same list serves validation of OidOperacao and the operation descriptions.
        /// </summary>
        private Func<EnterpriseDBContext, List<Models.Categoria>> _ObterOperacoesIntegracao =
            new MemoizeOneArgument<EnterpriseDBContext, List<Models.Categoria>>(
                dbContext => dbContext.Categorias
                                    .Where(x => x.CategoriaPaiOid == Oid.Categoria.OPERACAO_INTEGRACAO && x.Oid > 7).ToList())
                                    .Memoize();

        /// <summary>
        /// Status categories are the direct children of SITUACAO_INTEGRACAO with Oid greater than
        /// 7, used both to validate OidStatus and to fill DescricaoStatus.
        /// </summary>
        private Func<EnterpriseDBContext, List<Models.Categoria>> _ObterStatusIntegracao =
            new MemoizeOneArgument<EnterpriseDBContext, List<Models.Categoria>>(
                dbContext => dbContext.Categorias
                                    .Where(x => x.CategoriaPaiOid == Oid.Categoria.SITUACAO_INTEGRACAO && x.Oid > 7).ToList())
                                    .Memoize();
    }
}
