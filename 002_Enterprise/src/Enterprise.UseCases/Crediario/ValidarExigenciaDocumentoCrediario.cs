/*
 * Decides whether an order still lacks a required customer document: the result is true when a
 * document rule applies and the customer has no qualifying attachments. A rule applies when an
 * Aditivo with DadoAdicionalOid EXIGIR_DOCUMENTO_CLIENTE_CREDIARIO and ValorTexto starting with
 * "S" is joined to either the forecast's document type or its payment plan's document type. All
 * queries are untracked, and any exception becomes a failure result.
 */
using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.Crediario;
public class ValidarExigenciaDocumentoCrediario
{
    public ResultadoOperacao<bool> Executar(int numeroPedido, EnterpriseDBContext dbContext)
    {
        try
        {
            // Starts as success with false; only the no-attachment case flips it.
            var ret = new ResultadoOperacao<bool>() { Status = StatusOperacao.SUCESSO, Resultado = false, Erro = null };
            int possuiAnexo;
            // The payment-plan query runs only when the document-type query finds nothing.
            var possuiDoc = _VerificarPedido(numeroPedido, dbContext) || _VerificarVendaFinanceira(numeroPedido, dbContext);
            // The count runs only when a document is required; a required document with 0
            // attachments gives true, and with 2 attachments gives false.
            if (possuiDoc && (possuiAnexo = _ObterQuantidadeAnexosCliente(numeroPedido, dbContext)) == 0)
            {
                ret.Resultado = true;
            }
            return ret;
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    private bool _VerificarPedido(int numeroPedido, EnterpriseDBContext dbContext)
    {
        // Joins the forecast's TipoDocumento to Aditivo.ItemOid and ignores forecasts whose
        // TipoDocumento is 7 or below.
        var ret = dbContext.PrevisoesPedidos
            .AsNoTracking()
            .Join(dbContext.Aditivos,
                a => a.TipoDocumento,
                b => b.ItemOid,
                (a, b) => new { PrevisaoPedido = a, Aditivo = b })
            .Where(p => p.PrevisaoPedido.Pedido.NumeroPedido == numeroPedido)
            .Where(p => p.PrevisaoPedido.TipoDocumento > 7)
            .Where(p => p.Aditivo.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.TipoDocumento.EXIGIR_DOCUMENTO_CLIENTE_CREDIARIO)
            .Where(p => p.Aditivo.ValorTexto.StartsWith("S"))
            .Any();
        return ret;
    }

    private bool _VerificarVendaFinanceira(int numeroPedido, EnterpriseDBContext dbContext)
    {
        // Reaches the document type through the carência parcel, plan parcel and payment plan, for
        // forecasts with CarenciaParcelaOid above 7.
        var ret = dbContext.PrevisoesPedidos
                    .AsNoTracking()
                    .Join(dbContext.Aditivos,
                        a => a.CarenciaParcela.ParcelaPlano.PlanoPagamento.TipoDeDocumentoOid,
                        b => b.ItemOid,
                        (a, b) => new { PrevisaoPedido = a, Aditivo = b })
                    .Where(p => p.PrevisaoPedido.Pedido.NumeroPedido == numeroPedido)
                    .Where(p => p.PrevisaoPedido.CarenciaParcelaOid > 7)
                    .Where(p => p.Aditivo.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.TipoDocumento.EXIGIR_DOCUMENTO_CLIENTE_CREDIARIO)
                    .Where(p => p.Aditivo.ValorTexto.StartsWith("S"))
                    .Any();
        return ret;
    }

    private int _ObterQuantidadeAnexosCliente(int numeroPedido, EnterpriseDBContext dbContext)
    {
        // Counts attachments whose EntidadeOid equals the order's ClienteOid and whose ItemExterno
        // has non-null DadoTexto.
        var ret = dbContext.Pedidos
            .AsNoTracking()
            .Join(dbContext.Anexos,
                a => a.ClienteOid,
                b => b.EntidadeOid,
                (a, b) => new { Pedido = a, Anexo = b })
            .Where(p => p.Pedido.NumeroPedido == numeroPedido)
            .Where(p => p.Anexo.ItemExterno.DadoTexto != null)
            .Count();
        return ret;
    }
}
