/*
 * Validates an NFe event detail request, then either returns a failure with error code E000A or
 * wraps the result of _ContinuarAposValidacoes as a success. Exceptions from validation or lookup
 * are turned into a result by a shared helper instead of propagating.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.EventoNFe
{
    public partial class ObterDetalhesEventoNFe : IObterDetalhesEventoNFe
    {
        public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext, UseCases.Usuario.IObterDadosUsuario obterDadosUsuario)
        {
            try
            {
                // Validation runs first, so invalid input never reaches dbContext or
                // obterDadosUsuario.
                if (!_ExecutarValidacoes(input, out var erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDadosUsuario));
            }
            catch (Exception exception)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(exception);
            }
        }

        static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // Enum.IsDefined rejects integers cast to the enum type that match no declared member.
            var resultadoValidacoes = new Validacoes.PipelineValidacoes<Input>(input)
                 .Adicionar(validacaoFn: p => p != null, "Dados de entrada inválidos.")
                 .Adicionar(validacaoFn: p => Enum.IsDefined(p.EventoOid), p => $"Campo \"{nameof(ObterDetalhesEventoNFe.Input.EventoOid)}\" com valor inválido.")
            .Executar();

            if (!resultadoValidacoes.DadosValidos)
            {
                // The pipeline's message replaces the "%mensagem" placeholder in the E000A
                // template.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new UseCases.Erros.ObterMensagemErro()
                        .Executar(codigoErro: "E000A", new Dictionary<string, string>
                        {
                            {"%mensagem",resultadoValidacoes.Mensagem}
                        }
                       )
                };

                return false;
            }

            // An out parameter must be assigned on every path, so success sets it to null.
            erroSistema = null;

            return true;
        }
    }
}
