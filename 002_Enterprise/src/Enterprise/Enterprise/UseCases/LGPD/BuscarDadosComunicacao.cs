/*
 * Gathers the phone numbers and e-mail addresses stored against one CPF across many tables of the
 * Enterprise database, and returns them as a deduplicated, sorted list of type/value pairs.
 * Executar validates the CPF, wraps every outcome in a ResultadoOperacao, and hands the lookup to
 * _ObterNoBanco. That method runs one query per source table and column, appending the results to
 * a single list in a fixed order. Phones are normalized through FormatarTextoTelefone, and e-mails
 * are trimmed and upper-cased. Duplicates are then collapsed using ObterChaveComparacao, so when
 * two entries share a comparison key, the one from the earlier source wins.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.LGPD
{
    public class BuscarDadosComunicacao
    {
        /// <summary>
        /// Returns ERRO with code E000A when Validadores.ValidarCpf rejects the input, and
        /// otherwise the lookup result. Any exception raised inside the try, including those from
        /// the queries or the deduplication, is turned into a result by
        /// ObterResultadoOperacaoParaExcecao instead of propagating. The cpf is passed on
        /// unchanged, so _ObterNoBanco sees it exactly as the caller sent it.
        /// </summary>
        public ResultadoOperacao<List<BuscarDadosComunicacaoOutput>> Executar(string cpf, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                if (Validadores.ValidarCpf(cpf))
                    return _ObterNoBanco(cpf, dbContext);
                else
                    return new ResultadoOperacao<List<BuscarDadosComunicacaoOutput>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", "CPF informado inválido." } })
                        }
                    };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<BuscarDadosComunicacaoOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// Normalizes a phone by trimming it, stripping leading zeros and then removing inner
        /// spaces; null or whitespace yields an empty string, which the deduplication later
        /// discards. Example: " 011 98765 4321" becomes "11 98765 4321" after trimming and zero
        /// removal, then "11987654321". Only spaces are removed, so other separators such as
        /// hyphens or parentheses stay.
        /// </summary>
        private static string FormatarTextoTelefone(string? variavel)
        {
            return !String.IsNullOrWhiteSpace(variavel)
                ? variavel.Trim().TrimStart('0').Replace(" ", "")
                : "";
        }

        /// <summary>
        /// Builds the key that decides whether two values are the same contact. The regex keeps the
        /// last eight characters of the digits-only form, so "11987654321" and "(11) 98765-4321"
        /// both give "87654321" and count as one number. Values with fewer than eight digits, such
        /// as most e-mails, fall back to the trimmed original text.
        /// </summary>
        private static string ObterChaveComparacao(string? valor)
        {
            var match = Regex.Match(FormatarTexto.RemoverCaracteresNaoNumericos(valor), @"(.{8})\s*$");
            return match.Success ? match.ToString() : (valor?.Trim() ?? "");
        }

        /// <summary>
        /// Each block below queries one table and appends its rows, and the order of the blocks
        /// decides which entry survives deduplication. Some blocks match on cpfFormatado and others
        /// on the raw cpf, always trimming the stored column first, so a row is found only if its
        /// stored form equals that exact variant.
        /// </summary>
        private ResultadoOperacao<List<BuscarDadosComunicacaoOutput>> _ObterNoBanco(string cpf, DB.EnterpriseDBContext dbContext)
        {
            var dadosComunicacao = new List<BuscarDadosComunicacaoOutput>();
            // Key used by the blocks that compare against the cleaned CPF rather than the raw
            // input.
            var cpfFormatado = FormatarTexto.RemoverCaracteresEspeciais(cpf);

            // ToList runs each query immediately; the final projection calls the static helpers,
            // which EF Core evaluates on the client after the rows are fetched.
            dadosComunicacao.AddRange(dbContext.DadosLocaisNFe
                .Where(x => x.Cnpj.Trim() == cpfFormatado && x.Telefone.ToString() != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone.ToString()).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.DadosLocaisNFe
                .Where(x => x.Cnpj.Trim() == cpfFormatado && x.Email != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.Email.Trim().ToUpper().ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ClienteNota
                .Where(x => x.Cnpj.Trim() == cpf && x.Telefone != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.DadosNotaNfe
                .Where(x => x.Cnpjd.Trim() == cpfFormatado && x.Telefone.ToString() != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone.ToString()).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.DadosNotaNfe
                .Where(x => x.Cnpjd.Trim() == cpfFormatado && x.Email != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.Email.Trim().ToUpper().ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ComplementoNotaFiscalFaturamento
                .Where(x => x.Cgc.Trim() == cpf && x.Telefone != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone).ToUpper(),
                })
                .ToList()
            );

            // Without a null filter, a missing phone reaches FormatarTextoTelefone, which returns
            // an empty string that the deduplication then drops.
            dadosComunicacao.AddRange(dbContext.Transportadoras
                .Where(x => x.CgcCpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.MUEFDPContabilista
                .Where(x => x.Cpf.Trim() == cpf)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.MUEFDPContabilista
                .Where(x => x.Cpf.Trim() == cpf)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.Email.Trim().ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.MUSPEDCTBSignatario
                .Where(x => x.Cpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.MUSPEDCTBSignatario
                .Where(x => x.Cpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.Email.Trim().ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ReinfR1000
                .Where(x => x.ContatoCpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "CELULAR",
                    Valor = FormatarTextoTelefone(x.ContatoCelular).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ReinfR1000
                .Where(x => x.ContatoCpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.ContatoTelefone).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ReinfR1000
                .Where(x => x.ContatoCpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.ContatoEmail.Trim().ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ReinfR2099
                .Where(x => x.ResponsavelCpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.ResponsavelTelefone).ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.ReinfR2099
                .Where(x => x.ResponsavelCpf.Trim() == cpfFormatado)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.ResponsavelEmail.Trim().ToUpper(),
                })
                .ToList()
            );

            dadosComunicacao.AddRange(dbContext.TransportadoraMotoristas
                .Where(x => x.CgcCpf.Trim() == cpf)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "TELEFONE",
                    Valor = FormatarTextoTelefone(x.Telefone).ToUpper(),
                })
                .ToList()
            );

            // Matches the order's client document exactly, without trimming, and reads the e-mail
            // from the related ComplementoPedidoVenda loaded through Include.
            dadosComunicacao.AddRange(dbContext.Pedidos.Include(x => x.ComplementoPedidoVenda)
                .Where(x => x.CpfCnpjCliente == cpf && x.ComplementoPedidoVenda.Email != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = "E-MAIL",
                    Valor = x.ComplementoPedidoVenda.Email.Trim().ToUpper(),
                })
                .ToList()
            );

            // Collects the Oid of every Pessoa whose trimmed Identificador equals the raw cpf; the
            // next query uses this list as a filter, so an empty list yields no Comunicacoes rows.
            List<int> oid = dbContext.Pessoas
                .Where(x => x.Identificador.Trim() == cpf)
                .Select(x => x.Oid)
                .ToList();

            // Tipo comes from the upper-cased name of the Itens row that matches the entry's
            // Categoria. Values containing '@' are treated as e-mails and only trimmed, and
            // anything else goes through phone normalization.
            dadosComunicacao.AddRange(dbContext.Comunicacoes
                .Where(x => oid.Contains(x.ItemOid) && x.Valor != null)
                .Select(x => new BuscarDadosComunicacaoOutput
                {
                    Tipo = dbContext.Itens
                        .Where(y => y.Oid == x.Categoria.Oid)
                        .Select(y => y.Nome)
                        .First().ToUpper(),
                    Valor = x.Valor.Contains('@') ? x.Valor.Trim().ToUpper() : FormatarTextoTelefone(x.Valor).ToUpper()
                })
                .ToList()
            );

            // Aggregate folds the collected list into a new one, adding an element only when its
            // Valor is non-blank and no element already kept has the same comparison key. Because
            // each kept key is unique, SingleOrDefault finds at most one match. Example: a
            // TELEFONE "11987654321" followed by a CELULAR "987654321" share the key "87654321",
            // so only the first is kept, along with its Tipo.
            return new ResultadoOperacao<List<BuscarDadosComunicacaoOutput>>
            {
                Resultado = dadosComunicacao
                    .Aggregate(new List<BuscarDadosComunicacaoOutput>(), (List<BuscarDadosComunicacaoOutput> lista, BuscarDadosComunicacaoOutput elemento) =>
                    {
                        if (lista?.Where(x => !String.IsNullOrWhiteSpace(x.Valor) && !String.IsNullOrWhiteSpace(elemento.Valor) && ObterChaveComparacao(x?.Valor) ==
                        ObterChaveComparacao(elemento?.Valor) ).SingleOrDefault() == null && !String.IsNullOrWhiteSpace(elemento.Valor))
                            lista.Add(elemento);
                        // The accumulator is re-sorted by Valor after every step, so the returned
                        // list is ordered by Valor rather than by source.
                        return lista
                            .OrderBy(x => x.Valor)
                            .ToList();
                    })!,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// One contact entry: Tipo is a label such as TELEFONE, CELULAR, E-MAIL or an upper-cased
        /// category name, and Valor is the normalized, upper-cased value.
        /// </summary>
        public class BuscarDadosComunicacaoOutput
        {
            public string Tipo { get; set; }
            public string Valor { get; set; }
        }
    }
}
