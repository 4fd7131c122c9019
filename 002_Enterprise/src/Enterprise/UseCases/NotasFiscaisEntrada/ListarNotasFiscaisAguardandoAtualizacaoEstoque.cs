/*
 * Validates the request first, then returns a paged result of NotaFiscal built by
 * _ContinuarAposValidacoes. Any validation failure or thrown exception comes back as a failed
 * ResultadoOperacao, so it does not propagate.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.UseCases.Usuario;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public partial class ListarNotasFiscaisAguardandoAtualizacaoEstoque
    {
        public ResultadoOperacao<PagedResult<NotaFiscal>> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // When this returns false, erroSistema holds the E000A error built below, so Falha
                // receives it.
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema? erroSistema))
                    return ResultadoOperacao<PagedResult<NotaFiscal>>.Falha(erroSistema);

                return ResultadoOperacao<PagedResult<NotaFiscal>>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception e)
            {
                // Exceptions from validation or from building the page are mapped to a failure
                // result here, so callers never see a throw from Executar.
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<PagedResult<NotaFiscal>>.Obter(e);
            }
        }

        private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
        {
            // The filter rule fails only when AguardandoConferencia and AguardandoConfirmacao are
            // both true. The combinations true/false, false/true and false/false all pass.
            ResultadoValidacao<Input> resultadoValidacao =
                new PipelineValidacoes<Input>(input)
                    .Adicionar(p => p is not null, "Dados de entrada inválidos.")
                    .Adicionar(p => _ObterDadosUsuarioMemoize((input.UsuarioOid, dbContext)) is not null,
                               p => $"Usuário de OID [{input.UsuarioOid}] não encontrado.")
                    .Adicionar(p => !p.AguardandoConferencia || !p.AguardandoConfirmacao, "Selecione apenas uma dos filtros: \"Aguardando Conferência\" ou \"Aguardando Confirmação\".")
                    .Executar();

            // The pipeline's message is passed as the %mensagem parameter of the E000A message
            // template.
            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new UseCases.Erros.ObterMensagemErro().Executar
                        (
                            codigoErro: "E000A",
                            parametros: new Dictionary<string, string>
                            {
                                ["%mensagem"] = resultadoValidacao.Mensagem
                            }
                        )
                };
                return false;
            }

            // An out parameter must be assigned on every path, and Executar ignores it when true
            // is returned.
            erroSistema = null;
            return true;
        }
    }
}
