/*
 * Loads, in one LINQ query, the order data needed to record this debit note for a given order
 * number: the branch and its state, totals, the amount paid up front, the register sale number,
 * the payment condition, the customer and the delivery address. Joins over orders, branches,
 * addresses and register sales feed one DadosPedido projection, and only the first matching row is
 * returned.
 */
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
    public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado
    {
        /// <summary>
        /// The caller supplies the context, so the query runs through it; numeroPedido is the only
        /// filter applied to orders.
        /// </summary>
        private DadosPedido ObterPedido(int numeroPedido, EnterpriseDBContext dbContext)
        {
            // Only addresses classified as commercial are kept. This query is composed into the
            // main query rather than run alone, so it just limits which branch address is joined.
            var queryEndereco =
                from endereco in dbContext.Enderecos
                join classificacao in dbContext.Classificacoes on endereco.Oid equals classificacao.ItemOid
                where classificacao.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL
                select endereco;

            // Each join-into plus DefaultIfEmpty is a left outer join, so an order is still
            // returned without a commercial branch address, a register sale or a matching delivery
            // address. The branch join is inner, so an order whose branch code matches no branch
            // gives no row. Two commercial addresses for one branch give two rows.
            var query =
                from pedido in dbContext.Pedidos
                join filial in dbContext.Filiais on pedido.Filial equals filial.CodigoFilial
                join endereco in queryEndereco on filial.Oid equals endereco.PessoaOid into enderecosFilial
                from enderecoFilial in enderecosFilial.DefaultIfEmpty()
                join venda in dbContext.VendasRegistradasCaixa on pedido.NumeroPedido equals venda.NumeroPedido into vendasRegistradasCaixa
                from vendaRegistradaCaixa in vendasRegistradasCaixa.DefaultIfEmpty()
                join endereco in dbContext.Enderecos on pedido.CodigoEnderecoEntrega equals endereco.Oid into enderecosEntrega
                from enderecoEntrega in enderecosEntrega.DefaultIfEmpty()
                where pedido.NumeroPedido == numeroPedido
                select new DadosPedido
                {
                    // ValorPagoAVista sums the order's up-front entries whose document lacks the
                    // card-administrator classification, or whose matching additive has text "S".
                    // For example, entries of 100 (unclassified) and 50 (classified, no such
                    // additive) sum to 100. A missing register sale gives NumeroOrdemVenda 0, and
                    // a null payment form falls back to 7.
                    Filial = new Filial { Codigo = filial.CodigoFilial, Oid = filial.Oid, EmpresaOid = filial.EmpresaOid, Estado = enderecoFilial.Cidade.Provincia.Sigla.TrimEnd() },
                    Tpo = pedido.TPO.TrimEnd(),
                    TotalPedido = pedido.TotalPedido,
                    ValorPagoAVista = (decimal)dbContext.LancamentosRecebimentosDocumentosAVista
                        .Where(q => q.NumeroPedido == pedido.NumeroPedido)
                        .Where(q => !dbContext.Classificacoes.Any(r => r.ItemOid == q.OidDocumento && r.CategoriaOid == Oid.Categoria.ADMINISTRADORA_CARTOES)
                                    || dbContext.Aditivos.Any(r => r.ItemOid == q.OidDocumento && r.DadoAdicionalOid == 41895 && r.ValorTexto == "S"))
                        .Sum(q => q.ValorLancamento),
                    NumeroOrdemVenda = vendaRegistradaCaixa != null ? vendaRegistradaCaixa.NumeroOrdem : 0,
                    CondicaoPagamentoOid = pedido.Rformadepagar ?? 7,
                    Cliente = new Cliente
                    {
                        Oid = pedido.ClienteOid,
                        RazaoSocial = pedido.RazaoCliente.TrimEnd(),
                        CpfCnpj = pedido.CpfCnpjCliente.TrimEnd(),
                        InscricaoEstadual = pedido.InscricaoEstadualCliente.TrimEnd(),
                        TipoPessoa = dbContext.PessoasJuridicas.Any(q => q.Oid == pedido.ClienteOid) ? TipoPessoa.JURIDICA : TipoPessoa.FISICA,
                        Endereco = pedido.EnderecoCliente.TrimEnd(),
                        Numero = pedido.NumeroCliente.TrimEnd(),
                        Bairro = pedido.BairroCliente.TrimEnd(),
                        Cidade = pedido.CidadeCliente.TrimEnd(),
                        Estado = pedido.UFCliente.TrimEnd(),
                        Cep = pedido.CepCliente.TrimEnd(),
                        Complemento = pedido.ComplementoCliente.TrimEnd()
                    },
                    EnderecoEntrega = new EnderecoEntrega
                    {
                        Oid = pedido.CodigoEnderecoEntrega ?? 0,
                        Endereco = enderecoEntrega.Rua.TrimEnd(),
                        Numero = enderecoEntrega.Numero.TrimEnd(),
                        Bairro = enderecoEntrega.Bairro.TrimEnd(),
                        Cidade = enderecoEntrega.Cidade.Nome.TrimEnd(),
                        Estado = enderecoEntrega.Cidade.Provincia.Sigla.TrimEnd(),
                        Cep = enderecoEntrega.Cep.TrimEnd()
                    },
                    SimplesFaturamento = pedido.ComplementoPedidoVenda.SimplesFaturamento == true
                };
            // Returns null when no order has this number, so callers must handle a null result.
            return query.FirstOrDefault();
        }
    }
}
