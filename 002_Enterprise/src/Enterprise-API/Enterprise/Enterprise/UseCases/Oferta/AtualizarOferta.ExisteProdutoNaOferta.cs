/*
 * Checks an offer being updated against other offers for product clashes. It loads the offer,
 * builds its new validity window from the input (falling back to the stored values), and reads its
 * branches, payment plans and customers. Other offers that share a branch and a plan and have the
 * same registered-customer flag then pass through date, time, customer and identified-sale
 * filters. Their products that are still available are collected.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Oferta
{
    public partial class AtualizarOferta
    {
        /// <summary>
        /// Verifica se os produtos da oferta já estão em outra oferta na mesma condição de pagamento, na mesma filial,
        /// para o mesmo cliente, dentro do novo período de validade (início da oferta até a DataTermino/horários informados).
        /// Mesmas regras da verificação feita ao cadastrar produtos na oferta (CadastrarProdutosOferta).
        /// Retorna: (existe, nomes das ofertas encontradas, produtos encontrados).
        /// </summary>
        private Tuple<bool, List<string>, List<string>> ExisteProdutoNaOferta(List<string> produtosNumeroExterno, AtualizarOfertaInput input)
        {
            using EnterpriseDBContext dbContext = new ObterDBContext().Obter();

            // Single throws if the offer does not exist, so the caller must pass an existing
            // OidOferta.
            Promocao oferta = dbContext.Promocoes.AsNoTracking().Single(p => p.Oid == input.OidOferta);

            DateTime inicio = oferta.Inicio.Date;
            // The end date falls back from input.DataTermino to the stored Termino, then to
            // Inicio. An offer with no end date is treated as lasting one day.
            DateTime termino = (input.DataTermino ?? oferta.Termino ?? oferta.Inicio).Date;
            // TimeSpan.Parse throws on malformed text. For example, "08:30" becomes 8h30, and a
            // blank value keeps the stored time.
            TimeSpan? horarioInicio = !string.IsNullOrWhiteSpace(input.HoraInicio) ? TimeSpan.Parse(input.HoraInicio) : oferta.HorarioInicio;
            TimeSpan? horarioTermino = !string.IsNullOrWhiteSpace(input.HoraTermino) ? TimeSpan.Parse(input.HoraTermino) : oferta.HorarioTermino;
            // The day plus the start time, so "08:30" gives 08:30 on the start day. With no time,
            // the value stays at midnight.
            DateTime inicioCompleto = inicio + (horarioInicio ?? TimeSpan.Zero);
            DateTime terminoCompleto = termino + (horarioTermino ?? TimeSpan.Zero);

            List<int> filiais = dbContext.ItensAutorizados.Where(ia => ia.OidItem == input.OidOferta).Select(ia => ia.OidPessoa).ToList();
            List<int> planos = dbContext.PromocoesPlano.Where(pp => pp.OidPromocao == input.OidOferta).Select(pp => pp.OidPlanoPagamento).ToList();
            List<int> clientes = dbContext.PromocoesCliente.Where(pc => pc.OidPromocao == input.OidOferta).Select(pc => pc.OidCliente).ToList();
            bool clienteAssociado = clientes.Count > 0;
            bool vendaIdentificada = input.ValidaParaVendaIdentificada.HasValue ? input.ValidaParaVendaIdentificada.Value : oferta.VendaIdentificada == 1;
            int clienteCadastrado = input.ValidaParaClienteDoProgramaRelacionamento.HasValue ? (input.ValidaParaClienteDoProgramaRelacionamento.Value ? 1 : 0) : oferta.ClienteCadastrado;

            // Ofertas candidatas: outras ofertas das mesmas filiais e condições de pagamento
            List<int> ofertasMesmaFilial = dbContext.ItensAutorizados.Where(ia => ia.OidItem != input.OidOferta && filiais.Contains(ia.OidPessoa)).Select(ia => ia.OidItem).Distinct().ToList();
            List<int> ofertasMesmoPlano = dbContext.PromocoesPlano.Where(pp => pp.OidPromocao != input.OidOferta && planos.Contains(pp.OidPlanoPagamento)).Select(pp => pp.OidPromocao).Distinct().ToList();
            // A candidate needs both a shared branch and a shared plan. If this offer has no
            // branches or no plans, the list is empty and the result is false.
            List<int> candidatas = ofertasMesmaFilial.Intersect(ofertasMesmoPlano).ToList();

            List<Promocao> promocoes = dbContext.Promocoes.AsNoTracking().Where(p => candidatas.Contains(p.Oid) && p.ClienteCadastrado == clienteCadastrado).ToList();

            var encontrados = new List<(string NomeOferta, string CodigoProduto)>();

            foreach (Promocao p in promocoes)
            {
                DateTime pInicio = p.Inicio.Date;
                DateTime pTermino = (p.Termino ?? p.Inicio).Date;

                // This is a day-level overlap test. For example, days 1–10 against days 5–20
                // overlap because termino 10 falls within 5–20.
                bool periodoSobreposto = (inicio >= pInicio && inicio <= pTermino) || (termino >= pInicio && termino <= pTermino)
                    || (pInicio >= inicio && pInicio <= termino) || (pTermino >= inicio && pTermino <= termino);
                if (!periodoSobreposto)
                    continue;

                DateTime pInicioCompleto = pInicio + (p.HorarioInicio ?? TimeSpan.Zero);
                DateTime pTerminoCompleto = pTermino + (p.HorarioTermino ?? TimeSpan.Zero);
                // An offer with neither time set always counts as overlapping. Otherwise the full
                // date-and-time instants are compared, including the case where the other offer
                // fits entirely inside this one.
                bool horarioSobreposto = (p.HorarioInicio == null && p.HorarioTermino == null)
                    || (terminoCompleto >= pInicioCompleto && terminoCompleto <= pTerminoCompleto)
                    || (inicioCompleto >= pInicioCompleto && inicioCompleto <= pTerminoCompleto)
                    || (pInicioCompleto >= inicioCompleto && pTerminoCompleto <= terminoCompleto);
                if (!horarioSobreposto)
                    continue;

                bool pTemClientes = dbContext.PromocoesCliente.Any(pc => pc.OidPromocao == p.Oid);
                // When this offer has customers, the other offer must share at least one of them.
                if (clienteAssociado && !dbContext.PromocoesCliente.Any(pc => pc.OidPromocao == p.Oid && clientes.Contains(pc.OidCliente)))
                    continue;
                if (vendaIdentificada && p.VendaIdentificada != 1)
                    continue;
                // An open offer (not identified, no customers) clashes only with offers that are
                // also open.
                if (!vendaIdentificada && !clienteAssociado && (p.VendaIdentificada == 1 || pTemClientes))
                    continue;

                // Produtos da outra oferta com quantidade ainda disponível
                List<string> produtos = dbContext.ProdutosPromocao
                    .Where(pp => pp.OidPromocao == p.Oid && produtosNumeroExterno.Contains(pp.CodigoExterno1))
                    .ToList()
                    .Where(pp => ((pp.QuantidadeOfertada ?? 0) - ((pp.QuantidadeReservada ?? 0) + (pp.QuantidadeVendida ?? 0))) > 0)
                    .Select(pp => pp.CodigoExterno1)
                    .ToList();

                // Each product adds one entry per offer, so the same code can appear several
                // times.
                encontrados.AddRange(produtos.Select(codigo => (p.Nome, codigo)));
            }

            // Item2 holds the distinct offer names sorted alphabetically. Item3 holds the distinct
            // product codes in the order they were found.
            return new Tuple<bool, List<string>, List<string>>(
                encontrados.Count > 0,
                encontrados.Select(e => e.NomeOferta).Distinct().OrderBy(n => n).ToList(),
                encontrados.Select(e => e.CodigoProduto).Distinct().ToList());
        }
    }
}
