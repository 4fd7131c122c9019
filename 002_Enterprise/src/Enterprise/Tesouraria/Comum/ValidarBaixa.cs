/*
 * Validates a request to settle (baixa) payable or receivable accounts before the settlement is
 * carried out. It returns the loaded accounts on success, or an E000A error built from the message
 * of the failing check. Executar runs a fixed sequence: load the default currency, check the input
 * and each payment document, load the accounts of type T, fill in missing currency and TPO on the
 * payment documents, recheck those documents, then require that some account was found. The input,
 * the context and the loaded accounts live in protected fields shared by the overridable steps, so
 * each step relies on state left by the earlier ones. Lookups by oid go through Memoize-wrapped
 * lambdas that treat oids of 7 or less as absent.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.TPO;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Enterprise.UseCases.Tesouraria.Comum {
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.* de mesmo nome
    /// <summary>
    /// T decides which table BuscarContasNoBanco reads. Only ContaAPagar and ContaAReceber are
    /// handled; any other type throws, and Executar turns that into an error result.
    /// </summary>
    public abstract class ValidarBaixa<T> where T : DocumentoDeOrigem, new() {
        /// <summary>
        /// Filled by BuscarContasNoBanco and null before it runs. It is the list Executar returns
        /// on success, and _AjustarCamposFatoFinanceiro takes its default TPO from it.
        /// </summary>
        protected IList<DocumentoDeOrigem> _dadosBaixar;
        protected BaixaInput _Dados;
        /// <summary>
        /// The value 7 counts as unset, so BuscarConfiguracoesIniciais replaces it with the system
        /// parameter. It is also the fallback when that parameter has no value.
        /// </summary>
        protected int _MoedaOidPadrao = 7;
        protected EnterpriseDBContext _dbContext;

        /// <summary>
        /// Takes the current date and time from the database, not the local clock. The initial
        /// validations use it to reject payment dates later than today.
        /// </summary>
        protected readonly Func<EnterpriseDBContext, DateTime> _ObterDataAtual = new MemoizeOneArgument<EnterpriseDBContext, DateTime>((_dbContext) => {
            var retorno = new ObterDataHoraBD().Executar(_dbContext);
            return retorno;
        }).Memoize();

        protected Func<int?, EnterpriseDBContext, CaixaBancaria> _ObterCaixaBancaria = new Memoize<int?, EnterpriseDBContext, CaixaBancaria>((oid, dbContext) => {
            // Oids of 7 or less return null without a query, so the validations that compare
            // against the result report them as invalid.
            if (oid.Value <= 7) { return null; }
            var resp = dbContext.CaixaBancaria
                .AsNoTracking()
                .Where(cx => cx.Oid == oid && cx.Excluido == false)
                .Where(cx =>
                    (cx.Tipo > (int)TipoCaixaBancaria.CAIXA)
                    || (cx.Tipo == (int)TipoCaixaBancaria.CAIXA)
                    || (cx.Tipo == (int)TipoCaixaBancaria.CAIXINHA && dbContext.CaixaBancaria.Count(xx => xx.EscopoOid == cx.OidItem && xx.Oid > 7) == 0)
                )
                .Take(1)
                .FirstOrDefault();
            return resp;
            }).Memoize();

        protected Func<int?, EnterpriseDBContext, PessoaBancaria> _ObterPessoaBancaria = new Memoize<int?, EnterpriseDBContext, PessoaBancaria>((oid, dbContext) => {
            if (oid.Value <= 7) { return null; }
            var resp = dbContext.PessoasBancarias
                .AsNoTracking()
                .Where(x => x.Oid == oid && x.Excluido == false)
                .Take(1)
                .FirstOrDefault();
            return resp;
            }).Memoize();

        protected Func<int, EnterpriseDBContext, Models.TPO> _ObterTpo = new Memoize<int, EnterpriseDBContext, Models.TPO>((oid, dbContext) => {
            if (oid <= 7) { return null; }
            var resp = dbContext.TPOs
                .AsNoTracking()
                .Where(x => x.Oid == oid && x.Excluido == false)
                .Take(1)
                .FirstOrDefault();
            return resp;
            }).Memoize();

        protected Func<int, EnterpriseDBContext, Moeda> _ObterMoeda = new Memoize<int, EnterpriseDBContext, Moeda>((oid, dbContext) => {
            if (oid <= 7) { return null; }
            var resp = dbContext.Moedas
                .AsNoTracking()
                .Where(x => x.Oid == oid && x.Excluido == false)
                .Take(1)
                .FirstOrDefault();
            return resp;
            }).Memoize();

        protected Func<int, EnterpriseDBContext, Categoria> _ObterTipoDocumento = new Memoize<int, EnterpriseDBContext, Categoria>((oid, dbContext) => {
            if (oid <= 7) { return null; }
            var resp = dbContext.Categorias
                .AsNoTracking()
                .Where(x => x.Oid == oid && x.Excluido == false)
                .Take(1)
                .FirstOrDefault();
            return resp;
            }).Memoize();

        protected Func<int, CodigosTpoIntegracao, EnterpriseDBContext, string> _ObterTpoIntegracao = new Memoize<int, CodigosTpoIntegracao, EnterpriseDBContext, string>((oidTpo, tpoIntegracao, _dbContext ) => {
                // Unlike the other lookups, this one returns an empty string instead of null for
                // oids of 7 or less. Missing or blank integration values also come back as empty,
                // so callers only need to test for empty.
                if (oidTpo <= 7) { return string.Empty; }
                var resp = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput {
                    TpoOid = oidTpo,
                    OidTpoIntegracao = (int)tpoIntegracao
                }, _dbContext, true
                ).Resultado?.Valor ?? "";

                if (string.IsNullOrWhiteSpace(resp)) { return string.Empty; }
                return resp;
            }).Memoize();

        #region Validacoes

        /// <summary>
        /// Any exception thrown by a step, such as an unsupported T or no accounts found, is caught
        /// and converted into a failed result rather than propagated.
        /// </summary>
        public virtual ResultadoOperacao<IList<DocumentoDeOrigem>> Executar(BaixaInput dados, EnterpriseDBContext dbContext) {
            _dbContext = dbContext;
            _Dados = dados;
            // Drops the time of day so that comparisons with the database date look at the
            // calendar day only.
            _Dados.DataPagamento = _Dados.DataPagamento.Date;
            ResultadoOperacao<IList<DocumentoDeOrigem>> retorno = new ResultadoOperacao<IList<DocumentoDeOrigem>>();

            try {
                // Must run before _ExecutarValidacoes, because that method writes _MoedaOidPadrao
                // into documents that have no currency.
                BuscarConfiguracoesIniciais(); // é importante que esta linha de comando esteja o mais cedo possível na execução para garantir dados válidos. Entre as configurações está a definição da moeda padrão do sistema.

                ResultadoValidacao<bool> validarParametrosIniciais = _ExecutarValidacoes();
                // The date is truncated again after the initial checks, so it has no time part
                // whichever override of the validations ran.
                _Dados.DataPagamento = _Dados.DataPagamento.Date;
                if (validarParametrosIniciais.DadosValidos == false) {
                    retorno.Resultado = null;
                    retorno.Status = StatusOperacao.ERRO;
                    retorno.Erro = new ErroSistema {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() {
                            {"%mensagem", validarParametrosIniciais.Mensagem }
                        })
                    };
                    return retorno;
                }

                // Loads the accounts before _AjustarCamposFatoFinanceiro, which takes its default
                // TPO from them.
                BuscarContasNoBanco();

                _AjustarCamposFatoFinanceiro();
                // Runs after the adjustment, so its TPO and currency checks see the defaults that
                // were filled in. A document that still has a TPO of 7 or less fails here.
                ResultadoValidacao<bool> validarParametrosSecundarios = _ExecutarValidacoesSecundarias();
                if (validarParametrosSecundarios.DadosValidos == false) {
                    retorno.Resultado = null;
                    retorno.Status = StatusOperacao.ERRO;
                    retorno.Erro = new ErroSistema {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() {
                            {"%mensagem", validarParametrosSecundarios.Mensagem }
                        })
                    };
                    return retorno;
                }

                // The base implementation throws when nothing was loaded instead of returning a
                // message. The catch below turns that throw into the error result.
                string validacoes = ValidarContasBuscadas();
                
                if (!string.IsNullOrWhiteSpace(validacoes)) {
                    retorno.Resultado = null;
                    retorno.Status = StatusOperacao.ERRO;
                    retorno.Erro = new ErroSistema {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() {
                            {"%mensagem", validacoes }
                        })
                    };
                    return retorno;
                }

                retorno.Resultado = _dadosBaixar;
                retorno.Status = StatusOperacao.SUCESSO;
            } catch (Exception ex) {
                return ObterResultadoOperacaoParaExcecao<IList<DocumentoDeOrigem>>.Obter(ex, ex.Message);
            }
            return retorno;

        }

        public virtual void BuscarConfiguracoesIniciais() {
            // Only queries when the field is still unset. An instance reused for a second Executar
            // keeps the currency it loaded the first time. A parameter with no value leaves the
            // field at 7.
            if (_MoedaOidPadrao <= 7) { _MoedaOidPadrao = new ObterParametros().Executar(new ObterParametroInput { NomeInterno = Utils.Parametros.NucleoComum.Geral.MOEDA1, OidItem = 1 }, _dbContext, true ).Resultado.Valor?.ToInt32() ?? 7; }
        }

        public virtual ResultadoValidacao<bool> _ExecutarValidacoesSecundarias() {
            // One-based position of the document, used as the "[n]" prefix in messages. For
            // example, a failure on the second document reads "[2] ...".
            int _index = 0;
            foreach (DocumentoFatoFinanceiroBaixaInput doc in _Dados.DocumentosFatoFinanceiro) {
                _index += 1;
                var resultadoTabela = new PipelineValidacoes<bool>(true)
                    .Adicionar(_ => doc.TpoOid > 7, $"[{_index}] TPO do documento não informado ou inválido.")
                    .Adicionar(_ => doc.MoedaOid > 7, $"[{_index}] Moeda do documento não informada ou inválida.")
                    .Adicionar(_ => _ObterTpo(doc.TpoOid.ToInt32(), _dbContext)?.Oid == doc.TpoOid.ToInt32(), $"[{_index}] TPO do documento inválido.")
                    .Adicionar(_ => _ObterTipoDocumento(doc.TipoDocumentoOid.ToInt32(), _dbContext)?.Oid == doc.TipoDocumentoOid.ToInt32(), $"[{_index}] Tipo de documento inválido.")
                    .Executar();

                if (!resultadoTabela.DadosValidos) {
                    // Returns as soon as one document fails, so its message identifies that
                    // document's position.
                    return resultadoTabela;
                }
            }

            // Builds a valid result when every document passed, since the loop returns only on
            // failure.
            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => true, ".")
                .Executar();
        }

        public virtual ResultadoValidacao<bool> _ExecutarValidacoes() {
            // Label that goes into the messages. An unexpected Tipo produces "Erro", and the
            // second rule then rejects it.
            string msgTp = _Dados.Tipo == ClassesMasterEn.ContaAPagar ? "Pagar" : _Dados.Tipo == ClassesMasterEn.ContaAReceber ? "Receber" : "Erro";

            var resultadoPipelineInicial = new PipelineValidacoes<bool>(true)
                .Adicionar(_ => _Dados != null, "Dados não informados.")
                .Adicionar(_ => _Dados.Tipo == ClassesMasterEn.ContaAPagar || _Dados.Tipo == ClassesMasterEn.ContaAReceber, "Tipo não informado ou inválido [Pagar ou Receber].")
                .Adicionar(_ => _Dados.Usuario != null && _Dados.Usuario.OidUsuario.ToInt32() > 0 && _Dados.Usuario?.OidUsuario.ToInt32() != 7, "Usuário logado não informado.")
                .Adicionar(_ => _Dados.Contas != null, "Contas da baixa [" + msgTp + "] não informada.")
                .Adicionar(_ => _Dados.DocumentosFatoFinanceiro != null, "Documentos [" + msgTp + "] não informado.")
                .Adicionar(_ => _Dados.DataPagamento > DateTime.MinValue, "Data baixa [" + msgTp + "] não informada.")
                .Adicionar(_ => _Dados.DataPagamento <= _ObterDataAtual(_dbContext).Date, "Data baixa [" + msgTp + "] não pode ser maior que a data atual.")
                .Adicionar(_ => _Dados.Contas?.Count > 0, "Contas da baixa [" + msgTp + "] não informada.")
                .Adicionar(_ => _Dados.DocumentosFatoFinanceiro?.Count > 0, "Documentos [" + msgTp + "] não informado.");

            // Document total must equal account total exactly. For example, documents of 100 and
            // 50 against a single account of 150 pass; 100 and 49.99 fail.
            Func<bool, bool> validarSomaDasBaixas = _ => _Dados.DocumentosFatoFinanceiro?.Sum(x => x.Valor) == _Dados.Contas?.Sum(x => x.Valor);
            var resultadoPipelineInicialExecutado = resultadoPipelineInicial
                .Adicionar(validarSomaDasBaixas, $"Valor total dos documentos [{_Dados.Contas?.Sum(x => x.Valor)}] não é igual ao valor total dos pagamentos [{_Dados.DocumentosFatoFinanceiro?.Sum(x => x.Valor)}].")
                .Executar();

            // The per-document checks below run only after the whole-request checks pass, so
            // Contas and DocumentosFatoFinanceiro are known to be non-empty here.
            if (resultadoPipelineInicialExecutado.DadosValidos == false) { return resultadoPipelineInicialExecutado; }

            var index = 0;

            foreach (DocumentoFatoFinanceiroBaixaInput doc in _Dados.DocumentosFatoFinanceiro) {
                index++;
                Categoria tipoDoc = _ObterTipoDocumento(doc.TipoDocumentoOid, _dbContext);
                // A document type qualifies when its direct parent category is 2331. Otherwise
                // Descendencias is searched for a link placing it under 2331. If no row is found,
                // FirstOrDefault gives 0, and the check below rejects the document.
                int oidDescendeciaTipoDoc = tipoDoc?.CategoriaPaiOid ?? 0;
                if (tipoDoc != null && oidDescendeciaTipoDoc != 2331) {
                    oidDescendeciaTipoDoc = _dbContext.Descendencias
                        .Where(x => x.OidCategoriaInferior == doc.TipoDocumentoOid && x.OidCategoriaSuperior == 2331 )
                        .Select(x => x.OidCategoriaSuperior)
                        .FirstOrDefault();
                }
                CaixaBancaria caixaBancaria = _ObterCaixaBancaria(doc.ContaCaixaOid, _dbContext);
                // Documents without a currency above 7 take the default before the currency rule
                // runs, so that rule checks the substituted value.
                doc.MoedaOid = (doc.MoedaOid > 7) ? doc.MoedaOid : _MoedaOidPadrao;

                resultadoPipelineInicialExecutado = new PipelineValidacoes<bool>(true)
                    .Adicionar(_ => doc.Valor > 0, $"[{index}] Valor do documento não informado ou inválido.")
                    .Adicionar(_ => doc.MoedaOid == null || doc.MoedaOid > 7, $"[{index}] Moeda do documento não informada ou inválida.")
                    .Adicionar(_ => doc.Data > DateTime.MinValue, $"[{index}] Data do documento não informada ou inválida.")
                    .Adicionar(_ => doc.TipoDocumentoOid > 7, $"[{index}] Tipo Documento FatoFinanceiro não informado.")
                    .Adicionar(_ => doc.ContaCaixaOid > 7, $"[{index}] Conta/Caixa não informada.")
                    .Adicionar(_ => tipoDoc != null && tipoDoc.Oid == doc.TipoDocumentoOid, $"[{index}] Tipo Documento FatoFinanceiro inválido.")
                    .Adicionar(_ => tipoDoc != null && oidDescendeciaTipoDoc == 2331, $"[{index}] Tipo Documento FatoFinanceiro [{tipoDoc?.Nome?.TrimEnd()}] precisa ser do tipo [Tipo de Pagamento/Recebimento].")
                    .Adicionar(_ => caixaBancaria != null && doc.ContaCaixaOid > 7, $"[{index}] Conta/Caixa [{doc.ContaCaixaOid}] inválida.")
                    .Adicionar(_ => caixaBancaria != null && _Dados.Usuario.FiliaisAutorizadas.Select(x => x.Oid).Contains(caixaBancaria.ItemOid), $"[{index}] Conta/Caixa [{caixaBancaria?.Nome?.TrimEnd()}] não autorizado para o usuário [{_Dados.Usuario.Nome}]")
                    .Executar();

                if (!resultadoPipelineInicialExecutado.DadosValidos) {
                    return resultadoPipelineInicialExecutado;
                }
            }
            // Because the list is non-empty, this is the valid result of the last document
            // checked.
            return resultadoPipelineInicialExecutado;
        }

        #endregion Validacoes

        public virtual void BuscarContasNoBanco() {
            IQueryable<DocumentoDeOrigem> listaBase = null;
            if (typeof(T) == typeof(ContaAPagar)) {
                listaBase = _dbContext.ContasAPagar.Select(doc => doc);
            }
            else if (typeof(T) == typeof(ContaAReceber)) {
                listaBase = _dbContext.ContasAReceber.Select(doc => doc);
            }
            else {
                throw new Exception("Não preparado para o Tipo de documento [" + typeof(T).Name + "].");
            }

            // Accounts are matched by the ContaOid values in the input and deleted ones are
            // skipped. A repeated oid still yields one row, and oids not found are dropped
            // silently. Only an empty result is rejected later. Emitente and Destinatario are
            // included so they come back with each account.
            var items = listaBase
                .Include(p => p.Emitente).Include(p => p.Destinatario)
                .Where(x => _Dados.Contas.Select(y => y.ContaOid).Contains(x.Oid))
                .Where(x => x.Excluido == false)
                .AsNoTracking()
                .ToList();

            _dadosBaixar = items;
        }

        public virtual string ValidarContasBuscadas() {
            // Null means BuscarContasNoBanco has not run. Zero means none of the requested
            // accounts exist or all are deleted.
            if (_dadosBaixar == null || _dadosBaixar.Count <= 0) {
                throw new Exception("Nenhum documento encontrado para baixa.");
            }

            return null;
        }

        public virtual bool VerificarDocumentoPossuiContaPagarImposto(int oidDocumento) {
            var tiposImpostos = new List<int>() {
                EntTipoPagamento.OID_CODIGO_DF_PAGAMENTO_INSS,
                EntTipoPagamento.OID_CODIGO_DF_PAGAMENTO_IPI,
                EntTipoPagamento.OID_CODIGO_DF_PAGAMENTO_ISS,
                EntTipoPagamento.OID_CODIGO_DF_PAGAMENTO_IRRF,
                EntTipoPagamento.OID_CODIGO_DF_PAGAMENTO_CONTRIBUICAO_SINDICAL,
                EntTipoPagamento.OID_CODIGO_DF_PAGAMENTO_TAXA_CENTRO_DE_INTEGRACAO_EMPRESA_ESCOLA
            };
            var listaSituacaoPrecisao = new List<int>() { (int)SituacaoPrevisao.BAIXA_PARCIAL, (int)SituacaoPrevisao.NAO_BAIXADO };
            // Counts payables derived from the document that are not fully settled, are of one of
            // the listed tax payment types and are not deleted. They count only if some
            // FatosContabeis row has the document as its OrigemOid.
            int quantidadeImpostos = _dbContext.ContasAPagar
                .Where(cp => cp.DocumentoDeOrigemAPagarOid == oidDocumento)
                .Where(cp => listaSituacaoPrecisao.Contains((int)cp.SituacaoPrevisao))
                .Where(cp => tiposImpostos.Contains(cp.TipoOid))
                .Where(cp => cp.Excluido == false)
                .Count(cp => _dbContext.FatosContabeis.Any(f => cp.DocumentoDeOrigemAPagarOid == f.OrigemOid));
            return quantidadeImpostos > 0;
        }

        public virtual bool VerificarDocumentoPossuiEncargos(int oidDocumento) {
            // Counts every Encargos row whose OidItem is the document oid, with no filter on
            // deleted rows. Any count above zero returns true.
            var quantidadeEncarRetidos = _dbContext.Encargos
                .Where(x => x.OidItem == oidDocumento)
                .Count();

            return quantidadeEncarRetidos > 0;
        }

        protected void _AjustarCamposFatoFinanceiro() {
            // Default TPO is the first TPO above 7 among the loaded accounts. The loop below gives
            // it to documents whose own TPO is 7 or less.
            int tpoPadrao = _dadosBaixar?.Where(x => x.TpoOid > 7).Select(x => x.TpoOid).FirstOrDefault() ?? 7;
            foreach (DocumentoFatoFinanceiroBaixaInput doc in _Dados.DocumentosFatoFinanceiro) {
                doc.MoedaOid = (doc.MoedaOid.ToInt32() > 7) ? doc.MoedaOid : _MoedaOidPadrao;
                doc.TpoOid = (doc.TpoOid.ToInt32() > 7) ? doc.TpoOid : tpoPadrao;
                // Null or blank numbers become an empty string, so later code gets a non-null
                // value.
                if (string.IsNullOrWhiteSpace(doc.Numero)) { doc.Numero = string.Empty; }
            }
        }
    }
}
