/*
 * Collects every address linked to one CPF from many unrelated tables and returns them as one list
 * with duplicates removed. Executar checks the CPF first and only then calls _ObterNoBanco.
 * _ObterNoBanco runs one query per source, each turned into a list with ToList, and appends the
 * rows to a shared list. That list is then folded into a deduplicated list sorted by Logradouro.
 * Any exception raised along the way is caught in Executar and turned into an error result, so
 * callers always receive a ResultadoOperacao rather than a thrown exception.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.LGPD
{
    public class BuscarEnderecos
    {
        /// <summary>
        /// When Validadores.ValidarCpf rejects the input, the database is never queried and the
        /// result carries error code E000A. The message for that code comes from
        /// Erros.ObterMensagemErro, which receives a dictionary mapping the key %mensagem to the
        /// invalid-CPF text.
        /// </summary>
        public ResultadoOperacao<List<BuscarEnderecosOutput>> Executar(string cpf, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultado = Validadores.ValidarCpf(cpf) ? _ObterNoBanco(cpf, dbContext) : new ResultadoOperacao<List<BuscarEnderecosOutput>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string> { { "%mensagem", "CPF informado inválido." } }
                        )
                    }
                };

                return resultado;
            }
            catch (Exception ex)
            {
                // Catches failures from validation, message lookup, any of the queries and the
                // final merge, and wraps them in a result for the same list type.
                return ObterResultadoOperacaoParaExcecao<List<BuscarEnderecosOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// Builds one comma-prefixed address part so that empty parts leave no stray separators. A
        /// null, blank or INDETERMINADO value (checked without regard to case) gives an empty
        /// string; anything else is trimmed and prefixed. For example, " 12 " becomes ", 12" and
        /// "indeterminado" becomes "". The first part of each full address, the street, is trimmed
        /// directly instead, so it carries no leading comma.
        /// </summary>
        private static string FormatarTextoEndereco(string variavel)
        {
            return !string.IsNullOrWhiteSpace(variavel) && !variavel.ToUpper().Contains("INDETERMINADO") ? $", { variavel.Trim() }" : "";
        }

        private ResultadoOperacao<List<BuscarEnderecosOutput>> _ObterNoBanco(string cpf, EnterpriseDBContext dbContext)
        {
            var lista = new List<BuscarEnderecosOutput>();
            // This stripped form is compared against DadosLocaisNFe, Transportadoras,
            // DadosTransporteNfe and DadosNotaNfe. The other sources compare against cpf as
            // received, so whether a row matches depends on how each table stores its identifier.
            var cpfFormatado = FormatarTexto.RemoverCaracteresEspeciais(cpf);

            // City and province are included because both the Cidade and Uf columns and the full
            // address read Cidade.Nome and Cidade.Provincia.Sigla.
            lista.AddRange(dbContext.Enderecos.Include(c => c.Cidade).ThenInclude(p => p.Provincia).Where(e => e.Pessoa.Identificador.Trim() == cpf).Select(e => new BuscarEnderecosOutput
            {
                Logradouro = ($"{e.Rua}{FormatarTextoEndereco(e.Numero)}{FormatarTextoEndereco(e.Complemento)}").ToUpper(),
                Bairro = e.Bairro.ToUpper(),
                Cidade = e.Cidade.Nome.ToUpper(),
                Cep = e.Cep.ToUpper(),
                Uf = e.Cidade.Provincia.Sigla.ToUpper(),
                EnderecoCompleto = ($"{e.Rua.Trim()}{FormatarTextoEndereco(e.Numero)}{FormatarTextoEndereco(e.Complemento)}{FormatarTextoEndereco(e.Bairro)}{FormatarTextoEndereco(e.Cidade.Nome)}{FormatarTextoEndereco(e.Cep)}{FormatarTextoEndereco(e.Cidade.Provincia.Sigla)}").ToUpper()
            }).ToList());

            lista.AddRange(dbContext.DadosLocaisNFe.Where(x => x.Cnpj.Trim() == cpfFormatado).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = ($"{x.Logradouro}{FormatarTextoEndereco(x.Numero)}{FormatarTextoEndereco(x.Complemento)}").ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cidade = x.Municipio.ToUpper(),
                Uf = x.Uf.ToUpper(),
                Cep = x.Cep.ToUpper(),
                EnderecoCompleto = ($"{x.Logradouro.Trim()}{FormatarTextoEndereco(x.Numero)}{FormatarTextoEndereco(x.Complemento)}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Municipio)}{FormatarTextoEndereco(x.Cep)}{FormatarTextoEndereco(x.Uf)}").ToUpper()
            }).Distinct().ToList());

            lista.AddRange(dbContext.Transportadoras.Where(x => x.CgcCpf.Trim() == cpfFormatado).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = x.Endereco.ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cep = x.Cep.ToUpper(),
                Cidade = x.Cidade.ToUpper(),
                Uf = x.Estado.ToUpper(),
                EnderecoCompleto = ($"{x.Endereco.Trim()}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Cidade)}{FormatarTextoEndereco(x.Cep)}{FormatarTextoEndereco(x.Estado)}").ToUpper()
            }).ToList());

            // ComplementoNotaFiscalFaturamento is queried twice with the same filter. This pass
            // maps the delivery columns, and the next pass maps the main address columns of the
            // same rows, so one row can yield two addresses.
            lista.AddRange(dbContext.ComplementoNotaFiscalFaturamento.Where(x => x.Cgc.Trim() == cpf).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = x.EnderecoEntrega.ToUpper(),
                Bairro = x.BairroEntrega.ToUpper(),
                Cep = x.CepEntrega.ToUpper(),
                Cidade = x.Cidade.ToUpper(),
                Uf = x.Estado.ToUpper(),
                EnderecoCompleto = ($"{x.EnderecoEntrega.Trim()}{FormatarTextoEndereco(x.BairroEntrega)}{FormatarTextoEndereco(x.Cidade)}{FormatarTextoEndereco(x.CepEntrega)}{FormatarTextoEndereco(x.Estado)}").ToUpper()
            }).Distinct().ToList());

            lista.AddRange(dbContext.ComplementoNotaFiscalFaturamento.Where(x => x.Cgc.Trim() == cpf).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = ($"{x.Logradouro}{FormatarTextoEndereco(x.Numero)}{FormatarTextoEndereco(x.Complemento)}").ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cep = x.Cep.ToUpper(),
                Cidade = x.Cidade.ToUpper(),
                Uf = x.Estado.ToUpper(),
                EnderecoCompleto = ($"{x.Logradouro.Trim()}{FormatarTextoEndereco(x.Numero)}{FormatarTextoEndereco(x.Complemento)}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Cidade)}{FormatarTextoEndereco(x.Cep)}{FormatarTextoEndereco(x.Estado)}").ToUpper()
            }).ToList());

            // This source has no city or state columns, so Cidade and Uf stay null and the full
            // address ends at the CEP.
            lista.AddRange(dbContext.MUEFDPContabilista.Where(x => x.Cpf.Trim() == cpf).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = ($"{x.Rua}{FormatarTextoEndereco(x.Numero)}{FormatarTextoEndereco(x.Complemento)}").ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cep = x.Cep.ToUpper(),
                EnderecoCompleto = ($"{x.Rua.Trim()}{FormatarTextoEndereco(x.Numero)}{FormatarTextoEndereco(x.Complemento)}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Cep)}").ToUpper()
            }).ToList());

            // Only street, municipality and UF are mapped here; Bairro and Cep stay null.
            lista.AddRange(dbContext.DadosTransporteNfe.Where(x => x.Cpf.Trim() == cpfFormatado).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = x.Endereco.ToUpper(),
                Cidade = x.Municipio.ToUpper(),
                Uf = x.Uf.ToUpper(),
                EnderecoCompleto = ($"{x.Endereco.Trim()}{FormatarTextoEndereco(x.Municipio)}{FormatarTextoEndereco(x.Uf)}").ToUpper()
            }).ToList());

            lista.AddRange(dbContext.TransportadoraMotoristas.Where(x => x.CgcCpf.Trim() == cpf).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = x.Endereco.ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cidade = x.Cidade.ToUpper(),
                Uf = x.Estado.ToUpper(),
                Cep = x.Cep.ToUpper(),
                EnderecoCompleto = ($"{x.Endereco.Trim()}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Cidade)}{FormatarTextoEndereco(x.Cep)}{FormatarTextoEndereco(x.Estado)}").ToUpper()
            }).ToList());

            // This pass reads the customer address stored on the order itself. The next pass reads
            // the billing address from the related ComplementoPedidoVenda.
            lista.AddRange(dbContext.Pedidos.Where(x => x.CpfCnpjCliente.Trim() == cpf).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = ($"{x.EnderecoCliente}{FormatarTextoEndereco(x.NumeroCliente)}").ToUpper(),
                Bairro = x.BairroCliente.ToUpper(),
                Cidade = x.CidadeCliente.ToUpper(),
                Uf = x.UFCliente.ToUpper(),
                Cep = x.CepCliente.ToUpper(),
                EnderecoCompleto = ($"{x.EnderecoCliente.Trim()}{FormatarTextoEndereco(x.NumeroCliente)}{FormatarTextoEndereco(x.BairroCliente)}{FormatarTextoEndereco(x.CidadeCliente)}{FormatarTextoEndereco(x.CepCliente)}{FormatarTextoEndereco(x.UFCliente)}").ToUpper()
            }).ToList());

            // The billing number is appended to Logradouro but does not appear in
            // EnderecoCompleto. Two billing addresses that differ only by number therefore share a
            // full address and collapse in the final merge.
            lista.AddRange(dbContext.Pedidos.Include(p => p.ComplementoPedidoVenda).Where(p => p.CpfCnpjCliente.Trim() == cpf).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = ($"{x.ComplementoPedidoVenda.EnderecoFaturamento}{FormatarTextoEndereco(x.ComplementoPedidoVenda.NumeroFaturamento)}").ToUpper(),
                Bairro = x.ComplementoPedidoVenda.BairroFaturamento.ToUpper(),
                Cidade = x.ComplementoPedidoVenda.CidadeFaturamento.ToUpper(),
                Uf = x.ComplementoPedidoVenda.EstadoFaturamento.ToUpper(),
                Cep = x.ComplementoPedidoVenda.CepFaturamento.ToUpper(),
                EnderecoCompleto = ($"{x.ComplementoPedidoVenda.EnderecoFaturamento.Trim()}{FormatarTextoEndereco(x.ComplementoPedidoVenda.BairroFaturamento)}{FormatarTextoEndereco(x.ComplementoPedidoVenda.CidadeFaturamento)}" +
                $"{FormatarTextoEndereco(x.ComplementoPedidoVenda.CepFaturamento)}{FormatarTextoEndereco(x.ComplementoPedidoVenda.EstadoFaturamento)}").ToUpper()
            }).ToList());

            lista.AddRange(dbContext.DadosNotaNfe.Where(x => x.Cnpjd.Trim() == cpfFormatado).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = ($"{x.LogradouroDestinatario}{FormatarTextoEndereco(x.NumeroDestinatario)}").ToUpper(),
                Bairro = x.BairroDestinatario.ToUpper(),
                Cidade = x.MunicipioDestinatario.ToUpper(),
                Cep = x.CepDestinatario.ToUpper(),
                Uf = x.UFDestinatario.ToUpper(),
                EnderecoCompleto = ($"{x.LogradouroDestinatario.Trim()}{FormatarTextoEndereco(x.NumeroDestinatario)}{FormatarTextoEndereco(x.BairroDestinatario)}{FormatarTextoEndereco(x.MunicipioDestinatario)}{FormatarTextoEndereco(x.CepDestinatario)}{FormatarTextoEndereco(x.UFDestinatario)}").ToUpper()
            }).Distinct().ToList());

            // The matching order numbers are loaded into memory first. EF Core then translates
            // numeroPedidos.Contains into an IN filter on EntregasCliente. If the list is empty,
            // no delivery rows match.
            var numeroPedidos = dbContext.Pedidos.Where(x => x.CpfCnpjCliente.Trim() == cpf).Select(x => x.NumeroPedido).ToList();
            lista.AddRange(dbContext.EntregasCliente.Where(x => numeroPedidos.Contains(x.NumeroPedido)).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = x.Endereco.ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cidade = x.Cidade.ToUpper(),
                Cep = x.Cep.ToUpper(),
                Uf = x.Estado.ToUpper(),
                EnderecoCompleto = ($"{x.Endereco.Trim()}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Cidade)}{FormatarTextoEndereco(x.Cep)}{FormatarTextoEndereco(x.Estado)}").ToUpper()
            }).Distinct().ToList());

            // This path reaches orders through ClienteOid of the matching PessoasFisicas records
            // instead of the CpfCnpjCliente text. It can therefore find invoice addresses for
            // orders whose stored customer document does not match cpf.
            var Oid = dbContext.PessoasFisicas.Where(x => x.Identificador.Trim() == cpf).Select(x => x.Oid).ToList();
            var numeroPedidosTotais = dbContext.Pedidos.Where(x => Oid.Contains(x.ClienteOid)).Select(x => x.NumeroPedido).ToList();
            lista.AddRange(dbContext.ClienteNota.Where(x => numeroPedidosTotais.Contains(x.NumeroPedido)).Select(x => new BuscarEnderecosOutput
            {
                Logradouro = x.Endereco.ToUpper(),
                Bairro = x.Bairro.ToUpper(),
                Cidade = x.Cidade.ToUpper(),
                Uf = x.Uf.ToUpper(),
                Cep = x.Cep.ToUpper(),
                EnderecoCompleto = ($"{x.Endereco.Trim()}{FormatarTextoEndereco(x.Bairro)}{FormatarTextoEndereco(x.Cidade)}{FormatarTextoEndereco(x.Cep)}{FormatarTextoEndereco(x.Uf)}").ToUpper()
            }).Distinct().ToList());

            // The lambda's lista is the accumulator seeded with an empty list, not the outer list.
            // Each element is added only if no entry already held has the same EnderecoCompleto
            // after RemoverCaracteresEspeciaisEAcentos and if its own EnderecoCompleto is not
            // blank. For example, if Pedidos and EntregasCliente both produce "RUA A, 10, CENTRO",
            // only the first one reached is kept.
            return new ResultadoOperacao<List<BuscarEnderecosOutput>>
            {
                Resultado = lista.Aggregate(new List<BuscarEnderecosOutput>(), (lista, elemento) =>
                {
                    // SingleOrDefault expects at most one match. That holds because an element is
                    // added only when no equal normalized address is already present.
                    if (lista?.Where(x => x.EnderecoCompleto.RemoverCaracteresEspeciaisEAcentos() == elemento.EnderecoCompleto.RemoverCaracteresEspeciaisEAcentos()).SingleOrDefault() == null
                        && !string.IsNullOrWhiteSpace(elemento.EnderecoCompleto))
                        lista.Add(elemento);
                    // The accumulator is re-sorted after every step, so the final list is ordered
                    // by Logradouro. OrderBy is stable, so addresses with equal Logradouro keep
                    // the order in which they were added.
                    return lista.OrderBy(x => x.Logradouro).ToList();
                }),
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }

    /// <summary>
    /// One address row as returned to callers. Any field a source does not map is left null, for
    /// example Cidade and Uf for MUEFDPContabilista or Bairro and Cep for DadosTransporteNfe.
    /// </summary>
    public class BuscarEnderecosOutput
    {
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
        /// <summary>
        /// Uppercased comma-joined address used both for display and as the deduplication key in
        /// the final merge.
        /// </summary>
        public string EnderecoCompleto { get; set; }
    }
}
