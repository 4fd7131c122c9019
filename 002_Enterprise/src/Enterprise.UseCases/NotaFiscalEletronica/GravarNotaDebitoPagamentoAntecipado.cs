/*
 * Checks, through a chain of validation rules, that the order given by NumeroPedido exists and,
 * when _ValidarGerarNotaDebito returns true, that the TPO parameter configured for the order's
 * branch has usable C.F.O.P., nature-of-operation, NF-e purpose and integration-flag values and
 * that a new order number can be obtained. Executar runs these checks first and returns an E000F
 * failure when the pipeline reports invalid data. Otherwise it begins a transaction, delegates the
 * work to _ContinuarAposValidacoes and commits. Any exception rolls back and becomes a failed
 * ResultadoOperacao instead of propagating. Collaborators arrive as parameters of each call.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.NotaFiscalEletronica;

public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado
{
    /// <summary>
    /// Every dependency, including the database and transaction contexts, is supplied per call. The
    /// same dbContext is handed to validation, to BeginTransaction and to the continuation, so all
    /// three work on one context. The sequence is fixed: validate, begin the transaction, continue,
    /// commit. Failures raised inside the try come back as a ResultadoOperacao&lt;Output&gt; rather
    /// than as exceptions.
    /// </summary>
    public ResultadoOperacao<Output> Executar
    (
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica,
        IObterNovoNumeroOrdem obterNovoNumeroOrdem,
        IAlterarChaveUnica alterarChaveUnica,
        IObterDataHoraBD obterDataHoraBD
    )
    {
        // The try covers validation as well as the transactional work. An exception thrown while
        // the rules query the database ends in the catch rather than escaping Executar. So does an
        // OverflowException from Int32.Parse on a FINALIDADE_NFE digit string too large for an
        // int.
        try
        {
            // A false result means erroSistema was set to a non-null ErroSistema, which makes the
            // null-forgiving ! valid. Returning here happens before any transaction is begun, so
            // nothing needs rolling back.
            if (!_ExecutarValidacoes(input, dbContext, verificarTpoEmiteNotaFiscalEletronica, obterNovoNumeroOrdem,
                    alterarChaveUnica, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema!);

            // The transaction starts only after all rules have passed. Everything the rules did,
            // including the _ObterNovoNumeroOrdem call made in the last rule, ran before this
            // point and is not part of the transaction begun here.
            transactionContext.BeginTransaction(dbContext);

            // _ContinuarAposValidacoes receives the same collaborators plus obterDataHoraBD, which
            // only this step uses. Its return value is always wrapped with Sucesso, so a failure
            // inside it has to surface as an exception to reach the rollback in the catch. If it
            // throws, Commit is skipped.
            var resultado = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext,
                verificarTpoEmiteNotaFiscalEletronica, obterNovoNumeroOrdem, alterarChaveUnica, obterDataHoraBD));

            // Commit sits inside the try, so an exception from Commit itself also leads to
            // Rollback. The caller then gets an exception-derived result instead of the Sucesso
            // built above.
            transactionContext.Commit();

            // The result is returned only after Commit completes, so a Sucesso reaching the caller
            // means the transaction was committed.
            return resultado;
        }
        catch (Exception e)
        {
            // Runs for any exception. Because the try also covers _ExecutarValidacoes and
            // BeginTransaction, this line can be reached before this method has begun a
            // transaction. What Rollback does in that case is decided by the ITransactionContext
            // implementation.
            transactionContext.Rollback();
            // Maps the caught exception to a failed ResultadoOperacao<Output>, so callers see
            // errors through the result type rather than as thrown exceptions.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Returns true with erroSistema null when the pipeline reports valid data, and false with an
    /// ErroSistema otherwise. In each rule the &amp;&amp; chain is ordered so a lookup is reached
    /// only once the previous one is non-null or SUCESSO. The ! on a Resultado entry is reached
    /// only after String.IsNullOrWhiteSpace has ruled out null. Example for FINALIDADE_NFE: " 6"
    /// trims to "6" and is all digits, and Int32.Parse(" 6") gives 6 because default parsing allows
    /// surrounding whitespace, so it passes. "06" also gives 6, while "55" fails.
    /// </summary>
    private bool _ExecutarValidacoes
    (
        Input input,
        EnterpriseDBContext dbContext,
        IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica,
        IObterNovoNumeroOrdem obterNovoNumeroOrdem,
        IAlterarChaveUnica alterarChaveUnica,
        out ErroSistema? erroSistema
    )
    {
        // The first two rules require non-null input and an order found by NumeroPedido. Every
        // later rule starts with !_ValidarGerarNotaDebito(...) ||, so when that check returns
        // false the rule passes without reading the TPO. Otherwise, for the order's Filial.Oid,
        // the TPO parameter must exist and its integrations lookup must report SUCESSO. CFO_TPO,
        // CFO_TPO_CONS_FORAEST and TPO_NATUREZA_DA_OPERACAO must be non-blank all-digit values.
        // FINALIDADE_NFE must parse to 6, each INTEGRA_* flag must be blank or S/N, and
        // _ObterNovoNumeroOrdem must report SUCESSO.
        var resultadoPipeline = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null,
                p => $"Pedido de número {p.NumeroPedido} não encontrado.")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                   _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null),
               "Parâmetro \"Reforma Tributária - TPO para nota de débito de pagamento antecipado para entrega futura\" não foi configurado.")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && !String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.CFO_TPO])
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.CFO_TPO]!.Trim()
                                       .All(Char.IsDigit)),
                p => $"C.F.O.P não informado no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                            new ValueTuple<int, EnterpriseDBContext>(
                                                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\"")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && !String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.CFO_TPO_CONS_FORAEST])
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.CFO_TPO_CONS_FORAEST]!.Trim()
                                       .All(Char.IsDigit)),
                p => $"C.F.O.P. para consumidor fora do estado não informado no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                                        new ValueTuple<int, EnterpriseDBContext>(
                                                                                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\"")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && !String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.TPO_NATUREZA_DA_OPERACAO])
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.TPO_NATUREZA_DA_OPERACAO]!.Trim()
                                       .All(Char.IsDigit)),
                p => $"Natureza da Operação não informada no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                       new ValueTuple<int, EnterpriseDBContext>(
                                                                           _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\"")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && !String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.FINALIDADE_NFE])
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.FINALIDADE_NFE]!.Trim()
                                       .All(Char.IsDigit)
                            && Int32.Parse(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.FINALIDADE_NFE]!) == 6),
                p => $"Finalidade de emissão da NF-e no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                new ValueTuple<int, EnterpriseDBContext>(
                                                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\" deve ser configurado com 6 (Nota de Débito).")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && (String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                    _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                    dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_FAT])
                                || _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                    _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                    dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_FAT]!.Trim() is "S" or "N")),
                p => $"Valor informando em \"Integra com Faturamento\" no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                                        new ValueTuple<int, EnterpriseDBContext>(
                                                                                            _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\" é inválido.")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && (String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_REC])
                                || _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_REC]!.Trim() is "S" or "N")),
                p => $"Valor informando em \"Integra com Contas a Receber\" no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                                        new ValueTuple<int, EnterpriseDBContext>(
                                                                                            _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\" é inválido.")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && (String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_CTB])
                                || _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_CTB]!.Trim() is "S" or "N")),
                p => $"Valor informando em \"Integra com Contabilidade Geral\" no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                                            new ValueTuple<int, EnterpriseDBContext>(
                                                                                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\" é inválido.")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || (_ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)) is not null
                            && _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                    new ValueTuple<int, EnterpriseDBContext>(
                                    _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)) is not null
                            && _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)),
                                dbContext)).Status == StatusOperacao.SUCESSO
                            && (String.IsNullOrWhiteSpace(_ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_LIF])
                                || _ObterIntegracoesTpo(new ValueTuple<Tpo, EnterpriseDBContext>(
                                _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                new ValueTuple<int, EnterpriseDBContext>(
                                _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)), 
                                dbContext)).Resultado[CodigosTpoIntegracao.INTEGRA_LIF]!.Trim() is "S" or "N")),
                p => $"Valor informando em \"Integra com Livros Fiscais\" no TPO \"" + _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura(
                                                                                          new ValueTuple<int, EnterpriseDBContext>(
                                                                                              _ObterDadosPedido(new ValueTuple<int, EnterpriseDBContext>(p.NumeroPedido, dbContext)).Filial.Oid, dbContext)).HierarquiaMascara + "\" é inválido.")
            .Adicionar(p => !_ValidarGerarNotaDebito(p, dbContext, verificarTpoEmiteNotaFiscalEletronica)
                            || _ObterNovoNumeroOrdem(new ValueTuple<EnterpriseDBContext, IObterNovoNumeroOrdem, IAlterarChaveUnica>(dbContext, obterNovoNumeroOrdem, alterarChaveUnica)).Status == StatusOperacao.SUCESSO,
                p => "Não foi possível obter um novo número de ordem.")
            .Executar();

        // When the pipeline reports DadosValidos false, a single error is built from its Mensagem.
        // Flag example: INTEGRA_FAT " S " trims to "S" and passes, and an empty value passes
        // through the IsNullOrWhiteSpace branch. "s" or "Sim" fail, because the is "S" or "N"
        // pattern compares exactly and case-sensitively.
        if (!resultadoPipeline.DadosValidos)
        {
            // Every failing rule produces the same CodigoErro "E000F", and only the text differs.
            // The message comes from ObterMensagemErro.Executar, called with that code and a
            // dictionary mapping the key "%mensagem" to the pipeline message. The rule's own text,
            // such as the quoted TPO HierarquiaMascara, is what tells the cases apart.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000F",
                Mensagem = new global::Enterprise.UseCases.Erros.ObterMensagemErro().Executar
                (
                    "E000F",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoPipeline.Mensagem
                    }
                )
            };

            // Executar returns Falha with this error at once, without opening a transaction.
            return false;
        }

        // An out parameter must be assigned on every path; null here pairs with the true return.
        // Executar reads erroSistema only when the method returns false.
        erroSistema = null;
        // True lets Executar go on to begin the transaction and call _ContinuarAposValidacoes.
        return true;
    }
}
