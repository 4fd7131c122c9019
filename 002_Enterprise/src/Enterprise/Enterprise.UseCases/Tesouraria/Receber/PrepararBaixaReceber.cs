/*
 * Prepares a receivable settlement. Executar runs the inherited validation first and calls
 * PrepararDadosBaixa only if it succeeds, because that method reads _Dados, _dadosBaixar and
 * _dbContext. PrepararDadosBaixa creates one AtoFinanceiro and adds accumulated credit to each
 * tracked receivable, switching it to paid when that credit covers its value. It adds an action
 * and a payment for each receivable, then one financial fact per payment document. A single
 * history input collects properties from both loops and is passed to every fact. The output
 * carries the AtoFinanceiro and the requested account ids.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Services;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Historico;
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Produto;
using Enterprise.Utils;
using Enterprise.UseCases.Parametro;
using Enterprise.Web;
using GalraRo.Core;
using Enterprise.DB.TransactionContext;
using Enterprise.Exceptions;
using Newtonsoft.Json;

namespace Enterprise.UseCases.Tesouraria.Receber;
using PessoaBancaria = Enterprise.Models.PessoaBancaria;
public class PrepararBaixaReceber : ValidarBaixaReceber
{
    public new ResultadoOperacao<PrepararBaixaOutput> Executar(BaixaInput dados, EnterpriseDBContext dbContext)
    {
        // The result starts as a generic error, so any return before the success assignment
        // reports failure; validation failures overwrite only its code and message.
        var resultado = new ResultadoOperacao<PrepararBaixaOutput>
        {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = "Erro não tratado"
            }
        };

        // base.Executar is ValidarBaixaReceber's validation; any status other than SUCESSO stops
        // before any receivable is changed.
        var validarBaixa = base.Executar(dados, dbContext);
        if (validarBaixa.Status != StatusOperacao.SUCESSO)
        {
            resultado.Erro.CodigoErro = validarBaixa.Erro.CodigoErro;
            resultado.Erro.Mensagem = validarBaixa.Erro.Mensagem;
            return resultado;
        }

        var atoFinanceiroPreparado = PrepararDadosBaixa();
        var retorno = new PrepararBaixaOutput
        {
            AtoFinanceiro = atoFinanceiroPreparado,
            ContasOid = _Dados.Contas.Select(x => x.ContaOid).ToList()
        };

        resultado.Resultado = retorno;
        resultado.Status = StatusOperacao.SUCESSO;
        return resultado;
    }

    public override AtoFinanceiro PrepararDadosBaixa()
    {
        var contas = _dadosBaixar.Cast<ContaAReceber>().ToList();
        // This one history input object is reused for every receivable and every payment document
        // and is handed to each GerarFatoFinanceiro call.
        var historicoServices = new ObterHistoricoTesourariaInput()
        {
            Propriedades = new PropriedadeHistorico(),
            DbContext = _dbContext
        };
        decimal valorTotalCreditoDaParcela = 0.00M;
        // A blank or whitespace Observacao falls back to the fixed default text.
        var atoFinanceiro = GerarAtoFinanceiro(TipoDeAtoFinanceiro.Receber_Baixa, _Dados.DataPagamento, string.IsNullOrWhiteSpace(_Dados.Observacao) ? "Gerado pela baixa receber - ApiEnterprise" : _Dados.Observacao);
        foreach (var documentoBaixar in _dadosBaixar)
        {
            // The receivable is reloaded from the context by Oid and changed in place on that
            // tracked entity.
            var cr = _dbContext.ContasAReceber.FirstOrDefault(c => c.Oid == documentoBaixar.Oid);
            // The credit applied is the Valor the request gives for this account, not the
            // account's open balance.
            var creditoApurado = _Dados.Contas.Where(x => x.ContaOid == cr.Oid).FirstOrDefault().Valor;
            valorTotalCreditoDaParcela = creditoApurado;
            // For example, ValorNaMoeda1 100 with CreditoAcumulado 60 and a Valor of 40 reaches
            // 100 and is marked Pago below; a Valor of 30 reaches 90 and keeps its status.
            cr.CreditoAcumulado += creditoApurado;
            if (_Dados.Intercompany)
            {
                // The marker is added only when it is not already present, so settling the same
                // receivable again does not repeat it.
                if (string.IsNullOrWhiteSpace(cr.Observacao))
                    cr.Observacao = "INTERCOMPANY";
                else if (!cr.Observacao.Contains("INTERCOMPANY"))
                    cr.Observacao = cr.Observacao.TrimEnd() + "- INTERCOMPANY";
            }
            if (cr.CreditoAcumulado >= cr.ValorNaMoeda1)
            {
                cr.SituacaoOid = (int)SituacaoContasReceberPagar.Pago;
                cr.Pagamento = _Dados.DataPagamento.Date;
            }
            var acaoFinanceiraCreditoApurada = GerarAcaoFinanceira(cr.Oid, atoFinanceiro.Oid, _Dados.Usuario);
            // The payment type is principal when this settlement completed the receivable and
            // credit otherwise; its amount is this account's credit.
            var pgRecebimentoTitulo = GerarPagamento(cr.Oid, acaoFinanceiraCreditoApurada.Oid,
                (cr.SituacaoOid == (int)SituacaoContasReceberPagar.Pago) ? TipoPagamentoRecebimento.RECEBER_Principal : TipoPagamentoRecebimento.RECEBER_Credito, _MoedaOidPadrao, _Dados.DataPagamento, _Dados.Usuario, valorTotalCreditoDaParcela);
            historicoServices.Propriedades.Adicionar("DOCUMENTO", cr.Codigo);
            historicoServices.Propriedades.Adicionar("DataVencimento", cr.Vencimento);
            historicoServices.Propriedades.Adicionar("DescricaoDoDocumento", documentoBaixar.Nome);
            historicoServices.Propriedades.Adicionar("EMITENTE", documentoBaixar.Destinatario.Nome);
            historicoServices.Propriedades.Adicionar("RazaoSocialEmitente", documentoBaixar.Destinatario?.RazaoSocial);
            historicoServices.Propriedades.Adicionar("DESTINATARIO", documentoBaixar.Emitente.Nome);
            historicoServices.Propriedades.Adicionar("RazaoSocialDESTINATARIO", documentoBaixar.Emitente?.RazaoSocial);
            historicoServices.Propriedades.Adicionar("DocumentoComReferencia", $"{cr.Codigo} - {documentoBaixar.Emitente.Nome}");
            cr.DefinirDadosPadraoParaGravar(_Dados.Usuario, _dbContext);
        }

        // Both bank names are recomputed for each payment document, so a cash box or a bank with
        // no parent never carries over the previous document's names.
        PessoaBancaria contaCorrente = null;
        PessoaBancaria contaBancaria = null;
        foreach (var documentoFatoFinanceiroBaixa in _Dados.DocumentosFatoFinanceiro)
        {
            var caixaBancaria = _ObterCaixaBancaria(documentoFatoFinanceiroBaixa.ContaCaixaOid, _dbContext);
            // Only a non-cash box with an EscopoOid resolves a bank account, and that account's
            // own EscopoOid resolves the holder shown first in BANCO.
            if (caixaBancaria?.EscopoOid != null && caixaBancaria.Tipo != TipoDeCaixaBancaria.Caixa)
            {
                contaBancaria = _ObterPessoaBancaria(caixaBancaria?.EscopoOid!.ToInt32(), _dbContext);
            }
            else
                contaBancaria = null;

            if (contaBancaria?.EscopoOid != null)
                contaCorrente = _ObterPessoaBancaria(contaBancaria?.EscopoOid, _dbContext);
            else
                contaCorrente = null;

            var tipoDocumento = _ObterTipoDocumento(documentoFatoFinanceiroBaixa.TipoDocumentoOid, _dbContext);
            historicoServices.TpoOid = documentoFatoFinanceiroBaixa.TpoOid.ToInt32();
            historicoServices.Propriedades.Adicionar("DATAOPERACAO", _Dados.DataPagamento);
            historicoServices.Propriedades.Adicionar("TipoDeDocumentoFinanceiro", tipoDocumento.Nome ?? "");
            // When neither bank record resolves, this yields just "/".
            historicoServices.Propriedades.Adicionar("BANCO", $"{contaCorrente?.Nome}/{contaBancaria?.Nome}");
            historicoServices.Propriedades.Adicionar("ContaBancaria", caixaBancaria?.Nome ?? "");
            historicoServices.Propriedades.Adicionar("DocumentoDePagamento", documentoFatoFinanceiroBaixa.Numero);

            // Every payment document adds one positive fact to the same AtoFinanceiro with its own
            // type, box, currency and value.
            GerarFatoFinanceiro(atoFinanceiro.Oid,
                documentoFatoFinanceiroBaixa.TpoOid.ToInt32(),
                documentoFatoFinanceiroBaixa.ContaCaixaOid,
                tipoDocumento.Oid,
                documentoFatoFinanceiroBaixa.MoedaOid.ToInt32(),
                documentoFatoFinanceiroBaixa.Valor,
                Sinal.Positivo, _Dados.DataPagamento, historicoServices, _Dados.Usuario);
        }
        return atoFinanceiro;
    }
}
