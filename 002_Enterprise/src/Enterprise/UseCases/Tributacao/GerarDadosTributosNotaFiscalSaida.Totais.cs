/*
 * Computes the note-level tax header and totals from the per-item results, and clears PIS/COFINS
 * on the items of an advance-payment debit note. _AtualizarDadosNotaTributos first reads the
 * output note, its address for taxation and the client's government entity type. It then resolves
 * the IBGE city code through Aditivos and fills DadosNotaTributos by summing item fields over the
 * given list. _RemoverPISCofinsNotaDebitoPagamentoAntecipado only changes tracked complement rows.
 * Neither method calls SaveChanges, so the changes are persisted only when the caller saves the
 * shared context.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Totais da nota (DadosNotaTributos) a partir dos tributos dos itens e a retirada do PIS/COFINS da nota de débito
    /// de pagamento antecipado (tipo de nota de débito "06"), que só destaca IBS/CBS.
    /// </summary>
    public partial class GerarDadosTributosNotaFiscalSaida
    {
        /// <summary>
        /// Compared against the trimmed TipoNotaFiscalDebito of the complement, so a padded value
        /// such as "06 " still matches.
        /// </summary>
        private const string TIPO_NOTA_DEBITO_PAGAMENTO_ANTECIPADO = "06";

        private void _RemoverPISCofinsNotaDebitoPagamentoAntecipado(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var complemento = _ObterDadosComplementoNotaFiscalSaida(numeroOrdem, dbContext);

            // The null-conditional makes a missing complement count as not a debit note, so the
            // method returns without touching items; both conditions must hold to continue.
            if (complemento?.FinalidadeNFe != FinalidadeNFe.NotaDebito
                || complemento.TipoNotaFiscalDebito?.Trim() != TIPO_NOTA_DEBITO_PAGAMENTO_ANTECIPADO)
            {
                return;
            }

            // ToList loads the rows before they are changed, so each tracked entity is updated in
            // memory; the zeros reach the database only when the caller saves the context.
            foreach (var item in dbContext.ItensNotaFiscalSaidaComplemento.Where(p => p.NumeroOrdem == numeroOrdem).ToList())
            {
                item.PisBaseCalculo = 0;
                item.Pis = 0;
                item.PisValor = 0;
                item.CofinsBaseCalculo = 0;
                item.Cofins = 0;
                item.CofinsValor = 0;
            }
        }

        private void _AtualizarDadosNotaTributos(DadosNotaTributos dadosNotaTributos, List<DadosItemTributos> dadosItensTributos, EnterpriseDBContext dbContext)
        {
            var notaSaida = _ObterNotaFiscalSaida(dadosNotaTributos.NumeroDeOrdem, dbContext);
            var endereco = _ObterDadosEnderecoParaTributacao(dadosNotaTributos.NumeroDeOrdem, dbContext);
            var tipoEnteGovernamental = _ObterTipoEntidadeGovernamental(notaSaida.CodigoCliente, dbContext);

            // The IBGE code is stored as text in Aditivos, keyed by the city oid; when the address
            // is null or CidadeOid is not positive, no query runs and codigoIBGE stays null.
            var codigoIBGE = endereco is { CidadeOid: > 0 }
                ? dbContext.Aditivos
                    .Where(x => x.DadoAdicionalOid == Oid.DadoAdicional.CODIGO_MUNICIPIO_IBGE && x.ItemOid == endereco.CidadeOid)
                    .Select(x => x.ValorTexto)
                    .FirstOrDefault()
                : null;

            // Null, blank or non-numeric text fails TryParse and yields 0; for example, "1234567"
            // gives 1234567 and null gives 0.
            dadosNotaTributos.CodigoMunicipioFatoGeradorIBS = int.TryParse(codigoIBGE, out var codigoIBGEInt) ? codigoIBGEInt : 0;
            // Only a positive entity type is kept; zero or a negative value becomes 0 before the
            // byte cast.
            dadosNotaTributos.TipoEnteGovernamental = (byte)((int)tipoEnteGovernamental > 0 ? (int)tipoEnteGovernamental : 0);
            // Derived from the field set just above: 1 when a government entity type is present,
            // otherwise 0, so the two fields stay consistent.
            dadosNotaTributos.TipoOperacaoGovernamental = (byte)((dadosNotaTributos.TipoEnteGovernamental ?? 0) > 0 ? 1 : 0);
            dadosNotaTributos.PercentualRedutor = 0;
            // The complement's value wins whenever it is not null, even if it is blank; when the
            // complement or its field is null, the value already in the object is kept.
            dadosNotaTributos.TipoNotaFiscalDebito = _ObterDadosComplementoNotaFiscalSaida(dadosNotaTributos.NumeroDeOrdem, dbContext)?.TipoNotaFiscalDebito
                                                     ?? dadosNotaTributos.TipoNotaFiscalDebito;

            // Each total is a plain sum over the item list, and an empty list gives 0; for
            // example, items with ValorCBS 10.00 and 2.50 give TotalCBS 12.50.
            dadosNotaTributos.TotalBaseCalculoIBSCBS = dadosItensTributos.Sum(x => x.ValorBaseCalculoCBSIBS);
            dadosNotaTributos.TotalCBS = dadosItensTributos.Sum(x => x.ValorCBS);
            dadosNotaTributos.TotalIBS = dadosItensTributos.Sum(x => x.ValorIBS);
            dadosNotaTributos.TotalIBSEstado = dadosItensTributos.Sum(x => x.ValorIBSEstado);
            dadosNotaTributos.TotalIBSMunicipio = dadosItensTributos.Sum(x => x.ValorIBSMunicipio);
            dadosNotaTributos.TotalDiferimentoEstado = dadosItensTributos.Sum(x => x.ValorDiferimentoEstado);
            dadosNotaTributos.TotalDiferimentoMunicipio = dadosItensTributos.Sum(x => x.ValorDiferimentoMunicipio);
            dadosNotaTributos.TotalDiferimentoCBS = dadosItensTributos.Sum(x => x.ValorDiferimentoCBS);
            dadosNotaTributos.TotalIBSMonofasico = dadosItensTributos.Sum(x => x.ValorIBSMonofasico);
            dadosNotaTributos.TotalCBSMonofasica = dadosItensTributos.Sum(x => x.ValorCBSMonofasico);
            dadosNotaTributos.TotalIBSMonofasicoRetido = dadosItensTributos.Sum(x => x.ValorIBSMonofasicoRetido);
            dadosNotaTributos.TotalCBSMonofasicaRetido = dadosItensTributos.Sum(x => x.ValorCBSMonofasicoRetido);
            dadosNotaTributos.TotalImpostoSeletivo = dadosItensTributos.Sum(x => x.ValorImpostoSeletivo);
            // The note total comes only from the items' ValorItem, with no note-level amount added
            // here.
            dadosNotaTributos.TotalNotaFiscal = dadosItensTributos.Sum(x => x.ValorItem);
        }
    }
}
