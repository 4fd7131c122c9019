/*
 * Validates and prepares a batch settlement ("baixa") of payable or receivable documents, with T
 * choosing which table the settled documents are read from. A subclass calls _IniciarEValidar
 * first. That call stores the input and context in shared fields, loads the default currency, and
 * runs the first validations. It then loads the documents being settled, fills in missing
 * currency/TPO on the payment entries, and runs the secondary validations and the subclass's
 * account check. After that, the Gerar* factory methods build the ato, ação, pagamento and fato
 * entities, which the subclass saves. Lookups of reference records go through Memoize-wrapped
 * delegates, and identifiers at or below 7 are treated as not informed throughout.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using static Enterprise.Utils.Parametros;
using GalraRo.Core;

namespace Enterprise.UseCases.Tesouraria.Comum
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.CaixaBancaria, .Categoria, .TPO...

    /// <summary>
    /// Base for settlement use cases. T must be a DocumentoDeOrigem subtype, and
    /// BuscarContasNoBanco only accepts ContaAPagar or ContaAReceber.
    /// </summary>
    public abstract class BaseBaixa<T> where T : DocumentoDeOrigem, new()
    {
        /// <summary>
        /// Starts at 7, which BuscarConfiguracoesIniciais treats as unset, so the parameter lookup
        /// runs on the first call and replaces it.
        /// </summary>
        protected int _MoedaOidPadrao = 7;
        /// <summary>
        /// Documents to be settled, loaded untracked by BuscarContasNoBanco. They stay null until
        /// that method runs.
        /// </summary>
        protected IList<DocumentoDeOrigem> _dadosBaixar;
        /// <summary>
        /// Input of the current operation, set by _IniciarEValidar. Later steps in this class both
        /// read and modify its entries.
        /// </summary>
        protected BaixaInput _Dados;
        /// <summary>
        /// Context received in _IniciarEValidar. Every query and Gerar* method in this class uses
        /// it, so none of them work before that call.
        /// </summary>
        protected EnterpriseDBContext _dbContext;

        /// <summary>
        /// Reads the current date and time through ObterDataHoraBD with the given context.
        /// _ExecutarValidacoes uses it to reject settlement dates in the future.
        /// </summary>
        protected readonly Func<EnterpriseDBContext, DateTime> _ObterDataAtual = new MemoizeOneArgument<EnterpriseDBContext, DateTime>(_dbContext =>
        {
            var dataAtual = new ObterDataHoraBD().Executar(_dbContext);
            return dataAtual;
        }).Memoize();

        /// <summary>
        /// Returns an active cash/bank account only if its Tipo is 1, or if its Tipo is 2 and no
        /// other account with Oid above 7 has this account as its EscopoOid. Otherwise it returns
        /// null, which _ExecutarValidacoes reports as an invalid Conta/Caixa.
        /// </summary>
        protected Func<int?, EnterpriseDBContext, CaixaBancaria> _ObterCaixaBancaria = new Memoize<int?, EnterpriseDBContext, CaixaBancaria>((oid, dbContext) =>
        {
            // Identifiers at or below 7 skip the query and yield null, the same as an unknown
            // account.
            if (oid.Value <= 7)
                return null;
            var retorno = dbContext.CaixaBancaria.Where(cx => cx.Oid == (int)oid && cx.Excluido == false && (
    ((int)cx.Tipo > 0) &&
    ((int)cx.Tipo == 1 || ((int)cx.Tipo == 2 && dbContext.CaixaBancaria.Where(xx => xx.EscopoOid == cx.Oid && xx.Oid > 7).Count() == 0))
)).Take(1).AsNoTracking().FirstOrDefault();
            return retorno;
        }).Memoize();

        /// <summary>
        /// Returns the non-deleted PessoaBancaria with that Oid, or null for identifiers at or
        /// below 7 or when no such record exists.
        /// </summary>
        protected Func<int?, EnterpriseDBContext, PessoaBancaria> _ObterPessoaBancaria = new Memoize<int?, EnterpriseDBContext, PessoaBancaria>((oid, dbContext) =>
        {
            if (oid.Value <= 7)
                return null;
            var retorno = dbContext.PessoasBancarias.Where(x => x.Oid == (int)oid && x.Excluido == false).Take(1).AsNoTracking().FirstOrDefault();
            return retorno;
        }).Memoize();

        /// <summary>
        /// Returns the non-deleted TPO, or null. _ExecutarValidacoesSecundarias compares its Oid
        /// against the document's TPO to confirm that the TPO exists.
        /// </summary>
        protected Func<int, EnterpriseDBContext, TPO> _ObterTpo = new Memoize<int, EnterpriseDBContext, TPO>((oid, dbContext) =>
        {
            if (oid <= 7)
                return null;
            var retorno = dbContext.TPOs.Where(x => x.Oid == oid && x.Excluido == false).Take(1).AsNoTracking().FirstOrDefault();
            return retorno;
        }).Memoize();

        protected Func<int, EnterpriseDBContext, Moeda> _ObterMoeda = new Memoize<int, EnterpriseDBContext, Moeda>((oid, dbContext) =>
        {
            if (oid <= 7)
                return null;
            var retorno = dbContext.Moedas.Where(x => x.Oid == oid && x.Excluido == false).Take(1).AsNoTracking().FirstOrDefault();
            return retorno;
        }).Memoize();

        /// <summary>
        /// Looks up the payment-document type in Categorias. _ExecutarValidacoes reads its
        /// CategoriaPaiOid to check which category the type descends from.
        /// </summary>
        protected Func<int, EnterpriseDBContext, Categoria> _ObterTipoDocumento = new Memoize<int, EnterpriseDBContext, Categoria>((oid, dbContext) =>
        {
            if (oid <= 7)
                return null;
            var retorno = dbContext.Categorias.Where(x => x.Oid == oid && x.Excluido == false).Take(1).AsNoTracking().FirstOrDefault();
            return retorno;
        }).Memoize();

        /// <summary>
        /// Reads the integration value of a TPO for the given integration code and returns an empty
        /// string when the TPO identifier is at or below 7 or the value is missing or blank.
        /// </summary>
        protected Func<int, CodigosTpoIntegracao, EnterpriseDBContext, string> _ObterTpoIntegracao = new Memoize<int, CodigosTpoIntegracao, EnterpriseDBContext, string>((oidTpo, tpoIntegracao, _dbContext) =>
        {
            if (oidTpo <= 7)
                return string.Empty;
            var resultado = new UseCases.TPO.ObterValorIntegracaoTpO()
                .Executar(new UseCases.TPO.ObterValorIntegracaoTpOInput
                {
                    TpoOid = oidTpo,
                    OidTpoIntegracao = (int)tpoIntegracao
                }, _dbContext, true);
            // A null Resultado or Valor becomes "", so callers never receive null from this
            // delegate.
            var valorTpoIntegracao = resultado.Resultado?.Valor ?? "";
            if (string.IsNullOrWhiteSpace(valorTpoIntegracao))
                return string.Empty;
            return valorTpoIntegracao;
        }).Memoize();

        /// <summary>
        /// Entry point that a subclass calls before generating entities. It returns a false result
        /// with error E000A holding the first failing message. Any exception becomes a failed
        /// result instead of propagating.
        /// </summary>
        public virtual ResultadoOperacao<bool> _IniciarEValidar(BaixaInput dados, EnterpriseDBContext dbContext)
        {
            _dbContext = dbContext;
            _Dados = dados;
            // Drops the time part so that the comparison with the current date in
            // _ExecutarValidacoes works by day. For example, today at 15:00 becomes today at 00:00
            // and passes.
            _Dados.DataPagamento = _Dados.DataPagamento.Date;
            var resultado = new ResultadoOperacao<bool>();
            try
            {
                // Must run before _ExecutarValidacoes, which replaces missing document currencies
                // with _MoedaOidPadrao.
                BuscarConfiguracoesIniciais();
                var validacaoDados = _ExecutarValidacoes();
                _Dados.DataPagamento = _Dados.DataPagamento.Date;
                if (!validacaoDados.DadosValidos)
                {
                    resultado.Resultado = false;
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacaoDados.Mensagem } })
                    };
                    return resultado;
                }


                // The order matters here. _AjustarCamposFatoFinanceiro takes the fallback TPO from
                // _dadosBaixar, and the secondary validations then require that TPO to be above 7.
                BuscarContasNoBanco();
                _AjustarCamposFatoFinanceiro();
                var validacaoSecundaria = _ExecutarValidacoesSecundarias();
                if (!validacaoSecundaria.DadosValidos)
                {
                    resultado.Resultado = false;
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacaoSecundaria.Mensagem } })
                    };
                    return resultado;
                }
                // The subclass reports a problem with the loaded documents as a non-empty string.
                // Null or whitespace means the check passed.
                var validarContasBuscadas = ValidarContasBuscadas(_Dados.Intercompany);
                if (!string.IsNullOrWhiteSpace(validarContasBuscadas))
                {
                    resultado.Resultado = false;
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validarContasBuscadas } })
                    };
                    return resultado;
                }

                resultado.Resultado = true;
                resultado.Status = StatusOperacao.SUCESSO;
            }
            catch (Exception ex)
            {
                // The exception message is passed as the error text, so validation never throws to
                // the caller.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex, ex.Message);
            }
            return resultado;
        }

        /// <summary>
        /// Resolves the default currency from parameter MOEDA1 with item 1, falling back to 7 when
        /// the parameter has no value.
        /// </summary>
        public virtual void BuscarConfiguracoesIniciais()
        {
            if (_MoedaOidPadrao <= 7)
                _MoedaOidPadrao = new UseCases.Parametro.ObterParametros()
                    .Executar(new UseCases.Parametro.ObterParametroInput
                    {
                        NomeInterno = NucleoComum.Geral.MOEDA1,
                        OidItem = 1
                    }, _dbContext, true).Resultado.Valor?.ToInt32() ?? 7;
        }

        /// <summary>
        /// Returns null here, so subclasses that build the settlement must override it.
        /// </summary>
        public virtual AtoFinanceiro PrepararDadosBaixa()
        {
            return null;
        }
        /// <summary>
        /// Receives _Dados.Intercompany from _IniciarEValidar and must return an error message, or
        /// an empty string when the loaded documents are acceptable.
        /// </summary>
        public abstract string ValidarContasBuscadas(bool intercompany = true);

        /// <summary>
        /// Runs after the fields are filled in. It numbers the entries from 1, so the message for
        /// the second entry starts with [2], and it stops at the first entry that fails.
        /// </summary>
        public virtual ResultadoValidacao<bool> _ExecutarValidacoesSecundarias()
        {
            int n = 0;
            foreach (var doc in _Dados.DocumentosFatoFinanceiro)
            {
                n++;
                // The existence checks compare the looked-up Oid with the entry's own value. A
                // null lookup therefore fails the check instead of throwing.
                var resultado = new PipelineValidacoes<bool>(true)
                    .Adicionar(_ => (doc.TpoOid ?? 0) > 7, $"[{n}] TPO do documento não informado ou inválido.")
                    .Adicionar(_ => (doc.MoedaOid ?? 0) > 7, $"[{n}] Moeda do documento não informada ou inválida.")
                    .Adicionar(_ => _ObterTpo(doc.TpoOid.ToInt32(), _dbContext)?.Oid == doc.TpoOid.ToInt32(), $"[{n}] TPO do documento inválido.")
                    .Adicionar(_ => _ObterTipoDocumento(doc.TipoDocumentoOid.ToInt32(), _dbContext)?.Oid == doc.TipoDocumentoOid.ToInt32(), $"[{n}] Tipo de documento inválido.")
                    .Executar();
                if (!resultado.DadosValidos)
                    return resultado;
            }
            // When every entry passes, it returns a fresh pipeline whose only rule always
            // succeeds, which gives a valid result.
            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => true, ".")
                .Executar();
        }

        /// <summary>
        /// Validates the header first, then each payment entry in order, and returns the first
        /// failure. It also writes the default currency into entries that lack one.
        /// </summary>
        public virtual ResultadoValidacao<bool> _ExecutarValidacoes()
        {
            // Used only to build the error messages. Any type other than payable or receivable
            // shows as "Erro", and the second rule then rejects it.
            string tipoConta = _Dados.Tipo == ClassesMasterEn.ContaAPagar ? "Pagar" : (_Dados.Tipo == ClassesMasterEn.ContaAReceber ? "Receber" : "Erro");
            var pipeline = new PipelineValidacoes<bool>(true)
                .Adicionar(_ => _Dados != null, "Dados não informados.")
                .Adicionar(_ => _Dados.Tipo == ClassesMasterEn.ContaAPagar || _Dados.Tipo == ClassesMasterEn.ContaAReceber, "Tipo não informado ou inválido [Pagar ou Receber].")
                .Adicionar(_ => _Dados.Usuario is not null && _Dados.Usuario is not null && _Dados.Usuario.OidUsuario.ToInt32() > 0 && _Dados.Usuario?.OidUsuario.ToInt32() != (int)UsuarioMestreEn.Maximo, "Usuário logado não informado.")
                .Adicionar(_ => _Dados.Contas != null, $"Contas da baixa [{tipoConta}] não informada.")
                .Adicionar(_ => _Dados.DocumentosFatoFinanceiro != null, $"Documentos [{tipoConta}] não informado.")
                .Adicionar(_ => _Dados.DataPagamento > DateTime.MinValue, $"Data baixa [{tipoConta}] não informada.")
                .Adicionar(_ => _Dados.DataPagamento <= _ObterDataAtual(_dbContext).Date, $"Data baixa [{tipoConta}] não pode ser maior que a data atual.")
                .Adicionar(_ => (_Dados.Contas?.Count ?? 0) > 0, $"Contas da baixa [{tipoConta}] não informada.")
                .Adicionar(_ => (_Dados.DocumentosFatoFinanceiro?.Count ?? 0) > 0, $"Documentos [{tipoConta}] não informado.");

            // For intercompany settlements the two totals must match exactly. For example, entries
            // of 100 and 50 against accounts totalling 150 pass, while 149.99 fails.
            if (_Dados.Intercompany)
            {
                pipeline.Adicionar(_ => (_Dados.DocumentosFatoFinanceiro?.Sum(x => x.Valor) ?? 0M) == (_Dados.Contas?.Sum(x => x.Valor) ?? 0M), $"Valor total dos documentos [{_Dados.Contas?.Sum(x => x.Valor) ?? 0M}] não é igual ao valor total dos pagamentos [{_Dados.DocumentosFatoFinanceiro?.Sum(x => x.Valor) ?? 0M}].");
            }

            var resultado = pipeline.Executar();
            if (!resultado.DadosValidos)
                return resultado;


            // The counter n gives the 1-based entry position that appears in each message.
            int n = 0;
            foreach (var doc in _Dados.DocumentosFatoFinanceiro)
            {
                n++;
                // Looks up each entry's type and bank account once, before its pipeline. The rules
                // below then read these local results.
                var tipoDoc = _ObterTipoDocumento(doc.TipoDocumentoOid, _dbContext);
                var oidDescendeciaTipoDoc = tipoDoc?.CategoriaPaiOid ?? 0;
                // If the direct parent is not 2331, the code searches the Descendencias table for
                // an ancestor 2331. When none is found, FirstOrDefault yields 0 and the type is
                // rejected.
                if (tipoDoc != null && oidDescendeciaTipoDoc != 2331)
                    oidDescendeciaTipoDoc = _dbContext.Descendencias.Where(x => x.OidCategoriaInferior == doc.TipoDocumentoOid && x.OidCategoriaSuperior == 2331).Select(x => x.OidCategoriaSuperior).FirstOrDefault();
                // Null when the account is missing, deleted, of another Tipo, or a Tipo 2 account
                // that has child accounts.
                var caixaBancaria = _ObterCaixaBancaria(doc.ContaCaixaOid, _dbContext);

                // Fills in the currency before validating it, so a missing currency passes
                // whenever the configured default is above 7.
                doc.MoedaOid = doc.MoedaOid > 7 ? doc.MoedaOid : this._MoedaOidPadrao;
                // The final rule requires the account's ItemOid to be among the logged-in user's
                // authorized branches.
                resultado = new PipelineValidacoes<bool>(true)
                    .Adicionar(_ => doc.Valor > 0M, $"[{n}] Valor do documento não informado ou inválido.")
                    .Adicionar(_ => (doc.MoedaOid == null || doc.MoedaOid > 7), $"[{n}] Moeda do documento não informada ou inválida.")
                    .Adicionar(_ => doc.Data > DateTime.MinValue, $"[{n}] Data do documento não informada ou inválida.")
                    .Adicionar(_ => doc.TipoDocumentoOid > 7, $"[{n}] Tipo Documento FatoFinanceiro não informado.")
                    .Adicionar(_ => doc.ContaCaixaOid > 7, $"[{n}] Conta/Caixa não informada.")
                    .Adicionar(_ => tipoDoc != null && tipoDoc.Oid == doc.TipoDocumentoOid, $"[{n}] Tipo Documento FatoFinanceiro [{doc.TipoDocumentoOid}] inválido.")
                    .Adicionar(_ => tipoDoc != null && oidDescendeciaTipoDoc == 2331, $"[{n}] Tipo Documento FatoFinanceiro precisa ser do tipo [Tipo de Pagamento/Recebimento].")
                    .Adicionar(_ => caixaBancaria != null && doc.ContaCaixaOid > 7, $"[{n}] Conta/Caixa [{doc.ContaCaixaOid}] inválida.")
                    .Adicionar(_ => caixaBancaria != null && _Dados.Usuario.FiliaisAutorizadas.Select(x => x.Oid).Contains(caixaBancaria.ItemOid), $"[{n}] Conta/Caixa [{caixaBancaria?.Nome?.TrimEnd()}] não autorizado para o usuário [{_Dados.Usuario.Nome}]")
                     .Executar();
                if (!resultado.DadosValidos)
                    return resultado;
            }
            return resultado;
        }

        /// <summary>
        /// Builds an unsaved AtoFinanceiro with the standard recording data of the current user.
        /// The caller is responsible for persisting it.
        /// </summary>
        public virtual AtoFinanceiro GerarAtoFinanceiro(TipoDeAtoFinanceiro tipo, DateTime dataAto, string observacao)
        {
            var atoFinanceiro = new AtoFinanceiro
            {
                TipoOid = (int)tipo,
                Observacao = observacao,
                Data = dataAto,
            };
            atoFinanceiro.DefinirDadosPadraoParaGravar(_Dados.Usuario, _dbContext);
            return atoFinanceiro;
        }

        /// <summary>
        /// Links the settled document to an ato through ContaOid and AtoFinanceiroOid. The ato's
        /// Oid must therefore exist before this is called.
        /// </summary>
        public virtual AcaoFinanceira GerarAcaoFinanceira(int oidDocumentoDaBaixa, int oidAtoFinanceiro, UsuarioLogado usuario)
        {
            var acao = new AcaoFinanceira
            {
                ContaOid = oidDocumentoDaBaixa,
                AtoFinanceiroOid = oidAtoFinanceiro
            };
            acao.DefinirDadosPadraoParaGravar(usuario, _dbContext);
            return acao;
        }

        /// <summary>
        /// Always creates the payment as Confirmado, tied to the ação and the source document.
        /// </summary>
        public virtual Pagamento GerarPagamento(int oidDocumentoDaBaixa, int oidAcaoFinanceira, TipoPagamentoRecebimento tipoPagamento, int oidMoeda, DateTime dataPagamento, UsuarioLogado usuario, decimal valor)
        {
            var pagamento = new Pagamento
            {
                SituacaoOid = (int)SituacaoPagamentoEn.Confirmado,
                MoedaOid = oidMoeda,
                TipoOid = (int)tipoPagamento,
                AcaoFinanceiraOid = oidAcaoFinanceira,
                DocumentoDeOrigemOid = oidDocumentoDaBaixa,
                Valor = valor
            };
            pagamento.DefinirDadosPadraoParaGravar(usuario, _dbContext);
            return pagamento;
        }

        /// <summary>
        /// Takes the history text and its Oid from ObterHistoricoTesouraria. It accesses Resultado
        /// without a null check, so that call must return a result.
        /// </summary>
        public virtual FatoFinanceiro GerarFatoFinanceiro(int oidAto, int oidTpo, int oidContaCaixa, int oidTipoDocumentoFatoFinanceiro, int oidMoeda, decimal valor, Sinal sinal, DateTime dataFato, UseCases.Historico.ObterHistoricoTesourariaInput dadosParaHistorico, UsuarioLogado usuario)
        {
            // Both Data and Disponibilidade get only the date part of dataFato.
            var resultadoHistorico = new UseCases.Historico.ObterHistoricoTesouraria().Executar(dadosParaHistorico);
            var fato = new FatoFinanceiro
            {
                HistoricoOid = resultadoHistorico.Resultado.HistoricoOid,
                Historico = resultadoHistorico.Resultado.Historico,
                TpoOid = oidTpo,
                MoedaOid = oidMoeda,
                TipoOid = oidTipoDocumentoFatoFinanceiro,
                Disponibilidade = dataFato.Date,
                Data = dataFato.Date,
                StatusEmissao = StatusDeEmissaoDocOrigem.EmitidoManualmente,
                Sinal = sinal,
                Transferencia = (int)ETransferencia.NaoGera,
                Situacao = SituacaoFatoFinanceiro.Confirmado,
                FatoFinanceiroOid = 7,
                FontePagadoraOid = oidContaCaixa,
                AtoFinanceiroOid = oidAto,
                Valor = valor
            };
            fato.DefinirDadosPadraoParaGravar(usuario, _dbContext);
            return fato;
        }

        #region MÉTODOS DE BUSCA...
        /// <summary>
        /// Loads the input's accounts of type T that are not deleted, including Emitente and
        /// Destinatario, with no tracking. Any other T throws, and _IniciarEValidar turns that into
        /// a failed result.
        /// </summary>
        public virtual void BuscarContasNoBanco()
        {
            // Criar uma consulta base
            IQueryable<DocumentoDeOrigem> query = null;

            // typeof(T) selects the source table because both sets are queried through the common
            // DocumentoDeOrigem base.
            if (typeof(T) == typeof(ContaAPagar))
            {
                query = _dbContext.ContasAPagar.Select(doc => doc);
            }
            else if (typeof(T) == typeof(ContaAReceber))
            {
                query = _dbContext.ContasAReceber.Select(doc => doc);
            }
            else
            {
                throw new Exception("Não preparado para o Tipo de documento [" + typeof(T).Name + "].");
            }

            // Aplicar o filtro
            query = query.Include(p => p.Emitente).Include(p => p.Destinatario).Where(x => _Dados.Contas.Select(y => y.ContaOid).Contains(x.Oid) && x.Excluido == false).AsNoTracking();
            // Executar a consulta e atribuir o resultado a _dadosBaixar
            _dadosBaixar = query.ToList();
        }

        /// <summary>
        /// True when the document has at least one non-deleted tax payable in situation Real or
        /// Inadimplente, with a type among the six listed, and no accounting fact has this document
        /// as its OrigemOid.
        /// </summary>
        public virtual bool VerificarDocumentoPossuiContaPagarImposto(int oidDocumento)
        {
            var tiposImpostos = new List<int>()
            {
                TipoDocumentoFatoFinanceiroMaster.IOF,
                TipoDocumentoFatoFinanceiroMaster.IOA,
                TipoDocumentoFatoFinanceiroMaster.IPMF,
                TipoDocumentoFatoFinanceiroMaster.IRF,
                TipoDocumentoFatoFinanceiroMaster.ISS,
                TipoDocumentoFatoFinanceiroMaster.SDF
                };

            // Only these two forecast situations count when looking for a pending tax payable.
            var listaSituacaoPrecisao = new List<int> { (int)SituacaoPrevisaoEn.Real, (int)SituacaoPrevisaoEn.Inadimplente };

            var retorno = _dbContext.ContasAPagar.Where(cp => cp.DocumentoDeOrigemAPagarOid == oidDocumento)
                .Where(cp=> listaSituacaoPrecisao.Contains((int)cp.SituacaoPrevisao) )
                .Where(cp => tiposImpostos.Contains(cp.TipoOid))
                .Where(cp => _dbContext.FatosContabeis.Where(f => cp.DocumentoDeOrigemAPagarOid == f.OrigemOid).Any() == false)
                .Where(cp => cp.Excluido == false).Count();
            return retorno > 0;
        }

        /// <summary>
        /// True when any Encargos row has the document as its OidItem. Deleted rows are not
        /// filtered out.
        /// </summary>
        public virtual bool VerificarDocumentoPossuiEncargos(int oidDocumento)
        {
            var retorno = _dbContext.Encargos.Where(x => x.OidItem == oidDocumento).Count();
            return retorno > 0;
        }

        /// <summary>
        /// Se não enconotrado Tipo Doc: Assume-se Moeda e Tpo Real..
        /// </summary>
        protected void _AjustarCamposFatoFinanceiro()
        {
            // Takes the first loaded document's TPO that is above 7. If there is none, or
            // _dadosBaixar is null, it uses 7. For example, documents with TPOs 5 and 40 give 40.
            var tpoIndicacaoDoc = this._dadosBaixar?.Where(x => x.TpoOid > 7).Select(x => x.TpoOid).FirstOrDefault() ?? 7;
            foreach (var doc in this._Dados.DocumentosFatoFinanceiro)
            {
                // Entries without a valid currency receive the configured default, the same rule
                // _ExecutarValidacoes applies.
                if (doc.MoedaOid.ToInt32() <= 7) doc.MoedaOid = _MoedaOidPadrao;
                // Entries without a TPO inherit the documents' TPO. If that is still 7, the
                // secondary validation rejects the entry.
                if (doc.TpoOid.ToInt32() <= 7) doc.TpoOid = tpoIndicacaoDoc;
                // Replaces a null or blank Numero with an empty string, so later code never sees
                // null there.
                if (string.IsNullOrWhiteSpace(doc.Numero))
                    doc.Numero = string.Empty;

            }
        }
        #endregion
    }
}
