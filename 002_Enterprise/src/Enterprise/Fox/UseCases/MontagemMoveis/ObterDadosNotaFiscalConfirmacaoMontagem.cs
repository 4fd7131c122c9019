/*
 * Runs the furniture-assembly invoice lookup for a Fox caller and converts its outcome into a
 * ResultadoOperacaoFox. It opens a database context, hands it to the ObterDadosNotaFiscal use case
 * along with user, address and phone lookups, and copies back the status and error. On success,
 * the invoice header and each of its items are flattened into rows of CursorDadosNotaFiscal, which
 * CursorFox then converts. Any exception is turned into a result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterDadosNotaFiscalConfirmacaoMontagem
    {
        /// <summary>
        /// testeUnitario only chooses which context ObterDBContext supplies. Resultado is filled
        /// only when the inner use case reports SUCESSO.
        /// </summary>
        public ResultadoOperacaoFox Executar(int numeroOrdem, int usuarioOid, bool testeUnitario)
        {
            ResultadoOperacaoFox resultado;
            try
            {
                using EnterpriseDBContext dbContext = new ObterDBContext().Obter(testeUnitario);
                Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal obterDadosNotaFiscal = new Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal();
                var parametrosOperacao = new Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal.Input() { NumeroOrdem = numeroOrdem, UsuarioOid = usuarioOid };
                // Fresh instances of the user, address and phone lookups are created on every call
                // and passed in for the inner use case to use.
                var resultadoOperacao = obterDadosNotaFiscal.Executar(parametrosOperacao, dbContext,
                    new Enterprise.UseCases.Usuario.ObterDadosUsuario(), new Enterprise.UseCases.Endereco.ObterEnderecosPessoa(),
                    new Enterprise.UseCases.Comunicacao.ObterTelefonesPessoa());
                // Status and Erro are copied whatever the outcome, so a failed lookup reaches the
                // caller with its error and no Resultado.
                resultado = new ResultadoOperacaoFox() { Status = resultadoOperacao.Status, Erro = resultadoOperacao.Erro};
                if (resultadoOperacao.Status == StatusOperacao.SUCESSO)
                {
                    // Each item becomes one row, and the header, client, freight and assembly
                    // values are repeated on every row. An invoice with three items gives three
                    // rows with the same NomeCliente, and one with no items gives no rows.
                    // DataPrevisao is split into two fields: 14:05 on a given day gives that day
                    // at midnight plus the text "14:05", and a null DataPrevisao leaves both null.
                    resultado.Resultado = CursorFox.ConverterListaParaCursorFox(resultadoOperacao.Resultado.Itens.Select(p =>
                    new CursorDadosNotaFiscal()
                    {
                        NumeroOrdem = resultadoOperacao.Resultado.NumeroOrdem,
                        NotaFiscal = resultadoOperacao.Resultado.NumeroNotaFiscal,
                        Serie = resultadoOperacao.Resultado.Serie,
                        Filial = resultadoOperacao.Resultado.Filial.Nome,
                        DataEmissao = resultadoOperacao.Resultado.DataEmissao,
                        Valor = resultadoOperacao.Resultado.Valor,
                        Pedido = resultadoOperacao.Resultado.Pedido.NumeroPedido,
                        CodigoProduto = p.Codigo,
                        Descricao = p.Descricao,
                        QuantidadeSaida = p.Quantidade,
                        Unidade = p.Unidade,
                        QuantidadeEstoque = p.QuantidadeEstoque,
                        QuantidadeNaoEntregueExpedicao = p.QuantidadeNaoEntregueExpedicao,
                        QuantidadeNaoEntregueFutura = p.QuantidadeNaoEntregueFutura,

                        NomeCliente = resultadoOperacao.Resultado.Cliente.Nome,
                        Endereco = resultadoOperacao.Resultado.Cliente.Endereco.Logradouro,
                        Bairro = resultadoOperacao.Resultado.Cliente.Endereco.Bairro,
                        Cidade = resultadoOperacao.Resultado.Cliente.Endereco.Cidade,
                        Estado = resultadoOperacao.Resultado.Cliente.Endereco.Estado,
                        Telefone = resultadoOperacao.Resultado.Cliente.Telefone,

                        NumeroOrdemFrete = resultadoOperacao.Resultado.Frete.NumeroOrdemFrete,
                        ValorFrete = resultadoOperacao.Resultado.Frete.Valor,
                        DataVenda = resultadoOperacao.Resultado.DataVenda,

                        CodigoMontadora = resultadoOperacao.Resultado.Montagem.Montadora.Codigo,
                        Montadora = resultadoOperacao.Resultado.Montagem.Montadora.Nome,
                        DataPrevisaoMontagem = resultadoOperacao.Resultado.Montagem.DataPrevisao?.Date,
                        HoraPrevisaoMontagem = resultadoOperacao.Resultado.Montagem.DataPrevisao?.ToString("HH:mm"),
                        Responsavel = resultadoOperacao.Resultado.Montagem.Responsavel
                    }));
                }
            }
            catch (Exception ex)
            {
                // Failures from opening the context, running the use case or building the cursor
                // all end here, so callers get a result instead of an exception.
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Private row shape handed to CursorFox; its properties set the fields each row carries.
        /// </summary>
        private record CursorDadosNotaFiscal()
        {
            public int NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public string Serie { get; set; }
            public string Filial { get; set; }
            public DateTime DataEmissao { get; set; }
            public decimal Valor { get; set; }
            public int Pedido { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public decimal QuantidadeSaida { get; set; }
            public string Unidade { get; set; }
            public decimal QuantidadeEstoque { get; set; }
            /// <summary>
            /// Nullable like their source values, so a missing quantity stays null rather than
            /// becoming zero.
            /// </summary>
            public decimal? QuantidadeNaoEntregueExpedicao { get; set; }
            public decimal? QuantidadeNaoEntregueFutura { get; set; }
            public string NomeCliente { get; set; }
            public string Endereco { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string Estado { get; set; }
            public string Telefone { get; set; }
            public string NumeroOrdemFrete { get; set; }
            public decimal? ValorFrete { get; set; }
            public DateTime? DataVenda { get; set; }
            public string CodigoMontadora { get; set; }
            public string Montadora { get; set; }
            /// <summary>
            /// Holds only the date part; the time of day is kept separately as text in
            /// HoraPrevisaoMontagem.
            /// </summary>
            public DateTime? DataPrevisaoMontagem { get; set; }
            public string HoraPrevisaoMontagem { get; set; }
            public string Responsavel { get; set; }
        }

    }
}
