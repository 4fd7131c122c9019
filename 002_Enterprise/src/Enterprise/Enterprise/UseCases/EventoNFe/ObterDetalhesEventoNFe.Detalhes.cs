/*
 * Builds the rows for the NF-e event detail screen. _ContinuarAposValidacoes loads the event (when
 * an Id is given) and its saved details, then the invoice for the order number through
 * _ObterDadosNota, which tries entry first and then exit. It returns either one invoice-level row
 * for delivery-date update events, or one row per invoice item that joins item taxes, product
 * data, the saved detail for that item and the order number of any referenced exit invoice.
 * _CriarItemNota fills the invoice-level fields shared by every row, and DadosNota and
 * DadosItemNota carry the projected invoice data. All reads use AsNoTracking.
 */
using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.EventoNFe
{
    /// <summary>
    /// Linhas da tela de detalhes de um evento de NF-e: a nota (entrada ou saída) e, por item, o detalhe já gravado no evento.
    /// </summary>
    public partial class ObterDetalhesEventoNFe
    {
        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            // Without an Id there is no event, so the detail list stays empty and every row gets a
            // temporary identifier instead of a DetalheId.
            var evento = input.Id.HasValue
                ? dbContext.EventosNotaFiscalEletronica.AsNoTracking().FirstOrDefault(p => p.Id == input.Id.Value)
                : null;

            var detalhes = evento is null
                ? new List<Models.EventoNotaFiscalEletronicaDetalhe>()
                : dbContext.DetalhesEventoNotaFiscalEletronica.AsNoTracking()
                    .Where(p => p.IdEventoNotaFiscalEletronica == evento.Id)
                    .ToList();

            var nota = _ObterDadosNota(input.NumeroOrdem, dbContext);

            // An order number with neither an entry nor an exit invoice returns an empty list, not
            // an error.
            if (nota is null)
            {
                return new Output { Itens = new List<OutputItem>() };
            }

            // If the user's data cannot be obtained, the company id falls back to 0 and the
            // long-description parameter is not queried.
            var empresaOid = obterDadosUsuario.Executar(input.UsuarioOid, dbContext).Resultado?.OidEmpresa ?? 0;
            var utilizarDescricaoLonga = empresaOid > 0 && _ObterParametroUtilizarDescricaoLongaProdutos(empresaOid, dbContext);

            // This event is per invoice, so a single row without item data is returned. Its new
            // date comes from the event and is null when no event was loaded.
            if (input.EventoOid == TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega)
            {
                return new Output
                {
                    Itens = new List<OutputItem>
                    {
                        _CriarItemNota(nota, evento, null, null) with
                        {
                            DataPrevisaoEntregaNova = evento?.DataPrevisaoEntrega
                        }
                    }
                };
            }

            // Taxes for the whole order are loaded once and matched to each item in memory.
            var tributos = dbContext.DadosItensTributos.AsNoTracking()
                .Where(p => p.NumeroDeOrdem == input.NumeroOrdem)
                .ToList();

            var itens = new List<OutputItem>();

            // Item is a string, so the order is textual; for example, "10" sorts before "2" unless
            // the values are padded.
            foreach (var itemNota in nota.Itens.OrderBy(p => p.Item))
            {
                // Items are compared after trimming, with null treated as empty, so " 1" matches
                // "1". The first matching detail wins.
                var detalhe = detalhes.FirstOrDefault(p => (p.Item ?? string.Empty).Trim() == (itemNota.Item ?? string.Empty).Trim());
                // Tax rows carry a numeric item number, so an item whose text is not numeric never
                // matches and its CBS and IBS values stay null.
                var tributo = tributos.FirstOrDefault(p => int.TryParse(itemNota.Item, out var numeroItem) && p.NumeroItem == numeroItem);

                // One product query runs per item. A missing product leaves the reference,
                // description, unit and product conversion factor null.
                var produto = dbContext.Produtos.AsNoTracking()
                    .Where(p => p.Codigo == itemNota.CodigoProduto)
                    .Select(p => new
                    {
                        p.Referencia,
                        p.DescricaoCurta,
                        DescricaoLonga = p.Complemento != null ? p.Complemento.DescricaoLonga : null,
                        p.Unidade1,
                        p.FatorConversao
                    })
                    .FirstOrDefault();

                // The long description is used only when the company parameter is on and the
                // product's long description is not blank; otherwise the short one is used.
                var descricao = utilizarDescricaoLonga && !string.IsNullOrWhiteSpace(produto?.DescricaoLonga)
                    ? produto.DescricaoLonga
                    : produto?.DescricaoCurta;

                // Maps the referenced access key to an exit invoice's order number. The result is
                // null when there is no key or no complement carries it.
                var numeroOrdemReferenciada = !string.IsNullOrWhiteSpace(detalhe?.ChaveAcessoNotaReferenciada)
                    ? dbContext.ComplementosNotaFiscalSaida.AsNoTracking()
                        .Where(p => p.ChaveDeAcessoNFe == detalhe.ChaveAcessoNotaReferenciada)
                        .Select(p => (int?)p.NumeroOrdem)
                        .FirstOrDefault()
                    : null;

                // The with expression copies the invoice-level row from _CriarItemNota and fills
                // in the item-specific fields.
                itens.Add(_CriarItemNota(nota, evento, detalhe, itemNota) with
                {
                    CodigoProduto = itemNota.CodigoProduto?.Trim(),
                    Referencia = produto?.Referencia?.Trim(),
                    DescricaoProduto = descricao?.Trim(),
                    QuantidadeNotaFiscal = itemNota.Quantidade,
                    UnidadeNotaFiscal = itemNota.Unidade?.Trim(),
                    ValorCBSNotaFiscal = tributo?.ValorCBS,
                    ValorIBSNotaFiscal = tributo?.ValorIBS,
                    QuantidadeDetalhe = detalhe?.Quantidade,
                    UnidadeDetalhe = detalhe?.Unidade?.Trim(),
                    ValorCBSDetalhe = detalhe?.ValorCBS,
                    ValorIBSDetalhe = detalhe?.ValorIBS,
                    UnidadeProduto = produto?.Unidade1?.Trim(),
                    FatorConversaoUnidade = itemNota.FatorConversao ?? produto?.FatorConversao,
                    NumeroOrdemNotaReferenciada = numeroOrdemReferenciada,
                    ChaveAcessoNotaReferenciada = detalhe?.ChaveAcessoNotaReferenciada?.Trim(),
                    ItemNotaReferenciada = detalhe?.ItemNotaReferenciada?.Trim(),
                    AtivoImobilizado = input.EventoOid == TipoEventoNotaFiscalEletronica.ItemImobilizado ? detalhe is not null : null
                });
            }

            return new Output { Itens = itens };
        }

        /// <summary>
        /// Builds the fields common to every row. A null detail produces a new GUID string in "N"
        /// format (32 hex digits, no hyphens) as a unique key, and a null itemNota leaves Item
        /// null.
        /// </summary>
        private static OutputItem _CriarItemNota(DadosNota nota, Models.EventoNotaFiscalEletronica evento,
            Models.EventoNotaFiscalEletronicaDetalhe detalhe, DadosItemNota itemNota)
        {
            return new OutputItem
            {
                EventoId = evento?.Id,
                DetalheId = detalhe?.Id,
                IdentificadorTemporario = detalhe is null ? Guid.NewGuid().ToString("N") : null,
                NumeroOrdem = nota.NumeroOrdem,
                NumeroNotaFiscal = nota.NumeroNota?.Trim(),
                Serie = nota.Serie?.Trim(),
                DataEmissao = nota.DataEmissao,
                DataSaida = nota.DataSaida,
                Destinatario = nota.Destinatario?.Trim(),
                Transportadora = nota.Transportadora?.Trim(),
                DataPrevisaoEntregaAtual = nota.DataPrevisaoEntrega,
                DataChegada = nota.DataChegada,
                RazaoSocialFornecedor = nota.RazaoSocialFornecedor?.Trim(),
                Item = itemNota?.Item?.Trim()
            };
        }

        /// <summary>
        /// Nota do número de ordem: primeiro a de entrada (eventos do adquirente), senão a de saída (eventos do emitente).
        /// </summary>
        private static DadosNota _ObterDadosNota(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            // The supplier name and the item list are subqueries inside the projection, so they
            // are read together with the note.
            var entrada = dbContext.NotasFiscaisEntradas.AsNoTracking()
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => new DadosNota
                {
                    NumeroOrdem = p.NumeroOrdem,
                    NumeroNota = p.NumeroNota,
                    Serie = p.Serie,
                    DataEmissao = p.DataEmissao,
                    DataChegada = p.DataChegada,
                    RazaoSocialFornecedor = dbContext.Pessoas.Where(q => q.Oid == p.OidFornecedor).Select(q => q.RazaoSocial).FirstOrDefault(),
                    Itens = p.ItensNota.Select(q => new DadosItemNota
                    {
                        Item = q.Item,
                        CodigoProduto = q.CodigoProduto,
                        Quantidade = q.Quantidade,
                        Unidade = q.Unidade,
                        FatorConversao = q.FatorConversao
                    }).ToList()
                })
                .FirstOrDefault();

            // Entry invoices take precedence: when one exists for the order number, the exit
            // tables are not read.
            if (entrada is not null)
            {
                return entrada;
            }

            // For exit invoices, DataSaida repeats DataEmissao, the customer name fills
            // Destinatario, and every item's FatorConversao is null. The per-item factor therefore
            // always falls back to the product's.
            return dbContext.NotasFiscaisSaidas.AsNoTracking()
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => new DadosNota
                {
                    NumeroOrdem = p.NumeroOrdem,
                    NumeroNota = p.NumeroNota,
                    Serie = p.Serie,
                    DataEmissao = p.DataEmissao,
                    DataSaida = p.DataEmissao,
                    Destinatario = dbContext.Pessoas.Where(q => q.Oid == p.CodigoCliente).Select(q => q.RazaoSocial).FirstOrDefault(),
                    Transportadora = p.Transportadora != null ? p.Transportadora.Nome : null,
                    Itens = p.ItensNota.Select(q => new DadosItemNota
                    {
                        Item = q.Item,
                        CodigoProduto = q.CodigoProduto,
                        Quantidade = q.Quantidade,
                        Unidade = q.Unidade,
                        FatorConversao = null
                    }).ToList()
                })
                .FirstOrDefault();
        }

        /// <summary>
        /// A projection of one invoice. Entry notes fill DataChegada and the supplier name, while
        /// exit notes fill DataSaida, Destinatario and Transportadora.
        /// </summary>
        private record DadosNota
        {
            public int NumeroOrdem { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public DateTime? DataEmissao { get; set; }
            public DateTime? DataSaida { get; set; }
            public DateTime? DataChegada { get; set; }
            public DateTime? DataPrevisaoEntrega { get; set; }
            public string Destinatario { get; set; }
            public string Transportadora { get; set; }
            public string RazaoSocialFornecedor { get; set; }
            public List<DadosItemNota> Itens { get; set; } = new();
        }

        private record DadosItemNota
        {
            public string Item { get; set; }
            public string CodigoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; }
            public decimal? FatorConversao { get; set; }
        }
    }
}
