/*
 * Looks up one issued sales invoice by its order number, maps it into a flat
 * NotaFiscalVendaEmitida record and wraps it in a ResultadoOperacao. Executar hands off to
 * _ObterNoBanco, which builds the filtered query with related entities, takes the first match and
 * sets status and error. Any exception in either method becomes an error result through
 * ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria
{

    public class BuscarNotaFiscalVendaEmitida
    {

        /// <summary>
        /// The caller supplies and owns the context. Both this method and _ObterNoBanco catch
        /// failures, so callers get an error result rather than an exception.
        /// </summary>
        public ResultadoOperacao<NotaFiscalVendaEmitida> Executar(int numOrd, EnterpriseDBContext dbContext)
        {

            try
            {                
                return this._ObterNoBanco(numOrd, dbContext);

            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<NotaFiscalVendaEmitida>.Obter(ex);
            }
        }


        public ResultadoOperacao<NotaFiscalVendaEmitida> _ObterNoBanco(int numOrd, EnterpriseDBContext dbContext)
        {

            // Rows with no attached XML pass the second filter, while rows with one pass only when
            // its TipoXml is 1. The Include calls load the related entities that the mapping below
            // reads.
            var query = dbContext.NotasFiscaisSaidas
                .Where(n => n.NumeroOrdem == numOrd)
                .Where(n => n.NotaEletronicaXml != null ? n.NotaEletronicaXml.TipoXml == 1 : true)
                .Include(x => x.VendaRegistradaCaixa)
                .Include(x => x.ComplementoNotaFiscalSaida)
                .Include(x => x.NotaEletronicaXml)
                .Include(x => x.Transportadora);
                
            try
            {


                var lista = query.ToList();

                // Only the first matching row is mapped. A missing Transportadora gives false, a
                // null or false Atualizado gives 0, and a missing XML gives an empty string.
                var nota = query.FirstOrDefault().Pipe(d => new NotaFiscalVendaEmitida
                {
                    NumeroOrdem = d.NumeroOrdem,
                    NumeroPedido = d.VendaRegistradaCaixa.NumeroPedido,
                    DataEmissao = d.DataEmissao.ToString("yyyy-MM-dd"),
                    CodigoTransportadora = d.CodigoTransportadora,
                    TransportadoraEmiteEtiquetaFreteRapido = d.Transportadora?.EmiteEtiquetaFreteRapido ?? default,
                    ChaveDeAcessoNFe = d.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe,
                    ReciboNFe = d.ComplementoNotaFiscalSaida.ReciboNFe,
                    SituacaoNFe = d.ComplementoNotaFiscalSaida.SituacaoNFe.Trim(),
                    Cfop = d.Cfop,
                    Atualiz = d.Atualizado == true ? 1 : 0,
                    NumeroNota = d.NumeroNota.Trim(),
                    Serie = d.Serie.Trim(),
                    XML_NFe = d.NotaEletronicaXml == null ? "" : d.NotaEletronicaXml.ArquivoXml,
                });

                // A null note gives status ERRO with code E000A, and "%mensagem" in its message
                // template is replaced by not-found text naming numOrd. Otherwise the status is
                // SUCESSO and Erro is null.
                return new ResultadoOperacao<NotaFiscalVendaEmitida>()
                {
                    Resultado = nota,
                    Erro = (nota != null) ? null : new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                            codigoErro: "E000A",
                            new Dictionary<string, string>()
                            {
                            { "%mensagem", $"Nota {numOrd} não encontrada ou não atende aos critérios" }
                        })
                    },
                    Status = nota != null ? StatusOperacao.SUCESSO : StatusOperacao.ERRO
                };

            } catch(Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<NotaFiscalVendaEmitida>.Obter(ex);
            }

        }
    }
}
