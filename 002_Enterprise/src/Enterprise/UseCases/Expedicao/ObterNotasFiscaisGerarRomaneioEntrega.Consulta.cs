/*
 * Lists outgoing invoices that have an expedition record, to build a delivery manifest.
 * _ContinuarAposValidacoes starts from the base query built by _ConsultarNotasComExpedicao and
 * narrows it by number, series, access key and issue dates. It collects the distinct order numbers
 * and can add other invoices of the same customers issued within a number of days before the
 * database date. _MontarNotaFiscal then loads each order number on its own, reading the invoice,
 * complement, expedition, latest attendance history and related lookups. The built lines are
 * sorted by itinerary, issue date and order number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Oids;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Expedicao
{
    public partial class ObterNotasFiscaisGerarRomaneioEntrega
    {
        /// <summary>
        /// Notas fiscais de saída com expedição (ExpedicCad) para montar o romaneio de entrega, com os dados
        /// do último histórico de atendimento (HistEntCad): transportadora, motorista, responsável, previsão,
        /// volumes e endereço de transbordo.
        /// </summary>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            // notasBase carries only the branch, itinerary, delivery type and route filters, so
            // the same-customer step below can reuse it without the number, series, key and date
            // filters.
            var notasBase = _ConsultarNotasComExpedicao(input, dbContext);

            // A separate variable keeps the filters below off notasBase, since each Where returns
            // a new query and leaves the source unchanged.
            var consulta = notasBase;

            if (!string.IsNullOrWhiteSpace(input.NumeroNota))
                consulta = consulta.Where(p => p.Nota.NumeroNota == input.NumeroNota);

            if (!string.IsNullOrWhiteSpace(input.Serie))
                consulta = consulta.Where(p => p.Nota.Serie == input.Serie);

            if (!string.IsNullOrWhiteSpace(input.ChaveAcesso))
                consulta = consulta.Where(p => p.Nota.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe == input.ChaveAcesso);

            if (input.DataEmissaoInicial.HasValue)
            {
                // Only the date part is kept, so the whole start day is included from midnight.
                DateTime dataInicial = input.DataEmissaoInicial.Value.Date;
                consulta = consulta.Where(p => p.Nota.DataEmissao >= dataInicial);
            }

            if (input.DataEmissaoFinal.HasValue)
            {
                // The end bound is exclusive at midnight of the next day, so any time on the final
                // day matches; for example, a final date of 10/03 14:00 becomes DataEmissao <
                // 11/03 00:00.
                DateTime dataFinal = input.DataEmissaoFinal.Value.Date.AddDays(1);
                consulta = consulta.Where(p => p.Nota.DataEmissao < dataFinal);
            }

            // The query runs here, and Distinct keeps each order number once. When nothing
            // matches, the list is empty, the same-customer step is skipped and the output has no
            // invoices.
            List<int> numerosOrdem = consulta.Select(p => p.Nota.NumeroOrdem).Distinct().ToList();

            // Demais notas dos mesmos clientes emitidas nos últimos dias informados.
            if (input.IncluirDemaisNotasMesmoCliente && numerosOrdem.Count > 0)
            {
                // Customers of the invoices already found. The in-memory order numbers are sent to
                // the database as a Contains list.
                List<int> clientes = dbContext.NotasFiscaisSaidas
                    .Where(p => numerosOrdem.Contains(p.NumeroOrdem))
                    .Select(p => p.CodigoCliente)
                    .Distinct()
                    .ToList();

                // Negative day counts are clamped to zero, which keeps only invoices issued from
                // the start of the database's current day. For example, a database date of 15/03
                // with 7 days gives a limit of 08/03 00:00.
                DateTime dataLimite = obterDataHoraBD.Executar(dbContext).Date.AddDays(-Math.Max(input.QuantidadeDiasRetroagirNotasMesmoCliente, 0));

                // These extra invoices come from notasBase, so they still meet the branch,
                // itinerary, delivery type and route filters but ignore the number, series, key
                // and date filters.
                numerosOrdem.AddRange(notasBase
                    .Where(p => clientes.Contains(p.Nota.CodigoCliente))
                    .Where(p => p.Nota.DataEmissao >= dataLimite)
                    .Select(p => p.Nota.NumeroOrdem)
                    .ToList());

                // Drops order numbers that the filters found and that were also added again as
                // same-customer invoices.
                numerosOrdem = numerosOrdem.Distinct().ToList();
            }

            // Each order number costs one _MontarNotaFiscal call with several database queries.
            // Sorting runs in memory on the built lines, and a missing itinerary counts as 0, so
            // those lines come first.
            var notasFiscais = numerosOrdem
                .Select(numeroOrdem => _MontarNotaFiscal(numeroOrdem, dbContext))
                .OrderBy(p => p.Itinerario ?? 0)
                .ThenBy(p => p.DataEmissao)
                .ThenBy(p => p.NumeroOrdem)
                .ToList();

            return new Output
            {
                NotasFiscais = notasFiscais
            };
        }

        /// <summary>
        /// Pairs an invoice with the delivery type of its expedition, so filters can test both in
        /// one query.
        /// </summary>
        private record NotaComExpedicao
        {
            public Models.NotaFiscalSaida Nota { get; init; }
            public string TipoEntrega { get; init; }
        }

        /// <summary>
        /// Notas não canceladas, atualizadas, com expedição, filtradas pela filial, itinerário, tipo de entrega e roteiro.
        /// </summary>
        private static IQueryable<NotaComExpedicao> _ConsultarNotasComExpedicao(Input input, EnterpriseDBContext dbContext)
        {
            // The inner join drops invoices with no expedition row. Only invoices that are not
            // cancelled and are marked updated pass.
            var consulta = dbContext.NotasFiscaisSaidas.AsNoTracking()
                .Join(dbContext.Expedicoes.AsNoTracking(), a => a.NumeroOrdem, b => b.NumeroOrdemNota,
                    (a, b) => new NotaComExpedicao { Nota = a, TipoEntrega = b.TipoEntrega })
                .Where(p => p.Nota.DataCancelamento == null && p.Nota.Atualizado == true);

            if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
                consulta = consulta.Where(p => p.Nota.CodigoFilial == input.CodigoFilial);

            // An itinerary of zero or less means no itinerary filter.
            if (input.Itinerario > 0)
                consulta = consulta.Where(p => p.Nota.ComplementoNotaFiscalSaida.Itinerario == input.Itinerario);

            if (!string.IsNullOrWhiteSpace(input.TipoEntrega))
                consulta = consulta.Where(p => p.TipoEntrega == input.TipoEntrega);

            if (!string.IsNullOrWhiteSpace(input.CodigoRoteiro))
                consulta = consulta.Where(p => p.Nota.CodigoRoteiro == input.CodigoRoteiro);

            return consulta;
        }

        /// <summary>
        /// Builds one manifest line for an order number. Single throws when the invoice or its
        /// expedition is missing or repeated. A missing complement, history, carrier, driver,
        /// route, customer, address or seller only leaves the matching fields null.
        /// </summary>
        private static OutputNotaFiscal _MontarNotaFiscal(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var nota = dbContext.NotasFiscaisSaidas.AsNoTracking().Single(p => p.NumeroOrdem == numeroOrdem);

            var complemento = dbContext.ComplementosNotaFiscalSaida.AsNoTracking()
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => new { p.Itinerario, p.ChaveDeAcessoNFe })
                .FirstOrDefault();

            var expedicao = dbContext.Expedicoes.AsNoTracking().Single(p => p.NumeroOrdemNota == numeroOrdem);

            // The latest history wins: the most recent DataHistorico, with ties broken by the
            // highest Id.
            var historico = dbContext.HistoricosAtendimentosExpedicao.AsNoTracking()
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .OrderByDescending(p => p.DataHistorico)
                .ThenByDescending(p => p.Id)
                .FirstOrDefault();

            // The carrier comes from the history when it is filled there, otherwise from the
            // invoice. Trailing spaces are trimmed before the lookup, and a blank code skips it.
            string codigoTransportadora = (!string.IsNullOrWhiteSpace(historico?.CodigoTransportadora) ? historico.CodigoTransportadora : nota.CodigoTransportadora)?.TrimEnd();

            var transportadora = string.IsNullOrWhiteSpace(codigoTransportadora) ? null : dbContext.Transportadoras.AsNoTracking()
                .Where(p => p.CodigoTran == codigoTransportadora)
                .Select(p => new { p.Nome, p.Placa, p.TipoTransporte })
                .FirstOrDefault();

            // The driver comes only from the history, so with no history or a blank CPF no driver
            // lookup runs and Motorista is null.
            string cpfMotorista = historico?.CpfMotorista?.TrimEnd();
            string motorista = string.IsNullOrWhiteSpace(cpfMotorista) ? null : dbContext.TransportadoraMotoristas.AsNoTracking()
                .Where(p => p.CgcCpf == cpfMotorista)
                .Select(p => p.Nome)
                .FirstOrDefault()?.TrimEnd();

            string codigoRoteiro = nota.CodigoRoteiro?.TrimEnd();
            string roteiro = string.IsNullOrWhiteSpace(codigoRoteiro) ? null : dbContext.Roteiros.AsNoTracking()
                .Where(p => p.Codigo == codigoRoteiro)
                .Select(p => p.Descricao)
                .FirstOrDefault()?.TrimEnd();

            var cliente = dbContext.Pessoas.AsNoTracking()
                .Where(p => p.Oid == nota.CodigoCliente)
                .Select(p => new { p.Nome, p.Identificador, p.ClasseOid })
                .FirstOrDefault();

            // True only when the customer has the differentiated-delivery additional data with
            // text value "S".
            bool possuiRegimeEntregaDiferenciado = dbContext.Aditivos
                .Any(p => p.ItemOid == nota.CodigoCliente && p.DadoAdicionalOid == (int)CodigosDadoAdicional.PossuiRegimeEntregaDiferenciado && p.ValorTexto == "S");

            // The customer's address with the lowest Oid is used as the base for the delivery
            // address.
            var endereco = dbContext.Enderecos.AsNoTracking()
                .Where(p => p.PessoaOid == nota.CodigoCliente)
                .OrderBy(p => p.Oid)
                .Select(p => new { p.Rua, p.Numero, p.Complemento, p.Bairro, Cidade = p.Cidade.Nome })
                .FirstOrDefault();

            string enderecoEntrega = _Juntar(", ", endereco?.Rua, endereco?.Numero);
            // Neighbourhood and city from the expedition take precedence over the customer's
            // address and fall back to it when blank.
            string bairroEntrega = !string.IsNullOrWhiteSpace(expedicao.BairroEntrega) ? expedicao.BairroEntrega.TrimEnd() : endereco?.Bairro?.TrimEnd();
            string cidadeEntrega = !string.IsNullOrWhiteSpace(expedicao.CidadeEntrega) ? expedicao.CidadeEntrega.TrimEnd() : endereco?.Cidade?.TrimEnd();

            // Weight is quantity times product unit weight, counting a missing unit weight as 0,
            // and the values are summed in memory after ToList. An invoice with no items gives 0.
            decimal pesoTotal = dbContext.ItensNotasFiscaisSaidas
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => p.Quantidade * ((decimal?)p.Produto.PesoUnitario ?? 0))
                .ToList()
                .Sum();

            string codigoVendedor = nota.CodigoVendedor?.TrimEnd();
            // When no seller name is found, Vendedor falls back to the seller code.
            string vendedor = string.IsNullOrWhiteSpace(codigoVendedor) ? null : dbContext.Vendedores.AsNoTracking()
                .Where(p => p.Codigo == codigoVendedor)
                .Select(p => p.Nome)
                .FirstOrDefault()?.TrimEnd();

            // TipoPessoaCliente is "J" for the legal-entity class, "F" for any other class and
            // null when no customer is found. TransportadoraTerceirizada compares the trimmed
            // transport type with the number text of the outsourced enum value.
            return new OutputNotaFiscal
            {
                Itinerario = complemento?.Itinerario,
                CodigoFilial = nota.CodigoFilial?.TrimEnd(),
                NumeroOrdem = nota.NumeroOrdem,
                NumeroNota = nota.NumeroNota?.TrimEnd() ?? string.Empty,
                Serie = nota.Serie?.TrimEnd() ?? string.Empty,
                DataEmissao = nota.DataEmissao,
                NomeCliente = cliente?.Nome?.TrimEnd(),
                QuantidadeVolumeCD = historico?.QuantidadeVolumeCD,
                QuantidadeVolumeLoja = historico?.QuantidadeVolumeLoja,
                EnderecoTransbordo = historico?.EnderecoTransbordo?.TrimEnd(),
                ValorNotaFiscal = nota.ValorContabil,
                PesoTotalMercadorias = pesoTotal,
                EnderecoEntrega = enderecoEntrega,
                BairroEntrega = bairroEntrega,
                CidadeEntrega = cidadeEntrega,
                Transportadora = transportadora?.Nome?.TrimEnd(),
                Placa = transportadora?.Placa?.TrimEnd(),
                CodigoRoteiro = codigoRoteiro,
                Roteiro = roteiro,
                Motorista = motorista,
                ResponsavelEntrega = historico?.ResponsavelEntrega?.TrimEnd(),
                PrevisaoEntrega = historico?.DataPrevisaoEntrega,
                Observacao = historico?.Observacao?.TrimEnd(),
                ChaveAcesso = complemento?.ChaveDeAcessoNFe?.TrimEnd(),
                CgcCliente = cliente?.Identificador?.TrimEnd(),
                ClienteOid = nota.CodigoCliente,
                TipoPessoaCliente = cliente is null ? null : (cliente.ClasseOid == Oid.Classificacao.Pessoa.JURIDICA ? "J" : "F"),
                PossuiRegimeEntregaDiferenciado = possuiRegimeEntregaDiferenciado,
                // Nota de outras saídas (sem pedido de venda), como a simples remessa.
                NotaFiscalSimplesRemessaOutrasSaidas = nota.NumeroPedido <= 0,
                TransportadoraTerceirizada = transportadora?.TipoTransporte?.Trim() == ((int)TipoTransporte.Terceirizado).ToString(),
                CpfMotorista = cpfMotorista,
                CodigoTransportadora = codigoTransportadora,
                NumeroPedido = nota.NumeroPedido,
                TipoEntrega = expedicao.TipoEntrega?.TrimEnd(),
                Vendedor = vendedor ?? codigoVendedor,
                EnderecoCompletoEntrega = _Juntar(" - ", enderecoEntrega, endereco?.Complemento?.TrimEnd(), bairroEntrega, cidadeEntrega),
                ModeloNF = nota.ModeloNF?.TrimEnd(),
            };
        }

        /// <summary>
        /// Joins only the non-blank parts, trimmed, so a missing piece leaves no doubled separator.
        /// For example, (", ", "Rua A", null) gives "Rua A", and all blank parts give an empty
        /// string.
        /// </summary>
        private static string _Juntar(string separador, params string[] partes)
        {
            return string.Join(separador, partes.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }
    }
}
