/*
 * Lists clients' cashback balance records, filtered and paged, each with its ledger details sorted
 * by creation time. Executar validates the filter combination and then calls _ObterNoBanco. That
 * method builds a deferred query in _ObterQueryControlesCashback, pages it with Paging.GetPaged,
 * and reshapes the page through _ObterDadosFormatoOutput and _ConverterParaCashbackOutput.
 * Validation failures become an E000A error, and exceptions are converted by
 * ObterResultadoOperacaoParaExcecao. No transaction is opened, because the code only reads.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.Cashback
{
    public class ListarCashback
    {
        public ResultadoOperacao<ListarCashbackOutput> Executar(ListarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // A failed validation skips the database query entirely and returns the pipeline
                // message inside the E000A error.
                ResultadoValidacao<ListarCashbackInput> validacoes = _ExecutarValidacoes(filtros, dbContext);
                ResultadoOperacao<ListarCashbackOutput> resultado = validacoes.DadosValidos
                    ? _ObterNoBanco(filtros, dbContext)
                    : new ResultadoOperacao<ListarCashbackOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = CodigosErros.E000A,
                            Mensagem = new ObterMensagemErro().Executar(
                                CodigosErros.E000A,
                                new Dictionary<string, string>()
                                {
                                    { "%mensagem", validacoes.Mensagem },
                                })
                        }
                    };
                return resultado;
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ListarCashbackOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Each of the three operation identifiers is accepted only together with ExibirDetalhe ==
        /// true. For example, NumeroPedido = 100 with ExibirDetalhe null or false fails. When no
        /// identifier is given, every check passes.
        /// </summary>
        public ResultadoValidacao<ListarCashbackInput> _ExecutarValidacoes(ListarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<ListarCashbackInput>(filtros)
                .Adicionar(
                    _ => !filtros.NumeroPedido.HasValue || filtros.NumeroPedido.HasValue && filtros.ExibirDetalhe == true,
                    "Deve ser informado ExibirDetalhe = TRUE")
                .Adicionar(
                    _ => !filtros.NumeroOrdemVenda.HasValue || filtros.NumeroOrdemVenda.HasValue && filtros.ExibirDetalhe == true,
                    "Deve ser informado ExibirDetalhe = TRUE")
                .Adicionar(
                    _ => !filtros.NumeroOrdemDevolucao.HasValue || filtros.NumeroOrdemDevolucao.HasValue && filtros.ExibirDetalhe == true,
                    "Deve ser informado ExibirDetalhe = TRUE")
                .Executar();
        }

        /// <summary>
        /// Copies each record into a new ControleCashback with the same balance fields. The new
        /// object shares, rather than copies, the detail list, so the in-place Sort below also
        /// reorders the list held by the source entity. The projection in
        /// _ObterQueryControlesCashback always supplies a list, so Sort has one to work on.
        /// </summary>
        IList<ControleCashback> _ConverterParaCashbackOutput(IList<ControleCashback> listacashback, EnterpriseDBContext dbContext)
        {
            List<ControleCashback> listaOutput = new List<ControleCashback>();

            listacashback.ToList().ForEach(cashback =>
            {
                var controlecashback = new ControleCashback()
                {
                    CNPJCPF = cashback.CNPJCPF,
                    OidCliente = cashback.OidCliente,
                    Saldo = cashback.Saldo,
                    Utilizado = cashback.Utilizado,
                    Validade = cashback.Validade,
                    ValorInicial = cashback.ValorInicial,
                    ControleCashbackDetalhe = cashback.ControleCashbackDetalhe
                };

                // Ordena por data
                controlecashback.ControleCashbackDetalhe.Sort((a, b) => a.CriadoEm.CompareTo(b.CriadoEm));
                listaOutput.Add(controlecashback);

            });

            return listaOutput;
        }

        /// <summary>
        /// Keeps the page metadata from Paging.GetPaged unchanged and replaces only Entities with
        /// the sorted copies.
        /// </summary>
        public ListarCashbackOutput _ObterDadosFormatoOutput(PagedResult<ControleCashback> cashbackPaginados, EnterpriseDBContext dbContext)
        {
            return new ListarCashbackOutput
            {
                ControleCashback = new PagedResult<ControleCashback>
                {
                    ActualPage = cashbackPaginados.ActualPage,
                    PageCount = cashbackPaginados.PageCount,
                    PageSize = cashbackPaginados.PageSize,
                    RowsCount = cashbackPaginados.RowsCount,
                    Entities = _ConverterParaCashbackOutput(cashbackPaginados.Entities, dbContext),
                },
            };
        }

        /// <summary>
        /// Builds a deferred query whose filters are combined with AND. TemSaldo null or true keeps
        /// Saldo &gt; 0, and false keeps Saldo &lt;= 0, so there is no setting that returns both.
        /// ValidadeVencida true keeps Validade &lt;= database time, and null or false keeps
        /// Validade &gt; database time. Each operation identifier keeps a record only if at least
        /// one detail has that IdentificadorOperacao and one of the two types tied to it:
        /// USO_PARCIAL/USO_TOTAL for pedido, GERADO_DEVOLUCAO/DEVOLUCAO_DEVOLVIDO for devolução,
        /// GERADO_VENDA/VENDA_VENDIDO for venda.
        /// </summary>
        public IQueryable<ControleCashback> _ObterQueryControlesCashback(ListarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            // Expiry is compared against the time read from the database, not the application
            // server clock.
            DateTime dataHoraBD = new ObterDataHoraBD().Executar(dbContext);
            // The input is unmasked and upper-cased once here. The stored column is trimmed,
            // stripped of '.', '-' and '/', and upper-cased inside the query, so input
            // "123.456.789-09" can match a stored "12345678909" or a masked stored value.
            string cpfCnpjSemMascara = !string.IsNullOrWhiteSpace(filtros.CNPJCPF) ? FormatarTexto.RemoverMascara(filtros.CNPJCPF).ToUpperInvariant() : "";
            // Details are included so that the Any filters and the projection below can read them.
            var controlesCashbackQuery = dbContext.ControleCashbacks.Include(c => c.ControleCashbackDetalhe).AsQueryable();

            // Filtrar por CPF/CNPJ
            controlesCashbackQuery = !string.IsNullOrWhiteSpace(filtros.CNPJCPF)
                                    ? controlesCashbackQuery
                                        .Where(x => x.CNPJCPF!.Trim().Replace(".", "").Replace("-", "").Replace("/", "").ToUpper() == cpfCnpjSemMascara)
                                    : controlesCashbackQuery;


            // The client id filter is skipped entirely when OidCliente is null.
            controlesCashbackQuery = filtros.OidCliente.HasValue
                                ? controlesCashbackQuery
                                    .Where(x => x.OidCliente == filtros.OidCliente.Value)
                                : controlesCashbackQuery;

            // Filtro de saldo
            controlesCashbackQuery = (!filtros.TemSaldo.HasValue || filtros.TemSaldo.Value)
                                      ? controlesCashbackQuery.Where(x => x.Saldo > 0)
                                      : controlesCashbackQuery.Where(x => x.Saldo <= 0);

            // Filtro por validade vencida
            controlesCashbackQuery = (filtros.ValidadeVencida.HasValue && filtros.ValidadeVencida.Value)
                                      ? controlesCashbackQuery.Where(x => x.Validade <= dataHoraBD)
                                      : controlesCashbackQuery.Where(x => x.Validade > dataHoraBD);


            // Filtrar por detalhes com identificacao

            // Filtrar por detalhes com NumeroPedido, TipoMovimento (1,4)
            controlesCashbackQuery = filtros.NumeroPedido.HasValue
                                      ? controlesCashbackQuery.Where(x => x.ControleCashbackDetalhe
                                                                            .Any(i => i.IdentificadorOperacao == filtros.NumeroPedido &&
                                                                                    new[] { (int)TipoCashBack.USO_PARCIAL,
                                                                                            (int)TipoCashBack.USO_TOTAL}
                                                                                        .Contains(i.Tipo))
                                      )
                                      : controlesCashbackQuery;

            // Filtrar por detalhes com NumeroOrdemDevolucao, TipoMovimento (3,6)
            controlesCashbackQuery = filtros.NumeroOrdemDevolucao.HasValue
                                      ? controlesCashbackQuery
                                                .Where(x => x.ControleCashbackDetalhe
                                                        .Any(i => i.IdentificadorOperacao == filtros.NumeroOrdemDevolucao &&
                                                                new[] { (int)TipoCashBack.GERADO_DEVOLUCAO,
                                                                        (int)TipoCashBack.DEVOLUCAO_DEVOLVIDO}
                                                                    .Contains(i.Tipo))
                                        )
                                      : controlesCashbackQuery;

            // Filtrar por detalhes com NumeroOrdemVenda, TipoMovimento (2,5)
            controlesCashbackQuery = filtros.NumeroOrdemVenda.HasValue
                                       ? controlesCashbackQuery
                                                .Where(x => x.ControleCashbackDetalhe
                                                         .Any(i => i.IdentificadorOperacao == filtros.NumeroOrdemVenda &&
                                                                   new[] { (int)TipoCashBack.GERADO_VENDA,
                                                                           (int)TipoCashBack.VENDA_VENDIDO}
                                                                       .Contains(i.Tipo))
                                        )
                                       : controlesCashbackQuery;

            // Projects into new ControleCashback objects in which only the listed fields are
            // filled. With no identifier given, every detail is kept. Otherwise a detail is kept
            // only if it satisfies every given identifier condition at once. For example,
            // NumeroPedido = 50 alone keeps only USO_PARCIAL or USO_TOTAL details whose
            // IdentificadorOperacao is 50.
            controlesCashbackQuery = controlesCashbackQuery
                                        .Select(cc => new ControleCashback
                                        {
                                            CNPJCPF = cc.CNPJCPF,
                                            OidCliente = cc.OidCliente,
                                            Saldo = cc.Saldo,
                                            Utilizado = cc.Utilizado,
                                            Validade = cc.Validade,
                                            ValorInicial = cc.ValorInicial,                                            
                                            ControleCashbackDetalhe = (!filtros.NumeroPedido.HasValue && !filtros.NumeroOrdemDevolucao.HasValue && !filtros.NumeroOrdemVenda.HasValue)
                                                                        ? cc.ControleCashbackDetalhe.ToList()
                                                                        : cc.ControleCashbackDetalhe
                                                                            .Where(d =>
                                                                                (!filtros.NumeroPedido.HasValue ||
                                                                                 (filtros.NumeroPedido.HasValue &&
                                                                                  d.IdentificadorOperacao == filtros.NumeroPedido.Value &&
                                                                                  new[] { (int)TipoCashBack.USO_PARCIAL, (int)TipoCashBack.USO_TOTAL }.Contains(d.Tipo))) &&

                                                                                (!filtros.NumeroOrdemDevolucao.HasValue ||
                                                                                 (filtros.NumeroOrdemDevolucao.HasValue &&
                                                                                  d.IdentificadorOperacao == filtros.NumeroOrdemDevolucao.Value &&
                                                                                  new[] { (int)TipoCashBack.GERADO_DEVOLUCAO, (int)TipoCashBack.DEVOLUCAO_DEVOLVIDO }.Contains(d.Tipo))) &&

                                                                                (!filtros.NumeroOrdemVenda.HasValue ||
                                                                                 (filtros.NumeroOrdemVenda.HasValue &&
                                                                                  d.IdentificadorOperacao == filtros.NumeroOrdemVenda.Value &&
                                                                                  new[] { (int)TipoCashBack.GERADO_VENDA, (int)TipoCashBack.VENDA_VENDIDO }.Contains(d.Tipo)))
                                                                            ).ToList()
                                        });

            // The query is returned without being executed here; execution is left to
            // Paging.GetPaged.
            return controlesCashbackQuery;
        }

        public ResultadoOperacao<ListarCashbackOutput> _ObterNoBanco(ListarCashbackInput filtros, EnterpriseDBContext dbContext)
        {
            // A missing page number defaults to 1. Values that are supplied pass through
            // unchanged, including zero or negative ones.
            int numeroPagina = filtros.NumeroPagina.HasValue ? filtros.NumeroPagina.Value : 1;
            // A missing page size defaults to 10.
            int tamanhoPagina = filtros.TamanhoPagina.HasValue ? filtros.TamanhoPagina.Value : 10;

            PagedResult<ControleCashback> listaControleCashback = Paging.GetPaged(
                _ObterQueryControlesCashback(filtros, dbContext),
                numeroPagina,
                tamanhoPagina
            );

            // Erro is not set on success.
            return new ResultadoOperacao<ListarCashbackOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _ObterDadosFormatoOutput(listaControleCashback, dbContext)
            };
        }
    }
}
