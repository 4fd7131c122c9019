/*
 * Validates the request, then runs the pending-asset registration on a fresh database context and
 * wraps the outcome in a ResultadoOperacao. Invalid input yields a failure carrying error E000A;
 * valid input goes to _ContinuarAposValidacoes, whose output becomes a Sucesso. Any exception
 * thrown along this path becomes a failure result rather than propagating.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Progresso;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.AtivoFixo
{
    public partial class CadastrarPatrimonioPendente : ICadastrarPatrimonioPendente
    {
        public ResultadoOperacao<Output>
        Executar
        (
            Input input,
            EnterpriseDBContext dbContext,
            IMonitorProgresso monitorProgresso,
            IObterDataHoraBD obterDataHoraBD,
            IDefinirPlanoContaContabil definirPlanoContaContabil,
            IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial,
            IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap,
            IDefinirContaDebitoCiap definirContaDebitoCiap,
            IVerificarInconsistenciasCadastroAutomaticoPatrimonio verificarInconsistenciasCadastroAutomaticoPatrimonio
        )
        {
            // Both validation and the continuation sit inside this try, so an exception from
            // either is turned into a failed result by the catch below.
            try
            {
                if (!_ExecutarValidacoes(input, out var erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                // The using declaration disposes the new context when Executar returns, which is
                // after _ContinuarAposValidacoes has produced its output.
                using var dbContextNovo = dbContext.ObterNovo(false);

                return ResultadoOperacao<Output>.Sucesso(
                    _ContinuarAposValidacoes(
                        input, dbContextNovo, monitorProgresso, obterDataHoraBD, definirPlanoContaContabil,
                        definirContaPlanoContaContabil, definirPlanoContaGerencial, definirContaPlanoContaGerencial,
                        definirContaCreditoCiap, definirContaDebitoCiap, verificarInconsistenciasCadastroAutomaticoPatrimonio
                    )
                );
            }
            catch (Exception ex)
            {
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // UsuarioOid passes only when it is 1 or above 7: 5 fails, 8 passes. Ano must be
            // positive and four characters long as text: 2024 passes, 999 fails, and -123 is
            // already rejected by the positive check. Mes must be 1 to 12.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Adicionar(p => p.CodigosFiliais != null && p.CodigosFiliais.Count > 0, "Informe ao menos uma filial.")
                .Adicionar(p => p.Ano > 0, "Informe o ano.")
                .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
                .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
                .Executar()
            ;

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message fills the %mensagem placeholder of the E000A error text.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar(
                        "E000A",
                        new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                };
                return false;
            }

            // The out parameter must be assigned on every path, and null here means there is no
            // error.
            erroSistema = null;
            return true;
        }
    }
}
