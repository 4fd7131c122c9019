/*
 * Prepares the settlement of accounts payable. Executar runs the inherited validation first, and
 * only when that succeeds does it build the financial records through PrepararDadosBaixa.
 * PrepararDadosBaixa reads inherited state: _Dados holds the request, _dadosBaixar the loaded
 * payables, and _dbContext the context. For each payable it adds the settled amount to the
 * accumulated credit, may change the status, and creates an acao financeira and a pagamento under
 * one ato financeiro. It then creates a negative fato financeiro for each payment document, and
 * one history input collects properties from both loops.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.Utils;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Enterprise.UseCases.Tesouraria.Pagar
{
    using PessoaBancaria = Enterprise.Models.PessoaBancaria;
    using CaixaBancaria = Enterprise.Models.CaixaBancaria;
    using Categoria = Enterprise.Models.Categoria;
    public class PrepararBaixaPagar : ValidarBaixaPagar
    {
        /// <summary>
        /// On failure the result carries the validation's code and message; on success it carries
        /// the ato financeiro and the account ids. SaveChanges is not called anywhere here.
        /// </summary>
        public ResultadoOperacao<PrepararBaixaOutput> Executar(BaixaInput dados,
            EnterpriseDBContext dbContext)
        {
            // The result stays a generic E000A failure unless the final assignments mark it
            // SUCESSO.
            var result = new ResultadoOperacao<PrepararBaixaOutput>()
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = "Erro não tratado",
                },
            };

            // PrepararDadosBaixa is reached only when this validation reports SUCESSO, because it
            // reads the request and payables this step works with.
            var validacao = base.Executar(dados, dbContext);

            if (validacao.Status != StatusOperacao.SUCESSO)
            {
                result.Erro.CodigoErro = validacao.Erro.CodigoErro;
                result.Erro.Mensagem = validacao.Erro.Mensagem;

                return result;
            }

            AtoFinanceiro atoFinanceiro = PrepararDadosBaixa();

            // ContasOid follows the order of the request's Contas, with any duplicate ids kept.
            var retorno = new PrepararBaixaOutput()
            {
                AtoFinanceiro = atoFinanceiro,
                ContasOid = _Dados.Contas.Select(x => x.ContaOid).ToList()
            };

            result.Resultado = retorno;
            result.Status = StatusOperacao.SUCESSO;
            return result;
        }

        #region Métodos

        /// <summary>
        /// Preparar instancias de <seealso cref="AtoFinanceiro" />
        /// <seealso cref="Pagamento" /> e <seealso cref="AcaoFinanceira" />
        /// </summary>
        public override AtoFinanceiro PrepararDadosBaixa()
        {
            var cpcs = _dadosBaixar.Cast<ContaAPagar>().ToList();

            var obterHistoricoInput = new Historico.ObterHistoricoTesourariaInput()
            {
                Propriedades = new Historico.PropriedadeHistorico(),
                DbContext = _dbContext,
            };

            // Holds the amount settled for the current payable; it is reassigned on each
            // iteration, not summed.
            decimal totalPago = 0.00M;

            // A single Pagar_Baixa ato groups every acao and fato created below, and each one is
            // linked to it through atoFinanceiro.Oid.
            var atoFinanceiro = GerarAtoFinanceiro(TipoDeAtoFinanceiro.Pagar_Baixa,
                _Dados.DataPagamento, "Gerado pela baixa Pagar - ApiEnterprise");

            foreach (var documentoBaixar in _dadosBaixar)
            {
                
                var cp = _dbContext.ContasAPagar
                        .FirstOrDefault(c => c.Oid == documentoBaixar.Oid);
                // The amount comes from the first Contas entry whose ContaOid matches this
                // payable.
                totalPago = _Dados.Contas
                          .Where(x => x.ContaOid == cp.Oid).FirstOrDefault().Valor;

                // Example: a CreditoAcumulado of 600 plus a settlement of 400 gives 1000.
                cp.CreditoAcumulado = cp.CreditoAcumulado + totalPago;

                // The INTERCOMPANY marker is added at most once: an empty note becomes
                // "INTERCOMPANY", "NF 12  " becomes "NF 12- INTERCOMPANY", and a note that already
                // contains the marker is left unchanged.
                if (_Dados.Intercompany)
                {
                    if (string.IsNullOrWhiteSpace(cp.Observacao))
                    {
                        cp.Observacao = "INTERCOMPANY";
                    }
                    else if (!cp.Observacao.Contains("INTERCOMPANY"))
                    {
                        cp.Observacao = cp.Observacao.TrimEnd() + "- INTERCOMPANY";
                    }
                }

                // The status changes to 2346 and the payment date is stamped (with the time
                // dropped) only when the credit reaches the original value. With a ValorNaMoeda1
                // of 1000, a credit of 1000 qualifies and 999.99 does not.
                if (cp.CreditoAcumulado >= cp.ValorNaMoeda1)
                {
                    cp.SituacaoOid = 2346;
                    cp.Pagamento = _Dados.DataPagamento.Date;
                }

                var acaoFinanceira = GerarAcaoFinanceira(cp.Oid,
                    atoFinanceiro.Oid, _Dados.Usuario);

                // The pagamento type follows the status set above: PAGAR_Principal once the
                // payable is at 2346, PAGAR_Credito otherwise. It records totalPago in
                // _MoedaOidPadrao.
                Pagamento pagamento = GerarPagamento(cp.Oid,
                   acaoFinanceira.Oid,
                   cp.SituacaoOid == 2346 ? TipoPagamentoRecebimento.PAGAR_Principal : TipoPagamentoRecebimento.PAGAR_Credito,
                   _MoedaOidPadrao, _Dados.DataPagamento,
                   _Dados.Usuario, totalPago);

                // These payable, emitente and destinatario properties go into the shared history
                // input, which is later passed to every fato financeiro.
                obterHistoricoInput.Propriedades.Adicionar("DOCUMENTO", cp.Codigo);
                obterHistoricoInput.Propriedades.Adicionar("DataVencimento", cp.Vencimento);
                obterHistoricoInput.Propriedades.Adicionar("DescricaoDoDocumento", documentoBaixar.Nome);
                obterHistoricoInput.Propriedades.Adicionar("EMITENTE", documentoBaixar.Emitente.Nome);
                obterHistoricoInput.Propriedades.Adicionar("RazaoSocialEmitente", documentoBaixar.Emitente?.RazaoSocial);
                obterHistoricoInput.Propriedades.Adicionar("DESTINATARIO", documentoBaixar.Destinatario.Nome);
                obterHistoricoInput.Propriedades.Adicionar("RazaoSocialDESTINATARIO", documentoBaixar.Destinatario?.RazaoSocial);
                obterHistoricoInput.Propriedades.Adicionar("DocumentoComReferencia", cp.Codigo + " - " + documentoBaixar.Destinatario.Nome);
                cp.DefinirDadosPadraoParaGravar(_Dados.Usuario, _dbContext);
            }

            var documentoBaixarDinheiro = _Dados.DocumentosFatoFinanceiro?
                .FirstOrDefault(x => x.TipoDocumentoOid > 7)?.TipoDocumentoOid;

            // Both variables are declared outside the loop and are reassigned for each payment
            // document.
            PessoaBancaria pessoaBancariaEmpresa = null, pessoaBancaria = null;
            foreach (var docForm in _Dados.DocumentosFatoFinanceiro)
            {
                // A bank person is looked up only when the account has an EscopoOid and is not of
                // type Caixa. That person's own EscopoOid then leads to a second lookup.
                CaixaBancaria cb = _ObterCaixaBancaria(
                        docForm.ContaCaixaOid.ToInt32(), _dbContext);

                pessoaBancariaEmpresa = cb?.EscopoOid != null && cb.Tipo != TipoDeCaixaBancaria.Caixa ?
                _ObterPessoaBancaria(cb?.EscopoOid.ToInt32(), _dbContext) : null;

                pessoaBancaria = pessoaBancariaEmpresa?.EscopoOid != null ?
                        _ObterPessoaBancaria(pessoaBancariaEmpresa.EscopoOid.Value, _dbContext) : null;

                Categoria tipoCateg = _ObterTipoDocumento(docForm.TipoDocumentoOid, _dbContext);
                obterHistoricoInput.TpoOid = docForm.TpoOid.ToInt32();
                obterHistoricoInput.Propriedades.Adicionar("DATAOPERACAO", _Dados.DataPagamento);
                obterHistoricoInput.Propriedades.Adicionar("TipoDeDocumentoFinanceiro", tipoCateg.Nome ?? "");
                // A null name concatenates as an empty string, so a cash account yields "/".
                obterHistoricoInput.Propriedades.Adicionar("BANCO", pessoaBancaria?.Nome + "/" + pessoaBancariaEmpresa?.Nome);
                obterHistoricoInput.Propriedades.Adicionar("ContaBancaria", cb?.Nome ?? "");
                obterHistoricoInput.Propriedades.Adicionar("DocumentoDePagamento", docForm.Numero);

                // Each payment document produces a Sinal.Negativo fato with its own Valor,
                // currency and TPO, tied to the same ato. The returned fato is not used
                // afterwards.
                var fatoFinanceiro = GerarFatoFinanceiro(atoFinanceiro.Oid,
                      docForm.TpoOid.ToInt32(),
                      docForm.ContaCaixaOid,
                      tipoCateg.Oid,
                      docForm.MoedaOid.ToInt32(),
                      docForm.Valor, Sinal.Negativo,
                      _Dados.DataPagamento,
                      obterHistoricoInput, _Dados.Usuario);
            }

            return atoFinanceiro;
        }

        #endregion
    }
}
