/*
 * Loads invoice and assembly data for one order and flattens it into one row per invoice item,
 * returned as a cursor result. Executar opens a database context and passes it to
 * ObterDadosNotaFiscal, along with new user, address and phone lookup helpers. It copies the
 * returned status and error into a ResultadoOperacaoFox, and fills Resultado with rows only on
 * success. Every row repeats the same order, invoice, branch, seller, assembler and client fields;
 * only product code, description and quantity vary. Any exception raised along the way is turned
 * into a result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.UseCases.Comunicacao;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.MontagemMoveis;
using System;
using System.Linq;
using Enterprise.UseCases.Usuario;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterDadosImpressaoOrdemMontagem
    {
        /// <summary>
        /// testeUnitario is only forwarded to ObterDBContext.Obter, which picks the context, while
        /// numeroOrdem and usuarioOid go unchanged into the use case input.
        /// </summary>
        public ResultadoOperacaoFox Executar(int numeroOrdem, int usuarioOid, bool testeUnitario)
        {
            try
            {
                ResultadoOperacao<Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal.Output> output;

                // The context is disposed when the using block ends, and returning from inside the
                // block still disposes it before the caller gets the result.
                using (EnterpriseDBContext context = new ObterDBContext().Obter(testeUnitario))
                {
                    var obterDadosNotaFiscal = new Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal();
                    var input = new Enterprise.UseCases.MontagemMoveis.ObterDadosNotaFiscal.Input
                    {
                        NumeroOrdem = numeroOrdem,
                        UsuarioOid = usuarioOid
                    };

                    // The lookup helpers are created fresh on each call and handed to the use case
                    // together with the open context.
                    output = obterDadosNotaFiscal.Executar(input, context, new ObterDadosUsuario(), new ObterEnderecosPessoa(), new ObterTelefonesPessoa());

                    // Status and Erro are copied for every outcome, so an unsuccessful lookup
                    // still reports its error while Resultado stays unset.
                    ResultadoOperacaoFox resultado = new ResultadoOperacaoFox
                    {
                        Status = output.Status,
                        Erro = output.Erro
                    };

                    if (output.Status == StatusOperacao.SUCESSO)
                    {
                        // Builds one row per item, so an empty Itens list yields zero rows. A null
                        // Filial, Pedido, Montagem, Montadora, Cliente or Endereco throws
                        // NullReferenceException while the rows are enumerated, and the catch
                        // below handles it. For NotaFiscalSerie, invoice "123" with series "1"
                        // gives "123/1", while a blank or whitespace series gives just "123". The
                        // full addresses join street, district, city, state and postal code as "L
                        // - B - C - E - CEP: P". Null parts concatenate as empty text, so the
                        // separators always remain.
                        resultado.Resultado = output.Resultado.Itens
                            .Select(p => new CursorOrdemMontagem
                            {
                                NumeroOrdem = output.Resultado.NumeroOrdem,
                                NotaFiscal = output.Resultado.NumeroNotaFiscal,
                                Serie = output.Resultado.Serie,
                                NotaFiscalSerie = output.Resultado.NumeroNotaFiscal + (!string.IsNullOrWhiteSpace(output.Resultado.Serie) ? "/" + output.Resultado.Serie : string.Empty),
                                Filial = output.Resultado.Filial.Codigo,
                                Vendedor = output.Resultado.Pedido.CodigoVendedor,
                                ObservacaoPedido = output.Resultado.Pedido.Observacao,
                                CodigoProduto = p.Codigo,
                                Descricao = p.Descricao,
                                Quantidade = p.Quantidade,
                                OrdemMontagem = output.Resultado.Montagem.NumeroOrdemMontagem,
                                PrevisaoMontagem = output.Resultado.Montagem.DataPrevisao,
                                CodigoMontadora = output.Resultado.Montagem.Montadora.Codigo,
                                NomeMontadora = output.Resultado.Montagem.Montadora.Nome,
                                TelefoneMontadora = output.Resultado.Montagem.Montadora.Telefone,
                                EnderecoMontagem = output.Resultado.Montagem.Endereco.Logradouro,
                                BairroMontagem = output.Resultado.Montagem.Endereco.Bairro,
                                CidadeMontagem = output.Resultado.Montagem.Endereco.Cidade,
                                EstadoMontagem = output.Resultado.Montagem.Endereco.Estado,
                                CepMontagem = output.Resultado.Montagem.Endereco.Cep,
                                EnderecoCompletoMontagem = output.Resultado.Montagem.Endereco.Logradouro + " - " + output.Resultado.Montagem.Endereco.Bairro + " - " + output.Resultado.Montagem.Endereco.Cidade + " - " + output.Resultado.Montagem.Endereco.Estado + " - CEP: " + output.Resultado.Montagem.Endereco.Cep,
                                NomeCliente = output.Resultado.Cliente.Nome,
                                TelefoneCliente = output.Resultado.Cliente.Telefone,
                                EnderecoCliente = output.Resultado.Cliente.Endereco.Logradouro,
                                BairroCliente = output.Resultado.Cliente.Endereco.Bairro,
                                CidadeCliente = output.Resultado.Cliente.Endereco.Cidade,
                                EstadoCliente = output.Resultado.Cliente.Endereco.Estado,
                                CepCliente = output.Resultado.Cliente.Endereco.Cep,
                                EnderecoCompletoCliente = output.Resultado.Cliente.Endereco.Logradouro + " - " + output.Resultado.Cliente.Endereco.Bairro + " - " + output.Resultado.Cliente.Endereco.Cidade + " - " + output.Resultado.Cliente.Endereco.Estado + " - CEP: " + output.Resultado.Cliente.Endereco.Cep
                            }).ConverterListaParaCursorFox();
                    }

                    return resultado;
                }
            }
            catch (Exception e)
            {
                // Failures from opening the context, running the use case or building rows all end
                // here, so callers always receive a ResultadoOperacaoFox rather than an exception.
                var erro = ResultadoOperacaoFox.ObterResultadoExcecao(e);

                return erro;
            }
        }   

        /// <summary>
        /// Holds one flat row per invoice item. OrdemMontagem and PrevisaoMontagem are nullable, so
        /// a missing assembly number or forecast date passes through unchanged.
        /// </summary>
        private record CursorOrdemMontagem
        {
            public int NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public string Serie { get; set; }
            public string NotaFiscalSerie { get; set; }
            public string Filial { get; set; }
            public string Vendedor { get; set; }
            public string ObservacaoPedido { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public decimal Quantidade { get; set; }
            public int? OrdemMontagem { get; set; }
            public DateTime? PrevisaoMontagem { get; set; }
            public string CodigoMontadora { get; set; }
            public string NomeMontadora { get; set; }
            public string TelefoneMontadora { get; set; }
            public string EnderecoMontagem { get; set; }
            public string BairroMontagem { get; set; }
            public string CidadeMontagem { get; set; }
            public string EstadoMontagem { get; set; }
            public string CepMontagem { get; set; }
            public string EnderecoCompletoMontagem { get; set; }
            public string NomeCliente { get; set; }
            public string TelefoneCliente { get; set; }
            public string EnderecoCliente { get; set; }
            public string BairroCliente { get; set; }
            public string CidadeCliente { get; set; }
            public string EstadoCliente { get; set; }
            public string CepCliente { get; set; }
            public string EnderecoCompletoCliente { get; set; }
        }
    }
}
